/*
 * Forwards game happenings to AnalyticsService: custom and content-selection events, screen names
 * built from a difficulty or a fixed name, and purchases.
 */
using UnityEngine;
using Device;

public class Analytics : MonoBehaviour
{
	public void SelectContent(string contentType, string itemId)
	{
		AnalyticsService.LogEvent("select_content", "content_type", contentType, "item_id", itemId);
	}

	public void CustomEvent(string eventName)
	{
		AnalyticsService.LogEvent(eventName);
	}

	public void TrackGameScreen(Difficulty difficulty)
	{
		AnalyticsService.SetCurrentScreen("game_" + difficulty.GetNameForEvent());
	}

	public void TrackGameResultScreen(Difficulty difficulty)
	{
		AnalyticsService.SetCurrentScreen("game_result_" + difficulty.GetNameForEvent());
	}

	public void TrackAdventureScreen()
	{
		AnalyticsService.SetCurrentScreen("adventure");
	}

	public void Purchase(PurchaseManager.Buyable buyable)
	{
		// The price is formatted with the invariant culture so the logged value uses a dot as its
		// decimal separator on any device.
		AnalyticsService.LogEvent("purchase", "item_id", buyable.productId.ToString(), "price", buyable.GetPrice().ToString(System.Globalization.CultureInfo.InvariantCulture), "currency", buyable.GetCurrencyCode());
	}
}
