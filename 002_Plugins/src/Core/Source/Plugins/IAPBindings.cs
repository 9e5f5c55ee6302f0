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
	#region Public Properties

	public class IAPBindings
	{
		public delegate void Complete (string result);

		public static string IAPItemData;
		public static string PlayerId = System.String.Empty;
		public static string ServiceServerIP = System.String.Empty;

		private static WWW wwwVerifyPurchase = null;
		private static byte[] iv = {0x35, 0x37, 0x41, 0x36, 0x51, 0x33, 0x45, 0x53}; // Your initialization vector
		// Encryption Key
		private static readonly byte[] pk = {0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00}; // Provide your public key

		public static class IAPState
		{
			public static int Ready;
			public static int Busy = 1;
			public static int Failed = 2;
			public static int Success = 3;
		}

		public static class IAPResult
		{
			// request error
			public static readonly int NullInstance = -3;
			// request failed
			public static readonly int Failed = -2;
			// unknown error
			public static readonly int UnknownError = -1;
			// sucess
			public static readonly int Ok = 0;
			
			// iap request error
			public static readonly int RequestFailed = 1;
			// iap request unknown error
			public static readonly int RequestIAPUnknwonFailure = 2;
			// iap request timeout
			public static readonly int RequestIAPTimeout = 3;
			// product not in iap, but we have that product in product list
			public static readonly int RequestIAPNoProducts = 4;


			// populate product error
			public static readonly int PopulateSuccess = 100;
			// populate product failed
			public static readonly int PopulateFailed = 101;
			// error formating populate prodcut
			public static readonly int PopulateNullProduct = 102;

			// error purchase product, cannot find the product
			public static readonly int PurchaseFailedProductNotFound = 200;
			// Unknown error
			public static readonly int PurchaseUnknownFailure = 201;
			// payment transaction failed
			public static readonly int PurchaseTransactionFailed = 202;
			// payment transaction completed
			public static readonly int PurchaseTransactionCompleted = 203;
			// payment transaction restored
			public static readonly int PurchaseTransactionRestored = 204;
			// Verify success
			public static readonly int PurchaseTransactionVerifySuccess = 205;
			// Verify failed
			public static readonly int PurchaseTransactionVerifyFailed = 206;
			// User cancelled
			public static readonly int PurchaseTransactionCancelled = 207;
			// User cant make payment
			public static readonly int PurchaseTransactionNotAllowed = 208;
		}

		#region Event Methods
		public enum State
		{
			Idle = 0,
			RequestingIAPItems = 1,
			WaitIAPRequestComplete = 2,
			WaitPurchaseComplete = 3,
			WaitPurchaseVerifyComplete = 4,
			Error = 5
		}

		public static State CurrentState = State.Idle;

		#endregion

		/// <summary>
		/// Hooks Update into the Futile update signal.
		/// </summary> 
		public static void StartUpdate ()
		{
			Futile.instance.SignalUpdate += Update;
		}

		public static void StopUpdate ()
		{
			Futile.instance.SignalUpdate -= Update;
		}

		#region External native methods
		#if UNITY_IOS && !UNITY_EDITOR

		[DllImport("__Internal")]
		private static extern int _GetIAPState();

		[DllImport("__Internal")]
		private static extern int _GetIAPResult();

		[DllImport("__Internal")]
		private static extern bool _ReadyState();

		[DllImport("__Internal")]
		private static extern string _RequestIAPItems();

		[DllImport("__Internal")]
		private static extern string _GetIAPItems();

		[DllImport("__Internal")]
		private static extern string _GetLastUnverifiedPurchaseData();

		[DllImport("__Internal")]
		private static extern bool _BuyProduct(string sku);

		[DllImport("__Internal")]
		private static extern string _GetUnverifiedPurchaseFilepath();

		[DllImport("__Internal")]
		private static extern bool _CanOpenURL(string url);

		[DllImport("__Internal")]
		private static extern string _GetReceipt();

		#else

		private static int _GetIAPState(){ return IAPState.Ready; }

		private static int _GetIAPResult() { return IAPResult.Ok; }

		private static bool _ReadyState() { return false; }

		private static string _RequestIAPItems() { return System.String.Empty; }

		private static string _GetIAPItems() { return System.String.Empty; }

		private static string _GetLastUnverifiedPurchaseData() { return System.String.Empty; }

		private static bool _BuyProduct(string sku) { return false; }

		private static string _GetUnverifiedPurchaseFilepath() { return System.String.Empty; }

		private static bool _CanOpenURL(string url) { return true; }

		private static string _GetReceipt() { return System.String.Empty; }

		#endif

		#endregion

		public static void Update ()
		{
		}

		public static bool RequestIAPItems ()
		{
			if (Application.platform == RuntimePlatform.IPhonePlayer) {
				// Make sure IAP request is only called when IAP subsystem is in the correct state
				if (CurrentState != State.Idle && CurrentState != State.Error)
					return false;

				bool bstate = _ReadyState();
				if (!bstate) {
					CurrentState = State.Error;
					return false;
				}

				string result = _RequestIAPItems ();
				CurrentState = State.WaitIAPRequestComplete;
				DebugUtils.Log ("RequestIAPItems Result: " + result);
				return true;
			}
			else if (Application.platform == RuntimePlatform.Android) {
				Debug.Log ("RequestIAPItems: Android IAP not yet supported.");	
			}
			else {
				CurrentState = State.Error;
			}

			return false;
		}

		/// <summary>
		/// Pipe-delimited list of in-app products available for purchase, and details: SKU, title, description, price.
		/// </summary>
		/// <returns>
		/// The IAP items.
		/// </returns>
		public static string GetIAPItems ()
		{
			string result;
			if (Application.platform == RuntimePlatform.IPhonePlayer) {
				result = _GetIAPItems ();
			} else {
				result = "Item.sku##Item Title##You must buy this for love.##0.99^^#Item.sku2##Super Duper Glue##So long to Sotch Tape!##3.99^^";
			}
			return result;
		}

		/// <summary>
		/// Buy the product using the supplied SKU.
		/// </summary>
		/// <param name='sku'>
		/// The product id.
		/// </param>
		public static bool BuyProduct (string sku)
		{
			if (Application.platform == RuntimePlatform.IPhonePlayer) {
				bool result = _BuyProduct (sku);
				if (!result)
					return false;
				CurrentState = State.WaitPurchaseComplete;
				return true;
			}

			return false;
		}

		public static bool VerifyAllPurchaseReceipts ()
		{
			if (Application.platform == RuntimePlatform.IPhonePlayer) {

				string filepathData = GetUnverifiedPurchases ();

				if (string.IsNullOrEmpty (filepathData)) {
					Debug.Log ("No unverified purchases.");
					return false;
				}

				Dictionary<string, string> unverified = JsonReader.Deserialize <Dictionary<string, string>> (filepathData);
				foreach (var item in unverified) {
					return VerifyPurchaseReceipt (item.Key, item.Value);
				}
			}

			return false;
		}


		/// <summary>
		/// Sends the receipt, encrypted, to the verify service.
		/// </summary>
		/// <param name="unverifiedid">Key of the unverified purchase record.</param>
		/// <param name="receipt">Receipt data.</param>
		public static bool VerifyPurchaseReceipt (string unverifiedid, string receipt)
		{
			if (string.IsNullOrEmpty (PlayerId))
				return false;

			if (wwwVerifyPurchase != null)
				return false;

			if (Application.platform == RuntimePlatform.IPhonePlayer) {
				iv = EncryptUtil.generateIV ();
				if (string.IsNullOrEmpty (receipt))
					return false;

				string r64 = Convert.ToBase64String (Encoding.UTF8.GetBytes (receipt));
				Dictionary<string, string> data = new Dictionary<string, string> ();
				data.Add ("player id", PlayerId);
				data.Add ("receipt-data", r64);

				var json = JsonWriter.Serialize (data);
				DebugUtils.Log ("Json sent to our servers: " + json);
				DebugUtils.Log ("d1: " + Convert.ToBase64String (iv));
				DebugUtils.Log ("d2: " + Convert.ToBase64String (EncryptUtil.encrypt (json, pk, iv)));
	            
				wwwVerifyPurchase = 
				new WWW (ServiceServerIP + "/Verify" + "?d1=" + WWW.EscapeURL (Convert.ToBase64String (iv)) + "&d2=" + 
			         WWW.EscapeURL (Convert.ToBase64String (EncryptUtil.encrypt (json, pk, iv))));
				CurrentState = State.WaitPurchaseVerifyComplete;
				return true;
			}

			return false;
		}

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

				using (StreamWriter sw = new StreamWriter (_GetUnverifiedPurchaseFilepath(), false, Encoding.UTF8)) {
					string json = Json.Serialize (unverified);
					DebugUtils.Log ("Writing new file: " + json);
					sw.WriteLine (json);
				}

			}

			return true;
		}

		public static bool DeleteUnverifiedPurchaseFile ()
		{
			if (Application.platform == RuntimePlatform.IPhonePlayer) {
				string path = _GetUnverifiedPurchaseFilepath ();
				if (string.IsNullOrEmpty (path))
					return true;

				if (File.Exists (path)) {
					try {
						File.Delete (path);
					}
					catch (Exception ex) {
						DebugUtils.LogException(ex);
					}
				}
			}
			return true;
		}

		public static string GetUnvierifiedPurchaseFilepath ()
		{
			if (Application.platform == RuntimePlatform.IPhonePlayer) {
				return _GetUnverifiedPurchaseFilepath ();
			}
			return System.String.Empty;
		}

		public static string GetUnverifiedPurchases ()
		{
			if (Application.platform == RuntimePlatform.IPhonePlayer) {
				string path = _GetUnverifiedPurchaseFilepath ();
				try {
					using (StreamReader sr = new StreamReader(path)) {
					
						string json = sr.ReadToEnd ();
						DebugUtils.Log ("Unverified file: " + json);
						return json;
					}
				} catch (Exception ex) {
					Debug.Log ("Could not read unverified purchase file.");
					DebugUtils.LogException(ex);
				}
			}
			return System.String.Empty;
		}

		public static bool CanOpenURL (string url)
		{
			if (Application.platform == RuntimePlatform.IPhonePlayer) {
				return _CanOpenURL (url);
			} else {
				return true;
			}
		}

	}

	#endregion
}
