/*
 * End-of-level screen. Each Set overload first runs AddInfo, which sets the stars and coin from
 * difficulty and assist mode, fills the labels and instantiates the info prefab for the level's
 * game type. Set then passes mode-specific statistics to that prefab's info component when one is
 * present. ShowContinue reveals the continue button, after a tutorial hint for two free-content
 * levels. ShowResults wires the swipe icon and starts the FSM animation.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class LevelResultScreen : MonoBehaviour {
    /// <summary>
    /// The amount of stars the level was completed with
    /// </summary>
    [HideInInspector]
    public int stars;
    /// <summary>
    /// Returns true when the level was completed with the innovative hint system, false if completed with the classic hint system (see <see cref="Settings"/>).
    /// </summary>
    [HideInInspector]
    public bool assistMode;

    public TextMeshPro titleLabel;
    public GameObject coinModel;
    public TextMeshPro sweetTalkLabel;
    public TextMeshProUGUI buttonContinueLabel;
    public GameObject tearEffect;
    public GameObject buttonCanvas;
    public GameObject continueButton;
    public Transform infoContainer;
    public InfoPrefabData[] infoPrefabs;
    public Transform rays;

    private PlayMakerFSM theFSM;
    private Transform theInfo;
    private ViewScreen theViewScreen;

    private enum ViewScreen {
        Result,
        Game,
    }

    private void Awake() {
        theFSM = GetComponent<PlayMakerFSM>();
        continueButton.SetActive(false);
    }

    private void Start() {
        buttonCanvas.GetComponent<Canvas>().worldCamera = GameObject.Find("Game Camera").GetComponent<Camera>();
    }

    //--------------------------------------------------------------------------
    // ADDING RESULTS
    //--------------------------------------------------------------------------

    private void AddInfo(LevelPropertiesBase levelProperties) {
        // Stars equal the difficulty's integer value.
        stars = (int)levelProperties.difficulty;
        assistMode = levelProperties.assistModeEnabled;
        Coin coin = coinModel.GetComponent<Coin>();

        coin.SetDifficulty((int)levelProperties.difficulty);
        // With assist, difficulty Six gives Premium and any other difficulty gives Assist; without
        // assist, Six gives MasterNoAssist and the rest give Normal.
        coin.SetType(
            levelProperties.assistModeEnabled ?
                levelProperties.difficulty == Difficulty.Six ? CoinType.Premium : CoinType.Assist
            :
                levelProperties.difficulty == Difficulty.Six ? CoinType.MasterNoAssist : CoinType.Normal
        );

        // The title label shows the level's subtitle text, not GetTitle.
        titleLabel.SetText(levelProperties.GetSubtitle());
        sweetTalkLabel.SetText(levelProperties.GetSweetTalk());
        buttonContinueLabel.SetText(Extensions.Localized("button_continue"));

        // Only the first prefab whose type matches is used. If none matches, theInfo keeps its
        // previous value, null on a fresh screen, and the Set overloads then skip SetData.
        foreach (InfoPrefabData elem in infoPrefabs) {
            if (elem.type == levelProperties.gameType) {
                theInfo = Instantiate(elem.prefab, infoContainer);
                break;
            }
        }
    }

    public void Set(LevelPropertiesMain levelProperties, int playTimeInMs, int movesMade, int hintsUsed, int sumActiveUsed, int sumTotalsUsed, int cellExcludesUsed, int lineExcludesUsed) {
        AddInfo(levelProperties);
        GameResultMainInfo info = theInfo != null ? theInfo.GetComponent<GameResultMainInfo>() : null;
        if (info != null) {
            info.SetData(levelProperties.levelId,
                         playTimeInMs, 
                         movesMade,
                         levelProperties.solutionSteps,
                         hintsUsed,
                         sumActiveUsed,
                         sumTotalsUsed,
                         cellExcludesUsed,
                         lineExcludesUsed);
        }
    }

    public void Set(LevelPropertiesTimeAttack levelProperties, int boardsFinished) {
        AddInfo(levelProperties);
        GameResultTimeAttackInfo info = theInfo != null ? theInfo.GetComponent<GameResultTimeAttackInfo>() : null;
        if (info != null) {
            info.SetData(boardsFinished);
        }
    }

    public void Set(LevelPropertiesMemory levelProperties, int playTimeInMs, int hintsUsed) {
        AddInfo(levelProperties);
        GameResultMemoryInfo info = theInfo != null ? theInfo.GetComponent<GameResultMemoryInfo>() : null;
        if (info != null) {
            info.SetData(playTimeInMs, hintsUsed);
        }
    }

    public void ShowContinue() {
        string infoText = null;

        // Applies only to free content when the selected level is a main-mode level; level ids 9
        // and 13 get a hint key and all other levels get none.
        if (Singleton<Toolbox>.Shared.ContentManager.Active.isFreeContent && Singleton<Toolbox>.Shared.TempData.selectedLevel is LevelPropertiesMain) {
            int levelId = ((LevelPropertiesMain)Singleton<Toolbox>.Shared.TempData.selectedLevel).levelId;
            if (levelId == 9) {
                infoText = "tutorial_higher_diff_available";
            } else if (levelId == 13) {
                infoText = "tutorial_master_diff_available";
            }
        }

        if (infoText != null) {
            // The hint shows below the coin with a pointer and closes itself after 8 s. The
            // continue button appears 2 s after the hint is shown.
            InfoText.ShowBelow(Extensions.Localized(infoText), coinModel.gameObject, true, 8f);
            Singleton<Toolbox>.Shared.DelayedCallScaled(2f, EnableContinueButton);
        } else {
            EnableContinueButton();
        }
    }

    private void EnableContinueButton() {
        continueButton.SetActive(true);
        // The button grows from zero scale over 0.4 s.
        iTween.ScaleFrom(continueButton, new Vector3(0f, 0f), 0.4f);
    }

    //--------------------------------------------------------------------------
    // ANIMATIONS
    //--------------------------------------------------------------------------

    public void ShowResults(UnityEngine.Events.UnityAction swipeButtonCallback) {
        // Takes the first match, so at least one child with this name must exist.
        GameObject swipe = Extensions.FindChildren(transform, "Swipe icon game")[0].gameObject;
        swipe.SetActive(true);
        swipe.GetComponent<Button>().onClick.AddListener(swipeButtonCallback);
        theFSM.SendEvent("Animate");
    }
}
