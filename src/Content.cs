using System.Collections.Generic;
using SimpleJSON;
using UnityEngine;

/// <summary>
/// A content (world) read from Resources/Content/<name>.json:
/// {"id", "title" (loca key), "year", "free", "world" (layout resource), "ambient", "levels": [{"<difficulty>": {"b": [boards]}}]}.
/// </summary>
public class Content
{
	public readonly string id;
	public readonly string title;
	public readonly int year;
	public readonly bool isFreeContent;

	readonly string theWorldResource;
	readonly int theAmbientSoundId;
	readonly List<Dictionary<Difficulty, JSONNode>> theLevels = new List<Dictionary<Difficulty, JSONNode>>();

	public Content(JSONNode data)
	{
		id = data["id"].Value;
		title = data["title"].Value;
		year = data["year"].AsInt;
		isFreeContent = data["free"].AsBool;
		theWorldResource = data["world"].Value;
		theAmbientSoundId = data["ambient"].AsInt;
		foreach (JSONNode level in data["levels"].Children)
		{
			var boards = new Dictionary<Difficulty, JSONNode>();
			for (int i = 0; i <= (int)Difficulty.Six; i++)
			{
				if (!level[i.ToString()].IsNull) boards[(Difficulty)i] = level[i.ToString()];
			}
			theLevels.Add(boards);
		}
	}

	/// <summary>
	/// The id of the highest unlocked level; level 0 is always open.
	/// </summary>
	public int highestLevel
	{
		get { return PlayerPrefs.GetInt(PlayerPrefsKeys.GetContentProgressKey(id), 0); }
	}

	public bool hasFinishedLastLevel
	{
		get { return GetLevelRecordInfo(theLevels.Count - 1).GetBestRecord().isFinished; }
	}

	public LevelPropertiesMain GetLevelProperties(int levelId)
	{
		return levelId >= 0 && levelId < theLevels.Count ? new LevelPropertiesMain(id, levelId, theLevels[levelId]) : null;
	}

	public LevelRecord GetLevelRecordInfo(int levelId)
	{
		return new LevelRecord(Util.StringToJSON(PlayerPrefs.GetString(PlayerPrefsKeys.GetLevelResultKey(id, levelId))));
	}

	/// <summary>
	/// Keeps the difficulty's best record. A finish of the highest unlocked level unlocks the next one and asks the
	/// map to focus it; the first finish of the last level asks the map to go on to the next world.
	/// </summary>
	public void SetLevelRecord(int levelId, Difficulty difficulty, bool assistModeUsed, int playTimeInMs, int hintsUsed, int sumActiveUsed, int sumTotalsUsed, int movesMade, int cellExcludesUsed, int lineExcludesUsed)
	{
		LevelRecord record = GetLevelRecordInfo(levelId);
		bool firstFinish = !record.GetBestRecord().isFinished;
		if (record.SetRecord(new LevelRecord.DifficultyRecord(difficulty, true, assistModeUsed, playTimeInMs)))
		{
			PlayerPrefs.SetString(PlayerPrefsKeys.GetLevelResultKey(id, levelId), Util.JSONToString(record.ToJSON()));
		}

		if (levelId == highestLevel)
		{
			TempData tempData = Singleton<Toolbox>.Shared.TempData;
			if (levelId + 1 < theLevels.Count)
			{
				PlayerPrefs.SetInt(PlayerPrefsKeys.GetContentProgressKey(id), levelId + 1);
				tempData.focusLevel = new FocusLevelInfo(levelId + 1, FocusLevelInfo.Type.Locked);
			}
			else if (firstFinish)
			{
				tempData.finishedCurrentWorld = true;
			}
		}
	}

	public GameObject GetWorldResource()
	{
		return Resources.Load<GameObject>(theWorldResource);
	}

	public int GetWorldAmbientSoundId()
	{
		return theAmbientSoundId;
	}
}
