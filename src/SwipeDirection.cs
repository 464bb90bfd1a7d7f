/// <summary>
/// The two horizontal directions a swipe can take, left or right.
/// </summary>
public enum SwipeDirection
{
    Left,
    Right
}
