/*
 * Shows the purchase-reward notification. The static entry opens the notification through the UI
 * manager and passes the product, texts and amount to Init. Init picks an icon prefab by product
 * id, fills its labels and keeps the callback that OnHide invokes when the notification is hidden.
 */
using UnityEngine;
using TMPro;
using UnityEngine.Events;

public class ShopReward : MonoBehaviour
{
	public Transform container;
	
	private UnityAction theCallback = null;
	
	public static void ShowShopReward (PurchaseManager.ProductId type, string title, string text, int amount, UnityAction callback = null) 
	{
		var shopReward = DoozyUI.UIManager.ShowNotification("UINotification/ShopReward").GetComponent<ShopReward>();
		shopReward.Init(type, title, text, amount, callback);
	}

    public void OnHide ()
    {
        if (theCallback != null)
        {
            theCallback();
        }
    }

	public void Init (PurchaseManager.ProductId type, string title, string text, int amount, UnityAction callback) 
	{
		string rewardIconName;
		
		// Only the two subscriptions and the three ticket packs have icons; any other id leaves
		// rewardIconName null.
		switch (type)
		{
			case PurchaseManager.ProductId.pluszle_content_subscription_m_2:
			rewardIconName = "SubMonth";
			break;
			case PurchaseManager.ProductId.pluszle_content_subscription_y_2:
			rewardIconName = "SubYear";
			break;
			case PurchaseManager.ProductId.pluszle_ticket_pack_1:
			rewardIconName = "TicketPack1";
			break;
			case PurchaseManager.ProductId.pluszle_ticket_pack_2:
			rewardIconName = "TicketPack2";
			break;
			case PurchaseManager.ProductId.pluszle_ticket_pack_3:
			rewardIconName = "TicketPack3";
			break;
			default:
			rewardIconName = null;
			break;
		}
		
		if (!string.IsNullOrEmpty(rewardIconName))
		{
			// The callback is stored only when an icon is known, so for any other product OnHide
			// calls nothing.
			theCallback = callback;
			
			// Loads the prefab from Resources by name (for example "Shop/RewardIcons/TicketPack2")
			// under container. The first Title, Label and Amount children found get the texts, and
			// the label keeps its authored text when text is empty.
			var go = Instantiate(Resources.Load<GameObject>("Shop/RewardIcons/" + rewardIconName), container);
			var rewardIcon = go.transform;
			
			var labels = rewardIcon.FindChildren("Title");
			var texts = rewardIcon.FindChildren("Label");
			var amounts = rewardIcon.FindChildren("Amount");
			
			if (labels.Count > 0)
			{
				labels[0].GetComponent<TextMeshProUGUI>().SetText(title);
			}
			
			if (!string.IsNullOrEmpty(text) && texts.Count > 0)
			{
				texts[0].GetComponent<TextMeshProUGUI>().SetText(text);
			}
			
			if (amounts.Count > 0)
			{
				amounts[0].GetComponent<TextMeshProUGUI>().SetText(amount.ToString());
			}
		}
	}
}
