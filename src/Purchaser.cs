using UnityEngine;
using UnityEngine.Purchasing;
using com.ootii.Messages;
using System;

public class Purchaser : MonoBehaviour, IStoreListener
{
    /// <summary>
    /// Static, so the store connection outlives scene reloads and a later Purchaser skips
    /// initializing again.
    /// </summary>
    private static IStoreController m_StoreController; // The Unity Purchasing system.
    private static IExtensionProvider m_StoreExtensionProvider; // The store-specific Purchasing subsystems.

    public string GoogleKey;
    public string kProductNameAppleNonConsumable = string.Empty;  // Apple App Store identifier for the non consumable product.
 
    public string kProductNameGooglePlayNonConsumable = string.Empty; // Google Play Store identifier for the non-consumable product.
 
    private static string kProductIDNonConsumable = "nonconsumable"; // General product identifier for the non-consumable product.

    public delegate void IAPBought();
    public static event IAPBought OnIAPBought;

    void Start()
    {
        MessageDispatcher.AddListener("OnParentRemoveAds", OnParentGateReturn);
        // If we haven't set up the Unity Purchasing reference
        if (m_StoreController == null)
        {
            // Begin to configure our connection to Purchasing
            InitializePurchasing();
        }
    }

    void OnDisable()
    {
        MessageDispatcher.RemoveListener("OnParentRemoveAds", OnParentGateReturn);
    }

    /// <summary>
    /// Data must be a string and is compared case-sensitively. Any other value does nothing.
    /// </summary>
    void OnParentGateReturn(IMessage rMessage)
    {
        string rValue = (string)rMessage.Data;
        if (rValue == "removeads")
        {
            BuyProductID(kProductIDNonConsumable);
        }
        else if (rValue == "restoreads")
        {
            if (IsInitialized() == false)
            {
                return;
            }

            // Restore is only requested on Apple platforms. On other platforms this branch does
            // nothing.
            if (Application.platform == RuntimePlatform.IPhonePlayer ||
               Application.platform == RuntimePlatform.OSXPlayer)
            {
                var apple = m_StoreExtensionProvider.GetExtension<IAppleExtensions>();
                apple.RestoreTransactions((result) =>
                {
                    if (result == true)
                    {
                        ES2.Save(0, "RemoveAds");
                        MessageDispatcher.SendMessage(this, "OnIAPBoughtRestore", 1f, 0);

                    }
                });
            }
        }
    }

    public void InitializePurchasing()
    {
        if (IsInitialized())
        {
            return;
        }


        var builder = ConfigurationBuilder.Instance(StandardPurchasingModule.Instance());
        builder.Configure<IGooglePlayConfiguration>().SetPublicKey(GoogleKey);
        // Maps each store's own product id to the shared id that ProcessPurchase and BuyProductID
        // use.
        builder.AddProduct(kProductIDNonConsumable, ProductType.NonConsumable, new IDs
            {
                { kProductNameAppleNonConsumable, AppleAppStore.Name },
                { kProductNameGooglePlayNonConsumable, GooglePlay.Name },
            });
        UnityPurchasing.Initialize(this, builder);

    }

    bool IsInitialized()
    {
        return m_StoreController != null && m_StoreExtensionProvider != null;
    }

    /// <summary>
    /// This does not buy anything. It opens the parent gate, and the purchase starts only when
    /// "OnParentRemoveAds" comes back with "removeads".
    /// </summary>
    public void BuyRemoveAds()
    {
        MessageDispatcher.SendMessage(this, "PARENTGATE", "REMOVEADS", 0);
    }

    /// <summary>
    /// Does nothing silently if the store is not initialized or the product is unavailable, and any
    /// exception is swallowed.
    /// </summary>
    void BuyProductID(string productId)
    {

        // If Purchasing has been initialized ...
        try
        {
            if (IsInitialized())
            {
                // ... look up the Product reference with the general product identifier and the Purchasing system's products collection.
                Product product = m_StoreController.products.WithID(productId);
                // If the look up found a product for this device's store and that product is ready to be sold ... 
                if (product != null && product.availableToPurchase)
                {
                    m_StoreController.InitiatePurchase(product);
                }
            }
        }
        catch (Exception) { }
    }

    public void RestorePurchases()
    {
        MessageDispatcher.SendMessage(this, "PARENTGATE", "RESTOREADS", 0);
    }


    public void OnInitialized(IStoreController controller, IExtensionProvider extensions)
    {
        m_StoreController = controller;
        m_StoreExtensionProvider = extensions;
    }


    public void OnInitializeFailed(InitializationFailureReason error)
    {

    }

   
    /// <summary>
    /// Returns Complete for every product, so the store will not deliver the purchase again. Ids
    /// other than the non-consumable are acknowledged without any action.
    /// </summary>
    public PurchaseProcessingResult ProcessPurchase(PurchaseEventArgs args)
    {
        // The non-consumable product has been purchased by this user.

        if (String.Equals(args.purchasedProduct.definition.id, kProductIDNonConsumable, StringComparison.Ordinal))
        {

            // The flag is saved before anyone is notified. The purchase is announced twice,
            // through the message (float data 0) and through the static event, so AdManager reacts
            // to both.
            ES2.Save(1, "RemoveAds");
            MessageDispatcher.SendMessage(this, "OnIAPBought", 0f, 0);
            if (OnIAPBought != null)
            {
                OnIAPBought();
            }

        }

        return PurchaseProcessingResult.Complete;

    }

    public void OnPurchaseFailed(Product product, PurchaseFailureReason failureReason)
    {
    }
}
