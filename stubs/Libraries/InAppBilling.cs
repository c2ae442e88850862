// Stand-in for Plugin.InAppBilling (Google Play billing; not served by any package registry), written from the
// app's calls: PurchaseState in marketops/EduMarketAndroidBillingHandler.cs and the usual plugin API that the
// billing handler (EduMarketAndroidBillingHandlerV2) is written against: CrossInAppBilling.Current, ConnectAsync,
// DisconnectAsync, GetProductInfoAsync, PurchaseAsync, GetPurchasesAsync, ConsumePurchaseAsync,
// FinalizePurchaseAsync.
// There is no Google Play here, so it ANSWERS UNPAID: it knows only the products given to it with addProduct,
// holds no purchase, and every PurchaseAsync ends as a purchase the user did not complete (the plugin throws
// InAppBillingPurchaseException with PurchaseError.UserCancelled for that). Only a test's own call to
// addPurchaseForTest puts a purchase in the list that GetPurchasesAsync returns.
// Item types: InAppPurchase and InAppPurchaseConsumable are one kind (Play's "inapp"), Subscription the other.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Plugin.InAppBilling
{
	public enum ItemType
	{
		InAppPurchase,
		InAppPurchaseConsumable,
		Subscription
	}

	public enum PurchaseState
	{
		Purchased,
		Canceled,
		Purchasing,
		Failed,
		Restored,
		Deferred,
		PaymentPending,
		Unknown
	}

	public enum PurchaseError
	{
		GeneralError,
		UserCancelled,
		ServiceUnavailable,
		ItemUnavailable,
		AlreadyOwned,
		NotOwned
	}

	public class InAppBillingPurchaseException : Exception
	{
		public PurchaseError PurchaseError { get; }

		public InAppBillingPurchaseException(PurchaseError error) : base("Unable to process purchase : " + error.ToString() + ".")
		{
			PurchaseError = error;
		}

		public InAppBillingPurchaseException(PurchaseError error, string message) : base(message)
		{
			PurchaseError = error;
		}
	}

	public class InAppBillingProduct
	{
		public string ProductId { get; set; }
		public string Name { get; set; }
		public string Description { get; set; }
		public string LocalizedPrice { get; set; }
		public long MicrosPrice { get; set; }
		public string CurrencyCode { get; set; }
	}

	public class InAppBillingPurchase
	{
		public string Id { get; set; }
		public string ProductId { get; set; }
		public string PurchaseToken { get; set; }
		public PurchaseState State { get; set; }
		public DateTime TransactionDateUtc { get; set; }
		public string Payload { get; set; }
		public bool? IsAcknowledged { get; set; }
		public string OriginalJson { get; set; }
		public string Signature { get; set; }
	}

	public interface IInAppBilling
	{
		Task<bool> ConnectAsync(bool enablePendingPurchases = true);
		Task DisconnectAsync();
		Task<IEnumerable<InAppBillingProduct>> GetProductInfoAsync(ItemType itemType, params string[] productIds);
		Task<IEnumerable<InAppBillingPurchase>> GetPurchasesAsync(ItemType itemType);
		Task<InAppBillingPurchase> PurchaseAsync(string productId, ItemType itemType, string obfuscatedAccountId = null, string obfuscatedProfileId = null);
		Task<bool> ConsumePurchaseAsync(string productId, string transactionIdentifier);
		Task<IEnumerable<(string Id, bool Success)>> FinalizePurchaseAsync(params string[] transactionIdentifier);
	}

	public static class CrossInAppBilling
	{
		public static IInAppBilling Current { get; } = new InAppBillingImplementation();
	}

	public class InAppBillingImplementation : IInAppBilling
	{
		private static readonly List<(bool subs, InAppBillingProduct product)> PRODUCTS = new List<(bool, InAppBillingProduct)>();
		private static readonly List<(bool subs, InAppBillingPurchase purchase)> PURCHASES = new List<(bool, InAppBillingPurchase)>();
		private bool isConnected = false;

		/* the products the store offers; given by the app or a test, none are built in */
		public static void addProduct(ItemType itemType, InAppBillingProduct product)
		{
			lock (PRODUCTS)
				PRODUCTS.Add((itemType == ItemType.Subscription, product));
		}

		/* a purchase that only a test puts here; nothing in the stand-in ever makes one */
		public static void addPurchaseForTest(ItemType itemType, InAppBillingPurchase purchase)
		{
			lock (PURCHASES)
				PURCHASES.Add((itemType == ItemType.Subscription, purchase));
		}

		public Task<bool> ConnectAsync(bool enablePendingPurchases = true)
		{
			isConnected = true;
			return Task.FromResult(true);
		}

		public Task DisconnectAsync()
		{
			isConnected = false;
			return Task.CompletedTask;
		}

		private void checkConnected()
		{
			if (!isConnected)
				throw new InAppBillingPurchaseException(PurchaseError.ServiceUnavailable, "You are not connected to the Google Play App store.");
		}

		public Task<IEnumerable<InAppBillingProduct>> GetProductInfoAsync(ItemType itemType, params string[] productIds)
		{
			checkConnected();
			bool subs = itemType == ItemType.Subscription;
			lock (PRODUCTS)
				return Task.FromResult<IEnumerable<InAppBillingProduct>>(PRODUCTS.Where(p => p.subs == subs && productIds.Contains(p.product.ProductId)).Select(p => p.product).ToList());
		}

		public Task<IEnumerable<InAppBillingPurchase>> GetPurchasesAsync(ItemType itemType)
		{
			checkConnected();
			bool subs = itemType == ItemType.Subscription;
			lock (PURCHASES)
				return Task.FromResult<IEnumerable<InAppBillingPurchase>>(PURCHASES.Where(p => p.subs == subs).Select(p => p.purchase).ToList());
		}

		public async Task<InAppBillingPurchase> PurchaseAsync(string productId, ItemType itemType, string obfuscatedAccountId = null, string obfuscatedProfileId = null)
		{
			checkConnected();
			if (!(await GetProductInfoAsync(itemType, productId)).Any())
				throw new ArgumentException(productId + " does not exist");
			if ((await GetPurchasesAsync(itemType)).Any(p => p.ProductId == productId))
				throw new InAppBillingPurchaseException(PurchaseError.AlreadyOwned);
			// no one pays here: the purchase flow ends without a purchase
			throw new InAppBillingPurchaseException(PurchaseError.UserCancelled);
		}

		public Task<bool> ConsumePurchaseAsync(string productId, string transactionIdentifier)
		{
			checkConnected();
			lock (PURCHASES)
			{
				int i = PURCHASES.FindIndex(p => !p.subs && p.purchase.PurchaseToken == transactionIdentifier);
				if (i < 0)
					throw new InAppBillingPurchaseException(PurchaseError.NotOwned);
				PURCHASES.RemoveAt(i);
			}
			return Task.FromResult(true);
		}

		public Task<IEnumerable<(string Id, bool Success)>> FinalizePurchaseAsync(params string[] transactionIdentifier)
		{
			checkConnected();
			List<(string Id, bool Success)> result = new List<(string Id, bool Success)>();
			lock (PURCHASES)
			{
				foreach (string token in transactionIdentifier)
				{
					InAppBillingPurchase held = PURCHASES.Select(p => p.purchase).FirstOrDefault(p => p.PurchaseToken == token);
					if (held != null)
						held.IsAcknowledged = true;
					result.Add((token, held != null));
				}
			}
			return Task.FromResult<IEnumerable<(string Id, bool Success)>>(result);
		}
	}
}
