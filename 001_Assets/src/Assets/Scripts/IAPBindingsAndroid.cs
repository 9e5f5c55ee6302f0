/*
 * Connects the GoogleIAB billing plugin to the game through static state and string events. init
 * subscribes the handlers below to GoogleIABManager events and starts the plugin, and the
 * supported flag set by the billing-supported callback gates the public query, buy and consume
 * methods. A successful inventory query consumes any owned purchases, rebuilds SkuPriceLookup and
 * reports a delimited product string. A purchase awaiting verification is added as a
 * Base64-encoded record to a JSON file under persistentDataPath, and the first stored record is
 * then posted, encrypted, to ServiceServerIP. Update must be attached through StartUpdate so the
 * pending WWW request is polled, and a successful server reply removes the matching record from
 * the file.
 */
using UnityEngine;
using System.IO;
using System.Collections.Generic;
using System;
using System.Linq;
using JsonFx.Json;
using GalriVo.Utility;

namespace GalriVo
{
	public class IAPBindingsAndroid
	{
		/// <summary>
		/// Set by billingSupportedEvent and cleared by billingNotSupportedEvent and shutdown; while
		/// false, RequestIAPItems, BuyProduct and ConsumeProduct do nothing and return false.
		/// </summary>
		private static bool supported = false;

		/// <summary>
		/// VerifyPurchaseReceipt sends nothing while this is empty; the value travels inside the
		/// encrypted body under the key "player id".
		/// </summary>
		public static string PlayerId = string.Empty;
		/// <summary>
		/// Used as the prefix of the verify URL, with "/AndroidVerify" and the query string
		/// appended directly, so it needs the scheme and host and no trailing slash.
		/// </summary>
		public static string ServiceServerIP = string.Empty;
		/// <summary>
		/// Key of the file record that the in-flight request belongs to; Update deletes this key
		/// from the file when the server reports success.
		/// </summary>
		private static string currentPurchaseId;
		/// <summary>
		/// The single outstanding verification request; non-null means a reply is still pending,
		/// and Update disposes it and sets it back to null in every branch once it finishes.
		/// </summary>
		private static WWW wwwVerifyPurchase = null;
		
		/// <summary>
		/// Overwritten with a fresh value from EncryptUtil.generateIV on every
		/// VerifyPurchaseReceipt call before use, then sent Base64-encoded as d1 alongside the
		/// ciphertext.
		/// </summary>
		private static byte[] iv = new byte[] {0x35, 0x37, 0x41, 0x36, 0x51, 0x33, 0x45, 0x53};
		private static readonly byte[] pk = new byte[] { 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00 };

		/// <summary>
		/// Maps product id to the number parsed from the store's price string; cleared and refilled
		/// on each successful inventory query and read when a purchase value is tracked.
		/// </summary>
		public static Dictionary<string, double> SkuPriceLookup = new Dictionary<string, double>();

		/// <summary>
		/// Every event passes one string: the delimited product list, a product id, a trimmed error
		/// message or the raw server reply.
		/// </summary>
		public delegate void Complete(string result);
        public static event Complete OnRequestComplete;
		public static event Complete OnPurchaseComplete;
		public static event Complete OnPurchaseFailed;
		public static event Complete OnRequestFail;
		public static event Complete OnPurchaseVerifyComplete;
		public static event Complete OnPurchaseVerifyFailed;

		/// <summary>
		/// Update runs only while attached to the Futile update signal; without this a started
		/// verification request is never read.
		/// </summary>
		public static void StartUpdate()
		{
			Futile.instance.SignalUpdate += Update;
		}
		
		public static void StopUpdate()
		{
			Futile.instance.SignalUpdate -= Update;
		}

		/// <summary>
		/// Call before the other methods; queries, purchases and consumes stay disabled until the
		/// plugin raises billingSupportedEvent.
		/// </summary>
		public static void init(string publicKey)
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

			// Initialize the store front.   
			// Note that you do not need to wait for the initializeSucceeded event before making purchases
			GoogleIAB.init( publicKey );
		}

		/// <summary>
		/// Clears supported first so the public methods return false at once, then detaches each
		/// handler that init attached and unbinds the billing service.
		/// </summary>
		public static void shutdown()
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
			
			GoogleIAB.unbindService();
		}

		/// <summary>
		/// The return value only says whether the query was issued; the product list arrives later
		/// through OnRequestComplete or OnRequestFail.
		/// </summary>
		public static bool RequestIAPItems(string[] items)
		{
			if(supported)
			{
				GoogleIAB.queryInventory(items);
				return true;
			}

			return false;
		}

		/// <summary>
		/// true means the purchase flow was started, not that it succeeded; the outcome comes back
		/// through the GoogleIABManager callbacks below.
		/// </summary>
		public static bool BuyProduct(string sku)
		{
			if(supported)
			{
				GoogleIAB.purchaseProduct( sku );
				return true;
			}

			return false;
		}

		/// <summary>
		/// A finished consume is reported to listeners by OnPurchaseComplete from
		/// consumePurchaseSucceededEvent.
		/// </summary>
		public static bool ConsumeProduct(string sku)
		{
			if(supported)
			{
				GoogleIAB.consumeProduct(sku);
				return true;
			}
			
			return false;
		}

		/// <summary>
		/// Polls the pending request each frame and acts only once it is done; a transport error
		/// raises OnPurchaseVerifyFailed with that error and a null body raises it with "no
		/// response", each returning early.
		/// </summary>
		public static void Update()
		{
  			if (null != wwwVerifyPurchase)
			{
				if (wwwVerifyPurchase.isDone)
				{
					if (!string.IsNullOrEmpty(wwwVerifyPurchase.error))
					{
						Debug.Log("Verify purchase failed: " + wwwVerifyPurchase.error);
						if (null != OnPurchaseVerifyFailed)
						{
							OnPurchaseVerifyFailed(wwwVerifyPurchase.error);
						}
						
						wwwVerifyPurchase.Dispose();
						wwwVerifyPurchase = null;
						return;
					}
					
					if (null == wwwVerifyPurchase.text)
					{
						Debug.Log("Verify purchase failed: null response");
						if (null != OnPurchaseVerifyFailed)
						{
							OnPurchaseVerifyFailed("no response");
						}
						
						wwwVerifyPurchase.Dispose();
						wwwVerifyPurchase = null;
						return;
					}
					
					DebugUtils.Log("Verify purchase json response: " + wwwVerifyPurchase.text);
					
					Dictionary<string, object> deserializedDictionary = JsonFx.Json.JsonReader.Deserialize<Dictionary<string, object>>(wwwVerifyPurchase.text);
					// The body must be a JSON object carrying an "error" key; a body without one
					// is treated as a failure and its raw text is passed on.
					if (null != deserializedDictionary && deserializedDictionary.ContainsKey("error"))
					{
						string error = deserializedDictionary["error"] as string;
						// Only an empty string counts as success: {"error":""} removes the record
						// and raises OnPurchaseVerifyComplete, while {"error":"denied"} or a
						// non-string value raises OnPurchaseVerifyFailed.
						if (error != null && error.Length == 0)
						{
							// Deleting the record before the event fires keeps a later
							// VerifyAllPurchaseReceipts from sending this purchase again.
							RemovePurchaseId(currentPurchaseId);
							
							if (null != OnPurchaseVerifyComplete)
							{
								OnPurchaseVerifyComplete(wwwVerifyPurchase.text);
							}
						}
						else
						{
							Debug.Log("Verify failed for id: " + currentPurchaseId);
							if (null != OnPurchaseVerifyFailed)
							{
								OnPurchaseVerifyFailed(wwwVerifyPurchase.text);
							}
						}
					}
					else
					{
						Debug.Log("No status key or valid key in json");
						if (null != OnPurchaseVerifyFailed)
						{
							OnPurchaseVerifyFailed(wwwVerifyPurchase.text);
						}
					}
					
					// Releasing the request here means the next VerifyPurchaseReceipt call creates
					// a new request instead of skipping it.
					Debug.Log("Verify purchase finished: " + currentPurchaseId);
					wwwVerifyPurchase.Dispose();
					wwwVerifyPurchase = null;
				}
			}
		}

		#region events

		private static void billingSupportedEvent()
		{
			supported = true;

            Debug.Log("billingSupportedEvent");
		}


		private static void billingNotSupportedEvent( string error )
		{
			supported = false;
			Debug.Log("billingNotSupportedEvent: " + error);
		}

		/// <summary>
		/// Runs after queryInventory. Every purchase still owned is consumed in one batch, and each
		/// consume reports back through consumePurchaseSucceededEvent. The skus are then joined as
		/// id##title##description##price, with "^^" between entries, e.g. "gems##Gems ##100
		/// gems##0.99^^coins##...".
		/// </summary>
		private static void queryInventorySucceededEvent( List<GooglePurchase> purchases, List<GoogleSkuInfo> skus )
		{
			DebugUtils.Log( string.Format( "queryInventorySucceededEvent. total purchases: {0}, total skus: {1}", purchases.Count, skus.Count ) );
			Prime31.Utils.logObject( purchases );
            Prime31.Utils.logObject(skus);

			// Check for items that should be consumed (ex. coin packages)
			if (purchases.Count > 0)
			{
				var skusToConsume = new string[purchases.Count];
				int i = 0;
				foreach (GooglePurchase p in purchases)
				{
					skusToConsume[i++] = p.productId;
				}

				GoogleIAB.consumeProducts(skusToConsume);
			}

			string resultStr = string.Empty;
			// Sorting in place gives OnRequestComplete the skus ordered by product id, whatever
			// order the store returned.
			skus.Sort((GoogleSkuInfo x, GoogleSkuInfo y) => x.productId.CompareTo(y.productId));
			if (null == SkuPriceLookup)
			{
				SkuPriceLookup = new Dictionary<string, double>();
			}
			else
			{
				SkuPriceLookup.Clear();
			}

			foreach(GoogleSkuInfo sku in skus)
			{
			    if (!String.IsNullOrEmpty(resultStr))
			        resultStr += "^^";
			    string shortTitle = sku.title;
			    // Cuts the title at its first '(' only when that is past position 0, e.g. "Gems
			    // (App)" becomes "Gems " with the trailing space kept; a title that begins with
			    // '(' stays whole.
			    int i=shortTitle.IndexOf("(");
			    if (i>0)
			    {
			        shortTitle=shortTitle.Substring(0,i);
			    }
			    double priceValue=0.0;
			    resultStr += (sku.productId + "##" + shortTitle + "##" + sku.description + "##" + sku.price);
				// Parsed with the current culture's default number style, so a price string that
				// carries a currency symbol or other text stores 0.0 instead.
				if (double.TryParse(sku.price, out priceValue))
				{
					SkuPriceLookup[sku.productId] = priceValue;
				}
				else
				{
					SkuPriceLookup[sku.productId] = (double)0.0;
				}
			}
			if (null != OnRequestComplete)
			{
				OnRequestComplete(resultStr);
                
			}
            
		}
		
		/// <summary>
		/// The message is cut at its first '(' in the same way as sku titles before it reaches
		/// OnRequestFail.
		/// </summary>
		private static void queryInventoryFailedEvent( string error )
		{
			Debug.Log("queryInventoryFailedEvent: " + error);
			int i=error.IndexOf("(");
			if (i>0)
			{
			    error=error.Substring(0,i);
			}
			if (null != OnRequestFail)
			{
				OnRequestFail(error);
			}
		}
		
		/// <summary>
		/// Stores the purchase in the record file first so that it stays there until the server
		/// confirms it, then posts the first stored record for verification. It then reports the
		/// purchase to Upsight with the price from SkuPriceLookup (0.0 when the product was not in
		/// the last query) and "NoOrderId" when the data has no orderId; parse or tracking
		/// exceptions are only logged.
		/// </summary>
		private static void purchaseCompleteAwaitingVerificationEvent( string purchaseData, string signature )
		{
			DebugUtils.Log( "purchaseCompleteAwaitingVerificationEvent. purchaseData: " + purchaseData + ", signature: " + signature );
           

		    WriteUnverifiedRecord(purchaseData, signature);
		    VerifyAllPurchaseReceipts();

			try
			{
				Dictionary<string, object> purchaseDict = JsonReader.Deserialize<Dictionary<string, object>>(purchaseData);
				if (null != purchaseDict && purchaseDict.ContainsKey("productId"))
				{
					string productId = purchaseDict["productId"] as string;
					if (!string.IsNullOrEmpty(productId))
					{
						double value = (null != SkuPriceLookup && SkuPriceLookup.ContainsKey(productId)) ? SkuPriceLookup[productId] : 0.0;
						string orderId = purchaseDict.ContainsKey("orderId") ? purchaseDict["orderId"] as string : "NoOrderId";
						Upsight.trackInAppPurchase(productId, 1, UpsightAndroidPurchaseResolution.UpsightAndroidPurchaseResolutionVerified, value, orderId, "Google");
					}
				}

			}
			catch(Exception)
			{
				DebugUtils.Log("Could not post inapp purchase to Upsight due to exception.");
			}
		}

		private static void purchaseSucceededEvent( GooglePurchase purchase )
		{
			DebugUtils.Log( "purchaseSucceededEvent: " + purchase );
			
			// A purchase was successful but will not have a receipt until it's verified and it's not recommended that consumables get consumed
			// when a purchase is awaiting verification but we want to test that it works, so we will consume the product here anyway
			GoogleIAB.consumeProduct(purchase.productId);
		}
		
		/// <summary>
		/// The message is cut at its first '(' like the other errors; purchase errors reach
		/// listeners through OnPurchaseFailed.
		/// </summary>
		private static void purchaseFailedEvent( string error )
		{
			Debug.Log("purchaseFailedEvent: " + error);

			int i=error.IndexOf("(");
			if (i>0)
			{
				error=error.Substring(0,i);
			}
			if (null != OnPurchaseFailed)
			{
				OnPurchaseFailed(error);
			}
		}
		
		private static void consumePurchaseSucceededEvent( GooglePurchase purchase )
		{
			DebugUtils.Log( "consumePurchaseSucceededEvent: " + purchase );
			if (null != OnPurchaseComplete)
			{
				OnPurchaseComplete(purchase.productId);
			}
		}
		
		/// <summary>
		/// Listeners receive the fixed text "Consume Product Failed" on the same OnPurchaseFailed
		/// event that carries purchase errors.
		/// </summary>
		private static void consumePurchaseFailedEvent( string error )
		{
			Debug.Log("consumePurchaseFailedEvent: " + error);
			int i=error.IndexOf("(");
			if (i>0)
			{
				error=error.Substring(0,i);
			}
			if (null != OnPurchaseFailed)
			{
				OnPurchaseFailed("Consume Product Failed");
			}
		}

		/// <summary>
		/// Android only. Sends just the first entry the file's map yields and returns
		/// VerifyPurchaseReceipt's result for it, so one record goes out per call; it returns false
		/// when the file is empty or missing. The stored Base64 record string is sent unchanged as
		/// the receipt.
		/// </summary>
		public static bool VerifyAllPurchaseReceipts()
		{
			if (Application.platform == RuntimePlatform.Android)
			{
				string fileData = GetUnverifiedPurchases();
				if (string.IsNullOrEmpty(fileData))
				{
					Debug.Log("No unverified purchases.");
					return false;
				}
				Dictionary<string, string> deserializedDictionary = JsonReader.Deserialize<Dictionary<string, string>>(fileData);
				foreach(KeyValuePair<string, string> kvp in deserializedDictionary)
				{
					return VerifyPurchaseReceipt(kvp.Key, kvp.Value);
				}                
			}
			return false;
		}

		/// <summary>
		/// Needs PlayerId and runs only on Android. It builds {"player id":..., "receipt-data":...}
		/// as JSON, encrypts it with pk and a newly generated IV, and requests ServiceServerIP +
		/// "/AndroidVerify" with the Base64 IV as d1 and the Base64 ciphertext as d2. Both values
		/// are URL-escaped because Base64 may contain '+', '/' and '='. The reply is handled in
		/// Update.
		/// </summary>
		public static bool VerifyPurchaseReceipt(string unverifiedid, string receipt)
		{
			if (string.IsNullOrEmpty(PlayerId))
			{
				return false;
			}
			if (Application.platform == RuntimePlatform.Android)
			{
				iv = EncryptUtil.generateIV();
				if (string.IsNullOrEmpty(receipt))
				{
					return false;
				}
				DebugUtils.Log ("receipt:"+receipt);
				Dictionary<string, string> VerSend = new Dictionary<string, string> ();
				VerSend.Add ("player id", PlayerId);
				VerSend.Add ("receipt-data", receipt);
				
				string str = JsonWriter.Serialize (VerSend);
				
				string d1 = System.Convert.ToBase64String (iv);
				string d2 = System.Convert.ToBase64String (EncryptUtil.encrypt (str, pk, iv));
				
				DebugUtils.Log ("Json sent to our servers: " + str);
				DebugUtils.Log ("d1: " + d1);
				DebugUtils.Log ("d2: " + d2);
				// Only one request is kept at a time; while one is pending, no new request is
				// created.
				if (null == wwwVerifyPurchase)
				{
					wwwVerifyPurchase = new WWW (ServiceServerIP + "/AndroidVerify?d1=" + WWW.EscapeURL (d1) + "&d2=" + WWW.EscapeURL (d2));
				}
				currentPurchaseId = unverifiedid;
				return true;
			}
			return false;
		}
		
		/// <summary>
		/// Rewrites the whole file without the given key, as UTF-8 with a trailing newline. Returns
		/// false for an empty id or empty or missing file content, and true otherwise, including
		/// when the key was not present.
		/// </summary>
		public static bool RemovePurchaseId(string idToRemove)
		{
			if (string.IsNullOrEmpty(idToRemove))
			{
				return false;
			}
			string fileData = GetUnverifiedPurchases();
			if (string.IsNullOrEmpty (fileData))
			{
				return false;
			}
			Dictionary<string, string> deserializedDictionary = JsonReader.Deserialize<Dictionary<string, string>>(fileData);
			if (deserializedDictionary.ContainsKey(idToRemove))
			{
				deserializedDictionary.Remove(idToRemove);
				
				using (StreamWriter writer = new StreamWriter(GetUnverifiedDataPath(), false, System.Text.Encoding.UTF8))
				{
					string newFileData = JsonWriter.Serialize(deserializedDictionary);
					DebugUtils.Log("Writing new file: " + newFileData);
					writer.WriteLine(newFileData);
				}
			}
			return true;
		}

        /// <summary>
        /// Android only. Loads the existing record map, or starts a new one when the file is
        /// absent, empty or not valid JSON, and adds one entry. The whole map is then written back
        /// over the file; write errors are only logged.
        /// </summary>
        private static void WriteUnverifiedRecord(string purchaseData, string signature)
        {
            if (Application.platform == RuntimePlatform.Android)
            {
                string fileData = GetUnverifiedPurchases();

                Dictionary<string, string> deserializedDictionary = null;
                if (!string.IsNullOrEmpty(fileData))
                {
                    try
                    {
                        deserializedDictionary = JsonReader.Deserialize<Dictionary<string, string>>(fileData);
                    }
                    catch
                    {
                        Debug.Log("Parse unverified data fail");
                        deserializedDictionary = null;
                    }
                }
                if (null == deserializedDictionary)
                {
                    Debug.Log("Read unverified data fail");
                    deserializedDictionary = new Dictionary<string, string>();
                }
                // A new GUID with its dashes removed gives a 32-hex-digit suffix, so the same
                // purchase data reported twice becomes two records rather than a duplicate-key
                // exception from Add.
                string purchaseId = "unverified_" + Guid.NewGuid().ToString().Replace("-", string.Empty);

                Dictionary<string, string> purchaseDict = new Dictionary<string, string>();
                purchaseDict.Add("receipt", purchaseData);
                purchaseDict.Add("signature", signature);

                string purchaseDictString = JsonWriter.Serialize(purchaseDict);
                // Encoding the inner JSON as Base64 keeps each value a plain string, so the outer
                // file still parses as Dictionary<string, string>.
                string purchaseDictStringStr64 = Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes(purchaseDictString));

                deserializedDictionary.Add(purchaseId, purchaseDictStringStr64);

                string serializedData = JsonWriter.Serialize(deserializedDictionary);
                string filePath = GetUnverifiedDataPath();
                if (string.IsNullOrEmpty(filePath))
                {
                    return;
                }
                try
                {
                    using (StreamWriter writer = new StreamWriter(filePath))
                    {
                        writer.Write(serializedData);
                        DebugUtils.Log("Unverified file: " + serializedData);
                    }
                }
                catch (Exception ex)
                {
                    Debug.Log("Could not write unverified purchase file.");
                    DebugUtils.LogException(ex);
                }
            }
        }

		/// <summary>
		/// IAPBindingsSamsung builds the same path, so both classes read and write one file and
		/// share one key space.
		/// </summary>
		public static string GetUnverifiedDataPath()
		{
			return Path.Combine(Application.persistentDataPath, "unvert.data");
		}

		/// <summary>
		/// Returns true when the file is absent, after a successful delete, or outside Android; it
		/// returns false only when the delete throws.
		/// </summary>
		public static bool DeleteUnverifiedPurchaseFile()
		{
			if (Application.platform == RuntimePlatform.Android)
			{
				string filePath = GetUnverifiedDataPath();
				if (string.IsNullOrEmpty(filePath))
				{
					return false;
				}
				if (File.Exists(filePath))
				{
					try
					{
						File.Delete(filePath);
					}
					catch(Exception ex)
					{
						Debug.LogException(ex);
						return false;
					}
				}
			}
			return true;
		}

		/// <summary>
		/// Returns the raw file text, or an empty string outside Android or when reading fails,
		/// including when the file doesn't exist; callers treat an empty string as having no
		/// records.
		/// </summary>
		public static string GetUnverifiedPurchases()
		{
			if (Application.platform == RuntimePlatform.Android)
			{
				string filePath = GetUnverifiedDataPath();
				try
				{
					using (StreamReader reader = new StreamReader(filePath))
					{
						string fileData = reader.ReadToEnd();
						DebugUtils.Log("Unverified file: " + fileData);
						return fileData;
					}
				}
				catch(Exception ex) 
				{
					Debug.Log("Could not read unverified purchase file.");
					DebugUtils.LogException(ex);
				}
			}
			return string.Empty;
		}
		#endregion
	}
}
