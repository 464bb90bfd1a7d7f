/*
 * Drives the level-start popup. Start reads the selected level from shared temp data, finds its
 * highest playable difficulty and sets up one difficulty coin per difficulty. It then picks an
 * initial difficulty and assist mode and calls ShowDetails, which shows either the record time or
 * a new-level marker, plus the play-button cost. Later changes arrive from the DifficultySelection
 * component through SelectionDidChange, which refreshes the same details. CheckPlay decides
 * whether starting may go ahead or a hint is shown instead, and Play writes the final choice back
 * to temp data, where the next Start reads it.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using DG.Tweening;
using DoozyUI;

public class LevelSelect : MonoBehaviour
{
    public TextMeshProUGUI titleLabel;
    public TextMeshProUGUI scoreInfoLabel;
    public TextMeshProUGUI newLevelLabel;
    public TextMeshProUGUI scoreLabel;
    public Transform recordContainer;
    
    public Transform detailsContainer;
    public Transform detailsCoinContainer;
    
    public Transform tutorialContainer;
    
    public Transform difficultySection;
    public Transform selection;
    public TextMeshProUGUI difficultyDescription;
    
    public TextMeshProUGUI playButtonLabel;
    
    public Transform recordAnimator;
    public Transform newPluszleAnimator;
    
    /// <summary>
    /// Wraps an Animator driven by "Show" and "Hide" triggers and fires a trigger only when
    /// visibility actually changes; the opposite trigger is reset first so a still-pending one
    /// cannot play afterwards. Because the flag starts false, a first SetVisible(false) sends no
    /// trigger at all.
    /// </summary>
    class InfoAnimator
    {
        public InfoAnimator(Transform animator)
        {
            theAnimator = animator;
            theVisibleFlag = false;
        }
        
        public void SetVisible(bool flag)
        {
            if (flag != theVisibleFlag)
            {
                theVisibleFlag = flag;
                theAnimator.GetComponent<Animator>().ResetTrigger(flag ? "Hide" : "Show");
                theAnimator.GetComponent<Animator>().SetTrigger(flag ? "Show" : "Hide");
            }
        }
        
        readonly Transform theAnimator;
        bool theVisibleFlag;
    }
    
    
    // Free tutorial stuff
    public Transform tutorialAnchor;
    /// <summary>
    /// True on free content only while both the best finished difficulty and the current selection
    /// are below Two.
    /// </summary>
    bool shouldShowTutorialDifficulty
    {
        get { return Singleton<Toolbox>.Shared.ContentManager.Active.isFreeContent && (theBestRecord.difficulty < Difficulty.Two && theSelectedDifficulty < Difficulty.Two); }
    }
    
    public Transform tutorialAssistAnchor;
    /// <summary>
    /// True on free content when the best record was finished with assist mode and assist mode is
    /// still switched on for this attempt.
    /// </summary>
    bool shouldShowTutorialExpertMode
    {
        get { return Singleton<Toolbox>.Shared.ContentManager.Active.isFreeContent && theBestRecord.assistModeUsed && theAssistModeEnabled; }
    }
    
    
    /// <summary>
    /// Fetched once in Start; theBestRecord is not refreshed when the selection changes.
    /// </summary>
    LevelRecord theLevelRecordInfo;
    LevelRecord.DifficultyRecord theBestRecord;
    Difficulty theSelectedDifficulty;
    bool theAssistModeEnabled;
    InfoAnimator theRecordAnimator;
    InfoAnimator theNewPluszleAnimator;
    
    /// <summary>
    /// Ticket price of the selected difficulty, so it follows every selection change; shown on the
    /// play button and compared with the user's tickets in CheckPlay.
    /// </summary>
    public int costForCurrentSelection {
        get { return Settings.PlayTicketsForDifficulty(theSelectedDifficulty); }
    }
    
    void Awake()
    {
    
    }
    
    void Start()
    {
        InfoText.HideAll();
    
        var content = Singleton<Toolbox>.Shared.ContentManager.Active; 
        theRecordAnimator = new InfoAnimator(recordAnimator);
        theNewPluszleAnimator = new InfoAnimator(newPluszleAnimator);
        
        LevelPropertiesMain levelProperties = Singleton<Toolbox>.Shared.TempData.selectedLevel as LevelPropertiesMain;
        Difficulty highestDifficulty = GetHighestDifficulty(levelProperties);
        
        theLevelRecordInfo = content.GetLevelRecordInfo(levelProperties.levelId);
        theBestRecord = theLevelRecordInfo.GetBestRecord();
        
        // Level ids are zero-based while the title is one-based: levelId 5 is titled as level 6.
        titleLabel.SetText("popup_level_start_title".Localized((levelProperties.levelId + 1).ToString()));
        
        detailsContainer.gameObject.SetActive(true);
        
        // With a single playable difficulty there is nothing to choose, so the marker is hidden
        // and each coin's button is disabled below.
        selection.gameObject.SetActive((int)highestDifficulty > 1);
        for (int i = 1; i <= (int)highestDifficulty; i++)
        {
            // Coins are found by child name, so the container needs children named "1" to "6"
            // matching the integer values of Difficulty.
            Transform item = detailsCoinContainer.Find(i.ToString());
            DetailCoin coin = item.transform.Find("button").GetComponent<DetailCoin>();
            LevelRecord.DifficultyRecord difficultyRecord = theLevelRecordInfo.GetDifficultyRecord((Difficulty)i);

            // Visuals
            if (!difficultyRecord.isFinished)
            {
                // New level
                coin.SetDifficulty(i, false, CoinType.GoldNormal);
            }
            else
            {
                // Existing level
                coin.SetDifficulty(i, true, (difficultyRecord.assistModeUsed) ? CoinType.GoldPlusOutline : CoinType.GoldOutline);
            }
         
            // Callbacks   
            coin.OnClickCallback = OnDetailCoinClick;
            coin.GetComponent<UIButton>().enabled = (int)highestDifficulty > 1;
        }
        // Hides coins above the highest playable difficulty; for example a highest difficulty of
        // Three hides "4", "5" and "6".
        for (int i = (int)highestDifficulty + 1; i <= (int)Difficulty.Six; i++) 
        {
            detailsCoinContainer.Find(i.ToString()).gameObject.SetActive(false);
        }
        
        scoreInfoLabel.SetText("popup_level_start_highscore".Localized());
        // Shows the overall best time first; ShowDetails replaces it with the selected
        // difficulty's time when that one is finished.
        SetScore(theBestRecord.playTimeInMs);

        // On free content the first five levels (ids 0 to 4) are fixed to difficulty One with
        // assist on and show tutorial text instead of the difficulty section; no
        // DifficultySelection callback is attached here, so the choice cannot change.
        if (content.isFreeContent && levelProperties.levelId < 5)
        {
            theSelectedDifficulty = Difficulty.One;
            theAssistModeEnabled = true;
            
            tutorialContainer.gameObject.SetTMPComponentText("popup_level_start_tutorial".Localized());
            tutorialContainer.gameObject.SetActive(true);
            difficultySection.gameObject.SetActive(false);
        }
        else
        {
            // Opens at the higher of the last played difficulty and the best finished one; for
            // example a last choice of Two and a best record of Four opens at Four.
            int unlockedDifficultyLevel = Mathf.Max((int)Singleton<Toolbox>.Shared.TempData.selectedDiff, (int)theBestRecord.difficulty);
            theSelectedDifficulty = IntToDifficulty(unlockedDifficultyLevel);
            theAssistModeEnabled = Singleton<Toolbox>.Shared.TempData.assistMode;
    
            tutorialContainer.gameObject.SetActive(false);
            
            difficultyDescription.SetText("popup_level_start_difficulty".Localized());
            difficultySection.gameObject.SetActive(true);
            difficultySection.GetComponent<DifficultySelection>().SelectionDidChange = SelectionDidChange;
            difficultySection.GetComponent<DifficultySelection>().Init(theSelectedDifficulty, theAssistModeEnabled, Difficulty.One, highestDifficulty);
        }
        
        // ShowDetails needs the selection fields set above; CheckTutorialFlow then shows any hint
        // with its default 0.4 second delay.
        ShowDetails();
        CheckTutorialFlow();
    }
    
    void OnDetailCoinClick(int difficulty)
    {
        // We need to reset the difficulty in the IntSlider and therefore have to pass it to the DifficultySelection
        difficultySection.GetComponent<DifficultySelection>().SetDifficulty(difficulty);
    }
    
    /// <summary>
    /// Returns false to keep the level from starting. At level ids 5 and 9 the matching tutorial
    /// hint is shown again without delay; otherwise a free-ticket tip appears when paid content is
    /// active, a free ticket is waiting and the user holds fewer tickets than the current cost, for
    /// example 1 ticket against a cost of 3.
    /// </summary>
    public bool CheckPlay()
    {
        LevelPropertiesMain levelProperties = Singleton<Toolbox>.Shared.TempData.selectedLevel as LevelPropertiesMain;
        switch (levelProperties.levelId)
        {
            case 5: // Level: 6
            if (shouldShowTutorialDifficulty)
            {
                ShowTutorialDifficulty(0.0f);
                return false;
            }
            break;
            
            case 9: // Level 10
            if (shouldShowTutorialExpertMode)
            {
                ShowTutorialExpertMode(0.0f);
                return false;
            }
            break;
        }
        
        // Free ticket reminder
        if (PlayerPrefs.GetInt("INFO_SEEN_FREE_TICKET_TIMER", 0) == 0 &&
            Singleton<Toolbox>.Shared.ContentManager.Active != null && 
            !Singleton<Toolbox>.Shared.ContentManager.Active.isFreeContent && 
            Singleton<Toolbox>.Shared.User.hasFreeTicketWaiting &&
            Singleton<Toolbox>.Shared.User.playTickets < costForCurrentSelection )
        {
            // Show info at the tickets button
            var tickets = GameObject.Find("AdventureScreen").transform.FindChildren("TicketsButton")[0];
            GameObject infoPoint = tickets.Find("Info Point").gameObject;
            
            InfoText.ShowBelow("tip_free_ticket_timer".Localized(), infoPoint, true, 0.0f, 0.3f);
            // This PlayerPrefs flag limits the tip to the first time its conditions are met.
            PlayerPrefs.SetInt("INFO_SEEN_FREE_TICKET_TIMER", 1);
            // Return, we dont want to show the ticket_reminder too
            return false;
        }
            
        return true;
    }
    
    /// <summary>
    /// Temp data is read back by Start, so the popup reopens with this difficulty and assist mode
    /// preselected.
    /// </summary>
    public void Play()
    {
        Singleton<Toolbox>.Shared.TempData.selectedDiff = theSelectedDifficulty;
        Singleton<Toolbox>.Shared.TempData.assistMode = theAssistModeEnabled;
    }
    
    /// <summary>
    /// Widens the record container to end where the score text ends: its width becomes the label's
    /// x offset plus the text's preferred width, e.g. 40 + 120 = 160, while its height is kept.
    /// </summary>
    void SetScore(string label)
    {
        scoreLabel.SetText(label);
        RectTransform sl = scoreLabel.GetComponent<RectTransform>();
        RectTransform rc = recordContainer.GetComponent<RectTransform>();
        rc.sizeDelta = new Vector2(sl.anchoredPosition.x + scoreLabel.preferredWidth, rc.sizeDelta.y);
    }
    
    void SetScore(int timeInMs)
    {
        SetScore(Util.GetFormattedTimeShort(timeInMs));
    }
    
    void SelectionDidChange(Difficulty difficulty, bool assistMode)
    {
        theSelectedDifficulty = difficulty;
        theAssistModeEnabled = assistMode;
        ShowDetails();
    }
    
    /// <summary>
    /// The record time is shown only when the level's best record is finished and the selected
    /// difficulty itself is finished; otherwise the new-level marker appears. Subscribers and free
    /// content get a plain play label, everyone else sees the ticket cost.
    /// </summary>
    void ShowDetails()
    {
        if (theBestRecord.isFinished)
        {
            LevelRecord.DifficultyRecord difficultyRecord = theLevelRecordInfo.GetDifficultyRecord(theSelectedDifficulty);
            if (difficultyRecord.isFinished)
            {
                SetScore(difficultyRecord.playTimeInMs);
                theRecordAnimator.SetVisible(true);
                theNewPluszleAnimator.SetVisible(false);
            }
            else
            {
                theRecordAnimator.SetVisible(false);
                theNewPluszleAnimator.SetVisible(true);
            }
        }
        else
        {
            theRecordAnimator.SetVisible(false);
            theNewPluszleAnimator.SetVisible(true);
        }
        
        if (Singleton<Toolbox>.Shared.User.hasContentSubscription || Singleton<Toolbox>.Shared.ContentManager.Active.isFreeContent)
        {
            playButtonLabel.SetText("button_play_level".Localized());
        }
        else
        {
            playButtonLabel.SetText("button_play_level_ticket".Localized(costForCurrentSelection.ToString()));
        }
    }
    
    /// <summary>
    /// Runs every frame so the marker takes the x position of the selected difficulty's coin while
    /// keeping its own y and z.
    /// </summary>
    void Update()
    {
        // Positioning selection here ...
        
        if (selection.gameObject.activeSelf)
        {
            Vector3 t = detailsCoinContainer.Find(((int)theSelectedDifficulty).ToString()).position;
            selection.position = new Vector3(t.x, selection.position.y, selection.position.z);
        }
    }
    
    /// <summary>
    /// Scans every Difficulty value and keeps the largest one with content; if none has content the
    /// result stays One.
    /// </summary>
    Difficulty GetHighestDifficulty(LevelPropertiesMain levelProperties)
    {
        Difficulty highestDifficulty = Difficulty.One;
        foreach (Difficulty difficulty in System.Enum.GetValues(typeof(Difficulty)))
        {
            if (levelProperties.HasContentForDifficulty(difficulty))
            {
                if ((int)difficulty > (int)highestDifficulty)
                {
                    highestDifficulty = difficulty;
                }
            }
        }
        return highestDifficulty;
    }
    
    /// <summary>
    /// Plain cast with no range check.
    /// </summary>
    Difficulty IntToDifficulty(int i)
    {
        return (Difficulty)i;
    }
    
    /// <summary>
    /// Acts only on free content, and only for level ids 5 and 9.
    /// </summary>
    void CheckTutorialFlow()
    {
        if (!Singleton<Toolbox>.Shared.ContentManager.Active.isFreeContent)
            return;
        
        LevelPropertiesMain levelProperties = Singleton<Toolbox>.Shared.TempData.selectedLevel as LevelPropertiesMain;
        switch (levelProperties.levelId)
        {
            case 5: // Level: 6
            if (shouldShowTutorialDifficulty)
            {
                ShowTutorialDifficulty();
            }
            break;
            
            case 9: // Level 10
            if (shouldShowTutorialExpertMode)
            {
                ShowTutorialExpertMode();
            }
            break;
        }
    }
    
    /// <summary>
    /// The 0.4 second default applies when the popup opens; CheckPlay passes 0 so the hint
    /// reappears at once.
    /// </summary>
    void ShowTutorialDifficulty(float delay = 0.4f)
    {
        InfoText.ShowAbove("tutorial_change_difficulty".Localized(), tutorialAnchor.gameObject, true, 0.0f, delay);
    }

    void ShowTutorialExpertMode(float delay = 0.4f)
    {
        InfoText.ShowAbove("tutorial_try_pro_mode".Localized(), tutorialAssistAnchor.gameObject, true, 0.0f, delay);
    }
}
