using System.Collections.Generic;
using SimpleJSON;
using UnityEngine;

/// <summary>
/// The contents in order, the free tutorial first, then the premium ones. The active one is the tutorial, or with
/// IS_PREMIUM_ADVENTURE set, the premium content stored under ACTIVE_CONTENT (the first premium one by default).
/// </summary>
public class ContentManager : MonoBehaviour
{
	static readonly string[] ContentNames = { "Tutorial", "Premium1", "Premium2" };

	readonly List<Content> theContents = new List<Content>();
	Content theActive;

	public Content Active
	{
		get { return theActive; }
	}

	public Content Free
	{
		get { return theContents[0]; }
	}

	void Awake()
	{
		foreach (string contentName in ContentNames)
		{
			theContents.Add(new Content(JSON.Parse(Resources.Load<TextAsset>("Content/" + contentName).text)));
		}
		theActive = PlayerPrefs.GetInt(PlayerPrefsKeys.IS_PREMIUM_ADVENTURE, 0) == 1 ? GetPremium() : Free;
	}

	Content GetPremium()
	{
		string activeId = PlayerPrefs.GetString(PlayerPrefsKeys.ACTIVE_CONTENT);
		return theContents.Find(c => !c.isFreeContent && c.id == activeId) ?? theContents.Find(c => !c.isFreeContent);
	}

	public bool HasPreviousContent()
	{
		return GetNeighbour(-1) != null;
	}

	/// <summary>
	/// The content step places after (or before, when negative) the active one, or null.
	/// </summary>
	public Content GetNeighbour(int step)
	{
		int index = theContents.IndexOf(theActive) + step;
		return index >= 0 && index < theContents.Count ? theContents[index] : null;
	}

	public void ActivateMode(ContentMode mode)
	{
		Activate(mode == ContentMode.Tutorial ? Free : GetPremium());
	}

	/// <summary>
	/// Makes the content active and stores the choice; the map, if shown, is rebuilt by reloading the Game scene.
	/// </summary>
	public void Activate(Content content)
	{
		if (content == null || content == theActive) return;
		theActive = content;
		PlayerPrefs.SetInt(PlayerPrefsKeys.IS_PREMIUM_ADVENTURE, content.isFreeContent ? 0 : 1);
		if (!content.isFreeContent) PlayerPrefs.SetString(PlayerPrefsKeys.ACTIVE_CONTENT, content.id);
		Singleton<Toolbox>.Shared.TempData.selectedLevel = null;

		Adventure adventure = FindObjectOfType<Adventure>();
		if (adventure != null)
		{
			adventure.PreExitWorld();
			InfoText.HideAll();
			DoozyUI.SceneLoader.Instance.LoadSceneAsync("Game");
		}
	}
}
