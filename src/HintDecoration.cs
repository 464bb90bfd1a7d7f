using UnityEngine;

/*
 * Graphic rectangle to be shown when hint is on
 */
public class HintDecoration : MonoBehaviour
{
	public Transform left;
	public Transform top;
	public Transform right;
	public Transform bottom;

	public Material horizontalMaterial;
	public Material verticalMaterial;

	public Color color;

	private float theOffset;
	private float theAlpha;
	private float theMoveSpeed = 2;		// per second

    // Used for showing the decoration with custom rect
	public void Show(Vector3 topLeft, Vector3 bottomRight)
	{
		gameObject.SetActive(true);

		// Adjust top-left towards corner for better visuals
		float offset = top.localScale.y / 2; 
		topLeft.x -= offset;
		topLeft.y += offset;

		// Same for right-bottom
		bottomRight.x += offset;
		bottomRight.y -= offset;

		// Place it in top-left
		transform.position = topLeft;

		// Calculate distances
		float w = bottomRight.x - topLeft.x;
		float h = topLeft.y - bottomRight.y;

		// Set sizes: rect is same width as board, some thickness relative to cell width, and height is same as thickness
		bottom.localScale = top.localScale = new Vector3(w, top.localScale.y, 1);
		right.localScale = left.localScale = new Vector3(h, left.localScale.y, 1);

		// Set positions relative to cell width
		top.transform.localPosition = new Vector3(w / 2, 0, 0);
		bottom.transform.localPosition = new Vector3(w / 2, -h, 0);
		left.transform.localPosition = new Vector3(0, -h / 2);
		right.transform.localPosition = new Vector3(w, -h / 2);

		// Set texture ranges
		horizontalMaterial.SetTextureScale("_MainTex", new Vector2(w / top.localScale.y / 2, 0));
		verticalMaterial.SetTextureScale("_MainTex", new Vector2(h / top.localScale.y / 2, 0));

		color.a = theAlpha;
		horizontalMaterial.color = color;
		verticalMaterial.color = color;

		iTween.Stop(gameObject);
		iTween.ValueTo(gameObject, iTween.Hash("from", theAlpha, "to", 1f, "time", 0.3f, "ignoretimescale", true, "easeType", iTween.EaseType.easeOutExpo, "onUpdate", "OnFadeUpdate"));
	}

	void OnFadeUpdate(float value)
	{
		theAlpha = value;
		var tmpColor = color;
		tmpColor.a = theAlpha;

		horizontalMaterial.color = tmpColor;
		verticalMaterial.color = tmpColor;
	}


	public void Hide()
	{
		iTween.Stop(gameObject);
		iTween.ValueTo(gameObject, iTween.Hash("from", theAlpha, "to", 0f, "time", 0.3f, "ignoretimescale", true, "easeType", iTween.EaseType.easeOutExpo, "onUpdate", "OnFadeUpdate", "onComplete", "OnFadeOutComplete"));
	}

	void OnFadeOutComplete()
	{
		gameObject.SetActive(false);
	}

	// Uses to move dash pattern
	public void Update()
	{
		theOffset += theMoveSpeed * Time.deltaTime;
		horizontalMaterial.SetTextureOffset("_MainTex", new Vector2(theOffset, 0));
		verticalMaterial.SetTextureOffset("_MainTex", new Vector2(theOffset, 0));
	}

}
