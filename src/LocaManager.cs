using System.Reflection;
using SimpleJSON;
using UnityEngine;

// Strings per language from Resources/Loca/<key>.json; the key is "EN", "DE"... as the LanguageSelect buttons are named.
public class LocaManager
{
	private const string DefaultLanguage = "EN";

	private string theActiveKey;
	private JSONNode theStrings;
	private JSONNode theDefaultStrings;

	public LocaManager()
	{
		theDefaultStrings = Load(DefaultLanguage);
		SetLanguage(PlayerPrefs.GetString(PlayerPrefsKeys.SETTING_ACTIVE_LANG, DefaultLanguage));
	}

	public string activeLanguageKey
	{
		get { return theActiveKey; }
	}

	// Toolbox's flag<key> field, e.g. flagDE.
	public Sprite activeLanguageFlag
	{
		get
		{
			FieldInfo flag = typeof(Toolbox).GetField("flag" + theActiveKey);
			return flag != null ? flag.GetValue(Singleton<Toolbox>.Shared) as Sprite : null;
		}
	}

	// A language without strings of its own shows the English ones.
	public void SetLanguage(string languageKey)
	{
		theActiveKey = languageKey;
		theStrings = Load(languageKey);
		PlayerPrefs.SetString(PlayerPrefsKeys.SETTING_ACTIVE_LANG, languageKey);
	}

	// Fills {0}, {1}... from args. A key missing in the language and in English shows the key itself.
	public string Get(string key, string[] args)
	{
		JSONNode text = theStrings[key];
		if (text.IsNull)
		{
			text = theDefaultStrings[key];
		}
		string output = text.IsNull ? key : text.Value;
		if (args != null)
		{
			for (int i = 0; i < args.Length; ++i)
			{
				output = output.Replace("{" + i + "}", args[i]);
			}
		}
		return output;
	}

	private static JSONNode Load(string languageKey)
	{
		TextAsset file = Resources.Load<TextAsset>("Loca/" + languageKey);
		return file != null ? Util.StringToJSON(file.text) : new JSONNull();
	}
}
