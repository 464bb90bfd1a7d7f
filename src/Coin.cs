using TMPro;
using UnityEngine;

/*
 * The coin won for a level: its stars show the difficulty, its colour the kind of finish
 */
public class Coin : MonoBehaviour
{
    private static readonly Color[] Colors = { new Color(0.8f, 0.5f, 0.2f), new Color(0.7f, 0.7f, 0.75f), new Color(0.6f, 0.3f, 0.9f), new Color(1f, 0.8f, 0.1f), new Color(1f, 0.8f, 0.1f), new Color(1f, 0.85f, 0.4f), new Color(1f, 0.9f, 0.6f) };

    public TextMeshPro label;

    public int difficulty { get; private set; }

    public CoinType type { get; private set; }

    public void SetDifficulty(int difficulty)
    {
        this.difficulty = difficulty;
        label.SetText(new string('*', difficulty));
    }

    public void SetType(CoinType type)
    {
        this.type = type;
        GetComponent<SpriteRenderer>().color = Colors[(int)type];
    }
}
