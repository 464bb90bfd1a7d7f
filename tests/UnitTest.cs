/*
 * Defines one NUnit-attributed test method, UnitTestBoosts, for boosts.
 */
using NUnit.Framework;
using UnityEngine;
using UnityEngine.Purchasing;

public class UnitTest
{
    [Test]
    public void UnitTestBoosts()
    {
    }
}
