// Stand-in for Prime31's Google In-App Billing plugin (GoogleIAB, GoogleIABManager, GooglePurchase, GoogleSkuInfo):
// a store where nothing is paid. Billing is supported and the requested items are listed, but a purchase fails as
// the store answers when the player does not pay (response 1, user canceled). Only a test's own call,
// GoogleIAB.SetPaidForTest(true), makes purchases go through; the store signs what it sells, and an item still owned
// can't be bought again. As on the device, the answers come on a later frame.
using System;
using System.Collections.Generic;
using UnityEngine;

public class GooglePurchase
{
	public string orderId;
	public string productId;
	public string purchaseToken;
	public string originalJson;
	public string signature;

	public override string ToString()
	{
		return string.Format("<GooglePurchase> productId: {0}, orderId: {1}", productId, orderId);
	}
}

public class GoogleSkuInfo
{
	public string productId;
	public string title;
	public string price;
	public string description;

	public override string ToString()
	{
		return string.Format("<GoogleSkuInfo> productId: {0}, title: {1}, price: {2}", productId, title, price);
	}
}

public class GoogleIABManager : MonoBehaviour
{
	public static event Action billingSupportedEvent;
	public static event Action<string> billingNotSupportedEvent;
	public static event Action<List<GooglePurchase>, List<GoogleSkuInfo>> queryInventorySucceededEvent;
	public static event Action<string> queryInventoryFailedEvent;
	public static event Action<string, string> purchaseCompleteAwaitingVerificationEvent;
	public static event Action<GooglePurchase> purchaseSucceededEvent;
	public static event Action<string, int> purchaseFailedEvent;
	public static event Action<GooglePurchase> consumePurchaseSucceededEvent;
	public static event Action<string> consumePurchaseFailedEvent;

	static GoogleIABManager s_Instance;
	static readonly Queue<Action> s_Answers = new Queue<Action>();

	static GoogleIABManager()
	{
		// A new start of the app: no answer pending and nobody listening yet.
		PlayerLoop.reset += () =>
		{
			s_Instance = null;
			s_Answers.Clear();
			billingSupportedEvent = null;
			billingNotSupportedEvent = null;
			queryInventorySucceededEvent = null;
			queryInventoryFailedEvent = null;
			purchaseCompleteAwaitingVerificationEvent = null;
			purchaseSucceededEvent = null;
			purchaseFailedEvent = null;
			consumePurchaseSucceededEvent = null;
			consumePurchaseFailedEvent = null;
		};
	}

	// The store's answers are delivered on the next frame, as the native plugin's messages are.
	internal static void Answer(Action answer)
	{
		if (s_Instance == null)
			s_Instance = new GameObject("GoogleIABManager").AddComponent<GoogleIABManager>();
		s_Answers.Enqueue(answer);
	}

	void Update()
	{
		for (int count = s_Answers.Count; count > 0; count--)
			s_Answers.Dequeue()();
	}

	internal static void BillingSupported() { if (billingSupportedEvent != null) billingSupportedEvent(); }
	internal static void BillingNotSupported(string error) { if (billingNotSupportedEvent != null) billingNotSupportedEvent(error); }
	internal static void QueryInventorySucceeded(List<GooglePurchase> purchases, List<GoogleSkuInfo> skus) { if (queryInventorySucceededEvent != null) queryInventorySucceededEvent(purchases, skus); }
	internal static void QueryInventoryFailed(string error) { if (queryInventoryFailedEvent != null) queryInventoryFailedEvent(error); }
	internal static void PurchaseAwaitingVerification(string data, string signature) { if (purchaseCompleteAwaitingVerificationEvent != null) purchaseCompleteAwaitingVerificationEvent(data, signature); }
	internal static void PurchaseSucceeded(GooglePurchase purchase) { if (purchaseSucceededEvent != null) purchaseSucceededEvent(purchase); }
	internal static void PurchaseFailed(string error, int response) { if (purchaseFailedEvent != null) purchaseFailedEvent(error, response); }
	internal static void ConsumeSucceeded(GooglePurchase purchase) { if (consumePurchaseSucceededEvent != null) consumePurchaseSucceededEvent(purchase); }
	internal static void ConsumeFailed(string error) { if (consumePurchaseFailedEvent != null) consumePurchaseFailedEvent(error); }
}

public static class GoogleIAB
{
	static bool s_Bound;
	static bool s_PaidForTest;
	static int s_Orders;
	static readonly List<GooglePurchase> s_Owned = new List<GooglePurchase>();

	static GoogleIAB()
	{
		PlayerLoop.reset += () =>
		{
			s_Bound = false;
			s_PaidForTest = false;
			s_Owned.Clear();
		};
	}

	// The store signs each purchase's data, as Google Play does with the app's key pair; a receipt check (the
	// service-server stand-in) tells a receipt the store issued from any other.
	static readonly byte[] s_SigningKey = System.Text.Encoding.ASCII.GetBytes("stand-in store key");

	internal static string Sign(string purchaseData)
	{
		using (System.Security.Cryptography.HMACSHA256 hmac = new System.Security.Cryptography.HMACSHA256(s_SigningKey))
			return Convert.ToBase64String(hmac.ComputeHash(System.Text.Encoding.UTF8.GetBytes(purchaseData)));
	}

	internal static bool IsSignedByStore(string purchaseData, string signature)
	{
		return purchaseData != null && signature == Sign(purchaseData);
	}

	// For tests only: whether the player pays for the purchases that follow.
	public static void SetPaidForTest(bool paid)
	{
		s_PaidForTest = paid;
	}

	public static void init(string publicKey)
	{
		s_Bound = true;
		GoogleIABManager.Answer(GoogleIABManager.BillingSupported);
	}

	public static void unbindService()
	{
		s_Bound = false;
	}

	public static void queryInventory(string[] skus)
	{
		if (!s_Bound)
		{
			GoogleIABManager.Answer(() => GoogleIABManager.QueryInventoryFailed("Billing service is not bound (response: 3:Billing Unavailable)"));
			return;
		}
		// As Google Play's inventory: every purchase owned, and the details of the items asked for.
		List<GooglePurchase> owned = new List<GooglePurchase>(s_Owned);
		List<GoogleSkuInfo> listed = new List<GoogleSkuInfo>();
		foreach (string sku in skus ?? new string[0])
			listed.Add(new GoogleSkuInfo { productId = sku, title = sku, price = "US$0.99", description = sku });
		GoogleIABManager.Answer(() => GoogleIABManager.QueryInventorySucceeded(owned, listed));
	}

	public static void purchaseProduct(string sku)
	{
		if (!s_Bound || !s_PaidForTest)
		{
			GoogleIABManager.Answer(() => GoogleIABManager.PurchaseFailed("User canceled. (response: 1:User Canceled)", 1));
			return;
		}
		if (s_Owned.Exists(owned => owned.productId == sku))
		{
			GoogleIABManager.Answer(() => GoogleIABManager.PurchaseFailed("Unable to buy item (response: 7:Item Already Owned)", 7));
			return;
		}
		GooglePurchase purchase = new GooglePurchase { orderId = "GPA.TEST-" + (++s_Orders), productId = sku, purchaseToken = Guid.NewGuid().ToString("N") };
		purchase.originalJson = MiniJsonExtensions.toJson(new Dictionary<string, object> { { "orderId", purchase.orderId }, { "productId", sku }, { "purchaseToken", purchase.purchaseToken } });
		purchase.signature = Sign(purchase.originalJson);
		s_Owned.Add(purchase);
		GoogleIABManager.Answer(() =>
		{
			GoogleIABManager.PurchaseAwaitingVerification(purchase.originalJson, purchase.signature);
			GoogleIABManager.PurchaseSucceeded(purchase);
		});
	}

	public static void consumeProduct(string sku)
	{
		GooglePurchase purchase = s_Owned.Find(owned => owned.productId == sku);
		if (purchase == null)
		{
			GoogleIABManager.Answer(() => GoogleIABManager.ConsumeFailed("Item not owned. (response: 8:Item not owned)"));
			return;
		}
		s_Owned.Remove(purchase);
		GoogleIABManager.Answer(() => GoogleIABManager.ConsumeSucceeded(purchase));
	}

	public static void consumeProducts(string[] skus)
	{
		foreach (string sku in skus)
			consumeProduct(sku);
	}
}
