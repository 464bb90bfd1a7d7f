using SimpleJSON;

/// <summary>
/// A level's records, one per difficulty, stored as {"<difficulty>": {"t": timeInMs, "a": assistModeUsed}}.
/// </summary>
public class LevelRecord
{
	public class DifficultyRecord
	{
		public readonly Difficulty difficulty;
		public readonly bool isFinished;
		public readonly bool assistModeUsed;
		public readonly int playTimeInMs;

		// An unfinished record counts as played with assist, so the tutorial's pro-mode tip waits for a finish without it.
		public DifficultyRecord(Difficulty difficulty, bool isFinished = false, bool assistModeUsed = true, int playTimeInMs = 0)
		{
			this.difficulty = difficulty;
			this.isFinished = isFinished;
			this.assistModeUsed = assistModeUsed;
			this.playTimeInMs = playTimeInMs;
		}

		// A finish without assist beats one with it, then the shorter time wins.
		public bool IsBetterThan(DifficultyRecord other)
		{
			if (isFinished != other.isFinished) return isFinished;
			if (assistModeUsed != other.assistModeUsed) return !assistModeUsed;
			return playTimeInMs < other.playTimeInMs;
		}
	}

	// indexed by (int)Difficulty, Demo = 0 .. Six = 6
	readonly DifficultyRecord[] theRecords = new DifficultyRecord[7];

	public LevelRecord(JSONNode data)
	{
		for (int i = 0; i < theRecords.Length; i++)
		{
			JSONNode r = data[i.ToString()];
			theRecords[i] = r.IsNull ? new DifficultyRecord((Difficulty)i) : new DifficultyRecord((Difficulty)i, true, r["a"].AsBool, r["t"].AsInt);
		}
	}

	public DifficultyRecord GetDifficultyRecord(Difficulty difficulty)
	{
		return theRecords[(int)difficulty];
	}

	/// <summary>
	/// The finished record of the highest difficulty, else the unfinished Demo record.
	/// </summary>
	public DifficultyRecord GetBestRecord()
	{
		for (int i = theRecords.Length - 1; i > 0; i--)
		{
			if (theRecords[i].isFinished) return theRecords[i];
		}
		return theRecords[0];
	}

	/// <summary>
	/// Keeps the record if it beats the difficulty's stored one; true when kept.
	/// </summary>
	public bool SetRecord(DifficultyRecord record)
	{
		if (!record.IsBetterThan(theRecords[(int)record.difficulty])) return false;
		theRecords[(int)record.difficulty] = record;
		return true;
	}

	public JSONNode ToJSON()
	{
		JSONObject output = new JSONObject();
		foreach (DifficultyRecord r in theRecords)
		{
			if (!r.isFinished) continue;
			JSONObject item = new JSONObject();
			item.Add("t", new JSONNumber(r.playTimeInMs));
			item.Add("a", new JSONBool(r.assistModeUsed));
			output.Add(((int)r.difficulty).ToString(), item);
		}
		return output;
	}
}
