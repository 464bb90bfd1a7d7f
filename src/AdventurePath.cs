using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The map's world: its level buttons in layout order, the camera x of each, and the path line between them.
/// </summary>
public class AdventurePath : MonoBehaviour
{
	protected GameObject theWorld;
	protected readonly List<LevelButton> theButtons = new List<LevelButton>();
	protected readonly List<float> theButtonPositions = new List<float>();

	// The path's corners in world space: each button leaves along its out direction and is reached along its in direction.
	public readonly List<Vector3> pathPoints = new List<Vector3>();

	protected void GetButtons()
	{
		theButtons.Clear();
		theButtonPositions.Clear();
		foreach (LevelButton button in theWorld.GetComponentsInChildren<LevelButton>(true))
		{
			theButtons.Add(button);
			theButtonPositions.Add(button.transform.position.x);
		}
	}

	protected void BuildPathLine()
	{
		pathPoints.Clear();
		for (int i = 0; i + 1 < theButtons.Count; i++)
		{
			Vector3 from = theButtons[i].transform.position;
			Vector3 to = theButtons[i + 1].transform.position;
			Vector3 exit = from + Direction(theButtons[i].pathOutDirection);
			Vector3 entry = to + Direction(theButtons[i + 1].pathInDirection);
			bool horizontal = theButtons[i].pathOutDirection == LevelPathDirection.Left || theButtons[i].pathOutDirection == LevelPathDirection.Right;
			if (i == 0) pathPoints.Add(from);
			pathPoints.Add(exit);
			pathPoints.Add(horizontal ? new Vector3(entry.x, exit.y) : new Vector3(exit.x, entry.y));
			pathPoints.Add(entry);
			pathPoints.Add(to);
		}
	}

	static Vector3 Direction(LevelPathDirection direction)
	{
		switch (direction)
		{
			case LevelPathDirection.Up: return Vector3.up;
			case LevelPathDirection.Down: return Vector3.down;
			case LevelPathDirection.Left: return Vector3.left;
			default: return Vector3.right;
		}
	}
}
