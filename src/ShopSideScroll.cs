/*
 * Slides a masked "Contents" panel sideways between pages by moving its horizontal anchors; page 0
 * is the shop list and page 1 the subscription details. ScrollToPage tweens the anchors and blocks
 * input until the tween ends. It swaps the close and back button animations when leaving or
 * returning to page 0. In the editor outside play mode, Update previews showPage instead.
 */
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;

[ExecuteInEditMode]
[RequireComponent(typeof(Mask))]
[RequireComponent(typeof(Image))]
public class ShopSideScroll : MonoBehaviour 
{
	public Transform CloseButton;
	public Transform BackButton;
	public PlayMakerFSM ShopFsm;
	public SubscriptionDetails SubscriptionDetails;
	
	
	private int currentPage = 0;

	private float theScrollDuration = 0.65f;
	
	[Range(0, 1)] public int showPage = 0;
	
	private void Awake () 
	{
		CloseButton.GetComponent<Animator>().Play("Visible");
		BackButton.GetComponent<Animator>().Play("Hidden");

		SetPage(0);
	}
	
	public void ShowSubscriptionDetails (PurchaseManager.Buyable buyableProduct)
	{
		if (currentPage == 0)
		{
			SubscriptionDetails.Init(buyableProduct);
			
			ScrollToPage(1);
			ShopFsm.SendEvent("SubDetails");
		}
	}
	
	public void Back ()
	{
		if (currentPage > 0)
		{
			ScrollToPage(currentPage - 1);
			
			// ScrollToPage has already updated currentPage, so this check sees the destination
			// page.
			if (currentPage == 0)
			{
				SubscriptionDetails.OnHide();
			}
		}
	}
	
	/// <summary>
	/// Each page shifts the anchors one viewport width to the left: page 0 gives x from 0 to 1 and
	/// page 1 gives -1 to 0.
	/// </summary>
	private Vector2 GetMinMax (int page) 
	{
		return new Vector2(-page, -page + 1);
	}
	
	private GameObject CreateBlockLayer ()
	{
		// Setting parent appends the object as the last child, so its full-stretch clear Image
		// draws over Contents and catches taps until it is destroyed.
		GameObject go = new GameObject();
		go.transform.parent = transform;
		
		RectTransform rt = go.AddComponent<RectTransform>();
		Image img = go.AddComponent<Image>();
		img.color = Color.clear;
		
		rt.anchoredPosition = Vector2.zero;
		rt.anchorMin = Vector2.zero;
        rt.anchorMax = Vector2.one;
		rt.localScale = Vector3.one;
		rt.offsetMin = Vector2.zero;
		rt.offsetMax = Vector2.zero;
		
		return go;
	}
	
	/// <summary>
	/// Snaps without a tween and without button triggers; Awake uses it after forcing both buttons
	/// into their page-0 states.
	/// </summary>
	private void SetPage (int page) 
	{
		currentPage = page;
		
		RectTransform contents = transform.Find("Contents").GetComponent<RectTransform>();
		var minAnchor = contents.anchorMin;
		var maxAnchor = contents.anchorMax;
		
		var minmax = GetMinMax(page);
		minAnchor.x = minmax.x;
		maxAnchor.x = minmax.y;
		
		contents.anchorMin = minAnchor;
		contents.anchorMax = maxAnchor;
	}
	
	private void ScrollToPage (int page) 
	{
		RectTransform contents = transform.Find("Contents").GetComponent<RectTransform>();
		var minAnchor = contents.anchorMin;
		var maxAnchor = contents.anchorMax;
		
		var minmax = GetMinMax(page);
		minAnchor.x = minmax.x;
		maxAnchor.x = minmax.y;
		
		var block = CreateBlockLayer();
		
		// Both tweens share one duration, so destroying the block when the anchorMax tween
		// completes frees input as the slide ends.
		contents.DOAnchorMin(minAnchor, theScrollDuration).SetEase(Ease.OutExpo);
		contents.DOAnchorMax(maxAnchor, theScrollDuration).SetEase(Ease.OutExpo).OnComplete(() => {
			Destroy(block);
		});
		
		// The trigger choice reads the old currentPage, so it must run before the update below;
		// moves between two non-zero pages leave the buttons unchanged.
		if (page != currentPage) 
		{
			if (page == 0) 
			{
				CloseButton.GetComponent<Animator>().SetTrigger("Show");
				BackButton.GetComponent<Animator>().SetTrigger("Hide");
			}
			else if (currentPage == 0)
			{
				CloseButton.GetComponent<Animator>().SetTrigger("Hide");
				BackButton.GetComponent<Animator>().SetTrigger("Show");
			}
			
			currentPage = page;
		}
	}
	
	private void Update () 
	{
		if (Application.isEditor && !Application.isPlaying) 
		{
			RectTransform contents = transform.Find("Contents").GetComponent<RectTransform>();
			var minAnchor = contents.anchorMin;
			var maxAnchor = contents.anchorMax;
			
			var minmax = GetMinMax(showPage);
			minAnchor.x = minmax.x;
			maxAnchor.x = minmax.y;
			
			contents.anchorMin = minAnchor;
			contents.anchorMax = maxAnchor;
		}
	}
}
