using GalriVo.Utility;
using GalriVo.InAppPurchase;

using System;
using System.Collections.Generic;

public abstract class InAppPurcahseHelper
{
	#region IAP Events
	public Action<string> DoOnRequestComplete;
	public Action<string> DoOnRequestFail;
	public Action<string> DoOnPurchaseComplete;
	public Action<string> DoOnPurchaseFailed;
	public Action<string> DoOnPurchaseVerifyComplete;
	public Action<string> DoOnPurchaseVerifyFailed;
	public Action<string> DoOnConsumeComplete;
	public Action<string> DoOnConsumeFailed;

	public Action<Dictionary<string, List<string>>> DoOnRestoreCompleted;
	public Action<string> DoOnRestoreFailed;
	#endregion
	
	#region Common Functions
	public abstract string ResolveSKUName(string sku);
	
	public abstract void StartUpdate();
	public abstract void StopUpdate();

	public static InAppPurcahseHelper CreateHelper()
	{
#if UNITY_ANDROID
		return new GoogleInAppPurcahseHelper();
#else
		return new DummyInAppPurcahseHelper();
#endif // UNITY_ANDROID
	}

	protected abstract void DoInitialize(string[] consumableItems, string[] nonconsumableItems);
	protected abstract void DoDeinitialize();

	protected abstract void RegisterRequest();
	protected abstract void UnRegisterRequest();
	
	protected abstract void RegisterPurchase();
	protected abstract void UnRegisterPurchase();
	
	protected abstract void RegisterRestore();
	protected abstract void UnRegisterRestore();

	protected abstract bool DoRestorePurchase();
	
	public abstract bool RequestIAPItems();
	public abstract bool RequestNonConsumableIAPItems();
	
	public abstract bool VerifyReceipts();
	public abstract int BuyProduct(string sku);
	public abstract int ProcessPurchaseResult(string result, out string sku);

	public static bool IsRestorePurchaseAvailable
	{
		get
		{
#if UNITY_ANDROID
			return true;
#else
			return false;
#endif // UNITY_ANDROID
		}
	}

	public void Initialize(string[] consumableItems, string[] nonconsumableItems)
	{
		if (consumableItems != null)
		{
			string[] processedConsumableItems = new string[consumableItems.Length];
			for (int i = 0; i < consumableItems.Length; i++)
			{
				processedConsumableItems[i] = ResolveSKUName(consumableItems[i]);
			}

			consumableItems = processedConsumableItems;
		}

		if (nonconsumableItems != null)
		{
			string[] processedNonconsumableItems = new string[nonconsumableItems.Length];
			for (int i = 0; i < nonconsumableItems.Length; i++)
			{
				processedNonconsumableItems[i] = ResolveSKUName(nonconsumableItems[i]);
			}

			nonconsumableItems = processedNonconsumableItems;
		}

		RegisterRequest();
		RegisterPurchase();

		DoInitialize(consumableItems, nonconsumableItems);
	}

	public void Deinitialize()
	{
		DoDeinitialize();

		UnRegisterPurchase();
		UnRegisterRequest();
	}

	protected virtual bool RegisterConsume()
	{
		return false;
	}

	protected virtual void UnRegisterConsume()
	{
	}

	public virtual bool ConsumeProducts(string[] skus)
	{
		return false;
	}

	public virtual bool InterpretErrorCode(string code)
	{
		return false;
	}

	public bool RestorePurchase()
	{
		RegisterRestore();
		return DoRestorePurchase();
	}
	#endregion

	#region IAP Wrappers
	protected void OnRequestComplete(List<ProductInfo> productInfo)
	{
		DebugUtils.LogAlways("[IAP.OnRequestComplete] Callback with product info: " + productInfo);
		string productsText = string.Empty;
		for (int i = 0; i < productInfo.Count; i++)
		{
			productsText += string.Format("{0}##{1}##{2}##{3}^^", productInfo[i].productIdentifier, productInfo[i].title, productInfo[i].localizedDescription, productInfo[i].price);
		}
		
		DebugUtils.Log("[IAP.OnRequestComplete] Parsing: " + productsText);
		OnRequestComplete(productsText);
	}
	
	protected void OnRequestComplete(string result)
	{
		if(DoOnRequestComplete != null)
			DoOnRequestComplete(result);
	}
	
	protected void OnRequestFail(string result)
	{
		if(DoOnRequestFail != null)
			DoOnRequestFail(result);
	}
	
	protected void OnPurchaseComplete(string result)
	{
		if(DoOnPurchaseComplete != null)
			DoOnPurchaseComplete(result);
	}
	
	protected void OnPurchaseFailed(string result)
	{
		if(DoOnPurchaseFailed != null && !InterpretErrorCode(result))
			DoOnPurchaseFailed(result);
	}

	protected void OnPurchaseVerifyComplete(string result)
	{
		if(DoOnPurchaseVerifyComplete != null)
			DoOnPurchaseVerifyComplete(result);
	}
	
	protected void OnPurchaseVerifyFailed(string result)
	{
		if(DoOnPurchaseVerifyFailed != null)
			DoOnPurchaseVerifyFailed(result);
	}
	
	protected void OnRestoreCompleted(Dictionary<string, List<string>> purchases)
	{
		UnRegisterRestore();
		if(DoOnRestoreCompleted != null)
			DoOnRestoreCompleted(purchases);
	}

	protected void OnRestoreFailed(string result)
	{
		UnRegisterRestore();
		if(DoOnRestoreFailed != null)
			DoOnRestoreFailed(result);
	}

	#endregion

	#region Helper Functions
	public static string[] CombineArrays(string[] array1, string[] array2)
	{
		int length = 0;
		if(array1 != null) length += array1.Length;
		if(array2 != null) length += array2.Length;

		if(length > 0)
		{
			string[] combined = new string[length];

			int index = 0;
			if (array1 != null)
			{
				array1.CopyTo(combined, index);
				index += array1.Length;
			}
			if (array2 != null)
			{
				array2.CopyTo(combined, index);
			}

			return combined;
		}

		return null;
	}
	#endregion
}
