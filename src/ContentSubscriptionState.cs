/// <summary>
/// Subscription verification states: none, verified on the client or server, or unsubscribed.
/// </summary>
public enum ContentSubscriptionState
{
	None,
	ClientVerified,
	ServerVerified,
	Unsubscribed
}
