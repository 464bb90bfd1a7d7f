using System;
using System.Linq;
using UnityEngine;
using UnityEngine.Events;

/// <summary>
/// Map screen. Awake builds the world, places the camera, plays any pending focus animation and
/// shows tips. It then clears the one-shot TempData flags.
/// </summary>
public class Adventure : AdventurePath
{
	public Camera targetCamera;
	Swiper theSwiper;

	void Awake()
	{
		name = "Adventure";
		
		Input.multiTouchEnabled = false;
		// theSwiper must be found before LoadWorld, which sets its camera bounds.
		theSwiper = transform.Find("Swiper").GetComponent<Swiper>();

		// load world based on content manager and go to previous or current level
		LoadWorld();

        // in case the last level of the tutorial is won, and we spawn back into the adventure screen, the lastUnlockedLevel might now have to be set to the
        // one of active content
        Singleton<Toolbox>.Shared.TempData.lastUnlockedLevel = Singleton<Toolbox>.Shared.ContentManager.Active.highestLevel;

		// Restores the saved camera only on the first load with no level to focus. Otherwise it
		// centres on the selected level, or the highest level.
		if (Singleton<Toolbox>.Shared.TempData.focusLevel == null && Singleton<Toolbox>.Shared.TempData.firstAdventureLoad == true)
		{
			theSwiper.MoveToPosition(theSwiper.GetSavedCameraPosition());
		}
		else
		{
			LevelPropertiesMain selectedLevelProperties = Singleton<Toolbox>.Shared.TempData.selectedLevel as LevelPropertiesMain;
			// The id indexes theButtonPositions directly, so it must be below its count.
			int adventureTargetIndex = (selectedLevelProperties != null) ? selectedLevelProperties.levelId : Singleton<Toolbox>.Shared.ContentManager.Active.highestLevel;

			theSwiper.MoveToPosition(theButtonPositions[adventureTargetIndex]);
			if (Singleton<Toolbox>.Shared.TempData.finishedCurrentWorld == true)
			{
				Transform navButton = theWorld.GetComponent<World>().NextButton;
				// Capped at maxCamera so the pan to the next-world button stays inside the camera
				// bounds.
				float adjustedCameraTarget = Mathf.Min(navButton.position.x, theWorld.GetComponent<World>().maxCamera);

				theSwiper.DisableButtons();
				theSwiper.OnUIBlocked();
				theSwiper.MoveToPosition(adjustedCameraTarget, true, 0.7f, () => 
				{
					theSwiper.EnableButtons();
					theSwiper.OnUIUnblocked();
					navButton.GetComponent<NavigateWorldButton>().SelectButton();
				});
			}
			
			// animated presentation of a freshly unlocked level
			FocusLevelInfo focusLevelInfo = Singleton<Toolbox>.Shared.TempData.focusLevel;
			if (focusLevelInfo != null)
			{
				//BLOCK UI
				PlayMakerFSM.BroadcastEvent("BlockUI");

				// The sound waits 0.7 s unscaled, matching the camera move. The unlock animation
				// starts at 1.5 s scaled.
				if (focusLevelInfo.type == FocusLevelInfo.Type.Locked)
				{
					Singleton<Toolbox>.Shared.DelayedCallUnscaled(0.7f, () => 
					{
						Singleton<Toolbox>.Shared.Audio.Play("LevelUnlocked");
					});
				}

				LevelButton moveToButton = theButtons[focusLevelInfo.levelId];
				float adjustedCameraTarget = theButtonPositions[focusLevelInfo.levelId];

				theSwiper.DisableButtons();
				theSwiper.OnUIBlocked();
				theSwiper.MoveToPosition(adjustedCameraTarget, true, 0.7f, () => 
				{

				});

				// Both branches must broadcast UnblockUI to balance the BlockUI above. Locked
				// levels stay blocked about 2.5 s, others 1.5 s.
				Singleton<Toolbox>.Shared.DelayedCallScaled(1.5f, () => 
				{
					if (focusLevelInfo.type == FocusLevelInfo.Type.Locked)
					{
						moveToButton.UnlockAnimated();
						Singleton<Toolbox>.Shared.DelayedCallScaled(1.0f, () => 
						{
							theSwiper.EnableButtons();
							theSwiper.OnUIUnblocked();
							moveToButton.SelectButton(false);
							//UNBLOCK UI
							PlayMakerFSM.BroadcastEvent("UnblockUI");
						});                        
					}
					else
                    {
                        theSwiper.EnableButtons();
                        theSwiper.OnUIUnblocked();
						moveToButton.SelectButton(false);
						//UNBLOCK UI
						PlayMakerFSM.BroadcastEvent("UnblockUI");
					}
				});
			}
		}

		//check if info messages should be shown
		ShowInfoMessageIfApplicable();

		// try to refund player a ticket for a failed ad play
		Singleton<Toolbox>.Shared.DelayedCallUnscaled(0.7f, Singleton<Toolbox>.Shared.User.RefundFreeTicket);
		// These flags are cleared after use so the next visit does not replay the animations.
		Singleton<Toolbox>.Shared.TempData.firstAdventureLoad = false;
		Singleton<Toolbox>.Shared.TempData.finishedCurrentWorld = false;
		Singleton<Toolbox>.Shared.TempData.focusLevel = null;

		Singleton<Toolbox>.Shared.Analytics.TrackAdventureScreen();
	}

	void LoadWorld()
	{
		Content activeContent = Singleton<Toolbox>.Shared.ContentManager.Active;
		if (activeContent != null)
		{
			// build world: background, paths, buttons
			theWorld = Instantiate(activeContent.GetWorldResource(), Vector3.zero, Quaternion.identity, transform);
			theSwiper.SetCameraBounds(theWorld.GetComponent<World>().minCamera, theWorld.GetComponent<World>().maxCamera);

			// destroy navigate to previous world button if there isn't any
			if (Singleton<Toolbox>.Shared.ContentManager.HasPreviousContent() == false)
			{
				Transform previousButton = theWorld.GetComponent<World>().PreviousButton;
				if (previousButton != null)
				{
					previousButton.gameObject.SetActive(false);
				}
			}

			GetButtons();
			// Buttons are numbered 0..Count-1 in the order GetButtons produced.
			int nextNumber = 0;
			for (int i = 0; i < theButtons.Count; i++)
            {
				LevelButton levelButton = theButtons[i];
				levelButton.SetData(nextNumber++);
			}

			// build paths between buttons
			BuildPathLine();
			
			// load assets for ambient sounds used inside this world (i.e. sounds played inside a world (timed random) or as background sound)
			int worldAmbientId = activeContent.GetWorldAmbientSoundId();
			// Ambient starts only from the load callback, never before the sounds exist.
			Singleton<Toolbox>.Shared.Audio.LoadAmbientSounds(worldAmbientId, () =>
			{
				Singleton<Toolbox>.Shared.Audio.StartAmbient(worldAmbientId); // only start background sound once it's loaded properly
			});
		}
		else
		{
			Debug.LogError("[Adventure] No active content found!");
		}
	}

	void ShowInfoMessageIfApplicable()
    {
		// Tips are skipped when the subscription has expired or the swiper reports it is
		// animating.
		if (Singleton<Toolbox>.Shared.User.DidSubscriptionExpire() == false && theSwiper.isAnimating == false)
        {
			Content freeContent = Singleton<Toolbox>.Shared.ContentManager.Free;
			Content activeContent = Singleton<Toolbox>.Shared.ContentManager.Active;
			if (activeContent.isFreeContent == true)
			{
				//tutorial 'welcome to pluszle'
				if(PlayerPrefs.GetInt("INFO_SEEN_WELCOME", 0) == 0)
                {
					GameObject tutorialInfoPointer = GameObject.Find("Trial Info Pointer");
					if (tutorialInfoPointer != null)
					{
						InfoText.ShowAbove("tutorial_welcome".Localized(), tutorialInfoPointer, false, 0.0f, 0.4f);
						// The flag is set only when the pointer was found, so a missing pointer
						// means the tip is tried again next visit.
						PlayerPrefs.SetInt("INFO_SEEN_WELCOME", 1);
					}
				}
			}
			else if (Singleton<Toolbox>.Shared.User.behavior.HasEnteredPremiumContentBefore == false)
			{
				//tickets before entering the premium content for the first time
				Singleton<Toolbox>.Shared.User.behavior.OnEnteredPremiumContent();
				// This branch runs only on the first entry into non-free content.
				if(Singleton<Toolbox>.Shared.User.hasContentSubscription == false)
				{
					Singleton<Toolbox>.Shared.User.AddPlayTicket(Settings.ExtraFreePlayTickets, withGUIUpdate: false); //user cannot purchase anything yet
					ShopReward.ShowShopReward(PurchaseManager.ProductId.pluszle_ticket_pack_1, // shown with the ticket pack's icon
					                          "popup_shop_tickets_item".Localized(Settings.ExtraFreePlayTickets.ToString()),
					                          text: null, amount: Settings.ExtraFreePlayTickets, callback: () => {
					                          	PlayMakerFSM.BroadcastEvent("PlayTicketsUpdate");
					                          	PlayMakerFSM.BroadcastEvent("PlayTicketsAdded");
					                          	GameObject pointTarget = GameObject.Find("AdventureScreen").transform.FindChildren("TicketsButton")[0].Find("Info Point").gameObject;
					                          	InfoText.ShowBelow("tip_received_extra_tickets".Localized(), pointTarget, true, 0f, 0.3f);
					                          });
				}
			}
            else
            {
				bool showTutorialExitMessage = Singleton<Toolbox>.Shared.User.hasContentSubscription == false && freeContent.hasFinishedLastLevel == false && PlayerPrefs.GetInt("INFO_SEEN_BACK_TO_TUTORIAL", 0) == 0;
				// Set unconditionally, so this message gets one chance even when its other
				// conditions are false.
				PlayerPrefs.SetInt("INFO_SEEN_BACK_TO_TUTORIAL", 1);
				if (showTutorialExitMessage == true)
                {
					//Buy now banner
					GameObject pointTarget = GameObject.Find("AdventureScreen").transform.FindChildren("Settings")[0].gameObject; // shows above the settings cogwheel (in case cogwheel icon is located next to the ticket display)
					if (pointTarget != null)
					{
						InfoText.ShowBelow("tip_back_to_tutorial".Localized(), pointTarget, true, 10.0f, 0.4f);
					}
				}
				else if(PlayerPrefs.GetInt("INFO_SEEN_DAILY_GAME_BUTTON", 0) == 0)
                {
					//first daily game button explanation
					GameObject pointTarget = GameObject.Find("DailyGame");
					if (pointTarget != null)
					{
						InfoText.ShowAbove("tutorial_daily_game_button".Localized(), pointTarget, true, 10.0f, 0.4f);
						// As with the welcome tip, the flag is only set once the tip is actually
						// shown.
						PlayerPrefs.SetInt("INFO_SEEN_DAILY_GAME_BUTTON", 1);
					}
				}
				else
                {
					// The review prompt is reached only after the daily-game tip has been seen.
					Singleton<Toolbox>.Shared.AskForUserReview();
				}
			}
		}
    }

	public void PreExitWorld()
	{
		Singleton<Toolbox>.Shared.Audio.StopAmbient();
	}

	public void CenterLevel(int levelId)
    {
		// Out-of-range ids are clamped, e.g. 12 with 10 positions gives 9 and -3 gives 0.
		int adjustedLevelId = Mathf.Clamp(levelId, 0, theButtonPositions.Count - 1);
		theSwiper.MoveToPosition(theButtonPositions[adjustedLevelId]);
    }

	/// <summary>
    /// Play next level regardless of difficulty available to player (dirty inline shortcut)
    /// </summary>
	public void GoToNextPlayableLevel()
    {
		//search through difficulties (skip 'One')
        foreach (Difficulty searchedDifficulty in Enum.GetValues(typeof(Difficulty)))
        {
			// Difficulties are searched in enum order, skipping One. The first one with an
			// unfinished level wins.
			if(searchedDifficulty != Difficulty.One)
            {
				int selectedIndex = FindNextPlayableLevel(searchedDifficulty);
				if(selectedIndex >= 0)
                {
					Singleton<Toolbox>.Shared.TempData.selectedDiff = searchedDifficulty;
					float adjustedCameraTarget = theButtonPositions[selectedIndex];
					theSwiper.DisableButtons();
					theSwiper.OnUIBlocked();
					theSwiper.MoveToPosition(adjustedCameraTarget, true, 0.0f, () =>
					{

					});
					Singleton<Toolbox>.Shared.DelayedCallScaled(1.5f, () =>
					{
						theSwiper.EnableButtons();
						theSwiper.OnUIUnblocked();
						theButtons[selectedIndex].SelectButton(false);
					});
					// stop searching
					break;
				}
            }
        }
    }

	/// <summary>
	/// Returns the button index, or -1 if every level is finished. The index is also used into
	/// theButtonPositions, so the two lists must stay aligned.
	/// </summary>
	int FindNextPlayableLevel(Difficulty difficulty)
    {
		for(int i = 0; i < theButtons.Count; i++)
        {
			LevelPropertiesMain levelProperties = theButtons[i].levelProperties;
			LevelRecord record = Singleton<Toolbox>.Shared.ContentManager.Active.GetLevelRecordInfo(levelProperties.levelId);
			LevelRecord.DifficultyRecord overallRecord = record.GetBestRecord();
			//if difficulty is demo check if level has been finished at all, otherwise check if level has content for this difficulty and has not been finished with it yet
			if ((difficulty == Difficulty.Demo) ? overallRecord.isFinished == false : (levelProperties.HasContentForDifficulty(difficulty) && record.GetDifficultyRecord(difficulty).isFinished == false))
            {
				return i;
            }
        }
		return -1;
	}

	public Color GetUIColor()
    {
		return theWorld.GetComponent<World>().uiColor;
    }
}
