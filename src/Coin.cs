using TMPro;
using UnityEngine;

/*
 * The coin won for a level: its stars show the difficulty, its look the kind of finish
 */
public class Coin : MonoBehaviour
{
    public TextMeshPro label;

    public void SetDifficulty(int difficulty)
    {
        label.SetText(new string('*', difficulty));
    }

    public void SetType(CoinType type)
    {
        GetComponent<Animator>().Play(type.ToString());
    }
}
