/*
 * Keeps a case-insensitive map from product id to StoreProduct, filled from the billing plug-in's
 * inventory answers, and turns the plug-in's answers into EventManager store events. Refresh and
 * Purchase only set a waiting state and send a request. The handlers, hooked up in OnEnable and
 * unhooked in OnDisable, set the state back and raise the matching refresh or transaction event.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Store over Google's billing plug-in. Billing's answers, not a timer, move the state: REFRESHING
/// or PURCHASING while it asks, READY when it answers, NOT_SUPPORTED when billing is unavailable.
/// </summary>
public class StoreManagerAndroid : StoreManagerBase
{
	public override void Awake()
	{
		base.Awake();

		// Keys reach ManualStart in lower case while the store screen asks in their own case.
		m_productsInfoDictionary = new Dictionary<string, StoreProduct>(StringComparer.OrdinalIgnoreCase);
	}

	public override void OnEnable()
	{
		GoogleIAB.queryInventorySucceededEvent += OnQueryInventorySucceeded;
		GoogleIAB.billingNotSupportedEvent += OnBillingNotSupported;
		GoogleIAB.purchaseSucceededEvent += OnPurchaseSucceeded;
		GoogleIAB.purchaseFailedEvent += OnPurchaseFailed;
		GoogleIAB.purchaseCancelledEvent += OnPurchaseCancelled;
	}

	public override void OnDisable()
	{
		GoogleIAB.queryInventorySucceededEvent -= OnQueryInventorySucceeded;
		GoogleIAB.billingNotSupportedEvent -= OnBillingNotSupported;
		GoogleIAB.purchaseSucceededEvent -= OnPurchaseSucceeded;
		GoogleIAB.purchaseFailedEvent -= OnPurchaseFailed;
		GoogleIAB.purchaseCancelledEvent -= OnPurchaseCancelled;
	}

	public override void Update()
	{
	}

	public override void Refresh()
	{
		SetState(State.REFRESHING);
		// Asks about every key in m_productKeys in one request; of the answers, this class handles
		// OnQueryInventorySucceeded and OnBillingNotSupported.
		GoogleIAB.queryInventory(m_productKeys.ToArray());
	}

	public override StoreProduct GetProduct(string productIdentifier)
	{
		StoreProduct product;
		// An unknown id gives null instead of throwing.
		return m_productsInfoDictionary.TryGetValue(productIdentifier, out product) ? product : null;
	}

	public override bool Purchase(string productIdentifier)
	{
		m_productBeingPurchased = productIdentifier;
		SetState(State.PURCHASING);
		GoogleIAB.purchaseProduct(productIdentifier);
		// True means only that the request was sent; the result comes later through one of the
		// three purchase handlers.
		return true;
	}

	private void OnQueryInventorySucceeded(List<GoogleSkuInfo> skus)
	{
		foreach (GoogleSkuInfo sku in skus)
		{
			// The indexer replaces an entry from an earlier refresh instead of throwing on a
			// repeated id, and ids missing from this answer keep their old entry.
			m_productsInfoDictionary[sku.productId] = StoreProduct.CreateProduct(sku);
		}

		SetState(State.READY);
		EventManager.RaiseOnStoreRefresh(true, string.Empty);
	}

	private void OnBillingNotSupported(string error)
	{
		SetState(State.NOT_SUPPORTED);
		EventManager.RaiseOnStoreRefresh(false, error);
	}

	private void OnPurchaseSucceeded(string productIdentifier)
	{
		StoreProduct product = GetProduct(productIdentifier);

		SetState(State.READY);
		EventManager.RaiseOnStoreItemTransactionComplete(productIdentifier, product.title, product.amount, product.price, product.currencyCode, true, string.Empty);
	}

	private void OnPurchaseFailed(string productIdentifier, string error)
	{
		// An unknown id still gets a failure event, with "?" for its title, price and currency;
		// the amount passed is 0 because nothing was bought.
		StoreProduct product = GetProduct(productIdentifier) ?? new StoreProduct { title = "?", price = "?", currencyCode = "?" };

		SetState(State.READY);
		EventManager.RaiseOnStoreItemTransactionComplete(productIdentifier, product.title, 0, product.price, product.currencyCode, false, error);
	}

	private void OnPurchaseCancelled(string productIdentifier)
	{
		StoreProduct product = GetProduct(productIdentifier);

		SetState(State.READY);
		EventManager.RaiseOnStoreItemTransactionCancelled(productIdentifier, product.title, product.price, product.currencyCode);
	}
}
