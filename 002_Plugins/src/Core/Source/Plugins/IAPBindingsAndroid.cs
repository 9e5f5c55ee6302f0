/*
 * Stores Android purchases on disk until a verify server accepts them, and forwards the billing
 * plugin's callbacks as this class's own events. init attaches the handlers, and the
 * billing-supported callback sets the flag that allows queries, purchases and consumes. A purchase
 * awaiting verification is written to the unverified file and the first record in it is sent.
 * Update polls that request and removes the record by currentPurchaseId when the server reports
 * success. The shared static state is supported, wwwVerifyPurchase, currentPurchaseId, iv and
 * SkuPriceLookup, so only one verification is in flight at a time.
 */
#region

using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;
using JsonFx.Json;
using GalriVo.Utility;
using UnityEngine;

#endregion

namespace GalriVo
{
	public class IAPBindingsAndroid
	{
		/// <summary>
		/// The string holds a product list, a product id, error text or a raw server response,
		/// depending on which event raises it.
		/// </summary>
		public delegate void Complete (string result);

		/// <summary>
		/// Each event is raised only after a null check, so an event with no handlers attached is
		/// simply skipped.
		/// </summary>
		public static event Complete OnRequestComplete;
		public static event Complete OnPurchaseComplete;
		public static event Complete OnPurchaseFailed;
		public static event Complete OnRequestFail;
		public static event Complete OnPurchaseVerifyComplete;
		public static event Complete OnPurchaseVerifyFailed;

		/// <summary>
		/// Stays false until billingSupportedEvent arrives after init, and shutdown clears it;
		/// while it is false, RequestIAPItems, BuyProduct and ConsumeProduct return false and do
		/// nothing.
		/// </summary>
		private static bool supported = false;

		/// <summary>
		/// VerifyPurchaseReceipt returns false while this is empty, so it must be set before any
		/// verification.
		/// </summary>
		public static string PlayerId = System.String.Empty;
		/// <summary>
		/// Used as the literal prefix of "/AndroidVerify", so it must hold everything before the
		/// path, scheme included.
		/// </summary>
		public static string ServiceServerIP = System.String.Empty;

		/// <summary>
		/// Non-null means a verify request is pending; VerifyPurchaseReceipt creates one only when
		/// this is null, and Update disposes it and sets it back to null once the request finishes.
		/// </summary>
		private static WWW wwwVerifyPurchase = null;
		/// <summary>
		/// VerifyPurchaseReceipt replaces this with a freshly generated IV before encrypting, and
		/// sends the same IV as d1 alongside the ciphertext d2.
		/// </summary>
		private static byte[] iv = {0x35, 0x37, 0x41, 0x36, 0x51, 0x33, 0x45, 0x53}; // Your initialization vector
		// Encryption Key
		private static readonly byte[] pk = {0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00}; // Provide your public key

		#region Event Methods

		/// <summary>
		/// Hooks Update into the Futile update signal.
		/// </summary> 
		public static void StartUpdate ()
		{
			// If this is never called, Update never runs, so no verify response is handled and the
			// pending request is never cleared.
			Futile.instance.SignalUpdate += Update;
		}

		public static void StopUpdate ()
		{
			Futile.instance.SignalUpdate -= Update;
		}

		#endregion

		#region EXPOSED API FUNCTIONS

		#region billing java <--> Unity3d

		/// <summary>
		/// Maps productId to the price parsed in queryInventorySucceededEvent (0 when parsing
		/// fails); it is read to report a purchase price.
		/// </summary>
		public static Dictionary<string,double> SkuPriceLookup = new Dictionary<string, double>();

		/// <summary>
		/// The handlers are attached before GoogleIAB.init, so callbacks triggered by init already
		/// have handlers in place.
		/// </summary>
		public static void init (string publicKey)
		{
			GoogleIABManager.billingSupportedEvent += billingSupportedEvent;
			GoogleIABManager.billingNotSupportedEvent += billingNotSupportedEvent;
			GoogleIABManager.queryInventorySucceededEvent += queryInventorySucceededEvent;
			GoogleIABManager.queryInventoryFailedEvent += queryInventoryFailedEvent;
			GoogleIABManager.purchaseCompleteAwaitingVerificationEvent += purchaseCompleteAwaitingVerificationEvent;
			GoogleIABManager.purchaseSucceededEvent += purchaseSucceededEvent;
			GoogleIABManager.purchaseFailedEvent += purchaseFailedEvent;
			GoogleIABManager.consumePurchaseSucceededEvent += consumePurchaseSucceededEvent;
			GoogleIABManager.consumePurchaseFailedEvent += consumePurchaseFailedEvent;


			GoogleIAB.init (publicKey);
		}
		
		
		/// <summary>
		/// Undoes init in the same order it was done: it clears supported, detaches the same nine
		/// handlers and unbinds the service; init can attach them again afterwards.
		/// </summary>
		public static void shutdown ()
		{
			supported = false;
			GoogleIABManager.billingSupportedEvent -= billingSupportedEvent;
			GoogleIABManager.billingNotSupportedEvent -= billingNotSupportedEvent;
			GoogleIABManager.queryInventorySucceededEvent -= queryInventorySucceededEvent;
			GoogleIABManager.queryInventoryFailedEvent -= queryInventoryFailedEvent;
			GoogleIABManager.purchaseCompleteAwaitingVerificationEvent -= purchaseCompleteAwaitingVerificationEvent;
			GoogleIABManager.purchaseSucceededEvent -= purchaseSucceededEvent;
			GoogleIABManager.purchaseFailedEvent -= purchaseFailedEvent;
			GoogleIABManager.consumePurchaseSucceededEvent -= consumePurchaseSucceededEvent;
			GoogleIABManager.consumePurchaseFailedEvent -= consumePurchaseFailedEvent;
			
			GoogleIAB.unbindService ();
		}
		
		/// <summary>
		/// A true result only means the query was issued; the products arrive later through
		/// OnRequestComplete, or an error through OnRequestFail.
		/// </summary>
		public static bool RequestIAPItems (string[] items)
		{
			if (supported) {
				GoogleIAB.queryInventory (items);
				return true;
			} else {
				return false;
			}
		}
		
		/// <summary>
		/// A true result only means the purchase started; the outcome arrives through the purchase
		/// callbacks below.
		/// </summary>
		public static bool BuyProduct (string sku)
		{
			if (supported) {
				GoogleIAB.purchaseProduct (sku);
				return true;
			} else {
				return false;
			}
		}


		/// <summary>
		/// The result arrives through consumePurchaseSucceededEvent or consumePurchaseFailedEvent.
		/// </summary>
		public static bool ConsumeProduct (string sku)
		{
			if (supported) {
				
				GoogleIAB.consumeProduct (sku);
				
				return true;
			} else {
				return false;
			}
		}

		#endregion


		/// <summary>
		/// Runs once per frame after StartUpdate and returns at once unless a request exists and
		/// has finished.
		/// </summary>
		public static void Update ()
		{
			if( wwwVerifyPurchase == null) return;
			if( wwwVerifyPurchase.isDone)
			{
				// On a transport error the record stays in the file, so a later
				// VerifyAllPurchaseReceipts sends it again.
				if(!string.IsNullOrEmpty(wwwVerifyPurchase.error))
				{
					UnityEngine.Debug.Log("Verify purchase failed: " + wwwVerifyPurchase.error);
					if (OnPurchaseVerifyFailed != null)
						OnPurchaseVerifyFailed(wwwVerifyPurchase.error);
					wwwVerifyPurchase.Dispose();
					wwwVerifyPurchase = null;
					return;
				}
				else if (wwwVerifyPurchase.text == null)
				{
					UnityEngine.Debug.Log("Verify purchase failed: null response");
					if (OnPurchaseVerifyFailed != null)
						OnPurchaseVerifyFailed("no response");
					wwwVerifyPurchase.Dispose();
					wwwVerifyPurchase = null;
					return;
				}

				DebugUtils.Log(@"Verify purchase json response: " + wwwVerifyPurchase.text);
				Dictionary<string, object> testObj =
			        JsonReader.Deserialize <Dictionary<string, object>>(wwwVerifyPurchase.text);

		        if(testObj != null && testObj.ContainsKey("error"))
		        {
                    string error = testObj["error"] as string;

                    
					// Only an "error" value that is an empty string counts as success:
					// {"error":""} passes, while {"error":"bad"} or a non-string value fails, and
					// a missing key falls to the else branch.
					if (error != null && error.Length == 0)
					{
                       
                        // Removing the record stops VerifyAllPurchaseReceipts from sending this
                        // purchase again.
                        RemovePurchaseId(currentPurchaseId);

						if (OnPurchaseVerifyComplete != null)
							OnPurchaseVerifyComplete(wwwVerifyPurchase.text);
		            }
		            else
		            {
		            	UnityEngine.Debug.Log("Verify failed for id: " + currentPurchaseId);
					    if (OnPurchaseVerifyFailed != null)
						    OnPurchaseVerifyFailed(wwwVerifyPurchase.text);
		            }
		        }
		        else
		        {
		        	UnityEngine.Debug.Log("No status key or valid key in json");
					if (OnPurchaseVerifyFailed != null)
						OnPurchaseVerifyFailed(wwwVerifyPurchase.text);
		        }

				UnityEngine.Debug.Log("Verify purchase finished: " + currentPurchaseId);
				// Clearing the field lets VerifyPurchaseReceipt start the next request.
				wwwVerifyPurchase.Dispose();
				wwwVerifyPurchase = null;
			}
		}

		#region Event
		static void billingSupportedEvent ()
		{
			supported = true;
			UnityEngine.Debug.Log ("billingSupportedEvent");
	    }
	    
	    
		static void billingNotSupportedEvent (string error)
		{
			supported = false;
			UnityEngine.Debug.Log ("billingNotSupportedEvent: " + error);
	    }		
	    
		/// <summary>
		/// You can parse the skus and determine price based on region
		/// </summary>
		/// <param name="purchases"></param>
		/// <param name="skus"></param>
		static void queryInventorySucceededEvent (List<GooglePurchase> purchases, List<GoogleSkuInfo> skus)
		{
			// Purchases the store still reports as owned are consumed first, and then the SKUs are
			// turned into the product list string.
			GalriVo.Utility.DebugUtils.Log (string.Format ("queryInventorySucceededEvent. total purchases: {0}, total skus: {1}", purchases.Count, skus.Count));
			Prime31.Utils.logObject (purchases);
			Prime31.Utils.logObject (skus);

			// 消费掉 非消耗品了
			if (purchases.Count > 0) {
				// Gathers every owned productId and consumes them all in one call.
				string[] items = new string[purchases.Count];
				
				int i = 0;
				foreach (var items1 in purchases) {
					items [i++] = items1.productId;
				}
				
				GoogleIAB.consumeProducts (items);
			}
			
			string result = string.Empty;
			// Sorting keeps the output order by productId, whatever order the store returned.
			skus.Sort ((GoogleSkuInfo x, GoogleSkuInfo y) => {return x.productId.CompareTo (y.productId);}); 
			
			// 商品数据
			if (null == SkuPriceLookup)
				SkuPriceLookup = new Dictionary<string, double> ();
			else
				SkuPriceLookup.Clear ();

			// Builds records of the form "sku##title##description##price" joined by "^^"; for
			// example two SKUs give "a##A##d##1.00^^b##B##e##2.00", and an empty list gives "".
			foreach (GoogleSkuInfo skuinfo in skus) {
				
				if (!string.IsNullOrEmpty (result))
					result += "^^";
				
				string title = skuinfo.title;
				// Cuts the title at the first "(": "Gold Pack (Game)" becomes "Gold Pack ",
				// keeping the trailing space; a "(" at index 0 is left alone.
				int fIndex = title.IndexOf ("(");
				if (fIndex > 0)
					title = title.Substring (0, fIndex);

				double price;
				result += skuinfo.productId + "##" + title + "##" + skuinfo.description + "##" + skuinfo.price;
				// A price such as "0.99" parses to 0.99, while one with a currency sign such as
				// "$0.99" fails and is stored as 0.
				if (double.TryParse (skuinfo.price, out price))
					SkuPriceLookup [skuinfo.productId] = price;
				else
					SkuPriceLookup [skuinfo.productId] = 0;
			}
			
			if (OnRequestComplete != null) {
				OnRequestComplete (result);
			}
	    }
	    
		static void queryInventoryFailedEvent (string error)
		{
			Debug.Log ("queryInventoryFailedEvent: " + error);
			// The same cut applies to error text: "Error (code 5)" becomes "Error ".
			int fIndex = error.IndexOf ("(");
			if (fIndex > 0)
				error = error.Substring (0, fIndex);
			if (OnRequestFail != null)
				OnRequestFail (error);
	    }
	    
		/// <summary>
		/// The purchase is saved and sent for verification before analytics are reported, so a
		/// failure in the analytics part can't lose it.
		/// </summary>
		static void purchaseCompleteAwaitingVerificationEvent (string purchaseData, string signature)
		{
			GalriVo.Utility.DebugUtils.Log ("purchaseCompleteAwaitingVerificationEvent. purchaseData: " + purchaseData + ", signature: " + signature);

			// The record is written first so the purchase stays on disk if the request fails or
			// the app exits; the verify call then sends the first record in the file, which may be
			// an older one.
			WriteUnverifiedRecord (purchaseData, signature);
			VerifyAllPurchaseReceipts ();

			// Any exception here is logged and swallowed, so bad purchase JSON affects only the
			// analytics report.
			try {
				Dictionary<string, object> testObj =
				JsonReader.Deserialize <Dictionary<string, object>> (purchaseData);
				
				if (testObj != null) {
					if (testObj.ContainsKey ("productId")) {
						string productId = testObj ["productId"] as string;
						if (!string.IsNullOrEmpty (productId)) {
							// The price is 0 when the inventory query never listed this product.
							double price = null != SkuPriceLookup  && SkuPriceLookup.ContainsKey (productId) ? SkuPriceLookup [productId] : 0;

							string transactionId = testObj.ContainsKey ("orderId") ? testObj ["orderId"] as string : "NoOrderId";
							Upsight.trackInAppPurchase (
								productId, //ProductID
								1, //Quantity
								UpsightAndroidPurchaseResolution.Bought, //resolution
								price, //Price
								transactionId, //TransactionID
								"Google"	//Store
								);
						}
					}
				}
			} catch (Exception) {
				GalriVo.Utility.DebugUtils.Log ("Could not post inapp purchase to Upsight due to exception.");
			}
		}

		/// <summary>
		/// The purchase is consumed at once, and OnPurchaseComplete is raised only after the
		/// consume succeeds.
		/// </summary>
		static void purchaseSucceededEvent (GooglePurchase purchase)
		{
			GalriVo.Utility.DebugUtils.Log ("purchaseSucceededEvent: " + purchase);
			// 消费才会成功
			GoogleIAB.consumeProduct (purchase.productId);
	    }
	    
		static void purchaseFailedEvent (string error)
		{
			Debug.Log ("purchaseFailedEvent: " + error);
			int fIndex = error.IndexOf ("(");
			if (fIndex > 0)
				error = error.Substring (0, fIndex);

			if (OnPurchaseFailed != null)
				OnPurchaseFailed (error);
	    }
	    
		// consume的回调
		static void consumePurchaseSucceededEvent (GooglePurchase purchase)
		{
			GalriVo.Utility.DebugUtils.Log ("consumePurchaseSucceededEvent: " + purchase);
			
			if (OnPurchaseComplete != null) {
				OnPurchaseComplete (purchase.productId);
			}
	    }
	    
		static void consumePurchaseFailedEvent (string error)
		{
			Debug.Log ("consumePurchaseFailedEvent: " + error);
			
			int fIndex = error.IndexOf ("(");
			if (fIndex > 0)
				error = error.Substring (0, fIndex);

			// Callers get a fixed message here, not the trimmed store error.
			if (OnPurchaseFailed != null) {
				OnPurchaseFailed ("Consume Product Failed");
			}
		}

		#endregion

		/// <summary>
		/// Reads the unverified purchase file and sends the first record to the verify service.
		/// </summary>
		public static bool VerifyAllPurchaseReceipts ()
		{
			// Returns false on any platform other than Android, when the file is missing or empty,
			// or when it holds no entries.
			if (Application.platform == RuntimePlatform.Android) {
				string filepathData = GetUnverifiedPurchases ();
				
				if (string.IsNullOrEmpty (filepathData)) {
					Debug.Log ("No unverified purchases.");
					return false;
				}
				
				Dictionary<string, string> unverified = JsonReader.Deserialize <Dictionary<string, string>> (filepathData);
				foreach (var item in unverified) {
					// Returns after the first entry in enumeration order, so each call sends at
					// most one record.
					return VerifyPurchaseReceipt (item.Key, item.Value);
				}
			}
			
			return false;
		}


		/// <summary>
		/// Key of the record being verified; Update uses it to remove that record after a success.
		/// </summary>
		static string currentPurchaseId;

		/// <summary>
		/// Sends the receipt, encrypted, to the verify service.
		/// </summary>
		/// <param name="unverifiedid">Key of the unverified purchase record.</param>
		/// <param name="receipt">Base64 encoded purchase data and signature.</param>
		public static bool VerifyPurchaseReceipt (string unverifiedid, string receipt)
		{
			if (string.IsNullOrEmpty (PlayerId))
				return false;

			if (Application.platform == RuntimePlatform.Android) {
				// A new IV is drawn on every call, so the d1 and d2 of each request belong
				// together.
				iv = EncryptUtil.generateIV ();
				if (string.IsNullOrEmpty (receipt))
					return false;
				DebugUtils.Log ("receipt:" + receipt);
				Dictionary<string, string> data = new Dictionary<string, string> ();
				data.Add ("player id", PlayerId);
				// The receipt is sent exactly as stored: the Base64 text written by
				// WriteUnverifiedRecord.
				data.Add ("receipt-data", receipt);
				
				var json = JsonWriter.Serialize (data);
				DebugUtils.Log ("Json sent to our servers: " + json);
				DebugUtils.Log ("d1: " + Convert.ToBase64String (iv));
				DebugUtils.Log ("d2: " + Convert.ToBase64String (EncryptUtil.encrypt (json, pk, iv)));
				
				// A new request is created only when none is pending.
				if (null == wwwVerifyPurchase)
					wwwVerifyPurchase = 
						new WWW (ServiceServerIP + "/AndroidVerify" 
				         + "?d1=" + WWW.EscapeURL (Convert.ToBase64String (iv)) 
				         + "&d2=" + WWW.EscapeURL (Convert.ToBase64String (EncryptUtil.encrypt (json, pk, iv))));

				currentPurchaseId = unverifiedid;
				return true;
			}
			return false;
		}
		


		/// <summary>
		/// Rewrites the whole file without the given key. It returns false for an empty id or an
		/// empty or missing file, and true otherwise, including when the key is absent.
		/// </summary>
		public static bool RemovePurchaseId (string idToRemove)
		{
			if (string.IsNullOrEmpty (idToRemove))
				return false;

			string filepathData = GetUnverifiedPurchases ();
			
			if (string.IsNullOrEmpty (filepathData))
				return false;
			
			Dictionary<string, string> unverified = JsonReader.Deserialize <Dictionary<string, string>> (filepathData);
			if (unverified.ContainsKey (idToRemove)) {
				unverified.Remove (idToRemove);
				
				using (StreamWriter sw = new StreamWriter (GetUnverifiedDataPath (), false, Encoding.UTF8)) {
					string json = JsonWriter.Serialize (unverified);
					DebugUtils.Log ("Writing new file: " + json);
					sw.WriteLine (json);
				}
				
			}
			
			return true;
		}

		/// <summary>
		/// Adds one record to the file's JSON map. The key is "unverified_" plus a 32-hex-digit
		/// GUID, and the value is the Base64 of {"receipt":...,"signature":...}. A file that can't
		/// be parsed is replaced by a map holding only the new record.
		/// </summary>
		static void WriteUnverifiedRecord (string purchaseData, string signature)
		{
			if (Application.platform == RuntimePlatform.Android) {
				string filepathData = GetUnverifiedPurchases (); 
				Dictionary<string, string> unverified = null;
				if (!string.IsNullOrEmpty (filepathData)) {
					try {
						unverified = JsonReader.Deserialize <Dictionary<string, string>> (filepathData);
					} catch {
						Debug.Log ("Parse unverified data fail");
						unverified = null;
					}
				}
				
				if (null == unverified) {
					Debug.Log ("Read unverified data fail");
					unverified = new Dictionary<string, string> ();
				}
				
				string key = "unverified_" + System.Guid.NewGuid ().ToString ().Replace ("-", System.String.Empty);
				Dictionary<string, string> data = new Dictionary<string, string> ();
				data.Add ("receipt", purchaseData);
				data.Add ("signature", signature);
				string json = JsonWriter.Serialize (data);
				string sval = System.Convert.ToBase64String (System.Text.Encoding.UTF8.GetBytes (json));
				
				unverified.Add (key, sval);
				
				json = JsonWriter.Serialize (unverified);
				string filepath = GetUnverifiedDataPath ();
				if (string.IsNullOrEmpty (filepath))
					return;
				
				
				try {
					// This StreamWriter constructor overwrites the file, so the whole merged map
					// is written each time.
					using (StreamWriter sw = new StreamWriter(filepath)) {
						sw.Write (json);
						
						DebugUtils.Log ("Unverified file: " + json);
					}
				} catch (Exception ex) {
					Debug.Log ("Could not write unverified purchase file.");
					DebugUtils.LogException (ex);
				}
			}
		}


		/// <summary>
		/// All the record methods read and write this one file, stored under persistentDataPath.
		/// </summary>
		public static string GetUnverifiedDataPath ()
		{
			return System.IO.Path.Combine (Application.persistentDataPath, "unvert.data");
		}

		/// <summary>
		/// Deletes the unverified purchase file.
		/// </summary>
		/// <returns>
		/// True for success, false for failure.
		/// </returns>
		public static bool DeleteUnverifiedPurchaseFile ()
		{
			// Returns false only when the delete throws; it returns true on other platforms and
			// when the file doesn't exist.
			if (Application.platform == RuntimePlatform.Android) {
				string filepath = GetUnverifiedDataPath ();
				if (string.IsNullOrEmpty (filepath))
					return false;

				if (File.Exists (filepath)) {
					try {
						File.Delete (filepath);
					} catch (Exception ex) {
						Debug.LogException (ex);
						return false;
					}
				}
			}
			return true;
		}

		/// <summary>
		/// Returns the raw file text, or an empty string when the file can't be read or the
		/// platform isn't Android; callers treat an empty string as no records.
		/// </summary>
		public static string GetUnverifiedPurchases ()
		{
			if (Application.platform == RuntimePlatform.Android) {
				string path = GetUnverifiedDataPath ();
				try {
					using (StreamReader sr = new StreamReader(path)) {
						string json = sr.ReadToEnd ();
						DebugUtils.Log ("Unverified file: " + json);
						return json;
					}
				} catch (Exception ex) {
					Debug.Log ("Could not read unverified purchase file.");
					DebugUtils.LogException (ex);
				}
			}
			return System.String.Empty;
		}
		#endregion

	}
}
