/*
 * Connects AdManager's static ad events to the Prime31 AdMob plugin and reports results back. It
 * answers load, show, banner and init requests, and uses admobInterstitualReceived to track
 * whether an interstitial is cached. It raises AdsClosed, InterstitualNotLoaded and
 * InterstitualIsLoaded for AdManager. After each shown interstitial it requests the next one three
 * seconds later, and a purchase, read from ES2 at Start or announced by Purchaser, stops further
 * showing.
 */
using com.ootii.Messages;
using System.Collections;
using UnityEngine;

public class AdmobController : MonoBehaviour, AdSDKInterface
{
    public delegate void AdmobReturn();
    public static event AdmobReturn InterstitualNotLoaded;
    public static event AdmobReturn InterstitualIsLoaded;
  

    void OnEnable()
    {
        AdManager.LoadAdmobInterstitual += HandleLoadAdmobInterstitual;
        Prime31.AdMob.interstitialDismissingScreenEvent += HandleOnInterstitialClosed;
        AdManager.InitAds += HandleInitAds;
        AdManager.ShowAdmobInterstitual += HandleShowAdmobInterstitual;
        AdManager.StartBanners += HandleStartBanners;
        AdManager.DestroyBanners += HandleDestoryBanners;
        // Marks requests as child-directed; this is set on every enable, before this component
        // makes any request.
        Prime31.AdMob.setTagForChildDirectedTreatment(true);
        Prime31.AdMob.failedToReceiveAdEvent += HandlefailedToReceiveAdEvent;
        Prime31.AdMob.interstitialFailedToReceiveAdEvent += HandleinterstitialFailedToReceiveAdEvent;
        Prime31.AdMob.interstitialReceivedAdEvent += HandleinterstitialReceivedAdEvent;
        Purchaser.OnIAPBought += HandleOnIAPBought;
        // An interstitial cached before a disable is treated as gone, so the next show request
        // loads a new one.
        admobInterstitualReceived = false;
    }
    void OnDisable()
    {
        AdManager.LoadAdmobInterstitual -= HandleLoadAdmobInterstitual;
        Prime31.AdMob.interstitialDismissingScreenEvent -= HandleOnInterstitialClosed;
        AdManager.InitAds -= HandleInitAds;
        AdManager.ShowAdmobInterstitual -= HandleShowAdmobInterstitual;
        AdManager.StartBanners -= HandleStartBanners;
        AdManager.DestroyBanners -= HandleDestoryBanners;
        Prime31.AdMob.failedToReceiveAdEvent -= HandlefailedToReceiveAdEvent;
        Prime31.AdMob.interstitialFailedToReceiveAdEvent -= HandleinterstitialFailedToReceiveAdEvent;
        Prime31.AdMob.interstitialReceivedAdEvent -= HandleinterstitialReceivedAdEvent;
        // The OnIAPBought listener is added in Start rather than OnEnable, so a disable followed
        // by a re-enable does not add it again.
        MessageDispatcher.RemoveListener("OnIAPBought", OnDestroyAdmob, true);
        Purchaser.OnIAPBought -= HandleOnIAPBought;
    }

    public static event AdmobReturn AdsClosed;

    /// <summary>
    /// On dismissal it first tells AdManager, which clears its ready flag, and then marks the cache
    /// empty.
    /// </summary>
    public void HandleOnInterstitialClosed()
    {
        if (AdsClosed != null)
        {
            AdsClosed();
        }
        if (admobInterstitualReceived)
        {
            admobInterstitualReceived = false;
        }
    }

    void HandleOnIAPBought()
    {
        IAPIsBought = true;
    }

    bool HandleCheckingAdsIfLoaded()
    {
        return admobInterstitualReceived;
    }
    void HandleinterstitialReceivedAdEvent()
    {
        admobInterstitualReceived = true;
        Debug.Log("admobInterstitualReceived = true");
    }

    void HandleinterstitialFailedToReceiveAdEvent(string obj)
    {
        Debug.Log("failed to recieve interstitual " + obj);
        admobInterstitualReceived = false;
    }

    void HandlefailedToReceiveAdEvent(string obj)
    {
        Debug.Log("failed to recieve Adevent " + obj);
    }

    /// <summary>
    /// Without a cached ad it requests one and reports InterstitualNotLoaded instead of showing. A
    /// purchased install never displays, even when an ad is cached.
    /// </summary>
    void HandleShowAdmobInterstitual()
    {
        if (!admobInterstitualReceived)
        {
            HandleLoadAdmobInterstitual();
            Debug.Log("No Ad Loaded ");
            if (InterstitualNotLoaded != null)
            {
                InterstitualNotLoaded();
            }
            return;
        }
        if (IAPIsBought == false)
        {
            Debug.Log("Showing AdmobInterstitual");
            if (InterstitualIsLoaded != null)
            {
                InterstitualIsLoaded();
            }
            Prime31.AdMob.displayInterstitial();
            MessageDispatcher.SendMessage(this, "ADMOBINTERSTITIALSHOWN", 1, 0);
            // The flag stays true until a dismissal or a failed load; the reload three seconds
            // later refills the cache for the next break.
            StartCoroutine(callLoadInterstitual());
        }
    }

    void HandleInitAds()
    {
        Debug.Log("Init Admob");
    }

    void HandleLoadAdmobInterstitual()
    {
        Debug.Log("loading AdmobInterstitual");
        Prime31.AdMob.requestInterstitial(admobAndroidInterstitual, admobIOSInterstitual);
    }

    public void HandleStartBanners()
    {
        Debug.Log("Starting BAnners");
        Prime31.AdMob.createBanner(admobIOSBanner, admobAndroidBanner, Prime31.AdMobBanner.SmartBanner, Prime31.AdMobLocation.BottomCenter);
    }

    public void HandleDestoryBanners()
    {
        Prime31.AdMob.destroyBanner();
    }

    /// <summary>
    /// Per-platform ad unit ids set in the inspector. requestInterstitial takes the Android id
    /// first, while createBanner takes the iOS id first.
    /// </summary>
    public string admobAndroidBanner;
    public string admobAndroidInterstitual;
    public string admobIOSBanner;
    public string admobIOSInterstitual;
    public bool admobInterstitualReceived;
    bool IAPIsBought;

    void OnDestroyAdmob(IMessage rMessage)
    {
        Prime31.AdMob.destroyBanner();
    }

    /// <summary>
    /// Reads the same RemoveAds flag as AdManager but, unlike AdManager, writes no default when the
    /// key is missing.
    /// </summary>
    void Start()
    {
        MessageDispatcher.AddListener("OnIAPBought", OnDestroyAdmob, true);
        if (ES2.Exists("RemoveAds"))
        {
            if (ES2.Load<int>("RemoveAds") == 1)
            {
                IAPIsBought = true;
            }
            else
            {
                IAPIsBought = false;
            }
        }
        else
        {
            IAPIsBought = false;
        }
    }

    IEnumerator callLoadInterstitual()
    {
        yield return new WaitForSeconds(3);
        HandleLoadAdmobInterstitual();
    }
    public void cacheInterstitual()
    {
        Prime31.AdMob.requestInterstitial(admobAndroidInterstitual, admobIOSInterstitual);
    }


    public void ifNoInterstitual()
    {
    }


}
