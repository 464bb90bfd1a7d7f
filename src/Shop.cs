/*
 * Remembers which shop item was bought, so the FSM can later ask for its reward; with nothing
 * bought, ShowReward answers the calling FSM at once.
 */
using UnityEngine;

public class Shop : MonoBehaviour 
{
	public bool HasReward { 
		get { return thePurchasedShopItem != null; }
	}
	
	private ShopItem thePurchasedShopItem;
	
	private void Awake ()
	{
		thePurchasedShopItem = null;
	}
	
	public void SetPurchasedShopItem (ShopItem shopItem)
	{
		thePurchasedShopItem = shopItem;
	}
	
	public void ShowReward (PlayMakerFSM sender)
	{
		if (thePurchasedShopItem == null)
		{
			sender.SendEvent("ShowRewardFinished");
		}
		else 
		{
			// ShopItem.ShowReward reports completion to its own shopFSM rather than to sender.
			thePurchasedShopItem.ShowReward();
		}
	}
}
