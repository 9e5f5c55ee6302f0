/// <summary>
/// Stands in for the store wherever CreateHelper does not choose the Android helper, and does
/// nothing. SKUs pass through unchanged, and the registration, initialize and update hooks are
/// empty. Item requests, receipt checks and restores return false, and BuyProduct and
/// ProcessPurchaseResult return -1 with an empty SKU. Every store action therefore reports failure
/// without calling any platform binding.
/// </summary>
public class DummyInAppPurcahseHelper : InAppPurcahseHelper
{
	#region Common Functions
	public override string ResolveSKUName(string sku)
	{
		return sku;
	}

	public override void StartUpdate()
	{
	}

	public override void StopUpdate()
	{
	}

	protected override void RegisterRequest()
	{
	}

	protected override void UnRegisterRequest()
	{
	}
	
	protected override void RegisterPurchase()
	{
	}

	protected override void UnRegisterPurchase()
	{		
	}

	protected override void RegisterRestore()
	{
	}

	protected override void UnRegisterRestore()
	{
	}

	protected override void DoInitialize(string[] consumableItems, string[] nonconsumableItems)
	{
	}

	protected override void DoDeinitialize()
	{
	}
	
	public override bool RequestIAPItems()
	{
		return false;
	}
	
	public override bool RequestNonConsumableIAPItems()
	{
		return false;
	}
	
	public override bool VerifyReceipts()
	{
		return false;
	}

	public override int BuyProduct(string sku)
	{
		return -1;
	}

	public override int ProcessPurchaseResult(string result, out string sku)
	{
		sku = string.Empty;
		return -1;
	}

	protected override bool DoRestorePurchase()
	{
		return false;
	}
	#endregion
}
