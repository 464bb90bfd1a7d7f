/// <summary>
/// Which content ContentManager.ActivateMode picks: the free tutorial or a premium one.
/// </summary>
public enum ContentMode
{
	Tutorial,
	Premium
}
