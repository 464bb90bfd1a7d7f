/*
 * Per-world values set in the Inspector: UI color, camera limits, and the previous and next button
 * transforms.
 */
using UnityEngine;

public class World : MonoBehaviour
{
    public Color uiColor;
    public float minCamera;
    public float maxCamera;
    public Transform PreviousButton;
    public Transform NextButton;
}
