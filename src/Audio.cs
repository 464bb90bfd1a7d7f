/*
 * Plays sound effects and a looping ambient track, each through its own AudioSource, and keeps the
 * on/off setting in PlayerPrefs.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class Audio : MonoBehaviour
{
	private static readonly string[] Sounds = {
		"ButtonClick", "CellClick1", "CellClick2", "CellClick3", "FinishLevel", "HintOff", "HintOn", "LevelUnlocked",
		"NoTickets", "Solve", "ToggleOff", "ToggleOn", "TutorialBoxEnter", "TutorialBoxExit"
	};

	private Dictionary<string, AudioClip> theClips = new Dictionary<string, AudioClip>();
	private AudioSource theEffects;
	private AudioSource theAmbient;

	// Read from the prefs: AdManager asks before Setup runs.
	public bool IsEnabled
	{
		// Defaults to 1, so sound is on until the player turns it off.
		get { return PlayerPrefs.GetInt(PlayerPrefsKeys.SETTING_AUDIO_ENABLED, 1) == 1; }
	}

	public void Setup()
	{
		// Setup must run before SetEnabled, Play or the ambient methods, because the sources are
		// created here.
		theEffects = gameObject.AddComponent<AudioSource>();
		theAmbient = gameObject.AddComponent<AudioSource>();
		theAmbient.loop = true;
		SetEnabled(IsEnabled);
	}

	public void SetEnabled(bool enabled)
	{
		PlayerPrefs.SetInt(PlayerPrefsKeys.SETTING_AUDIO_ENABLED, enabled ? 1 : 0);
		theEffects.mute = !enabled;
		theAmbient.mute = !enabled;
		Singleton<Toolbox>.Shared.AdManager.AdjustVolumeToGameSetting();
	}

	// reload: load again the clips already loaded
	public void LoadSounds(bool reload, Action onLoaded)
	{
		foreach (string sound in Sounds)
		{
			// Without reload, only clips missing from the dictionary are loaded.
			if (reload || !theClips.ContainsKey(sound))
			{
				theClips[sound] = Resources.Load<AudioClip>("Sounds/" + sound);
			}
		}
		onLoaded();
	}

	public void Play(string soundName)
	{
		AudioClip clip;
		if (theClips.TryGetValue(soundName, out clip) && clip != null)
		{
			theEffects.PlayOneShot(clip);
		}
		else
		{
			// A clip that failed to load is stored as null and ends up here rather than throwing.
			Debug.LogWarning("[Audio] sound not loaded: " + soundName);
		}
	}

	public void PlayRandom(string[] soundNames)
	{
		Play(soundNames[UnityEngine.Random.Range(0, soundNames.Length)]);
	}

	public void LoadAmbientSounds(int ambientId, Action onLoaded)
	{
		// The ambient clip is only replaced when it is a different one, stopping the old one
		// first.
		if (theAmbient.clip == null || theAmbient.clip.name != "Ambient" + ambientId)
		{
			StopAmbient();
			theAmbient.clip = Resources.Load<AudioClip>("Sounds/Ambient" + ambientId);
		}
		onLoaded();
	}

	public void StartAmbient(int ambientId)
	{
		// Plays only when the loaded clip matches this id and is not already playing, so
		// LoadAmbientSounds has to run first.
		if (theAmbient.clip != null && theAmbient.clip.name == "Ambient" + ambientId && !theAmbient.isPlaying)
		{
			theAmbient.Play();
		}
	}

	public void StopAmbient()
	{
		theAmbient.Stop();
	}
}
