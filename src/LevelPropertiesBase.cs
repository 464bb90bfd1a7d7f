/*
 * Common base for setting up a playable level. Prepare records the start time, clears the board
 * list and copies difficulty and assist mode from TempData; subclasses then fill the boards and
 * call LevelLoaded. LevelLoaded broadcasts the LevelLoaded event no sooner than half a second
 * after Prepare began. The default content check returns false and the default text getters return
 * empty strings.
 */
using System;
using System.Collections.Generic;
using SimpleJSON;
using UnityEngine;
using HutongGames.PlayMaker;

public class LevelPropertiesBase {
    public enum GameType {
        Main,
        TimeAttack,
        Memory
    }

    protected List<Board> theBoardData;
    protected Difficulty theDifficultyLevel;
    protected bool theAssistModeFlag;

    public readonly GameType gameType;

    private DateTime theStartPrepareTime;
    
    public LevelPropertiesBase(GameType gameType) {
        this.gameType = gameType;
    }

    public Difficulty difficulty {
        get { return theDifficultyLevel; }
    }

    public List<Board> boardData {
        get { return theBoardData; }
    }

    public bool assistModeEnabled {
        get { return theAssistModeFlag; }
    }

    public virtual void Prepare() {
        theStartPrepareTime = DateTime.Now;
        theBoardData = new List<Board>();
        theDifficultyLevel = Singleton<Toolbox>.Shared.TempData.selectedDiff;
        theAssistModeFlag = Singleton<Toolbox>.Shared.TempData.assistMode;
    }

    public virtual bool HasContentForDifficulty(Difficulty diff) {
        return false;
    }
    
    public virtual string GetTitle() {
        return string.Empty;
    }

    public virtual string GetSubtitle() {
        return string.Empty;
    }

    public virtual string GetSweetTalk() {
        return string.Empty;
    }

    public void LevelLoaded() {
        // Example: if preparation took 0.2 s, the broadcast is delayed by a further 0.3 s of
        // scaled time; if it took longer than 0.5 s, the delay passed is negative.
        float elapsedSeconds = (float)(DateTime.Now.Subtract(theStartPrepareTime).TotalMilliseconds / 1000f);
        Singleton<Toolbox>.Shared.DelayedCallScaled(.5f - elapsedSeconds, () => {
            PlayMakerFSM.BroadcastEvent("LevelLoaded");
        });
    }
}
