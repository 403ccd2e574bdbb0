/*
 * Runs in-app purchases through Unity IAP as a singleton that is created on first use and survives
 * scene loads. Start registers the products with a ConfigurationBuilder and calls
 * UnityPurchasing.Initialize. The store answers asynchronously through OnInitialized, which stores
 * the controller and extension provider in static fields. BuyItem records the requested BUY_TYPE,
 * the callbacks and the order time, then asks the controller to start a purchase. The store later
 * calls ProcessPurchase or OnPurchaseFailed, which read that recorded state to grant the item
 * through UserData, fire the matching callback and report the purchase via MobileInsight, so only
 * one purchase is tracked at a time.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using UnityEngine.Purchasing;
public class IAPManager : MonoBehaviour, IStoreListener
{
    //앱스토어에서의 상품 아이디
    public static string kProductIDConsumable = "consumable";
    public static string kProductIDNonConsumable = "nonconsumable";
    public static string kProductIDSubscription = "subscription";

    // 소모성
    private static string kProductNameAppleConsumable = "com.unity3d.subscription.original";
    private static string kProductNameGooglePlayConsumable = "com.unity3d.subscription.original";

    // 비소모성
    private static string kProductNameAppleNonConsumable = "com.unity3d.subscription.original";
    private static string kProductNameGooglePlayNonConsumable = "com.unity3d.subscription.original";

    // 구독
    private static string kProductNameAppleSubscription = "com.unity3d.subscription.new";
    private static string kProductNameGooglePlaySubscription = "com.unity3d.subscription.original";

    private static IAPManager instance = null;

    /// <summary>
    /// Static, so a store connection made by one instance is visible to any other; set only in
    /// OnInitialized and read by IsInitialized, BuyProductID and RestorePurchases.
    /// </summary>
    private static IStoreController m_StoreController;
    private static IExtensionProvider m_StoreExtensionProvider;

    private BUY_TYPE _type;

    /// <summary>
    /// Held until the store reports an outcome; each BuyItem overwrites them, so an earlier pending
    /// purchase would fire the later caller's callbacks.
    /// </summary>
    private static VoidCallback _successCallback;
    private static VoidCallback _cancelCallback;
    private System.DateTime _orderDate = System.DateTime.Now;
    private float _price = 0.0f;
    private int _amount = 0;
    private string _idString = string.Empty;

    /// <summary>
    /// Creates the manager on first access, on a new GameObject kept across scene loads. Its Start
    /// runs later, not inside this getter, so the store is not yet initialized when Get first
    /// returns.
    /// </summary>
    public static IAPManager Get
    {
        get
        {
            if (instance == null)
            {
                var gameObject = new GameObject();
                gameObject.name = "IAPManager";
                instance = gameObject.AddComponent<IAPManager>();
                MonoBehaviour.DontDestroyOnLoad(gameObject);
            }

            return instance;
        }
    }

    private void Awake()
    {
        Debug.Log("IAPManager Awake");
    }

    // Start is called before the first frame update
    void Start()
    {
        Debug.Log("IAPManager Start");
        // Skips setup when a controller already exists, since the static field can hold one from
        // an earlier initialization.
        if (m_StoreController == null)
        {
            InitializePurchasing();
        }
    }
    static System.Action<bool> als;
    public void Init()
    {

    }

    public void InitializePurchasing()
    {
        // Guard so that a repeated call neither registers the products again nor starts a second
        // initialization.
        if (IsInitialized())
        {
            return;
        }

        // StandardPurchasingModule selects the store for the current platform; each AddProduct
        // maps a product id to a ProductType and, where given, to per-store ids.
        var builder = ConfigurationBuilder.Instance(StandardPurchasingModule.Instance());
        builder.AddProduct(kProductIDConsumable, ProductType.Consumable);
        builder.AddProduct(kProductIDNonConsumable, ProductType.NonConsumable);

        builder.AddProduct(kProductIDSubscription, ProductType.Subscription, new IDs
        {
            { kProductNameAppleSubscription, AppleAppStore.Name },
            { kProductNameGooglePlaySubscription, GooglePlay.Name },
        });

        builder.AddProduct(kProductIDConsumable, ProductType.Consumable, new IDs
        {
            { kProductNameAppleConsumable, AppleAppStore.Name },
            { kProductNameGooglePlayConsumable, GooglePlay.Name },
        });

        builder.AddProduct(kProductIDConsumable, ProductType.Consumable, new IDs
        {
            { kProductNameAppleConsumable, AppleAppStore.Name },
            { kProductNameGooglePlayConsumable, GooglePlay.Name },
        });

        // Initialization is asynchronous: the result arrives in OnInitialized or
        // OnInitializeFailed, and until then IsInitialized stays false.
        UnityPurchasing.Initialize(this, builder);
      
    }

    /// <summary>
    /// Both fields are set together in OnInitialized, so either one being null means initialization
    /// has not succeeded yet.
    /// </summary>
    private bool IsInitialized()
    {
        return m_StoreController != null && m_StoreExtensionProvider != null;
    }

    public void BuyItem(BUY_TYPE type, VoidCallback successCallback, VoidCallback cancelCallback)
    {
        Debug.Log("BuyItem : " + type);

        // These are stored before the purchase starts because the store reports the result later,
        // in ProcessPurchase or OnPurchaseFailed, which read them back.
        _type = type;
        _successCallback = successCallback;
        _cancelCallback = cancelCallback;
        _orderDate = System.DateTime.Now;

        BuyProductIdToString(type);

        BuyProductID(_idString);
    }

    /// <summary>
    /// Looks the product up by its id. A missing or unavailable product, or an uninitialized store,
    /// calls the cancel callback at once instead of waiting for the store.
    /// </summary>
    private void BuyProductID(string productId)
    {
        if (IsInitialized())
        {
            Product product = m_StoreController.products.WithID(productId);

            if (product != null && product.availableToPurchase)
            {
                Debug.Log(string.Format("Purchasing product asychronously: '{0}'", product.definition.id));
                // Returns at once; the outcome comes back through ProcessPurchase on success or
                // OnPurchaseFailed otherwise.
                m_StoreController.InitiatePurchase(product);
            }
            else
            {
                Debug.Log("BuyProductID: FAIL. Not purchasing product, either is not found or is not available for purchase");
                _cancelCallback();
            }
        }
        else
        {
            Debug.Log("BuyProductID FAIL. Not initialized.");

            _cancelCallback();
        }
    }

    /// <summary>
    /// Restoring is attempted only on iOS and macOS players, through the Apple extension; on other
    /// platforms it only logs.
    /// </summary>
    public void RestorePurchases()
    {
        if (!IsInitialized())
        {
            Debug.Log("RestorePurchases FAIL. Not initialized.");
            return;
        }

        if (Application.platform == RuntimePlatform.IPhonePlayer ||
            Application.platform == RuntimePlatform.OSXPlayer)
        {
            Debug.Log("RestorePurchases started ...");

            var apple = m_StoreExtensionProvider.GetExtension<IAppleExtensions>();
            // The callback's result is only logged; the restored transactions themselves are
            // delivered through ProcessPurchase.
            apple.RestoreTransactions((result) => {
                Debug.Log("RestorePurchases continuing: " + result + ". If no further messages, no purchases available to restore.");
            });
        }
        else
        {
            Debug.Log("RestorePurchases FAIL. Not supported on this platform. Current = " + Application.platform);
        }
    }

    public void OnInitialized(IStoreController controller, IExtensionProvider extensions)
    {
        Debug.Log("OnInitialized: PASS");

        m_StoreController = controller;
        m_StoreExtensionProvider = extensions;
    }

    /// <summary>
    /// Only logs. No callback fires, and later purchases fail through BuyProductID's
    /// not-initialized branch.
    /// </summary>
    public void OnInitializeFailed(InitializationFailureReason error)
    {
        Debug.Log("OnInitializeFailed InitializationFailureReason:" + error);
    }

    /// <summary>
    /// The product id in args only picks the branch; the item granted is the _type recorded by the
    /// last BuyItem. Ordinal comparison makes the match exact and case-sensitive.
    /// </summary>
    public PurchaseProcessingResult ProcessPurchase(PurchaseEventArgs args)
    {

        if (String.Equals(args.purchasedProduct.definition.id, kProductIDConsumable, StringComparison.Ordinal))
        {
            Debug.Log(string.Format("ProcessPurchase: PASS. Product: '{0}'", args.purchasedProduct.definition.id));

            // The item is added before the success callback runs, so the callback sees the updated
            // user data.
            UserData.Get.AddItem(_type);
            _successCallback();

            var currency = new MobileInsightCurrency();
            currency.SetHardCurrency(MICurrencyType.USD);
            MobileInsight.SendPurchaseEvent(currency, 
                new List<MobileInsightItem> { new MobileInsightItem(_idString, _amount, _price) }, args.purchasedProduct.definition.id, true,
                _orderDate.ToString(), DateTime.Now.ToString());

        }
        else if (String.Equals(args.purchasedProduct.definition.id, kProductIDNonConsumable, StringComparison.Ordinal))
        {
            Debug.Log(string.Format("ProcessPurchase: PASS. Product: '{0}'", args.purchasedProduct.definition.id));

            UserData.Get.AddItem(_type);
            _successCallback();

            var currency = new MobileInsightCurrency();
            currency.SetHardCurrency(MICurrencyType.USD);
            MobileInsight.SendPurchaseEvent(currency,
                new List<MobileInsightItem> { new MobileInsightItem(_idString, _amount, _price) }, args.purchasedProduct.definition.id, true,
                _orderDate.ToString(), DateTime.Now.ToString());
        }
        else if (String.Equals(args.purchasedProduct.definition.id, kProductIDSubscription, StringComparison.Ordinal))
        {
            Debug.Log(string.Format("ProcessPurchase: PASS. Product: '{0}'", args.purchasedProduct.definition.id));

            UserData.Get.AddItem(_type);
            _successCallback();

            var currency = new MobileInsightCurrency();
            currency.SetHardCurrency(MICurrencyType.USD);
            MobileInsight.SendPurchaseEvent(currency,
                new List<MobileInsightItem> { new MobileInsightItem(_idString, _amount, _price) }, args.purchasedProduct.definition.id, true,
                _orderDate.ToString(), DateTime.Now.ToString());
        }
        else
        {
            // An id that matches none of the three product ids calls the cancel callback, but the
            // method still returns Complete below.
            Debug.Log(string.Format("ProcessPurchase: FAIL. Unrecognized product: '{0}'", args.purchasedProduct.definition.id));

            _cancelCallback();
        }

        // Return a flag indicating whether this product has completely been received, or if the application needs 
        // to be reminded of this purchase at next app launch. Use PurchaseProcessingResult.Pending when still 
        // saving purchased products to the cloud, and when that save is delayed. 
        return PurchaseProcessingResult.Complete;
    }

    public void OnPurchaseFailed(Product product, PurchaseFailureReason failureReason)
    {
        // Logs the store-specific id rather than the cross-store definition id that
        // ProcessPurchase compares.
        Debug.Log(string.Format("OnPurchaseFailed: FAIL. Product: '{0}', PurchaseFailureReason: {1}", product.definition.storeSpecificId, failureReason));

        _cancelCallback();
    }

    public void BuyProductIdToString(BUY_TYPE type)
    {
        
    }
}
