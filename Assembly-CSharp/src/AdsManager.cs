/*
 * Sets up full-screen (interstitial) and bottom-banner ads when the component starts, and logs
 * each ad event with Unity's print. Start creates both ad objects, subscribes their handlers and
 * sends the first load requests. Init is separate: it only passes the app id to
 * MobileAds.Initialize. ShowInterstitialAd shows the interstitial when it is loaded and otherwise
 * asks for a new one. Every close starts another load, so a later show usually finds an ad ready.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using GoogleMobileAds;
using GoogleMobileAds.Api;



public class AdsManager : Singleton<AdsManager>
{

    /// <summary>
    /// Created once in Start and reused for every load, so a public method called before Start runs
    /// would find this field null.
    /// </summary>
    private InterstitialAd _interstitial;
    private BannerView _bannerView;

    protected AdsManager() { } // guarantee this will be always a singleton only - can't use the constructor!

    // Use this for initialization
    void Start()
    {

        #region InterstitialAds
        string adUnitId = "YOUR_INTERSTITIAL_AD_UNIT_ID";

        // Create the interstitial ad.
        _interstitial = new InterstitialAd(adUnitId);
        // Called when an ad request has successfully loaded.
        _interstitial.OnAdLoaded += HandleOnAdLoaded;
        // Called when an ad request failed to load.
        _interstitial.OnAdFailedToLoad += HandleOnAdFailedToLoad;
        // Called when an ad is shown.
        _interstitial.OnAdOpening += HandleOnAdOpened;
        // Called when the ad is closed.
        _interstitial.OnAdClosed += HandleOnAdClosed;
        // Called when the ad click caused the user to leave the application.
        _interstitial.OnAdLeavingApplication += HandleOnAdLeavingApplication;

        // The handlers are subscribed before the first load, so an early load or failure event
        // still reaches them.
        LoadInterstitialAd();
        #endregion

        #region BannerAds
        RequestBanner();
        #endregion
    }

    public void Init()
    {
        // Initialize the Google Mobile Ads SDK.
        string appId = "YOUR_ADMOB_APP_ID";
        MobileAds.Initialize(appId);
    }


    #region InterstitialAds
    private void HandleOnAdLoaded(object sender, EventArgs args)
    {
        print("HandleAdLoaded event received");
    }

    private void HandleOnAdFailedToLoad(object sender, AdFailedToLoadEventArgs args)
    {
        print("HandleFailedToReceiveAd event received with message: " + args.Message);
    }

    private void HandleOnAdOpened(object sender, EventArgs args)
    {
        print("HandleAdOpened event received");
    }

    private void HandleOnAdClosed(object sender, EventArgs args)
    {
        print("HandleAdClosed event received");
        // Asks for the next ad as soon as one closes, so the following ShowInterstitialAd call can
        // show it instead of only starting a load.
        LoadInterstitialAd();
    }

    private void HandleOnAdLeavingApplication(object sender, EventArgs args)
    {
        print("HandleAdLeavingApplication event received");
    }

    public void LoadInterstitialAd()
    {
        AdRequest request = new AdRequest.Builder().Build();
        _interstitial.LoadAd(request);
    }

    public void ShowInterstitialAd()
    {
        // When nothing is loaded yet, this call shows nothing and only starts a load; the caller
        // has to try again after HandleOnAdLoaded fires.
        if (_interstitial.IsLoaded())
        {
            _interstitial.Show();
        }
        else
        {
            LoadInterstitialAd();
        }
    }
    #endregion

    #region BannerAds
    private void RequestBanner()
    {
        string adUnitId = "YOUR_BANNER_AD_UNIT_ID";

        //Create Banner
        _bannerView = new BannerView(adUnitId, AdSize.Banner, AdPosition.Bottom);
        _bannerView.OnAdLoaded += HandleOnBannerLoaded;
        _bannerView.OnAdFailedToLoad += HandleOnBannerFailedToLoad;
        _bannerView.OnAdOpening += HandleOnBannerOpened;
        _bannerView.OnAdClosed += HandleOnBannerClosed;
        _bannerView.OnAdLeavingApplication += HandleOnBannerLeavingApplication;


        //Load Banner
        AdRequest request = new AdRequest.Builder().Build();
        // A banner load that fails is only logged and never retried.
        _bannerView.LoadAd(request);

    }

    private void HandleOnBannerLoaded(object sender, EventArgs args)
    {
        print("HandleAdLoaded event received");
    }

    private void HandleOnBannerFailedToLoad(object sender, AdFailedToLoadEventArgs args)
    {
        print("Banner failed to load: " + args.Message);
    }

    private void HandleOnBannerOpened(object sender, EventArgs args)
    {
        print("HandleAdOpened event received");
    }

    private void HandleOnBannerClosed(object sender, EventArgs args)
    {
        print("HandleAdClosed event received");
    }

    private void HandleOnBannerLeavingApplication(object sender, EventArgs args)
    {
        print("HandleAdLeavingApplication event received");
    }

    public void ShowBannerAd()
    {
        // Only makes the existing banner visible; it does not ask for a new ad.
        _bannerView.Show();
    }


    #endregion
}
