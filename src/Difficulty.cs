/// <summary>
/// Level difficulties; their int values 0 to 6 key the level JSON and records.
/// </summary>
public enum Difficulty
{
    Demo,
    One,
    Two,
    Three,
    Four,
    Five,
    Six
}
