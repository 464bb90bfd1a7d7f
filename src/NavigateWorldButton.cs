using UnityEngine;

/// <summary>
/// A world's previous (step -1) or next (step 1) button: a tap opens the neighbouring world. Hidden when there is none.
/// </summary>
public class NavigateWorldButton : MonoBehaviour
{
	public int step = 1;

	void Start()
	{
		if (Singleton<Toolbox>.Shared.ContentManager.GetNeighbour(step) == null)
		{
			gameObject.SetActive(false);
		}
	}

	void OnMouseUp()
	{
		if (!Util.IsShowingNotification() && GameObject.Find("Swiper").GetComponent<Swiper>().uiState == Swiper.UIState.Idle)
		{
			SelectButton();
		}
	}

	public void SelectButton()
	{
		ContentManager contentManager = Singleton<Toolbox>.Shared.ContentManager;
		contentManager.Activate(contentManager.GetNeighbour(step));
	}
}
