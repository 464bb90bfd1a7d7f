/// <summary>
/// Holds one level's ID and its completed, unlocked or locked state, with an animation delay that
/// starts at zero.
/// </summary>
public class FocusLevelInfo
{
    public enum Type
    {
        Completed,
        Unlocked,
        Locked,
    }
    
    public int levelId;
    public Type type;
    public float animationDelay;

    public FocusLevelInfo(int levelId, Type type)
    {
        this.levelId = levelId;
        this.type = type;
        this.animationDelay = 0.0f;
    }
}
