/*
 * Fills the subscription detail labels from a buyable product: the product id picks a yearly or
 * monthly title and period, and the localized price goes into both the price label and the body;
 * OnHide blanks all three.
 */
using TMPro;
using UnityEngine;

// The shop's second page: what a subscription gives and what it costs.
public class SubscriptionDetails : MonoBehaviour
{
	private const PurchaseManager.ProductId YearlySubscription = PurchaseManager.ProductId.pluszle_content_subscription_y_2;

	public TextMeshProUGUI titleLabel;
	public TextMeshProUGUI priceLabel;
	public TextMeshProUGUI bodyLabel;

	public void Init(PurchaseManager.Buyable buyable)
	{
		// Any product other than the yearly one is shown as monthly.
		bool yearly = buyable.productId == YearlySubscription;
		titleLabel.SetText((yearly ? "shop_sub_year_title" : "shop_sub_month_title").Localized());
		priceLabel.SetText(buyable.GetLocalizedPrice());
		bodyLabel.SetText("shop_sub_details_body".Localized(buyable.GetLocalizedPrice(), (yearly ? "shop_sub_period_year" : "shop_sub_period_month").Localized()));
	}

	public void OnHide()
	{
		titleLabel.SetText(string.Empty);
		priceLabel.SetText(string.Empty);
		bodyLabel.SetText(string.Empty);
	}
}
