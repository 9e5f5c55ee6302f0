using UnityEngine;
using System;
using System.IO;
using System.Text;
using System.Linq;
using Prime31;
using JsonFx.Json;
using System.Collections.Generic;
using GalriVo.Utility;

namespace GalriVo.InAppPurchase
{
    /// <summary>
    /// Android responses of IAPBindings
    /// </summary>
    public class IAPBindingsAndroid
    {
        public enum IAPResult
        {
            UNKNOWN = -1,
            OK = 0,
            USER_CANCELED = 1,
            SERVICE_UNAVAILABLE = 2,
            BILLING_UNAVAILABLE = 3,
            ITEM_UNAVAILABLE = 4,
            DEVELOPER_ERROR = 5,
            ERROR = 6,
            ITEM_ALREADY_OWNED = 7,
            ITEM_NOT_OWNED = 8
        }

        public delegate void RequestProductComplete(List<ProductInfo> products);

        public delegate void RestoreProductComplete(Dictionary<string, List<string>> purchases);

        public delegate void Complete(string result);

        /// <summary>
        /// Invoked when successfully retrieved the product information from GooglePlay store
        /// </summary>
        public static event RequestProductComplete OnRequestComplete;

        /// <summary>
        /// Invoked when the purchase or the consumption of the specified item has completed.
        /// </summary>
        public static event Complete OnPurchaseComplete;

        /// <summary>
        /// Invoked when the purchase or the consumption of the specified item has failed.
        /// </summary>
        public static event Complete OnPurchaseFailed;

        /// <summary>
        /// Invoked when the specify item requested is failed.
        /// </summary>
        public static event Complete OnRequestFail;

        /// <summary>
        /// Invoked when the restore request is completed.
        /// </summary>
        public static event RestoreProductComplete OnRestoreComplete;

        /// <summary>
        /// Invoked when the RestorePurchase is failed for this device.
        /// </summary>
        public static event Complete OnRestoreFailed;

        /// <summary>
        /// Invoked when the purchase is verified adn success.
        /// </summary>
        public static event Complete OnPurchaseVerifyComplete;

        /// <summary>
        /// Invoked when the purchase is verified but failed.
        /// </summary>
        public static event Complete OnPurchaseVerifyFailed;

        static bool supported = false;
        static string[] purchaseItems = null;
        static string currentPurchaseId;

        public static IAPBindings.State CurrentState;

        /// <summary>
        /// The player id information.
        /// </summary>
        public static string PlayerId = string.Empty;

        /// <summary>
        /// Game content service server ip.
        /// </summary>
        public static string ServiceServerIP = string.Empty;

        static WWW wwwVerifyPurchase = null;

        static byte[] iv = { 0x35, 0x37, 0x41, 0x36, 0x51, 0x33, 0x45, 0x53 };

        private static readonly byte[] pk = Encoding.ASCII.GetBytes("KEY_HERE");

        public static void StartUpdate()
        {
            Futile.instance.SignalUpdate += Update;
        }

        public static void StopUpdate()
        {
            Futile.instance.SignalUpdate -= Update;
        }

        public static void SetPurchaseItems(string[] purchaseItems)
        {
            IAPBindingsAndroid.purchaseItems = purchaseItems;
        }

        /// <summary>
        /// Prices of the products by their SKU.
        /// </summary>
        public static System.Collections.Generic.Dictionary<string, double> SkuPriceLookup = new System.Collections.Generic.Dictionary<string, double>();

        /// <summary>
        /// Registers the billing events and initializes the billing service with the specified public key.
        /// </summary>
        /// <param name="publicKey">Public key.</param>
        public static void init(string publicKey)
        {
            // listen for all the billing events
            GoogleIABManager.billingSupportedEvent += billingSupportedEvent;
            GoogleIABManager.billingNotSupportedEvent += billingNotSupportedEvent;
            GoogleIABManager.queryInventorySucceededEvent += queryInventorySucceededEvent;
            GoogleIABManager.queryInventoryFailedEvent += queryInventoryFailedEvent;
            GoogleIABManager.purchaseCompleteAwaitingVerificationEvent += purchaseCompleteAwaitingVerificationEvent;
            GoogleIABManager.purchaseSucceededEvent += purchaseSucceededEvent;
            GoogleIABManager.purchaseFailedEvent += purchaseFailedEvent;
            GoogleIABManager.consumePurchaseSucceededEvent += consumePurchaseSucceededEvent;
            GoogleIABManager.consumePurchaseFailedEvent += consumePurchaseFailedEvent;

            GoogleIAB.init(publicKey);
        }

        public static void shutdown()
        {
            supported = false;
            // stop listening for the billing events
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

        public static bool RequestIAPItems(string[] items)
        {
            if (supported)
            {
                CurrentState = IAPBindings.State.WaitIAPRequestComplete;
                GoogleIAB.queryInventory(items);
                return true;
            }

            CurrentState = IAPBindings.State.Error;
            return false;
        }

        public static bool RestorePurchases(string[] items)
        {
            if (supported)
            {
                CurrentState = IAPBindings.State.WaitPurchaseRestoreComplete;
                GoogleIAB.queryInventory(items);
                return true;
            }

            CurrentState = IAPBindings.State.Error;
            return false;
        }

        public static bool BuyProduct(string sku)
        {
            if (supported)
            {
                CurrentState = IAPBindings.State.WaitPurchaseComplete;
                GoogleIAB.purchaseProduct(sku);
                return true;
            }

            CurrentState = IAPBindings.State.Error;
            return false;
        }

        public static bool ConsumeProduct(string sku)
        {
            if (supported)
            {
                GoogleIAB.consumeProduct(sku);
                return true;
            }

            CurrentState = IAPBindings.State.Error;
            return false;
        }

        public static void Update()
        {
            if (wwwVerifyPurchase != null && wwwVerifyPurchase.isDone)
            {
                if (!string.IsNullOrEmpty(wwwVerifyPurchase.error))
                {
                    Debug.Log("Verify purchase failed: " + wwwVerifyPurchase.error);
                    if (OnPurchaseVerifyFailed != null)
                    {
                        OnPurchaseVerifyFailed(wwwVerifyPurchase.error);
                    }
                    wwwVerifyPurchase.Dispose();
                    wwwVerifyPurchase = null;
                    return;
                }
                else
                {
                    if (wwwVerifyPurchase.text == null)
                    {
                        Debug.Log("Verify purchase failed: null response");
                        if (OnPurchaseVerifyFailed != null)
                        {
                            OnPurchaseVerifyFailed("no response");
                        }
                        wwwVerifyPurchase.Dispose();
                        wwwVerifyPurchase = null;
                        return;
                    }

                    DebugUtils.Log("Verify purchase json response: " + wwwVerifyPurchase.text);

                    Dictionary<string, object> dicResult = JsonReader.Deserialize<Dictionary<string, object>>(wwwVerifyPurchase.text);

                    if (dicResult != null && dicResult.ContainsKey("error"))
                    {
                        var strResult = dicResult["error"] as string;

                        if (strResult != null && strResult.Length == 0)
                        {
                            RemovePurchaseId(currentPurchaseId);

                            if (OnPurchaseVerifyComplete != null)
                            {
                                OnPurchaseVerifyComplete(wwwVerifyPurchase.text);
                            }
                        }
                        else
                        {
                            // The verify is failed.
                            Debug.Log("Verify failed for id: " + currentPurchaseId);
                            if (OnPurchaseVerifyFailed != null)
                            {
                                OnPurchaseVerifyFailed(wwwVerifyPurchase.text);
                            }
                        }
                    }
                    else
                    {
                        Debug.Log("No status key or valid key in json");
                        if (OnPurchaseVerifyFailed != null)
                        {
                            OnPurchaseVerifyFailed(wwwVerifyPurchase.text);
                        }
                    }
                }

                Debug.Log("Verify purchase finished: " + currentPurchaseId);

                wwwVerifyPurchase.Dispose();
                wwwVerifyPurchase = null;
            }
        }

        #region Billing Events

        static void billingSupportedEvent()
        {
            supported = true;
            Debug.Log("billingSupportedEvent");
        }

        static void billingNotSupportedEvent(string error)
        {
            supported = false;
            Debug.Log("billingNotSupportedEvent: " + error);
        }

        static void queryInventorySucceededEvent(List<GooglePurchase> purchases, List<GoogleSkuInfo> skus)
        {
            DebugUtils.Log(string.Format("queryInventorySucceededEvent. total purchases: {0}, total skus: {1}, current state: {2}",
                purchases.Count, skus.Count, CurrentState));

            Utils.logObject(purchases);
            Utils.logObject(skus);

            if (CurrentState == IAPBindings.State.WaitIAPRequestComplete)
            {
                skus.Sort((x, y) =>
                {
                    return x.productId.CompareTo(y.productId);
                });

                List<ProductInfo> products = new List<ProductInfo>();

                for (int i = 0; i < skus.Count; i++)
                {
                    var product = new ProductInfo();
                    product.title = skus[i].title;
                    product.productIdentifier = skus[i].productId;
                    product.formattedPrice = skus[i].price;
                    product.description = skus[i].description;
                    product.localizedDescription = skus[i].description;
                    products.Add(product);
                }

                if (OnRequestComplete != null)
                {
                    OnRequestComplete(products);
                }

                CurrentState = IAPBindings.State.Idle;
            }
            else if (CurrentState == IAPBindings.State.WaitPurchaseRestoreComplete)
            {
                Dictionary<string, List<string>> purchaseDic = new Dictionary<string, List<string>>();
                List<string> purchaseItem = new List<string>();

                for (int i = 0; i < purchases.Count; i++)
                {
                    purchaseItem.Add(purchases[i].productId);
                }

                purchaseDic.Add("success", purchaseItem);

                if (OnRestoreComplete != null)
                {
                    OnRestoreComplete(purchaseDic);
                }

                CurrentState = IAPBindings.State.Idle;
            }
            else
            {
                CurrentState = IAPBindings.State.Error;
            }
        }

        static void queryInventoryFailedEvent(string error)
        {
            Debug.Log("queryInventoryFailedEvent: " + error);

            int errorPostfixIndex = error.IndexOf("(");
            if (errorPostfixIndex > 0)
            {
                error = error.Substring(0, errorPostfixIndex);
            }

            if (CurrentState == IAPBindings.State.WaitIAPRequestComplete)
            {
                if (OnRequestFail != null)
                {
                    OnRequestFail(error);
                }
            }
            else if (CurrentState == IAPBindings.State.WaitPurchaseRestoreComplete)
            {
                if (OnRestoreFailed != null)
                {
                    OnRestoreFailed(error);
                }
            }

            CurrentState = IAPBindings.State.Error;
        }

        static void purchaseCompleteAwaitingVerificationEvent(string purchaseData, string signature)
        {
            DebugUtils.Log("purchaseCompleteAwaitingVerificationEvent. purchaseData: " + purchaseData + ", signature: " + signature);
            WriteUnverifiedRecord(purchaseData, signature);
            
            // We're going to verify all receipits, even if we don't need it
            VerifyAllPurchaseReceipts();
            
            try
            {
                var deserializedReceipt = JsonReader.Deserialize<System.Collections.Generic.Dictionary<string, object>>(purchaseData);
                if (deserializedReceipt != null && deserializedReceipt.ContainsKey("productId"))
                {
                    string inappId = deserializedReceipt["productId"] as string;
                    if (!string.IsNullOrEmpty(inappId))
                    {
                        // We're trying to get the price too, but if we don't have that information, we're going to stub it anyway.
                        double price = SkuPriceLookup != null && SkuPriceLookup.ContainsKey(inappId) ? SkuPriceLookup[inappId] : 0;
                        string orderId = deserializedReceipt.ContainsKey("orderId") ? deserializedReceipt["orderId"] as string : "NoOrderId";

                        Upsight.trackInAppPurchase(inappId, 1, UpsightAndroidPurchaseResolution.SUCCESS, price, orderId, "Google");
                    }
                }
            }
            catch (Exception)
            {
                DebugUtils.Log("Could not post inapp purchase to Upsight due to exception.");
            }
        }

        static void purchaseSucceededEvent(GooglePurchase purchase)
        {
            if (OnPurchaseComplete != null)
            {
                OnPurchaseComplete(purchase.productId);
            }

            CurrentState = IAPBindings.State.Idle;
        }

        static void purchaseFailedEvent(string error, int response)
        {
            Debug.Log("purchaseFailedEvent: " + error + ", response: " + response);

            int errorPostfixIndex = error.IndexOf("(");
            if (errorPostfixIndex > 0)
            {
                error = error.Substring(0, errorPostfixIndex);
            }

            if (OnPurchaseFailed != null)
            {
                OnPurchaseFailed(error);
            }

            CurrentState = IAPBindings.State.Error;
        }

        static void consumePurchaseSucceededEvent(GooglePurchase purchase)
        {
            DebugUtils.Log("consumePurchaseSucceededEvent: " + purchase);
            if (OnPurchaseComplete != null)
            {
                OnPurchaseComplete(purchase.productId);
            }
        }

        static void consumePurchaseFailedEvent(string error)
        {
            Debug.Log("consumePurchaseFailedEvent: " + error);

            int errorPostfixIndex = error.IndexOf("(");
            if (errorPostfixIndex>0)
            {
                error = error.Substring(0, errorPostfixIndex);
            }

            if (OnPurchaseFailed != null)
            {
                OnPurchaseFailed("Consume Product Failed");
            }
        }

        static public bool VerifyAllPurchaseReceipts()
        {
#if UNITY_ANDROID
            // Purchase content verifying
            if (Application.platform == RuntimePlatform.Android)
            {
                var unverifiedPurchase = GetUnverifiedPurchases();

                if (string.IsNullOrEmpty(unverifiedPurchase))
                {
                    Debug.Log("No unverified purchases.");
                    return false;
                }

                var unverifiedlist = JsonReader.Deserialize<Dictionary<string, string>>(unverifiedPurchase);
                foreach (var entry in unverifiedlist)
                {
                    return VerifyPurchaseReceipt(entry.Key, entry.Value);
                }
            }
#endif
            return false;
        }

        /// <summary>
        /// Verifies the purchase receipt. If we're not Android, then we ignore this.
        /// </summary>
        /// <returns>
        /// True if we verify, false if we can't.
        /// </returns>
        /// <param name='unverifiedid'>
        /// Identifier of the unverified record.
        /// </param>
        /// <param name='receipt'>
        /// Receipt.
        /// </param>
        public static bool VerifyPurchaseReceipt(string unverifiedid, string receipt)
        {
            // If we don't have a player id, then there is no reason to verify server side
            if (string.IsNullOrEmpty(PlayerId))
            {
                return false;
            }

#if UNITY_ANDROID
            // Purchase content verifying
            if (Application.platform == RuntimePlatform.Android)
            {
                iv = EncryptUtil.generateIV();

                if (string.IsNullOrEmpty(receipt))
                {
                    return false;
                }
                DebugUtils.Log("receipt:" + receipt);

                var wholeContent = new Dictionary<string, string>();
                wholeContent.Add("player id", PlayerId);
                wholeContent.Add("receipt-data", receipt);

                var receiptContent = JsonWriter.Serialize(wholeContent);

                var d1 = Convert.ToBase64String(iv);
                var d2 = Convert.ToBase64String(EncryptUtil.encrypt(receiptContent, pk, iv));
                DebugUtils.Log("Json sent to our servers: " + receiptContent);
                DebugUtils.Log("d1: " + d1);
                DebugUtils.Log("d2: " + d2);

                if (wwwVerifyPurchase == null)
                {
                    wwwVerifyPurchase = new WWW(ServiceServerIP + "/AndroidVerify?d1=" + WWW.EscapeURL(d1) + "&d2=" + WWW.EscapeURL(d2));
                }

                currentPurchaseId = unverifiedid;

                // success
                return true;
            }
#endif
            // Not on Android, we don't verify
            return false;
        }

        public static bool RemovePurchaseId(string idToRemove)
        {
            if (string.IsNullOrEmpty(idToRemove))
            {
                return false;
            }

            var unverifiedPurchase = GetUnverifiedPurchases();

            if (string.IsNullOrEmpty(unverifiedPurchase))
            {
                return false;
            }

            var unverifiedlist = JsonReader.Deserialize<Dictionary<string, string>>(unverifiedPurchase);

            if (unverifiedlist.ContainsKey(idToRemove))
            {
                unverifiedlist.Remove(idToRemove);

                using (StreamWriter sw = new StreamWriter(GetUnverifiedDataPath(), false, Encoding.UTF8))
                {
                    var newUnverifiedData = JsonWriter.Serialize(unverifiedlist);
                    DebugUtils.Log("Writing new file: " + newUnverifiedData);
                    sw.WriteLine(newUnverifiedData);
                }
            }

            return true;
        }

        /// <summary>
        /// Adds the purchase data and its signature to the file of unverified purchases.
        /// </summary>
        private static void WriteUnverifiedRecord(string purchaseData, string signature)
        {
#if UNITY_ANDROID
            if (Application.platform == RuntimePlatform.Android)
            {
                var unverifiedPurchase = GetUnverifiedPurchases();
                
                Dictionary<string, string> unverifiedlist = null;

                if (!string.IsNullOrEmpty(unverifiedPurchase))
                {
                    try
                    {
                        unverifiedlist = JsonReader.Deserialize<Dictionary<string, string>>(unverifiedPurchase);
                    }
                    catch
                    {
                        Debug.Log("Parse unverified data fail");
                        unverifiedlist = null;
                    }
                }

                if (unverifiedlist == null)
                {
                    Debug.Log("Read unverified data fail");
                    unverifiedlist = new Dictionary<string, string>();
                }

                string code = "unverified_" + Guid.NewGuid().ToString().Replace("-", string.Empty);

                var wholeContent = new Dictionary<string, string>();
                wholeContent.Add("receipt", purchaseData);
                wholeContent.Add("signature", signature);
                var receiptContent = JsonWriter.Serialize(wholeContent);
                var purchaseDataBase64 = Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes(receiptContent));
                
                unverifiedlist.Add(code, purchaseDataBase64);
                var newUnverifiedData = JsonWriter.Serialize(unverifiedlist);

                var newDataPath = GetUnverifiedDataPath();
                if (string.IsNullOrEmpty(newDataPath)) 
                    return;				

                try
                {
                    using (StreamWriter sw = new StreamWriter(newDataPath))
                    {
                        sw.Write(newUnverifiedData);
                        DebugUtils.Log("Unverified file: " + newUnverifiedData);
                    }
                }
                catch (Exception e)
                {
                    Debug.Log("Could not write unverified purchase file.");
                    DebugUtils.LogException(e);
                }
            }
#endif
        }

        /// <summary>
        /// Path of data file for purchase that didn't verified.
        /// </summary>
        /// <returns></returns>
        public static string GetUnverifiedDataPath()
        {
            return Path.Combine(Application.persistentDataPath, "unvert.data");
        }

        public static bool DeleteUnverifiedPurchaseFile()
        {
#if UNITY_ANDROID
            if (Application.platform == RuntimePlatform.Android)
            {
                var fileName = GetUnverifiedDataPath();
                if (string.IsNullOrEmpty(fileName)) return false;					

                if (System.IO.File.Exists(fileName))
                {
                    try
                    {
                        System.IO.File.Delete(fileName);
                    }
                    catch (Exception ex)
                    {
                        Debug.LogException(ex);
                        return false;
                    }
                }
            }
#endif
            return true;
        }

        /// <summary>
        /// Get the file content of file that records the purchase didn't verified
        /// </summary>
        /// <returns>
        /// Content of that file.
        /// </returns>
        public static string GetUnverifiedPurchases()
        {
#if UNITY_ANDROID
            if (Application.platform == RuntimePlatform.Android)
            {
                var unverifiedPurchaseFilePath = GetUnverifiedDataPath();

                try
                {
                    // Open the unverified purchase file 
                    using (StreamReader sr = new StreamReader(unverifiedPurchaseFilePath))
                    {
                        // Read the contents 
                        string theContents = sr.ReadToEnd();
                        DebugUtils.Log("Unverified file: " + theContents);
                        return theContents;
                    }
                }
                catch (Exception e)
                {
                    Debug.Log("Could not read unverified purchase file.");
                    DebugUtils.LogException(e);
                }
            }
#endif
            return string.Empty;
        }

        /// <summary>
        /// Queries the inventory of the stored purchase items to restore the purchases.
        /// </summary>
        public static void RestorePurchases()
        {
            CurrentState = IAPBindings.State.WaitPurchaseRestoreComplete;
            GoogleIAB.queryInventory(purchaseItems);
        }

        #endregion
    }
}
