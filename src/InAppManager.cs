/*
 * Sells avatar items through Unity IAP. On Start it registers every id in INAPPS as a
 * non-consumable product and initializes purchasing, keeping the controller in static fields so
 * that later instances skip initialization. BuyProductID starts a purchase and remembers its
 * success callback. The store then calls ProcessPurchase or OnPurchaseFailed; both clear the
 * in-progress flag, and both unlock the item through OnPurchase, the failure path only for a
 * duplicate transaction.
 */
using UnityEngine;
using UnityEngine.Purchasing;

public class InAppManager : MonoBehaviour, IStoreListener
{
    /// <summary>
    /// Static, so the initialized store survives when this component is destroyed and recreated.
    /// </summary>
    private static IStoreController controller;
    private static IExtensionProvider m_StoreExtensionProvider;
    [HideInInspector]
    public PlayerEditController playerEditController;

    /// <summary>
    /// Success callback from the latest BuyProductID; OnPurchase runs it once and then clears it.
    /// </summary>
    private DG.Tweening.TweenCallback onBuy;

    [HideInInspector]
    public string[] INAPPS = new string[]
    {
        "avatar.man.hat1","avatar.man.hat2","avatar.man.hat3","avatar.man.clothes6",
        "avatar.man.clothes7","avatar.man.clothes8","avatar.woman.clothes9", "avatar.woman.clothes11", "avatar.woman.clothes12", "avatar.woman.clothes13",
        "avatar.woman.hat1","avatar.woman.hat2", "avatar.woman.clothes17"
    };

    /// <summary>
    /// Blocks a second BuyProductID while the store is processing a purchase.
    /// </summary>
    private bool m_PurchaseInProgress;

    void Start()
    {
        if (controller == null)
        {
            InitializePurchasing();
        }
    }

    public void InitializePurchasing()
    {
        if (IsInitialized())
        {
            return;
        }
        var builder = ConfigurationBuilder.Instance(StandardPurchasingModule.Instance());

        foreach (var inapp in INAPPS)
        {
            builder.AddProduct(inapp, ProductType.NonConsumable);
        }
        UnityPurchasing.Initialize(this, builder);
    }

    /// <summary>
    /// Returns null when the store is not ready or the id is unknown. Roubles and dollars are
    /// formatted from the numeric price with a custom symbol; any other currency uses the store's
    /// localized price string.
    /// </summary>
    public string GetPrice(string id)
    {
        Product product = null;
        if (controller != null && controller.products != null)
        {
            product = controller.products.WithID(id);
        }

        if (product == null)
        {
            return null;
        }
        string price = string.Empty;
        
        if (product.metadata.isoCurrencyCode.Equals("RUB"))
        {
            price = string.Format("{0} руб.", product.metadata.localizedPrice);
        } else if (product.metadata.isoCurrencyCode.Equals("USD"))
        {
            price = string.Format("${0}", product.metadata.localizedPrice);
        } else
        {
            price = string.Format("{0}", product.metadata.localizedPriceString);
        }

        return price;
    }

    private bool IsInitialized()
    {
        return controller != null && m_StoreExtensionProvider != null;
    }

    public void OnInitialized(IStoreController controller, IExtensionProvider extensions)
    {
        InAppManager.controller = controller;
        m_StoreExtensionProvider = extensions;

        foreach(Product p in controller.products.all)
        {
        }
    }

    public void OnInitializeFailed(InitializationFailureReason error)
    {
    }

    /// <summary>
    /// Marks each purchase Complete right after handling it, so the store does not deliver it
    /// again.
    /// </summary>
    public PurchaseProcessingResult ProcessPurchase(PurchaseEventArgs args)
    {
        m_PurchaseInProgress = false;
        OnPurchase(args.purchasedProduct.definition.id);

        return PurchaseProcessingResult.Complete;
    }

    /// <summary>
    /// Grants the item only when the edit screen is set and the id maps to an avatar element, and
    /// only then runs the success callback.
    /// </summary>
    private void OnPurchase(string productID)
    {
        if (playerEditController != null)
        {
            AvatarElement ae = playerEditController.playerController.GetAEById(productID);
            if (ae != null)
            {
                InventoryStorage.Instance.AddNewAvatarElement(ae.id);
                if (onBuy != null)
                {
                    onBuy();
                    onBuy = null;
                }
            }
        }
    }

    public void OnPurchaseFailed(Product product, PurchaseFailureReason failureReason)
    {
        m_PurchaseInProgress = false;

        // A duplicate transaction means the item was already bought, so it is unlocked instead of
        // being treated as a failure.
        if (failureReason == PurchaseFailureReason.DuplicateTransaction)
        {
            Debug.Log("Duplicate transaction detected, unlock this item");
            OnPurchase(product.definition.id);
        }
    }

    /// <summary>
    /// onBuy is stored before initialization is checked; onFail runs at once when the store is not
    /// ready or the product is missing or unavailable.
    /// </summary>
    public void BuyProductID(string productId, DG.Tweening.TweenCallback onBuy = null, DG.Tweening.TweenCallback onFail = null)
    {
        if (m_PurchaseInProgress)
        {
            return;
        }
        this.onBuy = onBuy;
        if (IsInitialized())
        {
            Product product = controller.products.WithID(productId);

            if (product != null && product.availableToPurchase)
            {
                m_PurchaseInProgress = true;
                controller.InitiatePurchase(product);
            }
            else
            {
                if (onFail != null)
                {
                    onFail();
                }
            }
        }
        else
        {
            if (onFail != null)
            {
                onFail();
            }
        }
    }
}
