/*
 * Wraps Unity IAP for a fixed product set: Awake registers each Buyable's ProductId name with the
 * store, and OnInitialized keeps the controller in static fields and attaches store metadata to
 * the buyables. BuyProduct and RestorePurchases start asynchronous flows whose outcome returns
 * through ProcessPurchase, OnPurchaseFailed or the restore callbacks, each caller delegate being
 * held in a field and cleared after one call. Receipts are checked locally with
 * CrossPlatformValidator, and ValidateSubscriptions turns them into content subscribe or
 * unsubscribe calls on the user. That validation does nothing until InitValidation has run once
 * after the store is ready.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.Purchasing;
using UnityEngine;
using UnityEngine.Purchasing.Security;
using SimpleJSON;

public class PurchaseManager : MonoBehaviour, IStoreListener
{
	/// <summary>
	/// Enum names double as store product ids, since Awake registers them via ToString; only the
	/// two subscriptions and the three ticket packs are registered.
	/// </summary>
	public enum ProductId
	{
		pluszle_product_unavailable = 0,
		pluszle_content_subscription_m_2 = 1,
		pluszle_content_subscription_y_2 = 2,
		pluszle_ticket_pack_1 = 3,
		pluszle_ticket_pack_2 = 4,
		pluszle_ticket_pack_3 = 5,
		reward_video = 6
	};
	
	/// <summary>
	/// Outcome handed to a purchase delegate; the one-argument constructor leaves item null and
	/// isRestorePurchase false, which is how failures are reported.
	/// </summary>
	public class Result
	{
		public Result(bool isSuccess, Buyable aBuyable, bool aRestorePurchaseFlag = false)
		{
			this.success = isSuccess;
			this.isRestorePurchase = aRestorePurchaseFlag;
			this.item = aBuyable;
		}
		public Result(bool isSuccess)
		{
			this.success = isSuccess;
		}
		public bool success { get; private set; }
		public Buyable item { get; private set; }
		public bool isRestorePurchase { get; private set; }
	}
	
	/// <summary>
	/// One registered product; amount is 1 for each subscription and 25, 50 or 100 for the ticket
	/// packs. nativeInfo stays null until OnInitialized finds the product in the store.
	/// </summary>
	public class Buyable
	{
		public Buyable(ProductId anId, ProductType aType, int anAmount) {
			this.productId = anId;
			this.productType = aType;
			this.amount = anAmount;
		}
		
		public ProductId productId { get; private set; }
		public ProductType productType { get; private set; }
		public Product nativeInfo { get; set; }
		public int amount { get; private set; }
		
		/// <summary>
		/// Each of the three getters reads store metadata only when nativeInfo is set and the
		/// product is purchasable, and otherwise falls back to a localized not-available text, an
		/// empty currency code, or a price of 0.
		/// </summary>
		public string GetLocalizedPrice()
		{
			if ((nativeInfo != null) && nativeInfo.availableToPurchase)
			{
				return nativeInfo.metadata.localizedPriceString;
			}
			else
			{
				return "shop_item_not_available".Localized();
			}
		}
		
		public string GetCurrencyCode()
		{
			if ((nativeInfo != null) && nativeInfo.availableToPurchase)
			{
				return nativeInfo.metadata.isoCurrencyCode;
			}
			else
			{
				return string.Empty;
			}
		}
		
		public decimal GetPrice()
		{
			if ((nativeInfo != null) && nativeInfo.availableToPurchase)
			{
				return nativeInfo.metadata.localizedPrice;
			}
			else
			{
				return 0;
			}
		}
	}
	
    /// <summary>
    /// Collapses several receipts of one subscription type into one verdict: until a receipt marks
    /// it active, each Update overwrites receipt and flag, and once active further calls are
    /// ignored. For example inactive then active gives active, while active then inactive stays
    /// active and keeps the first active receipt.
    /// </summary>
    private class SubscriptionValidator
    {
        public SubscriptionValidator() => this.IsActive = false;
        public bool IsActive { get; private set; }
        public IPurchaseReceipt Receipt { get; private set; }
        public void Update(IPurchaseReceipt aReceipt, bool anActiveFlag) 
        {
            if (!this.IsActive)
            {
                this.Receipt = aReceipt;
                this.IsActive = anActiveFlag;
            }
        }
    }
    
    //===================================================================
    // Members
    //===================================================================
    
    bool theDidInitValidation;
    List<Buyable> theBuyables;
    List<string> theSubscriptionTypes;
    CrossPlatformValidator theValidator;
    
    Action<Result> thePurchaseDelegate;
    Action<bool> theRestorePurchaseDelegate;
    /// <summary>
    /// Static, so once any instance has been initialized IsInitialized reports the store as ready
    /// for every instance.
    /// </summary>
    static IStoreController theStoreController;	// The Unity Purchasing system.
    static IExtensionProvider theStoreExtensionProvider;// The store-specific Purchasing subsystems.
    
    /// <summary>
    /// Both are substring tests: "pluszle_content_subscription_m_2" and
    /// "pluszle_content_subscription_y_2" each contain both strings, so they count as subscriptions
    /// and as the content type.
    /// </summary>
    const string SUBSCRIPTION_MATCH = "subscription";
    const string SUBSCRIPTION_TYPE_CONTENT = "content_subscription";
    const string TICKET_PACK_1 = "ticket_pack_1";
    const string TICKET_PACK_2 = "ticket_pack_2";
    const string TICKET_PACK_3 = "ticket_pack_3";
    
    
    //===================================================================
    // Private Member - Init, Deinit
    //===================================================================
    
    /// <summary>
    /// Mono behaviour awake function.
    /// </summary>
    void Awake()
    {   
        // Setup runs only while the static store is not yet ready; UnityPurchasing.Initialize
        // answers asynchronously through OnInitialized or OnInitializeFailed.
        if (!IsInitialized())
        {
            Debug.Log("[PurchaseManager] Initialize");  
            theValidator = new CrossPlatformValidator(GooglePlayTangle.Data(), AppleTangle.Data(), Application.identifier);
            
            // Subscription types used to show content unlocked
            theSubscriptionTypes = new List<string>();
            theSubscriptionTypes.Add(SUBSCRIPTION_TYPE_CONTENT);
            
            // All available prodducts that need to be handled
            theBuyables = new List<Buyable>();
            theBuyables.Add(new Buyable(ProductId.pluszle_content_subscription_m_2, ProductType.Subscription, 1));
            theBuyables.Add(new Buyable(ProductId.pluszle_content_subscription_y_2, ProductType.Subscription, 1));
            theBuyables.Add(new Buyable(ProductId.pluszle_ticket_pack_1, ProductType.Consumable, 25));
            theBuyables.Add(new Buyable(ProductId.pluszle_ticket_pack_2, ProductType.Consumable, 50));
            theBuyables.Add(new Buyable(ProductId.pluszle_ticket_pack_3, ProductType.Consumable, 100));

            // Create a builder, first passing in a suite of Unity provided stores.
            ConfigurationBuilder builder = ConfigurationBuilder.Instance(StandardPurchasingModule.Instance());
            foreach (Buyable item in theBuyables)
            {
                builder.AddProduct(item.productId.ToString(), item.productType);
            }
            UnityPurchasing.Initialize (this, builder);
        }
    }
    
    /// <summary>
    /// Check if store is already initialized.
    /// </summary>
    bool IsInitialized ()
    {
        return (theStoreController != null) && (theStoreExtensionProvider != null);
    }
    
    
    //===================================================================
    // Public - Buy, Restore
    //===================================================================
    
    /// <summary>
    /// Initiate a purchase sequence of a product by it's productId (ProductId)
    /// </summary>
    public bool BuyProduct(ProductId aProduct, Action<Result> aDelegate)
    {
		// Returns true only when a purchase was actually started, the outcome then arriving
		// through the delegate. A still-pending delegate, an uninitialized store, or a missing or
		// unavailable product all lead to the not-ready alert and false.
		if (IsPaymentAllowed())
		{
	        if (IsInitialized() && (thePurchaseDelegate == null))
	        {
	            Product product = theStoreController.products.WithID(aProduct.ToString());
	            if ((product != null) && product.availableToPurchase)
	            {
	                Debug.Log(string.Format("[PurchaseManager] Purchasing product asychronously: '{0}'", product.definition.id));
	                // Stored before InitiatePurchase so ProcessPurchase or OnPurchaseFailed can
	                // deliver the result to it; HandlePurchaseResult clears it after one call.
	                thePurchaseDelegate = aDelegate;
	                theStoreController.InitiatePurchase(product);   // asynchronously
	                return true;
	            }
	        }
			Util.ShowAlert("popup_store_notready_title".Localized(), "popup_store_notready_body".Localized());
		}
		else
		{
			Util.ShowAlert("popup_store_restricted_title".Localized(), "popup_store_restricted_body".Localized());
		}
        return false;
    }
    
    
    /// <summary>
    /// Restore purchases of previously bought 'Non-Consumable' products
    /// </summary>
    public void RestorePurchases(Action<bool> aDelegate)
    {
        // On iOS the store restores transactions and, on success, a forced subscription check runs
        // before reporting. On Android only the forced check runs, and true is reported only for
        // server code 0; that report comes only when the check reaches the server, which needs an
        // active content subscription receipt. Other platforms or an uninitialized store report
        // failure at once.
        Debug.Log("[PurchaseManager] RestorePurchases");
        theRestorePurchaseDelegate = aDelegate;
        if (IsInitialized() && (Application.platform == RuntimePlatform.IPhonePlayer))
        {
            Debug.Log("[PurchaseManager] RestorePurchases started ...");
            var apple = theStoreExtensionProvider.GetExtension<IAppleExtensions>();
            apple.RestoreTransactions((success) => {
                Debug.Log("[PurchaseManager] RestorePurchase finished, result: " + success);
                if (success)
                {
                    ValidateSubscriptions(true);
                }
                HandleRestorePurchaseResult(success);
            });
        } 
        else if (IsInitialized() && (Application.platform == RuntimePlatform.Android))
        {
            Debug.Log("[PurchaseManager] RestorePurchases started ...");
            ValidateSubscriptions(true, new Action<int>((aResponseCode) => {
                if (aResponseCode == 0)
                {
                    HandleRestorePurchaseResult(true);
                }
                else
                {
                    HandleRestorePurchaseResult(false);
                }
            }));
        }
        else
        {
            HandleRestorePurchaseResult(false);
        }
    }
    
    
    //===================================================================
    // Public Query
    //===================================================================
    
    /// <summary>
    /// Gets buyable info for a product id.
    /// </summary>
    public Buyable GetBuyableByProductId(string aProductId)
    {
        // Matches by enum name with an ordinal comparison and returns null for an unknown id.
        foreach (Buyable item in theBuyables)
        {
            if (string.Equals(item.productId.ToString(), aProductId, StringComparison.Ordinal))
            {
                return item;
            }
        }
        return null;
    }
    
    bool IsSubscription(string aProductId)
    {
        // Any product id containing "subscription" counts.
        return aProductId.Contains(SUBSCRIPTION_MATCH);
    }
    
    void HandleSubscription(string aProductId)
    {
        // Only content subscriptions reach the user here and in HandleSubscriptionExpired; other
        // ids are just logged.
        Debug.Log("[PurchaseManager] HandleSubscription");
        if (aProductId.Contains(SUBSCRIPTION_TYPE_CONTENT))
        {
            Singleton<Toolbox>.Shared.User.SubscribeContent();
        }
    }
    
    void HandleSubscriptionExpired(string aProductId)
    {
        Debug.Log("[PurchaseManager] HandleSubscriptionExpired");
        if (aProductId.Contains(SUBSCRIPTION_TYPE_CONTENT))
        {
            Singleton<Toolbox>.Shared.User.UnsubscribeContent(false);
        }
    }
    
    /// <summary>
    /// Runs the first check once, and only when the store is already initialized, so an earlier
    /// call has no effect and must be repeated later.
    /// </summary>
    public void InitValidation()
    {
        if (IsInitialized() && !theDidInitValidation)
        {
            Debug.Log("[PurchaseManager] InitValidation");
            theDidInitValidation = true;
            ValidateSubscriptions();
        }
    }
    
    void ValidateSubscriptions(bool aForceServerValidateFlag = false, Action<int> aCallback = null)
    {
        // Builds one SubscriptionValidator per known type, feeds it every locally validated
        // receipt whose product id contains that type, then subscribes or unsubscribes the user
        // per type.
        if (IsInitialized() && theDidInitValidation)
        {
            Debug.Log("[PurchaseManager] ValidateSubscriptions");
            List<IPurchaseReceipt> receipts = GetValidReceipts();
            Dictionary<string, SubscriptionValidator> validators = new Dictionary<string, SubscriptionValidator>();
            DateTime lastServerValidationTime = Singleton<Toolbox>.Shared.User.lastServerValidationTime;
            // Server verification is due when forced or once 12 hours have passed since the user's
            // last server validation: a check 11 hours ago skips it, one 12 hours ago repeats it.
            bool verify = aForceServerValidateFlag || DateTime.Now >= lastServerValidationTime.AddHours(12);
            
            // Init a validator for each know subscription type
            foreach (string item in theSubscriptionTypes)
            {
                validators.Add(item, new SubscriptionValidator());
            }
            
            // Iterate all validated receipts to find subscription info
            foreach (var item in receipts)
            {
                foreach (string type in validators.Keys)
                {
                    if (item.productID.Contains(type))
                    {
                        validators[type].Update(item, IsActiveSubscription(item));
                    }
                }
            }
            
            // Handle subscriptions with the new data
            foreach (string type in validators.Keys)
            {
                Debug.Log("[PurchaseManager] ValidateSubscriptions -> validator");
                SubscriptionValidator validator = validators[type];
                if (validator.IsActive)
                {
                    Debug.Log("[PurchaseManager] ValidateSubscriptions -> HandleSubscription");
                    if (verify && (type == SUBSCRIPTION_TYPE_CONTENT))
                    {
                        Debug.Log("[PurchaseManager] ValidateSubscriptions -> ServerValidateSubscriptionContent");
                        // aCallback fires only from this server response, so callers hear back
                        // only when an active content subscription was found and verification was
                        // due.
                        Singleton<Toolbox>.Shared.CommManager.ValidateSubscriptionContent(GetReceiptsAsJson(), (responseCode) => {
                            Singleton<Toolbox>.Shared.User.OnServerValidatedContentSubscription(responseCode);
                            if (aCallback != null)
                            {
                                aCallback(responseCode);
                            }
                        });
                    }
                    // Applied immediately from the local receipt, without waiting for the server
                    // answer above.
                    HandleSubscription(type);
                }
                else
                {
                    HandleSubscriptionExpired(type);
                }
            }
        }
    }
    
    /// <summary>
    /// Only receipts whose product id contains "subscription" can count; they are read as Google
    /// Play receipts and are active when their purchase state is Purchased.
    /// </summary>
    bool IsActiveSubscription(IPurchaseReceipt aReceipt)
    {
        // currently only care about Google Play receipt verification
        if (IsSubscription(aReceipt.productID))
        {
            GooglePlayReceipt subscriptionReceipt = aReceipt as GooglePlayReceipt;
            if (subscriptionReceipt.purchaseState == GooglePurchaseState.Purchased)
            {
                return true;
            }
        }
        return false;
    }
    
  	/// <summary>
  	/// Requires an exact product id match, unlike the substring tests used elsewhere.
  	/// </summary>
  	bool HasProductActiveSubscription(string aProductId, IPurchaseReceipt[] aReceipts)
    {
        foreach (var item in aReceipts)
        {
            if (item.productID.Equals(aProductId) && IsActiveSubscription(item))
            {
                return true;
            }
        }
        return false;
    }
    
	
	bool IsPaymentAllowed()
	{
		return true;
	}
	
    List<string> GetRawReceipts()
    {
        // Raw receipt strings of every store product that has one; empty while the store is not
        // initialized.
        List<string> receipts = new List<string>();
        if (IsInitialized())
        {
            foreach (var item in theStoreController.products.all)
            {
                if (item.hasReceipt)
                {
                    receipts.Add(item.receipt);
                }
            }
        }
        return receipts;
    }
    
	List<IPurchaseReceipt> GetValidReceipts()
    {
		List<IPurchaseReceipt> availableReceipts = new List<IPurchaseReceipt>();
        if (IsInitialized())
        {
            List<string> validReceipts = GetRawReceipts();
            foreach (var receipt in validReceipts)
            {
                // One raw receipt may yield several purchase receipts; one that fails validation
                // yields none.
                var purchaseReceipts = ValidateReceipt(receipt);

                foreach (var purchaseReceipt in purchaseReceipts)
                {
                    availableReceipts.Add(purchaseReceipt);
                }
            }
        }
		return availableReceipts;
    }
	
	IPurchaseReceipt[] ValidateReceipt(string aReceipt)
	{
		// Validation failures become an empty array, so callers never see IAPSecurityException.
		try
		{
			return theValidator.Validate(aReceipt);
		}
		catch (IAPSecurityException)
		{
			Debug.Log("[PurchaseManager] Invalid receipt, not unlocking content");
		}
		return new IPurchaseReceipt[0];
	}
	
	bool IsRestorePurchase(string aTransactionId, IPurchaseReceipt[] aReceipts)
	{
        // Returns false when one of the validated receipts carries the transaction id, and true
        // when none does, including when validation produced no receipts.
        foreach (var item in aReceipts)
        {
            Debug.Log("[PurchaseManager:IsRestorePurchase] transactionID: " + item.transactionID);
            if (item.transactionID == aTransactionId)
            {
                return false;
            }
        }
		return true;
	}
    
    public JSONArray GetReceiptsAsJson()
    {
        // Raw, unvalidated receipt strings, as sent with the server subscription check.
        JSONArray receiptsAsJson = new JSONArray();
        List<string> receipts = GetRawReceipts();
        foreach (string item in receipts)
        {
            receiptsAsJson.Add(item);
        }
        return receiptsAsJson;
    }
    
    //===================================================================
    // Handle Apps state update events
    //===================================================================
    
    void OnApplicationPause(bool isPaused)
    {
        // On resume, subscriptions are re-checked only while no purchase or restore is pending.
        if (!isPaused && IsInitialized() && (thePurchaseDelegate == null) && (theRestorePurchaseDelegate == null))
        {
            ValidateSubscriptions();
        }
    }
    
    
    //===================================================================
    // Store Delegate - IStoreListener
    //===================================================================
    
    /// <summary>
    /// Called from Unity Purchaser when IAP service has been initialized.
    /// </summary>
    public void OnInitialized(IStoreController controller, IExtensionProvider extensions)
    {
        Debug.Log("[PurchaseManager] OnInitialized");
        
        // Overall Purchasing system, configured with products for this application.
        theStoreController = controller;
        // Store specific subsystem, for accessing device-specific store features.
        theStoreExtensionProvider = extensions;

        // Update buyable with native productInfo (localisation, pricing, etc)
        foreach (Buyable buyable in theBuyables)
        {
            // Products the store does not return keep a null nativeInfo, so their price getters
            // fall back.
            Product nativeInfo = theStoreController.products.WithID(buyable.productId.ToString());
            if (nativeInfo != null)
            {
                buyable.nativeInfo = nativeInfo;
            }
        }
    }
    
    
    /// <summary>
    /// Called from Unity Purchaser when IAP service fails to initialized.
    /// </summary>
    public void OnInitializeFailed(InitializationFailureReason error)
    {
        Debug.Log("[PurchaseManager] OnInitializeFailed errorCode: " + error);
    }
    
    
    //===================================================================
    // Store Delegate - IStoreListener
    //===================================================================
    
    /// <summary>
    /// Called from Unity Purchaser when a purchase has been made
    /// </summary>
    PurchaseProcessingResult IStoreListener.ProcessPurchase(PurchaseEventArgs args) 
    {
        // Starts as a failure; it becomes success only when the purchase's own receipt validates
        // and contains this product, and for a subscription only when that receipt is also active.
        Result result = new Result(false);
        
        string productId = args.purchasedProduct.definition.id;
        string transactionId = args.purchasedProduct.transactionID;
        Debug.Log("[PurchaseManager] ProcessPurchase PASS. Product: " + productId + " transactionId: " + transactionId);
        
        IPurchaseReceipt[] availableReceipts = ValidateReceipt(args.purchasedProduct.receipt);
        bool isRestorePurchaseFlag = IsRestorePurchase(transactionId, availableReceipts);
        Debug.Log("[PurchaseManager] isRestorePurchase: " + isRestorePurchaseFlag);
        
        if (IsSubscription(productId))
        {
            if (HasProductActiveSubscription(productId, availableReceipts))
            {
                if (thePurchaseDelegate != null)
                {
                    // Update last server validation time after a new user subscription
                    ValidateSubscriptions(true);
                }
                result = new Result(true, GetBuyableByProductId(productId), isRestorePurchaseFlag);
            }
        }
        else if (availableReceipts.Any(item => string.Equals(item.productID, productId, StringComparison.Ordinal)))
        {
            result = new Result(true, GetBuyableByProductId(productId), isRestorePurchaseFlag);
        }
        
        HandlePurchaseResult(result);
        
        // Complete is returned in every case, so the store finishes the transaction even when
        // validation failed.
        return PurchaseProcessingResult.Complete;
    }
    
    
    /// <summary>
    /// Called from Unity Purchaser when a purchase has failed
    /// </summary>
    public void OnPurchaseFailed(Product product, PurchaseFailureReason failureReason)
    {
        Debug.Log(string.Format("[PurchaseManager] OnPurchaseFailed: FAIL. Product: '{0}', PurchaseFailureReason: {1}", product.definition.storeSpecificId, failureReason));
        // The alert appears only while a caller waits and never for a user cancel; the failure
        // then goes to a pending purchase delegate.
        if ((thePurchaseDelegate != null) || (theRestorePurchaseDelegate != null))
        {
			if (failureReason != PurchaseFailureReason.UserCancelled)
			{
	            Util.ShowAlert("popup_purchase_fail_title".Localized(), "popup_purchase_fail_body".Localized(failureReason.ToString()));
			}
        }
        HandlePurchaseResult(new Result(false));
    }
    
    void HandlePurchaseResult(Result aResult)
    {
        // With no waiting delegate, for example a purchase the store processes while no BuyProduct
        // call is pending, the result is not delivered anywhere.
        if (thePurchaseDelegate != null)
        {
            Debug.Log("[PurchaseManager] HandlePurchaseResult success:" + aResult.success);
            // aResult.item may hold null, because of cancelation
            thePurchaseDelegate(aResult);
            thePurchaseDelegate = null;
        }
    }
    
    void HandleRestorePurchaseResult(bool aSuccessFlag)
    {
        // Shows the failure alert and reports once per RestorePurchases call; later calls do
        // nothing until a new restore sets the delegate.
        if (theRestorePurchaseDelegate != null)
        {
            if (!aSuccessFlag)
            {
                Util.ShowAlert("popup_restore_purchase_fail_title".Localized(), "popup_restore_purchase_fail_body".Localized());
            }
            Debug.Log("[PurchaseManager] HandlePurchaseResult");
            theRestorePurchaseDelegate(aSuccessFlag);
            theRestorePurchaseDelegate = null;
        }
    }
}
