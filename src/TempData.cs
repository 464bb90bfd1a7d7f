/*
 * Keeps per-session state shared through Toolbox: the selected level and difficulty, the focus
 * level, a saved game state, retry count and flags.
 */
using SimpleJSON;

public class TempData
{
    public LevelPropertiesBase selectedLevel;
    public Difficulty selectedDiff = Difficulty.One;
    public bool finishedCurrentWorld;
    public bool assistMode = true;
    public int lastUnlockedLevel = -1;
    public bool firstAdventureLoad = true;
    public FocusLevelInfo focusLevel;
    public bool freeLevelPlayed = false;
    public JSONNode savedGameState;
    public int levelRetries = 0;
}
