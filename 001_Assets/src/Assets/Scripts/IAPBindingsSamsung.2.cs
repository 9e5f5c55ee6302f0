/*
 * Keeps a list of unverified purchases on disk and handles the server's verification reply, using
 * the same file and layout as IAPBindingsAndroid. Each record sits under a key made of
 * "unverified_" plus a GUID, its value the Base64 of a small JSON object, and all records are
 * stored as one JSON map in unvert.data under persistentDataPath. Update, attached through
 * StartUpdate, reads a finished WWW reply and removes currentPurchaseId's record when the reply's
 * "error" field is an empty string. Records are read only on Android.
 */
using UnityEngine;
using System.IO;
using System.Collections.Generic;
using JsonFx.Json;
using System;
using GalriVo.Utility;

namespace GalriVo
{
	public class IAPBindingsSamsung
	{
		public static string GroupId = "YOUR_SAMSUNG_GROUP_ID";
		/// <summary>
		/// VerifyPurchaseReceipt returns false while this is empty; it is placed in the request
		/// body under "player id".
		/// </summary>
		public static string PlayerId = string.Empty;
		public static string ServiceServerIP = string.Empty;
		/// <summary>
		/// Set by VerifyPurchaseReceipt and read by Update to choose which record to delete after a
		/// successful reply.
		/// </summary>
		private static string currentPurchaseId;
		/// <summary>
		/// Polled by Update; disposed and set back to null once its reply has been handled.
		/// </summary>
		private static WWW wwwVerifyPurchase = null;
		
		/// <summary>
		/// Replaced by EncryptUtil.generateIV on every VerifyPurchaseReceipt call before it is
		/// used.
		/// </summary>
		private static byte[] iv = new byte[] {0x35, 0x37, 0x41, 0x36, 0x51, 0x33, 0x45, 0x53};
		private static readonly byte[] pk = new byte[] { 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00 };
		
		/// <summary>
		/// Each event passes one string: an error, "no response" or the raw server reply.
		/// </summary>
		public delegate void Complete(string result);
        public static event Complete OnRequestComplete;
		public static event Complete OnPurchaseComplete;
		public static event Complete OnPurchaseFailed;
		public static event Complete OnRequestFail;
		public static event Complete OnPurchaseVerifyComplete;
		public static event Complete OnPurchaseVerifyFailed;

		/// <summary>
		/// Update reads the verification reply only while it is attached to the Futile update
		/// signal.
		/// </summary>
		public static void StartUpdate()
		{
			Futile.instance.SignalUpdate += Update;
		}
		
		public static void StopUpdate()
		{
			Futile.instance.SignalUpdate -= Update;
		}

		public static void init()
		{
		}

		public static void shutdown()
		{
		}

		public static bool RequestIAPItems(string[] items)
		{
			return true;
		}

		public static bool BuyProduct(string sku)
		{
			return true;
		}

		/// <summary>
		/// Acts once the request is done. A transport error or a null body raises
		/// OnPurchaseVerifyFailed with that error or with "no response". Otherwise the body is
		/// parsed as JSON: {"error":""} deletes the current record and raises
		/// OnPurchaseVerifyComplete, while any other error value or a missing key raises
		/// OnPurchaseVerifyFailed with the raw text.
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
					if (null != deserializedDictionary && deserializedDictionary.ContainsKey("error"))
					{
						string error = deserializedDictionary["error"] as string;
						if (error != null && error.Length == 0)
						{
							// The record is removed before the event fires, so listeners that read
							// the file again no longer see it.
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
					
					// Setting the request back to null in every path stops Update from handling
					// the same reply twice.
					Debug.Log("Verify purchase finished: " + currentPurchaseId);
					wwwVerifyPurchase.Dispose();
					wwwVerifyPurchase = null;
				}
			}
		}

		/// <summary>
		/// Sends only the first entry the file's map yields and returns its VerifyPurchaseReceipt
		/// result; returns false when there are no records or outside Android.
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
		/// Builds {"player id":PlayerId,"receipt-data":receipt}, encrypts it with pk and a newly
		/// generated IV, Base64-encodes the IV and the ciphertext as d1 and d2, and records
		/// unverifiedid as the current purchase. Returns false for an empty PlayerId or receipt, or
		/// outside Android.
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
				currentPurchaseId = unverifiedid;
				return true;
			}
			return false;
		}

		/// <summary>
		/// Rewrites the file without idToRemove and returns true even if the key was absent;
		/// returns false for an empty id or empty file content.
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
		/// Adds one record whose value is the Base64 of {"verifyUrl":...,"purchaseId":...}. A
		/// missing or invalid file is replaced by a new map that holds only this record.
		/// </summary>
		private static void WriteUnverifiedRecord(string verifyUrl, string purchaseId)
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
				string uniqueId = "unverified_" + Guid.NewGuid().ToString().Replace("-", string.Empty);
				
				Dictionary<string, string> purchaseDict = new Dictionary<string, string>();
				purchaseDict.Add("verifyUrl", verifyUrl);
				purchaseDict.Add("purchaseId", purchaseId);
				
				string purchaseDictString = JsonWriter.Serialize(purchaseDict);
				string purchaseDictStringStr64 = Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes(purchaseDictString));
				
				deserializedDictionary.Add(uniqueId, purchaseDictStringStr64);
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
		/// Same path as IAPBindingsAndroid.GetUnverifiedDataPath, so records from both classes
		/// share one file.
		/// </summary>
		public static string GetUnverifiedDataPath()
		{
			return Path.Combine(Application.persistentDataPath, "unvert.data");
		}
		
		/// <summary>
		/// true when the file was deleted or was absent, or outside Android; false only when the
		/// delete throws.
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
		/// Returns an empty string outside Android or when reading fails, including a missing file.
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
	}
}
