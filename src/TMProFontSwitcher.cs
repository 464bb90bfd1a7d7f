using TMPro;
using UnityEngine;

// Gives its label the font of the active language: a Latin one, or a CJK one for JP, KR and CN.
public class TMProFontSwitcher : MonoBehaviour
{
	public bool serif;
	public bool bold;

	private void Start()
	{
		Refresh();
	}

	public void Refresh()
	{
		Toolbox toolbox = Singleton<Toolbox>.Shared;
		string language = toolbox.LocaManager.activeLanguageKey;
		TMP_FontAsset font;
		if (language == "JP" || language == "KR" || language == "CN")
		{
			font = serif ? (bold ? toolbox.fontJapaneseSerifBold : toolbox.fontJapaneseSerifNormal) : (bold ? toolbox.fontJapaneseSansBold : toolbox.fontJapaneseSansNormal);
		}
		else
		{
			font = serif ? toolbox.fontArvoBold : (bold ? toolbox.fontOverpassBlack : toolbox.fontOverpassSemiBold);
		}
		GetComponent<TMP_Text>().font = font;
	}
}
