global using Stores;
using System;
using UnityEngine;
using UnityEngine.Purchasing;

namespace Stores
{
    /// <summary>
    /// In-app purchases, on the App object: the gem consumables and the remove-ads product. The
    /// global using above lets the files that name IAP without importing Stores find it.
    /// </summary>
    public class IAP : MonoBehaviour, IStoreListener
    {
        const string REMOVE_AD = "remove_ad";

        static IStoreController controller;
        static IExtensionProvider extensions;

        public static bool purchasedRemoveAd
        {
            get { return controller != null && controller.products.WithID(REMOVE_AD).hasReceipt; }
        }

        void Start()
        {
            var builder = ConfigurationBuilder.Instance(StandardPurchasingModule.Instance());
            foreach (CONSUMABLE_PRODUCTS product in Enum.GetValues(typeof(CONSUMABLE_PRODUCTS)))
                builder.AddProduct(product.ToString(), ProductType.Consumable);
            builder.AddProduct(REMOVE_AD, ProductType.NonConsumable);
            UnityPurchasing.Initialize(this, builder);
        }

        /// <summary>Buys a product (the shop's gem offers, the remove-ads button); the store answers through ProcessPurchase or OnPurchaseFailed.</summary>
        public void Purchase(string productId)
        {
            if (controller != null)
                controller.InitiatePurchase(productId);
        }

        public static void RestorePurchases()
        {
            if (extensions != null)
                extensions.GetExtension<IAppleExtensions>().RestoreTransactions(result => Debug.Log("Restore purchases : " + result));
        }

        public void OnInitialized(IStoreController controller, IExtensionProvider extensions)
        {
            IAP.controller = controller;
            IAP.extensions = extensions;
            UICommon.BroadcastMessage("OnInitializedIAP", null);
        }

        public void OnInitializeFailed(InitializationFailureReason error)
        {
            Debug.LogError("IAP initialize failed : " + error);
            UICommon.BroadcastMessage("OnInitializedIAPFailed", null);
        }

        // Owned products are read from the store (hasReceipt), so nothing is kept here.
        public PurchaseProcessingResult ProcessPurchase(PurchaseEventArgs e)
        {
            return PurchaseProcessingResult.Complete;
        }

        public void OnPurchaseFailed(Product product, PurchaseFailureReason reason)
        {
            Debug.LogError("IAP purchase failed : " + reason);
        }
    }
}
