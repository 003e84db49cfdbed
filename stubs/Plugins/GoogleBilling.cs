// Stand-in for Google's in-app billing plug-in: a billing service, not rebuilt. It answers on the next
// frame, as the service would, and unpaid: a purchase fails unless a test's own call marks it paid,
// and it knows no products unless a test or the example adds them.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class GoogleSkuInfo
{
	public string productId;
	public string title;
	public string description;
	public string price;
}

public static class GoogleIAB
{
	public enum PurchaseAnswer { Unpaid, Paid, Cancelled }

	/// <summary>False makes billing answer that it is not supported on this device.</summary>
	public static bool billingSupported = true;

	static readonly Dictionary<string, GoogleSkuInfo> s_products = new Dictionary<string, GoogleSkuInfo>(StringComparer.OrdinalIgnoreCase);
	static readonly Dictionary<string, PurchaseAnswer> s_answers = new Dictionary<string, PurchaseAnswer>(StringComparer.OrdinalIgnoreCase);

	public static event Action<List<GoogleSkuInfo>> queryInventorySucceededEvent;
	public static event Action<string> billingNotSupportedEvent;
	public static event Action<string> purchaseSucceededEvent;
	public static event Action<string, string> purchaseFailedEvent;
	public static event Action<string> purchaseCancelledEvent;

	public static void AddProduct(GoogleSkuInfo sku) { s_products[sku.productId] = sku; }
	public static void SetPurchaseAnswer(string productId, PurchaseAnswer answer) { s_answers[productId] = answer; }
	public static void Reset() { s_products.Clear(); s_answers.Clear(); billingSupported = true; }

	public static void queryInventory(string[] skus)
	{
		Host.Post(() =>
		{
			if (!billingSupported) { billingNotSupportedEvent?.Invoke("Billing is not supported on this device"); return; }
			queryInventorySucceededEvent?.Invoke(skus.Where(s_products.ContainsKey).Select(s => s_products[s]).ToList());
		});
	}

	public static void purchaseProduct(string sku)
	{
		Host.Post(() =>
		{
			s_answers.TryGetValue(sku, out PurchaseAnswer answer);
			if (!billingSupported || !s_products.ContainsKey(sku)) purchaseFailedEvent?.Invoke(sku, "Item unavailable");
			else if (answer == PurchaseAnswer.Paid) purchaseSucceededEvent?.Invoke(sku);
			else if (answer == PurchaseAnswer.Cancelled) purchaseCancelledEvent?.Invoke(sku);
			else purchaseFailedEvent?.Invoke(sku, "Payment was not completed");
		});
	}
}
