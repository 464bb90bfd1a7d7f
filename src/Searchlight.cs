/*
 * Swings the object's z rotation back and forth between minAngle and maxAngle without end; each
 * leg is eased over a random 3 to 6 seconds, and iTween calls OnMoveComplete by name to start the
 * next leg.
 */
using UnityEngine;
	
public class Searchlight : MonoBehaviour {
	
	public float minAngle;
	public float maxAngle;
	/// <summary>
	/// Starts at 1, so the first sweep heads to maxAngle; 0 targets minAngle.
	/// </summary>
	private int direction = 1;
	
	// Use this for initialization
	void Start () {
	MoveLight();
}
	
	private void MoveLight () {
	   float duration = Random.Range(3f, 6f);
		
		iTween.RotateTo(this.gameObject, iTween.Hash("z", direction == 0 ? minAngle : maxAngle, "time", duration, "easeType", iTween.EaseType.easeInOutQuad, "onComplete", "OnMoveComplete", "onCompleteTarget", this.gameObject));
	}
	
	private void OnMoveComplete () {
		direction = (direction == 0) ? 1 : 0;
		MoveLight();
	}
}
