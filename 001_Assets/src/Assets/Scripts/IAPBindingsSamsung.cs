using UnityEngine;
using System.Collections.Generic;
using System.IO;
using System.Text;
using JsonFx.Json;
using GalriVo.Utility;

namespace GalriVo.InAppPurchase {
	public class IAPBindingsSamsung {
		public static string GroupId = "YOUR_GROUP_ID";
		public static string PlayerId = string.Empty;
		public static string ServiceServerIP = string.Empty;

		private static WWW wwwVerifyPurchase = null;
		private static string currentPurchaseId;

		private static byte[] iv = new byte[8] { 53, 55, 65, 54, 81,
																		  51, 69, 83 };
		private static readonly byte[] pk = {(byte)'K',(byte)'E',(byte)'Y',(byte)'H',(byte)'E',(byte)'R',(byte)'E',(byte)'1'};
		

		public delegate void Complete(string result);
		public delegate void RestoreProductComplete(Dictionary<string, List<string>> purchases);

		/// <summary>
		/// Event for successful product details request.
		/// </summary>
		public static event Complete OnRequestComplete;
		/// <summary>
		/// Event for successful item purchase.
		/// </summary>
		public static event Complete OnPurchaseComplete;
		/// <summary>
		/// Event for failed item purchases.
		/// </summary>
		public static event Complete OnPurchaseFailed;
		/// <summary>
		/// Event for failed product details request.
		/// </summary>
		public static event Complete OnRequestFail;
		/// <summary>
		/// Event for restoration complete.
		/// </summary>
		public static event RestoreProductComplete OnRestoreComplete;
		/// <summary>
		/// Event for restoration failure.
		/// </summary>
		public static event Complete OnRestoreFailed;
		/// <summary>
		/// Event for purchase successfully verified.
		/// </summary>
		public static event Complete OnPurchaseVerifyComplete;
		/// <summary>
		/// Event for purchase failed to be verified.
		/// </summary>
		public static event Complete OnPurchaseVerifyFailed;

		/// <summary>
		/// Starts periodic update
		/// </summary>
		public static void StartUpdate() {
			Futile.instance.SignalUpdate += Update;
		}

		/// <summary>
		/// Stops periodic update
		/// </summary>
		public static void StopUpdate() {
			Futile.instance.SignalUpdate -= Update;
		}

		/// <summary>
		/// Initialize Plugin
		/// </summary>
		public static void init() {

		}

		public static void shutdown() {
			
		}

		public static bool RequestIAPItems(string[] items) {
			
			return true;
		}

		public static bool RequestNonConsumableIAPItems() {

			return true;
		}

		public static bool BuyProduct(string sku) {
			
			return true;
		}
		
		/// <summary>
		/// Restores the purchases.
		/// </summary>
		/// <returns
		/// > <c>true</c>, if purchases was restored, <c>false</c> otherwise.</returns>
		public static bool RestorePurchases() {

			return true;
		}

		/// <summary>
		/// Regulary updates and checks whether verifying response is finished.
		/// If it is it outputs results.
		/// </summary>
		public static void Update() {
#if UNITY_ANDROID
			if (wwwVerifyPurchase != null && wwwVerifyPurchase.isDone) {
				if (!string.IsNullOrEmpty(wwwVerifyPurchase.error)) {
					Debug.Log("Verify purchase failed: " + wwwVerifyPurchase.error);
					if (OnPurchaseVerifyFailed != null) {
						OnPurchaseVerifyFailed(wwwVerifyPurchase.error);
					}
					wwwVerifyPurchase.Dispose();
					wwwVerifyPurchase = null;
					return;
				}

				if (wwwVerifyPurchase.text == null) {
					Debug.Log("Verify purchase failed: null response");
					if (OnPurchaseVerifyFailed != null) {
						OnPurchaseVerifyFailed("no response");
					}
					wwwVerifyPurchase.Dispose();
					wwwVerifyPurchase = null;
					return;
				}

				DebugUtils.Log("Verify purchase json response: " + wwwVerifyPurchase.text);

				Dictionary<string, object> fullResp = JsonReader.Deserialize<Dictionary<string, object>>(wwwVerifyPurchase.text);
				if (fullResp != null && fullResp.ContainsKey("error")) {
					string status = fullResp["error"] as string;
					if (status != null && status.Length == 0) {
						RemovePurchaseId(currentPurchaseId);
						if (OnPurchaseVerifyComplete != null) {
							OnPurchaseVerifyComplete(wwwVerifyPurchase.text);
						}
					} else {
						Debug.Log("Verify failed for id: " + currentPurchaseId);
						if (OnPurchaseVerifyFailed != null) {
							OnPurchaseVerifyFailed(wwwVerifyPurchase.text);
						}
					}
				} else {
					Debug.Log("No status key or valid key in json");
					if (OnPurchaseVerifyFailed != null) {
						OnPurchaseVerifyFailed(wwwVerifyPurchase.text);
					}
				}

				Debug.Log("Verify purchase finished: " + currentPurchaseId);
				wwwVerifyPurchase.Dispose();
				wwwVerifyPurchase = null;
			}
#endif
		}

		/// <summary>
		/// Verify the first stored receipt of an unverified purchase.
		/// </summary>
		/// <returns><c>true</c>, if the verification was prepared, <c>false</c> otherwise.</returns>
		public static bool VerifyAllPurchaseReceipts() {
			if (Application.platform == RuntimePlatform.Android) {
				string unverifiedRecord = GetUnverifiedPurchases();
				if (string.IsNullOrEmpty(unverifiedRecord)) {
					Debug.Log("No unverified purchases.");
					return false;
				}
				
				Dictionary<string, string> unverifiedp = JsonReader.Deserialize<Dictionary<string, string>>(unverifiedRecord);
				foreach (KeyValuePair<string, string> pair in unverifiedp) {
					return VerifyPurchaseReceipt(pair.Key, pair.Value);
				}
			}
			return false;
		}

		/// <summary>
		/// Verify the specified receipt of purchase.
		/// </summary>
		/// <param name="unverifiedid">Identifier of the unverified record.</param>
		/// <param name="receipt">Receipt data.</param>
		public static bool VerifyPurchaseReceipt(string unverifiedid, string receipt) {
			if (string.IsNullOrEmpty(PlayerId)) {
				return false;
			}

			
			if (Application.platform == RuntimePlatform.Android) {
				// generate the iv
				iv = EncryptUtil.generateIV();

				if (string.IsNullOrEmpty(receipt)) {
					return false;
				}
				DebugUtils.Log("receipt:" + receipt);

				Dictionary<string, string> jsonDic = new Dictionary<string, string>();
				jsonDic.Add("player id", PlayerId);
				jsonDic.Add("receipt-data", receipt);

				string jsonValue = JsonWriter.Serialize(jsonDic);

				string d1 = System.Convert.ToBase64String(iv);
				string d2 = System.Convert.ToBase64String(EncryptUtil.encrypt(jsonValue, pk, iv));

				DebugUtils.Log("Json sent to our servers: " + jsonValue);
				DebugUtils.Log("d1: " + d1);
				DebugUtils.Log("d2: " + d2);
				currentPurchaseId = unverifiedid;
				
				return true;
			}
			return false;
		}
		
		/// <summary>
		/// Remove a purchase id from the unverified data file
		/// </summary>
		/// <param name="idToRemove">Identifier to remove.</param>
		public static bool RemovePurchaseId(string idToRemove) {
			if (string.IsNullOrEmpty(idToRemove)) {
				return false;
			}

			string unverifiedRecord = GetUnverifiedPurchases();
			if (string.IsNullOrEmpty(unverifiedRecord)) {
				return false;
			}

			Dictionary<string, string> data = JsonReader.Deserialize<Dictionary<string, string>>(unverifiedRecord);
			if (data.ContainsKey(idToRemove)) {
				data.Remove(idToRemove);
				using (StreamWriter writer = new StreamWriter(GetUnverifiedDataPath(), false, Encoding.UTF8)) {
					string jsoned = JsonWriter.Serialize(data);
					DebugUtils.Log("Writing new file: " + jsoned);
					writer.WriteLine(jsoned);
				}
			}

			return true;
		}

		/// <summary>
		/// Writes the unverified record.
		/// </summary>
		/// <param name="verifyUrl">Verify URL.</param>
		/// <param name="purchaseId">Purchase identifier.</param>
		private static void WriteUnverifiedRecord(string verifyUrl, string purchaseId) {
			if (Application.platform == RuntimePlatform.Android) {
				string unverifiedJson = GetUnverifiedPurchases();
				Dictionary<string, string> data = null;

				if (!string.IsNullOrEmpty(unverifiedJson)) {
					try {
						data = JsonReader.Deserialize<Dictionary<string, string>>(unverifiedJson);
					} catch {
						Debug.Log("Parse unverified data fail");
						data = null;
					}
				}
				if(data == null)
				{
					Debug.Log("Read unverified data fail");
					data = new Dictionary<string, string>();
				}

				string id = "unverified_" + System.Guid.NewGuid().ToString().Replace("-", string.Empty);
				Dictionary<string, string> jsonDic = new Dictionary<string, string>();
				jsonDic.Add("verifyUrl", verifyUrl);
				jsonDic.Add("purchaseId", purchaseId);
				string jsonValue = JsonWriter.Serialize(jsonDic);
				string encoded = System.Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes(jsonValue));
				data.Add(id, encoded);

				string fileData = JsonWriter.Serialize(data);
				string path = GetUnverifiedDataPath();
				if (string.IsNullOrEmpty(path)) {
					return;
				}

				try {
					using (StreamWriter outfile = new StreamWriter(path)) {
						outfile.Write(fileData);
						DebugUtils.Log("Unverified file: " + fileData);
					}
				} catch (System.Exception e) {
					Debug.Log("Could not write unverified purchase file.");
					DebugUtils.LogException(e);
				}
			}
		}

		public static string GetUnverifiedDataPath() {
			return Path.Combine(Application.persistentDataPath, "unvert.data");
		}

		/// <summary>
		/// Deletes the unverified purchase file.
		/// </summary>
		public static bool DeleteUnverifiedPurchaseFile() {
			if (Application.platform == RuntimePlatform.Android) {
				string path = GetUnverifiedDataPath();
				if (string.IsNullOrEmpty(path)) {
					return false;
				}

				if (File.Exists(path)) {
					try {
						File.Delete(path);
					} catch (System.Exception e) {
						Debug.LogException(e);
						return false;
					}
				}
			}
			return true;
		}

		/// <summary>
		/// Returns the received json data about unverified purchases.
		/// </summary>
		/// <returns>The unverified purchases.</returns>
		public static string GetUnverifiedPurchases() {
			if (Application.platform == RuntimePlatform.Android) {
				string path = GetUnverifiedDataPath();
				try {
					using (StreamReader sr = new StreamReader(path)) {
						string response = sr.ReadToEnd();
						DebugUtils.Log("Unverified file: " + response);
						return response;
					}
				} catch (System.Exception e) {
					Debug.Log("Could not read unverified purchase file.");
					DebugUtils.LogException(e);
				}
			}
			return string.Empty;
		}
	}
}
