// Stand-in for the OpenIAB in-app store: it knows no prices and every purchase fails unpaid,
// unless a test calls PayNextPurchaseForTest.
using System;

namespace OnePF
{
	public class SkuDetails
	{
		public string Price;
	}

	public class Purchase
	{
		public string Sku;
	}

	public class Inventory
	{
		public SkuDetails GetSkuDetails(string sku)
		{
			return null;
		}
	}

	public static class OpenIABEventManager
	{
		public static event Action<Inventory> queryInventorySucceededEvent;
		public static event Action<Purchase> purchaseSucceededEvent;
		public static event Action<int, string> purchaseFailedEvent;

		internal static void QueryDone(Inventory inventory) { queryInventorySucceededEvent?.Invoke(inventory); }
		internal static void Paid(Purchase purchase) { purchaseSucceededEvent?.Invoke(purchase); }
		internal static void Failed(int code, string message) { purchaseFailedEvent?.Invoke(code, message); }
	}

	public static class OpenIAB
	{
		static bool payNext;

		// For tests only: the next purchase succeeds.
		public static void PayNextPurchaseForTest()
		{
			payNext = true;
		}

		public static void queryInventory(string[] skus)
		{
			ServiceLog.Record("store: query inventory " + string.Join(", ", skus ?? new string[0]));
			OpenIABEventManager.QueryDone(new Inventory());
		}

		public static void purchaseProduct(string sku, string payload)
		{
			bool pay = payNext;
			payNext = false;
			ServiceLog.Record("store: purchase " + sku + (pay ? " paid" : " failed"));
			if (pay)
				OpenIABEventManager.Paid(new Purchase { Sku = sku });
			else
				OpenIABEventManager.Failed(1, "payment not made");
		}
	}
}
