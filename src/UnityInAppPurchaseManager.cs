/*
 * Wraps Unity IAP for the game's consumable items: InitInAppPurchase registers each BUY_TYPE with
 * its store product id and starts UnityPurchasing with this object as the store listener, and
 * OnInitialized later keeps the controller and caches localized prices. InitiatingPurchase records
 * the caller's callbacks and either asks the store to buy the product or, off Android and iOS,
 * grants it at once. ProcessPurchase checks the receipt locally, sends the purchase token to the
 * server through MemoryKPIManager, and on a zero reply code reports analytics, grants the item and
 * calls the caller's success callback. The _isPurchase flag is set when a purchase starts and
 * cleared by these completion paths.
 */
using UnityEngine;
using UnityEngine.Purchasing;
using System.Collections.Generic;
using UnityEngine.Purchasing.Security;

using WebProtocol.Memory.ToServer;
using WebProtocol.Memory.ToClient;

using System;

using MinimalJson;

public class UnityInAppPurchaseManager : IStoreListener 
{
    /// <summary>
    /// Plain class singleton, not a MonoBehaviour; GetSharedInstance creates it on first use and
    /// later calls share the same product table and callbacks.
    /// </summary>
    private static UnityInAppPurchaseManager _sharedInstance;

	/// <summary>
	/// Store product id to localized price string, filled in OnInitialized.
	/// </summary>
	public Dictionary<string, string> _priceDict = new Dictionary<string, string>();
	private Dictionary<BUY_TYPE, ProductInfo> _productInfoDict = new Dictionary<BUY_TYPE, ProductInfo>();


    public static UnityInAppPurchaseManager GetSharedInstance()
    {
        if (_sharedInstance == null)
        {
            _sharedInstance = new UnityInAppPurchaseManager();
        }

        return _sharedInstance;
    }

    /// <summary>
    /// Must run before any purchase: it fills _productInfoDict, which every lookup by BUY_TYPE
    /// needs, and starts the asynchronous store setup that ends in OnInitialized or
    /// OnInitializeFailed. Each id is the header plus a suffix, so the first item is
    /// a_start_bubble_3 with price 120 and amount 3.
    /// </summary>
    public void InitInAppPurchase()
    {
		ConfigurationBuilder builder = ConfigurationBuilder.Instance( StandardPurchasingModule.Instance() );
		string header = "a";

		ProductInfo product1 = new ProductInfo ( header + "_start_bubble_3", 120, 3 );
		SetProductInfo( builder, BUY_TYPE.START_BUBBLE_X3, product1 );

		ProductInfo product2 = new ProductInfo ( header + "_start_bubble_45", 1200f, 45);
		SetProductInfo( builder, BUY_TYPE.START_BUBBLE_X45, product2 );

		ProductInfo product3 = new ProductInfo ( header + "_start_commbo_5", 120f, 5);
		SetProductInfo( builder, BUY_TYPE.START_CHICK_X5, product3 );

		ProductInfo product4 = new ProductInfo ( header + "_start_commbo_75", 1200f, 75);
		SetProductInfo( builder, BUY_TYPE.START_CHICK_X75, product4 );

		ProductInfo product5 = new ProductInfo ( header + "_start_root_3", 120f, 3);
		SetProductInfo( builder, BUY_TYPE.START_GUIDE_X3, product5 );

		ProductInfo product6 = new ProductInfo ( header + "_start_root_45", 1200f, 45);
		SetProductInfo( builder, BUY_TYPE.START_GUIDE_X45, product6 );

		ProductInfo product7 = new ProductInfo ( header + "_hart_5", 120f, 5);
		SetProductInfo( builder, BUY_TYPE.HEART_X5, product7 );

		ProductInfo product8 = new ProductInfo ( header + "_envet_hart_3h", 480f, 3 );
		SetProductInfo( builder, BUY_TYPE.UNLIMIT_3, product8 );

		ProductInfo product9 = new ProductInfo ( header + "_envet_hart_24h", 720f, 24 );
		SetProductInfo( builder, BUY_TYPE.UNLIMIT_24, product9 );

		ProductInfo productA = new ProductInfo ( header + "_boom_rainbow_3", 120f, 3 );
		SetProductInfo( builder, BUY_TYPE.RAINBOW_BOMB_5, productA );

		ProductInfo productB = new ProductInfo ( header + "_boom_rainbow_45", 1200f, 45 );
		SetProductInfo( builder, BUY_TYPE.RAINBOW_BOMB_75, productB );

		ProductInfo productC = new ProductInfo ( header + "_boom_water_3", 120f, 3 );
		SetProductInfo( builder, BUY_TYPE.WATER_BOMB_3, productC );

		ProductInfo productD = new ProductInfo ( header + "_boom_water_45", 1200f, 45 );
		SetProductInfo( builder, BUY_TYPE.WATER_BOMB_45, productD );

		ProductInfo productE = new ProductInfo ( header + "_boom_color_3", 120f, 3 );
		SetProductInfo( builder, BUY_TYPE.COLOR_BOMB_3, productE );

		ProductInfo productF = new ProductInfo ( header + "_boom_color_45", 1200f, 45 );
		SetProductInfo( builder, BUY_TYPE.COLOR_BOMB_45, productF );

		ProductInfo productG = new ProductInfo ( header + "_continue_3", 120f, 3 );
		SetProductInfo( builder, BUY_TYPE.CONTINUE_X3, productG );

		ProductInfo productH = new ProductInfo ( header + "_continue_45", 120f, 3 );
		SetProductInfo( builder, BUY_TYPE.CONTINUE_X45, productH );

        UnityPurchasing.Initialize ( this, builder );

		// Shared grant step used after a server-confirmed purchase and for the direct grant off
		// mobile: it indexes _productInfoDict, so an unregistered type throws, adds the item to
		// UserData, sends a purchase event with the registered price and _initiatingDate, and when
		// the FIRST_PAYMENT PlayerPrefs key is absent sets it and uploads status.
		DefaultPurchaseSuccessCallback = delegate(BUY_TYPE buyType) 
		{
			Debug.Log("Default Callback : " + buyType);

			ProductInfo product = _productInfoDict[buyType];

			UserData.Get.AddItem (buyType);

			MobileInsightCurrency mobileInsightCurrency = new MobileInsightCurrency ();
			mobileInsightCurrency.SetHardCurrency (MICurrencyType.Value);

			List<MobileInsightItem> list = new List<MobileInsightItem> ();
			list.Add (new MobileInsightItem (product._productId, product._amount, product._price));

			MobileInsight.SendPurchaseEvent (mobileInsightCurrency, list, product._productId, true, _initiatingDate.ToString (), DateTime.Now.ToString ());

			if (!PlayerPrefs.HasKey (DefineType.FIRST_PAYMENT.ToString())) 
			{
				PlayerPrefs.SetInt (DefineType.FIRST_PAYMENT.ToString (), 1);
				PlayerPrefs.Save ();

				ServerDataManager.Get.UploadStatus ();
			}
		};
    }

	/// <summary>
	/// Throws KeyNotFoundException for a type InitInAppPurchase did not register.
	/// </summary>
	public ProductInfo GetProductInfo(BUY_TYPE buyType)
	{
		return _productInfoDict [buyType];
	}

	/// <summary>
	/// Registers the same id for both Google Play and the Apple App Store as a consumable; if a
	/// BUY_TYPE is registered twice, its first ProductInfo is kept for lookups while the builder
	/// still gets the later product.
	/// </summary>
	void SetProductInfo(ConfigurationBuilder builder, BUY_TYPE buyType, ProductInfo productInfo)
	{
		builder.AddProduct (productInfo._productId, ProductType.Consumable, 
			new IDs () 
			{
				{ productInfo._productId, "GooglePlay"},
				{ productInfo._productId, "AppleAppStore"}
			});

		if (!_productInfoDict.ContainsKey (buyType)) 
		{
			_productInfoDict.Add (buyType, productInfo);
		}
	}

    private IStoreController _storeController;
    private IExtensionProvider _extensions;
    /// <summary>
    /// Set true only in OnInitialized; _storeController and _extensions stay null until then.
    /// </summary>
    private bool _isInAppInitialized;
    /// <summary>
    /// True from InitiatingPurchase until a completion path clears it; GetIsPurchase exposes it.
    /// </summary>
    private bool _isPurchase;

    private BuyTypeCallback DefaultPurchaseSuccessCallback;
    public delegate void BuyTypeCallback( BUY_TYPE buyType );

    public VoidCallback OnInitializedCallback;
    public VoidCallback VelificationFailedCallback;
    public VoidCallback PurchaseSuccessCallback;
    public VoidCallback PurchaseFailedCallback;
    public VoidCallback PurchaseCanceledCallback;
    public delegate void BoolCallback( bool isSuccess );
    public BoolCallback RestoreCallback;

    /// <summary>
    /// Runs OnInitializedCallback before the price loop, so a callback that calls GetPriceStrings
    /// finds the cache still empty and gets null.
    /// </summary>
    public void OnInitialized(IStoreController controller, IExtensionProvider extentions)
    {
        _storeController = controller;
        _extensions = extentions;
        _isInAppInitialized = true;

        Debug.Log("Unity In app Initialized");

        if (OnInitializedCallback != null)
        {
            OnInitializedCallback();
        }

		// Keeps the first price seen per product id, so a second initialization does not overwrite
		// cached prices.
		foreach (Product product in _storeController.products.all) 
		{
			if ( !_priceDict.ContainsKey ( product.definition.id ) )
			{
				_priceDict.Add (product.definition.id, product.metadata.localizedPriceString);
			}
		}
    }

    public void OnInitializeFailed(InitializationFailureReason error)
    {
        Debug.Log(error);
    }

	public string GetPriceStrings(string productId)
	{
		Debug.Log (productId);

		if (_priceDict.ContainsKey (productId)) 
		{
			Debug.Log ("Contains");
			return _priceDict [productId];	
		}

		Debug.Log ("Does not exist product id");
		return null;
	}

	public PurchaseProcessingResult ProcessPurchase(PurchaseEventArgs e) 
    {
        bool validPurchase = true;

        // Local check using the Google Play and Apple tangle data and the app identifier; an
        // IAPSecurityException marks the purchase invalid and no server call is made.
        var validator = new CrossPlatformValidator(GooglePlayTangle.Data(), AppleTangle.Data(), Application.identifier);

        try
        {
            var result = validator.Validate(e.purchasedProduct.receipt);
            Debug.Log("Receipt is valid. Contents:");
        }
        catch (IAPSecurityException)
        {
            Debug.Log("Invalid receipt, not unlocking content");
            validPurchase = false;
        }

        if (validPurchase) 
        {
			Product product = e.purchasedProduct;

			JsonObject result = null;
			string signature = string.Empty;

			if (Application.platform == RuntimePlatform.Android) 
			{
				// On Android the receipt holds nested JSON stored as escaped strings; removing
				// backslashes and the quotes around inner braces turns them into objects so
				// Payload.json.purchaseToken can be read. On iOS Payload is read as a string; on
				// other platforms the signature stays empty.
				result = JsonObject.readFrom (product.receipt.Replace ("\\", string.Empty).Replace ("\"{", "{").Replace ("}\"", "}"));
				signature = result ["Payload"] ["json"] ["purchaseToken"].asString ();
			} 
			else if (Application.platform == RuntimePlatform.IPhonePlayer)
            {
				result = JsonObject.readFrom (product.receipt);
				signature = result ["Payload"].asString ();
            }

			// The grant happens in this callback, after the server replies; code 0 means accepted,
			// any other code runs the failure path.
			MemoryKPIManager.GetSharedInstance ().CoinCharge (product.definition.id, signature, (res) => 
			{
				WebProtocol.Memory.ToClient.CoinCharge recvData = res as WebProtocol.Memory.ToClient.CoinCharge;

				if (recvData.code == 0) 
				{
                    MobileInsightSendPurchaseEvent( product );

					// Reverse lookup from store id to BUY_TYPE; if no entry matches, HEART_X5 is
					// granted.
					BUY_TYPE buyType = BUY_TYPE.HEART_X5;
					foreach (KeyValuePair<BUY_TYPE, ProductInfo> ele in _productInfoDict) 
					{
						if (ele.Value._productId == product.definition.id) 
						{
							buyType = ele.Key;
							break;
						}
					}

					DefaultPurchaseSuccessCallback (buyType);

					if (PurchaseSuccessCallback != null) 
					{
						PurchaseSuccessCallback ();
					}
					_isPurchase = false;
				} 
				else 
				{
	                // Only one failure callback runs: the verification callback takes precedence
	                // over the generic one.
	                if (VelificationFailedCallback != null)
	                {
	                    VelificationFailedCallback();
	                }
	                else if (PurchaseFailedCallback != null)
	                {
	                    PurchaseFailedCallback();
	                }
					_isPurchase = false;
				}
			});
        } 
        else
        {
            if (VelificationFailedCallback != null)
            {
                VelificationFailedCallback();
            }
            else if (PurchaseFailedCallback != null)
            {
                PurchaseFailedCallback();
            }
			_isPurchase = false;
        }

        // Returns Complete at once, before the server reply above arrives.
        return PurchaseProcessingResult.Complete;
    }

	/// <summary>
	/// Runs the same server confirmation and grant as ProcessPurchase for a product, without the
	/// local receipt check.
	/// </summary>
	void SendKPIAnalytics(Product product)
	{
		JsonObject result = null;
		string signature = string.Empty;

		if (Application.platform == RuntimePlatform.Android) 
		{
			result = JsonObject.readFrom (product.receipt.Replace ("\\", string.Empty).Replace ("\"{", "{").Replace ("}\"", "}"));
			signature = result ["Payload"] ["json"] ["purchaseToken"].asString ();
		} 
		else if (Application.platform == RuntimePlatform.IPhonePlayer)
		{
			result = JsonObject.readFrom (product.receipt);
			signature = result ["Payload"].asString ();
		}

		MemoryKPIManager.GetSharedInstance ().CoinCharge (product.definition.id, signature, (res) => 
		{
			WebProtocol.Memory.ToClient.CoinCharge recvData = res as WebProtocol.Memory.ToClient.CoinCharge;

			if (recvData.code == 0) 
			{
				MobileInsightSendPurchaseEvent( product );

				BUY_TYPE buyType = BUY_TYPE.HEART_X5;
				foreach (KeyValuePair<BUY_TYPE, ProductInfo> ele in _productInfoDict) 
				{
					if (ele.Value._productId == product.definition.id) 
					{
						buyType = ele.Key;
						break;
					}
				}

				DefaultPurchaseSuccessCallback (buyType);

				if (PurchaseSuccessCallback != null) 
				{
					PurchaseSuccessCallback ();
				}
				_isPurchase = false;
			} 
			else 
			{
				if (VelificationFailedCallback != null)
				{
					VelificationFailedCallback();
				}
				else if (PurchaseFailedCallback != null)
				{
					PurchaseFailedCallback();
				}
				_isPurchase = false;
			}
		});
	}

    public void MobileInsightSendPurchaseEvent( Product product )
    {
        MobileInsightCurrency mobileInsightCurrency = new MobileInsightCurrency ();
        mobileInsightCurrency.SetHardCurrency ( MICurrencyType.Value );

		// Currency type starts as MICurrencyType.Value and changes only for the listed ISO codes;
		// any other code keeps that value.
		if (product.metadata.isoCurrencyCode == "KRW") 
		{
			mobileInsightCurrency.SetHardCurrency ( MICurrencyType.Krw );
		} 
		else if (product.metadata.isoCurrencyCode == "CNY") 
		{
			mobileInsightCurrency.SetHardCurrency ( MICurrencyType.Cny );
		} 
		else if (product.metadata.isoCurrencyCode == "USD") 
		{
			mobileInsightCurrency.SetHardCurrency ( MICurrencyType.USD );
		}
		else if (product.metadata.isoCurrencyCode == "SGD") 
		{
			mobileInsightCurrency.SetHardCurrency ( MICurrencyType.Sgd );
		}
		else if (product.metadata.isoCurrencyCode == "IDR") 
		{
			mobileInsightCurrency.SetHardCurrency ( MICurrencyType.Idr );
		}
		else if (product.metadata.isoCurrencyCode == "EUR") 
		{
			mobileInsightCurrency.SetHardCurrency ( MICurrencyType.Eur );
		}
		else if (product.metadata.isoCurrencyCode == "GBP") 
		{
			mobileInsightCurrency.SetHardCurrency ( MICurrencyType.Gbp );
		}

		int amount = 0;
		// No break here, so if several entries share the id the last one's amount is used; it
		// stays zero if none matches.
		foreach (KeyValuePair<BUY_TYPE, ProductInfo> ele in _productInfoDict) 
		{
			if (ele.Value._productId == product.definition.id) {
				amount = ele.Value._amount;
			}
		}

		List<MobileInsightItem> list = new List<MobileInsightItem> ();
		list.Add (new MobileInsightItem (product.definition.id, amount, (float)product.metadata.localizedPrice));

        DateTime dateTime = DateTime.Now.AddYears(10);

		// Unlike the default callback's event, this uses the store's transaction id and localized
		// price, with the current time and a time ten years ahead as the last two arguments.
		MobileInsight.SendPurchaseEvent(mobileInsightCurrency, list, product.transactionID, UserData.Get.GetFirstPayment(), DateTime.Now.ToString(), dateTime.ToString());
	}

    /// <summary>
    /// UserCancelled goes to the cancel callback, any other reason to the failed callback;
    /// _isPurchase is cleared only when the matching callback is set.
    /// </summary>
    public void OnPurchaseFailed(Product i, PurchaseFailureReason p)
    {
		Debug.Log("Purchase Failed : " + i.definition.id + " || " + p);

		if (p == PurchaseFailureReason.UserCancelled) 
		{
			if (PurchaseCanceledCallback != null) 
			{
				PurchaseCanceledCallback ();
				_isPurchase = false;
			}
		} 
		else 
		{
			if (PurchaseFailedCallback != null) 
			{
				PurchaseFailedCallback ();
				_isPurchase = false;
			}	
		}
    }

	/// <summary>
	/// Start time of the current purchase, reported by the default callback; it holds construction
	/// time until the first InitiatingPurchase.
	/// </summary>
	private DateTime _initiatingDate = DateTime.Now;

    /// <summary>
    /// Replaces the three caller callbacks on each call. On Android and iPhone the store takes over
    /// and later calls ProcessPurchase or OnPurchaseFailed, which needs OnInitialized to have set
    /// _storeController; elsewhere the item is granted at once with no store or server step.
    /// </summary>
    public void InitiatingPurchase(BUY_TYPE buyType, VoidCallback purchaseSuccessCallback, VoidCallback purchaseFailedCallback, VoidCallback purchaseCanceledCallback)
    {
		_isPurchase = true;
		_initiatingDate = DateTime.Now;

		PurchaseSuccessCallback = purchaseSuccessCallback;
        PurchaseFailedCallback = purchaseFailedCallback;
        PurchaseCanceledCallback = purchaseCanceledCallback;

        if (Application.platform == RuntimePlatform.Android || Application.platform == RuntimePlatform.IPhonePlayer)
        {
			_storeController.InitiatePurchase(_productInfoDict [buyType]._productId);
		} 
		else 
		{
			DefaultPurchaseSuccessCallback (buyType);

			if (PurchaseSuccessCallback != null) 
			{
				PurchaseSuccessCallback ();
				_isPurchase = false;
			}	
		}
    }

    /// <summary>
    /// Uses the Apple store extension; RestoreCallback receives the restore result, and _isPurchase
    /// is cleared only when that callback is set.
    /// </summary>
    public void ProcessAppleRestore()
    {
        _extensions.GetExtension<IAppleExtensions>().RestoreTransactions(result =>
        {
			Debug.Log ("Restore : " + result);

			if (result) 
			{
				if (RestoreCallback != null)
				{
					RestoreCallback(true);
					_isPurchase = false;
				}
			} 
			else 
			{
				if (RestoreCallback != null)
				{
					RestoreCallback(false);
					_isPurchase = false;
				}
			}
        });
    }

    public bool GetIsInAppInitialized()
    {
        return _isInAppInitialized;
    }

	public bool GetIsPurchase()
	{
		return _isPurchase;
	}
}

/// <summary>
/// Registration data per product: the store id, plus the price and amount reported in the default
/// callback's analytics event.
/// </summary>
public class ProductInfo
{
	public string _productId = string.Empty;
	public float _price;
	public int _amount;

	public ProductInfo( string productId, float price, int amount )
	{
		_productId = productId;
		_price = price;
		_amount = amount;
	}
}
