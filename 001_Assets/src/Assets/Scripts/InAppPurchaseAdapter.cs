/*
 * Holds the product details that a store query fills in, and the shared state enum the platform
 * bindings use to track which store request is pending.
 */
using UnityEngine;
using GalriVo.Utility;

namespace GalriVo.InAppPurchase
{
    public class ProductInfo
    {
        public string title;

        public float price;

        public string priceLocale;

        public string formattedPrice;

        public string description;

        public string localizedDescription;

        public string productIdentifier;

        public override string ToString()
        {
            // Placeholder {6} prints productIdentifier first, although it is passed last.
            return string.Format("ID: {6}, Title: {0}, Price: {1}, Price Locale: {2}, Formatted Price: {3}, Description: {4}, Localized Description: {5}",
                title, price, priceLocale, formattedPrice, description, localizedDescription, productIdentifier);
        }
    }

    public class IAPBindings
    {
        /// <summary>
        /// The Android bindings set Idle after a finished query or purchase and Error after a
        /// failure.
        /// </summary>
        public enum State
        {
            Idle,
            WaitIAPRequestComplete,
            WaitPurchaseComplete,
            WaitPurchaseVerifyComplete,
            WaitPurchaseRestoreComplete,
            Error,
        }

        public IAPBindings()
        {
        }

        public static bool CanOpenURL(string url)
        {
            // Returns true for any url without inspecting it.
            return true;
        }
    }
}
