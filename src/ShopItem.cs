/*
 * Builds one shop entry from its child views and the matching PurchaseManager product, then
 * handles the buy flow. A tap either shows a reward video directly or hands the product id and
 * this item to the shop FSM through its PurchaseItem event. OnPurchaseSuccess grants tickets or
 * the subscription and sets a flag, which ShowReward checks before presenting the reward and
 * releasing the FSM with ShowRewardFinished.
 */
using UnityEngine;
using TMPro;
using UnityEngine.UI;
using UnityEngine.Purchasing;

public class ShopItem : MonoBehaviour 
{
	public ShopSideScroll scroller;
	
	public string title;
	public int amount;
	public string customPriceLabel;
	
	public PurchaseManager.ProductId productId;
	
	public GameObject iconPrefab;
	
	public PlayMakerFSM shopFSM;
	
	private PurchaseManager.Buyable theBuyableProduct;
	
	private Transform theView;
	private TextMeshProUGUI theLabelPrice;
	private Button theButton;
	private bool thePurchaseSuccessFlag = false;
	
	private void Awake () 
	{
		// The prefab needs a "Shop Item" child with "Button/Price", "Icon" and "Title" beneath it;
		// otherwise these chained lookups throw.
		theView = transform.Find("Shop Item");
		theLabelPrice = theView.Find("Button").Find("Price").GetComponent<TextMeshProUGUI>();
		theButton = theView.Find("Button").GetComponent<Button>();
		
		theBuyableProduct = Toolbox.Shared.PurchaseManager.GetBuyableByProductId(productId.ToString());
        // For consumables the product's configured amount replaces the inspector value, so the
        // icon, the title and the reward popup all show the store-side count.
        if (theBuyableProduct != null && theBuyableProduct.productType == ProductType.Consumable)
        {
            amount = theBuyableProduct.amount;
        }

		var icon = Instantiate(iconPrefab, theView.Find("Icon"));
		var iconAmounts = icon.transform.FindChildren("Amount");
		if (iconAmounts.Count > 0)
		{
			iconAmounts[0].gameObject.SetTMPComponentText(amount.ToString());
		}
		
		// Treats title as a localization key and passes the amount as its argument.
		theView.Find("Title").GetComponent<TextMeshProUGUI>().SetText(Extensions.Localized(title, amount.ToString()));
		
		theButton.onClick.AddListener(OnClick);
		
		UpdateUI();
	}
	
	public void UpdateUI ()
	{
		// Without a custom label the price comes from the store product, so the product must have
		// been found in Awake.
		if (string.IsNullOrEmpty(customPriceLabel))
		{
			theLabelPrice.SetText(theBuyableProduct.GetLocalizedPrice());
		} else 
		{
			switch (productId) 
			{
			case PurchaseManager.ProductId.reward_video:
				// A reward-video item is disabled with a "not now" label while no ad is ready;
				// call UpdateUI again to refresh it once one loads.
				if (Toolbox.Shared.AdManager.HasRewardVideoReady() == false) 
				{
					theLabelPrice.SetText(Extensions.Localized("button_not_now"));
					theButton.interactable = false;
				}
				else
				{
					theLabelPrice.SetText(Extensions.Localized(customPriceLabel));
					theButton.interactable = true;
				}
				break;
			default:
				theLabelPrice.SetText(Extensions.Localized(customPriceLabel));
				theButton.interactable = true;
				break;
			}
			
		}
	}
	
	public void OnClick () 
	{
		if (productId == PurchaseManager.ProductId.reward_video) 
		{
			Toolbox.Shared.AdManager.ShowRewardVideo();
		} 
		else 
		{
			shopFSM.FsmVariables.GetFsmEnum("ProductId").Value = productId;
			shopFSM.FsmVariables.GetFsmObject("ShopItem").Value = this;
			shopFSM.SendEvent("PurchaseItem");
		}
	}
	
	public void OnPurchaseSuccess () 
	{
		Debug.Log("[ShopItem] Purchased: " + theBuyableProduct.productId.ToString() + " (" + theBuyableProduct.GetCurrencyCode() + " " + theBuyableProduct.GetPrice() + ")");
		thePurchaseSuccessFlag = true;

		// Consumables add their amount as play tickets and subscriptions unlock content; other
		// product types only get the log line and the analytics call.
		switch (theBuyableProduct.productType)
		{
		case ProductType.Consumable:
			Toolbox.Shared.User.AddPlayTicket(theBuyableProduct.amount, false);
			break;
		case ProductType.Subscription:
			Toolbox.Shared.User.SubscribeContent();
			break;
		default:
			break;
		}
		
		Toolbox.Shared.Analytics.Purchase(theBuyableProduct);
	}
	
	public void ShowReward ()
	{
		// With no successful purchase on this item there is nothing to show, so the FSM is
		// released right away.
		if (thePurchaseSuccessFlag == false) 
		{
			shopFSM.SendEvent("ShowRewardFinished");
			return;
		}
		
		Debug.Log("[ShopItem] ShowReward: " + theBuyableProduct.productId.ToString());
		
		string rewardTitle = null;
		string rewardText = null;
		
		// Consumables use the localized item title as the headline; subscriptions use a fixed
		// headline with the item title as body text; any other type leaves the title null and
		// skips the popup.
		switch (theBuyableProduct.productType)
		{
		case ProductType.Consumable:
			rewardTitle = Extensions.Localized(title, theBuyableProduct.amount.ToString());
			break;
		case ProductType.Subscription:
			rewardTitle = Extensions.Localized("popup_shop_subscriptions_title");
			rewardText = Extensions.Localized(title, theBuyableProduct.amount.ToString());
			break;
		default:
			break;
		}
		
		if (!string.IsNullOrEmpty(rewardTitle)) 
		{
			// ShowRewardFinished is sent only from the popup's hide callback, and the ticket
			// update events are broadcast there only for consumables.
			ShopReward.ShowShopReward(theBuyableProduct.productId, rewardTitle, rewardText, amount, delegate () {
				if (theBuyableProduct.productType == ProductType.Consumable)
				{
					PlayMakerFSM.BroadcastEvent("PlayTicketsUpdate");
					PlayMakerFSM.BroadcastEvent("PlayTicketsAdded");
				}
				
				Toolbox.Shared.ContentManager.ActivateMode(ContentMode.Premium);
				
				shopFSM.SendEvent("ShowRewardFinished");
			});
		} 
		else 
		{
			// Without a popup the same finishing steps run at once, and here the ticket broadcasts
			// happen whatever the product type.
			PlayMakerFSM.BroadcastEvent("PlayTicketsUpdate");
			PlayMakerFSM.BroadcastEvent("PlayTicketsAdded");
			
			Toolbox.Shared.ContentManager.ActivateMode(ContentMode.Premium);
			
			shopFSM.SendEvent("ShowRewardFinished");	
		}
	}
}
