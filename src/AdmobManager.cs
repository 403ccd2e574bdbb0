using System;
using UnityEngine;
using GoogleMobileAds.Api;

/// <summary>
/// Singleton around one medium-rectangle AdMob banner centred on screen and used as a popup.
/// </summary>
public class AdmobManager : MonoBehaviour 
{
    private const string _appId = "YOUR_ADMOB_APP_ID";
    
    private const string _adUnitId = "YOUR_ADMOB_BANNER_AD_UNIT_ID";
    private BannerView _bannerView;
    
    private static AdmobManager instance = null;
	
    public static AdmobManager Get
    {
		get
		{
			
			if (instance == null)
			{
				GameObject obj = new GameObject();
				obj.name = "AdmobManager";
				instance = obj.AddComponent<AdmobManager>();

				DontDestroyOnLoad(obj);
			}

			return instance;
		}
	}

    /// <summary>
    /// Must run before SetOnOffBanner, which otherwise uses a null banner. It also claims the
    /// shared instance for this component.
    /// </summary>
    public void InitPopupBanner()
    {
        instance = GetComponent<AdmobManager>();
        // Initialize the Google Mobile Ads SDK.
        MobileAds.Initialize(_appId);

        _bannerView = new BannerView(_adUnitId, AdSize.MediumRectangle, AdPosition.Center);

        // Called when an ad request has successfully loaded.
        this._bannerView.OnAdLoaded += this.HandleOnAdLoaded;
        // Called when an ad request failed to load.
        this._bannerView.OnAdFailedToLoad += this.HandleOnAdFailedToLoad;
        // Called when an ad is clicked.
        this._bannerView.OnAdOpening += this.HandleOnAdOpened;
        // Called when the user returned from the app after an ad click.
        this._bannerView.OnAdClosed += this.HandleOnAdClosed;
        // Called when the ad click caused the user to leave the application.
        this._bannerView.OnAdLeavingApplication += this.HandleOnAdLeftApplication;

        // Create an empty ad request.
        AdRequest request = new AdRequest.Builder().Build();

        _bannerView.LoadAd(request);
        // The banner is loaded but hidden at once, and appears only when SetOnOffBanner(true) is
        // called.
        _bannerView.Hide();
    }

    public void SetOnOffBanner( bool isOn )
    {
        if( isOn )
        {
            _bannerView.Show();
        }
        else
        {
            _bannerView.Hide();
        }
    }

    /// <summary>
    /// These handlers only log, so a failed load is not retried.
    /// </summary>
    public void HandleOnAdLoaded(object sender, EventArgs args)
    {
        NLOG.Nlog( "AdmobManager", "HandleOnAdLoaded", string.Empty );
    }

    public void HandleOnAdFailedToLoad(object sender, AdFailedToLoadEventArgs args)
    {
        NLOG.Nlog( "AdmobManager", "HandleOnAdFailedToLoad", args.Message );
    }

    public void HandleOnAdOpened(object sender, EventArgs args)
    {
        NLOG.Nlog( "AdmobManager", "HandleOnAdOpened", string.Empty );
    }
    
    public void HandleOnAdClosed(object sender, EventArgs args)
    {
        NLOG.Nlog( "AdmobManager", "HandleOnAdClosed", string.Empty );
    }
    
    public void HandleOnAdLeftApplication(object sender, EventArgs args)
    {
        NLOG.Nlog( "AdmobManager", "HandleOnAdLeftApplication", string.Empty );
    }
}
