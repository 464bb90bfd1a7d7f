using System;
using UnityEngine;

/*
 * The result info layout to show for a game type
 */
[Serializable]
public class InfoPrefabData
{
    public LevelPropertiesBase.GameType type;
    public Transform prefab;
}
