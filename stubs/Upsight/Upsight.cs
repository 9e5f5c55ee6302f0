// Stand-in for the Upsight analytics plugin (PlayHaven content placements included): nothing is sent, and no placement
// has content.
public enum UpsightAndroidPurchaseResolution
{
	Bought,
	// The names other versions of the plugin give the same result.
	UpsightAndroidPurchaseResolutionVerified = Bought,
	SUCCESS = Bought,
}

public static class Upsight
{
	// Asks for the content of a placement (an announcement, a reminder): the ad service is not rebuilt, so there is none
	// and nothing is shown.
	public static void sendContentRequest(string placementID)
	{
		UnityEngine.Debug.Log("[Upsight] content request '" + placementID + "': no content");
	}

	public static void trackInAppPurchase(string sku, int quantity, UpsightAndroidPurchaseResolution resolution, double price, string orderId, string store)
	{
	}
}
