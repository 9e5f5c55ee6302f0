/*
 * Connects the shared purchase helper to the Android bindings. The base Initialize prefixes each
 * SKU and attaches the request and purchase callbacks. DoInitialize then passes the combined SKU
 * list to the bindings and starts them. StartUpdate runs the bindings' Update on Futile's
 * per-frame signal. ConsumeProducts consumes its SKUs one at a time: each completion or failure
 * callback starts the next one, and the chain ends by detaching the consume callbacks, stopping
 * updates and closing the waiting box.
 */
using JsonFx.Json;
using GalriVo.Utility;
using UnityEngine;
using GalriVo.InAppPurchase;
using System;

public class GoogleInAppPurcahseHelper : InAppPurcahseHelper
{
	/// <summary>
	/// Prefixed consumables followed by prefixed non-consumables. This is null when both inputs are
	/// null or empty, because CombineArrays returns null in that case.
	/// </summary>
	private string[] m_StoreItems;

	public override string ResolveSKUName(string sku)
	{
		// Example: "gems" becomes "android_gems". A null or empty SKU gives an empty string, not a
		// bare prefix.
		return !String.IsNullOrEmpty(sku) ? string.Format("android_{0}", sku) : String.Empty;
	}

	public override void StartUpdate()
	{
		// Each call adds another subscription, so each StartUpdate needs exactly one matching
		// StopUpdate.
		Futile.instance.SignalUpdate += IAPBindingsAndroid.Update;
	}

	public override void StopUpdate()
	{
		Futile.instance.SignalUpdate -= IAPBindingsAndroid.Update;
	}

	protected override void RegisterRequest()
	{
		IAPBindingsAndroid.OnRequestComplete += OnRequestComplete;
		IAPBindingsAndroid.OnRequestFail += OnRequestFail;
	}

	protected override void UnRegisterRequest()
	{
		IAPBindingsAndroid.OnRequestComplete -= OnRequestComplete;
		IAPBindingsAndroid.OnRequestFail -= OnRequestFail;
	}

	protected override void RegisterPurchase()
	{
		IAPBindingsAndroid.OnPurchaseComplete += OnPurchaseComplete;
		IAPBindingsAndroid.OnPurchaseFailed += OnPurchaseFailed;
		IAPBindingsAndroid.OnPurchaseVerifyComplete += OnPurchaseVerifyComplete;
	}

	protected override void UnRegisterPurchase()
	{
		IAPBindingsAndroid.OnPurchaseComplete -= OnPurchaseComplete;
		IAPBindingsAndroid.OnPurchaseFailed -= OnPurchaseFailed;
		IAPBindingsAndroid.OnPurchaseVerifyComplete -= OnPurchaseVerifyComplete;
	}

	protected override void RegisterRestore()
	{
		IAPBindingsAndroid.OnRestoreComplete += OnRestoreCompleted;
		IAPBindingsAndroid.OnRestoreFailed += OnRestoreFailed;
	}

	protected override void UnRegisterRestore()
	{
		IAPBindingsAndroid.OnRestoreComplete -= OnRestoreCompleted;
		IAPBindingsAndroid.OnRestoreFailed -= OnRestoreFailed;
	}

	protected override void DoInitialize(string[] consumableItems, string[] nonconsumableItems)
	{
		m_StoreItems = CombineArrays(consumableItems, nonconsumableItems);
		IAPBindingsAndroid.SetPurchaseItems(m_StoreItems);

		IAPBindingsAndroid.StartUpdate();
	}

	protected override void DoDeinitialize()
	{
		IAPBindingsAndroid.StopUpdate();
	}

	public override bool RequestIAPItems()
	{
		return IAPBindingsAndroid.RequestIAPItems(m_StoreItems);
	}

	public override bool RequestNonConsumableIAPItems()
	{
		// The Android item request already covers both kinds of item, so this reuses the combined
		// list.
		return RequestIAPItems();
	}

	public override bool VerifyReceipts()
	{
		return IAPBindingsAndroid.VerifyAllPurchaseReceipts();
	}

	public override int BuyProduct(string sku)
	{
		DebugUtils.Log("AndroidAppPurchaseHelper SKU is : " + sku);
		// A binding success becomes 0 and a refusal becomes -1.
		return IAPBindingsAndroid.BuyProduct(sku) ? 0 : -1;
	}

	protected override bool RegisterConsume()
	{
		// Consume results arrive on the same events as purchase results. While Initialize's
		// purchase hooks are attached, each consume result also reaches the purchase handlers.
		IAPBindingsAndroid.OnPurchaseComplete += OnConsumeCompleted;
		IAPBindingsAndroid.OnPurchaseFailed += OnConsumeFailed;
		return true;
	}

	protected override void UnRegisterConsume()
	{
		IAPBindingsAndroid.OnPurchaseComplete -= OnConsumeCompleted;
		IAPBindingsAndroid.OnPurchaseFailed -= OnConsumeFailed;
	}

	private string[] m_ConsumeSkus;
	/// <summary>
	/// Index of the next SKU to consume. It is advanced by each consume call.
	/// </summary>
	private int m_CurrentConsumeSku;

	public override bool ConsumeProducts(string[] skus)
	{
		// Null or empty input returns false without starting updates or attaching callbacks.
		if (skus != null && skus.Length > 0)
		{
			m_ConsumeSkus = new string[skus.Length];
			for (int i = 0; i < skus.Length; i++)
			{
				// Callers pass bare SKUs, and each one is prefixed here.
				m_ConsumeSkus[i] = ResolveSKUName(skus[i]);
			}
			m_CurrentConsumeSku = 0;

			if (m_ConsumeSkus != null && m_CurrentConsumeSku < m_ConsumeSkus.Length)
			{
				// Hooks are attached before the first consume so that its result reaches
				// OnConsumeCompleted or OnConsumeFailed.
				StartUpdate();
				RegisterConsume();
				// The post-increment consumes index 0 and leaves the index at 1. The callbacks
				// issue the remaining calls.
				if (IAPBindingsAndroid.ConsumeProduct(m_ConsumeSkus[m_CurrentConsumeSku++]))
				{
					GalriVo.UIFramework.UIWaitingMessageBox.instance.PostOpen();
					return true;
				}
				else
				{
					// If the first call is refused, the setup above is undone and false is
					// returned. No waiting box has been opened at this point.
					StopUpdate();
					UnRegisterConsume();
				}
			}
		}
		return false;
	}

	protected void OnConsumeCompleted(string sku)
	{
		if (DoOnConsumeComplete != null)
			DoOnConsumeComplete(sku);

		// With SKUs a and b, a's result consumes b. b's result then finds the index at 2, equal to
		// the length, which ends the chain.
		if (m_ConsumeSkus != null && m_CurrentConsumeSku < m_ConsumeSkus.Length)
		{
			if (IAPBindingsAndroid.ConsumeProduct(m_ConsumeSkus[m_CurrentConsumeSku++]))
			{
				return;
			}
		}

		// Reached when the list is used up or the next consume is refused. Any SKUs still left are
		// then skipped.
		StopUpdate();
		UnRegisterConsume();
		GalriVo.UIFramework.UIWaitingMessageBox.instance.Close();
	}

	protected void OnConsumeFailed(string result)
	{
		if (DoOnConsumeFailed != null)
			DoOnConsumeFailed(result);

		// A failure does not stop the chain, and the next SKU is still tried.
		if (m_ConsumeSkus != null && m_CurrentConsumeSku < m_ConsumeSkus.Length)
		{
			if (IAPBindingsAndroid.ConsumeProduct(m_ConsumeSkus[m_CurrentConsumeSku++]))
			{
				return;
			}
		}

		StopUpdate();
		UnRegisterConsume();
		GalriVo.UIFramework.UIWaitingMessageBox.instance.Close();
	}

	public override int ProcessPurchaseResult(string result, out string sku)
	{
		// The raw result is returned unparsed as the SKU, with 0.
		sku = result;
		return 0;
	}

	protected override bool DoRestorePurchase()
	{
		// Returns true whatever the binding does. The outcome arrives through the restore
		// callbacks that RestorePurchase attached beforehand.
		IAPBindingsAndroid.RestorePurchases();
		return true;
	}
}
