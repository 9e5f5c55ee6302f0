// Stand-in for the Upsight analytics plugin: nothing is sent.
public enum UpsightAndroidPurchaseResolution
{
	Bought,
	// The names other versions of the plugin give the same result.
	UpsightAndroidPurchaseResolutionVerified = Bought,
	SUCCESS = Bought,
}

public static class Upsight
{
	public static void trackInAppPurchase(string sku, int quantity, UpsightAndroidPurchaseResolution resolution, double price, string orderId, string store)
	{
	}
}
