using System;
using UnityEngine;

/// <summary>
/// Pans the map camera (the scene's main camera) along x: by drag, or by moves that Adventure asks for, always
/// within the camera bounds. A drag only starts beyond a small threshold, so a tap stays a tap on a level button.
/// </summary>
public class Swiper : MonoBehaviour
{
	public enum UIState
	{
		Idle,
		Dragging,
		Blocked
	}

	const float DragThresholdInPixels = 20f;

	UIState theState = UIState.Idle;
	float theMinX;
	float theMaxX;

	bool thePressed;
	float thePressScreenX;
	float thePressCameraX;

	bool theAnimating;
	float theFromX;
	float theToX;
	float theDuration;
	float theElapsed;
	Action theOnComplete;

	public UIState uiState
	{
		get { return theState; }
	}

	public bool isAnimating
	{
		get { return theAnimating; }
	}

	float cameraX
	{
		get { return Camera.main.transform.position.x; }
		set
		{
			Transform cam = Camera.main.transform;
			cam.position = new Vector3(value, cam.position.y, cam.position.z);
		}
	}

	public void SetCameraBounds(float min, float max)
	{
		theMinX = min;
		theMaxX = max;
	}

	public void MoveToPosition(float x, bool animated = false, float time = 0, Action onComplete = null)
	{
		x = Mathf.Clamp(x, theMinX, theMaxX);
		if (!animated || time <= 0)
		{
			theAnimating = false;
			cameraX = x;
			if (onComplete != null) onComplete();
			return;
		}
		theFromX = cameraX;
		theToX = x;
		theDuration = time;
		theElapsed = 0;
		theOnComplete = onComplete;
		theAnimating = true;
	}

	public float GetSavedCameraPosition()
	{
		return PlayerPrefs.GetFloat(PlayerPrefsKeys.CAMERA_POSITION, theMinX);
	}

	public void SaveCameraPosition(float x)
	{
		PlayerPrefs.SetFloat(PlayerPrefsKeys.CAMERA_POSITION, x);
	}

	public void DisableButtons()
	{
		SetButtonsEnabled(false);
	}

	public void EnableButtons()
	{
		SetButtonsEnabled(true);
	}

	// the colliders of the map's buttons, in the world under the adventure screen
	void SetButtonsEnabled(bool flag)
	{
		foreach (Collider2D c in transform.parent.GetComponentsInChildren<Collider2D>(true))
		{
			c.enabled = flag;
		}
	}

	public void OnUIBlocked()
	{
		theState = UIState.Blocked;
		thePressed = false;
	}

	public void OnUIUnblocked()
	{
		theState = UIState.Idle;
	}

	void Update()
	{
		if (theAnimating)
		{
			theElapsed += Time.unscaledDeltaTime;
			float t = Mathf.Clamp01(theElapsed / theDuration);
			cameraX = Mathf.Lerp(theFromX, theToX, t * (2 - t));
			if (t >= 1)
			{
				theAnimating = false;
				Action onComplete = theOnComplete;
				theOnComplete = null;
				if (onComplete != null) onComplete();
			}
			return;
		}

		if (theState == UIState.Blocked) return;

		if (Input.GetMouseButtonDown(0) && !Util.IsShowingNotification())
		{
			thePressed = true;
			thePressScreenX = Input.mousePosition.x;
			thePressCameraX = cameraX;
		}

		if (thePressed && Input.GetMouseButton(0))
		{
			float dx = Input.mousePosition.x - thePressScreenX;
			if (theState == UIState.Dragging || Mathf.Abs(dx) > DragThresholdInPixels)
			{
				theState = UIState.Dragging;
				float unitsPerPixel = 2 * Camera.main.orthographicSize / Screen.height;
				cameraX = Mathf.Clamp(thePressCameraX - dx * unitsPerPixel, theMinX, theMaxX);
			}
		}
		else
		{
			// the release comes after the level buttons' OnMouseUp, which so still sees a drag as a drag
			thePressed = false;
			if (theState == UIState.Dragging) theState = UIState.Idle;
		}
	}
}
