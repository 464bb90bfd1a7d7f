// Stand-in for Unity IAP's receipt validation (UnityEngine.Purchasing.Security): reads the stand-in store's JSON receipts.
using System;
using System.Text.Json;

namespace UnityEngine.Purchasing.Security
{
	public interface IPurchaseReceipt
	{
		string transactionID { get; }
		string productID { get; }
	}

	public enum GooglePurchaseState { Purchased = 0 }

	public class GooglePlayReceipt : IPurchaseReceipt
	{
		public GooglePlayReceipt(string transactionID, string productID, GooglePurchaseState purchaseState)
		{
			this.transactionID = transactionID; this.productID = productID; this.purchaseState = purchaseState;
		}
		public string transactionID { get; }
		public string productID { get; }
		public GooglePurchaseState purchaseState { get; }
	}

	public class IAPSecurityException : Exception
	{
		public IAPSecurityException(string message) : base(message) { }
	}

	public class CrossPlatformValidator
	{
		public CrossPlatformValidator(byte[] googlePublicKey, byte[] appleRootCert, string appId) { }

		/// <summary>
		/// Only parses the receipt and ignores the constructor's keys; Unity IAP's validator also
		/// checks the store's signature and throws when it does not match.
		/// </summary>
		public IPurchaseReceipt[] Validate(string receipt) => new IPurchaseReceipt[] { Read(receipt) };

		// Receipt: {"Store":"GooglePlay","TransactionID":"..","productId":"..","state":0}
		internal static GooglePlayReceipt Read(string receipt)
		{
			try
			{
				using (var doc = JsonDocument.Parse(receipt))
				{
					var e = doc.RootElement;
					if (e.GetProperty("Store").GetString() == "GooglePlay")
						return new GooglePlayReceipt(e.GetProperty("TransactionID").GetString(), e.GetProperty("productId").GetString(),
							(GooglePurchaseState)e.GetProperty("state").GetInt32());
				}
			}
			catch (Exception) { }
			throw new IAPSecurityException("unreadable receipt");
		}
	}
}
