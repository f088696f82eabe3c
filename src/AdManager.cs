/*
 * Decides when and from which ad network an interstitial is shown, and which single banner network
 * runs, for a game that can switch ads off with a one-time purchase. A singleton kept across scene
 * loads reads the purchase flag from ES2. It then fetches a JSON config from url, caches it under
 * persistentDataPath keyed by its "update" value, and reads banner switches and interstitial
 * weights from it. Game messages add question and scene points, and crossing a threshold either
 * marks an ad ready or rolls a weighted network choice. Networks are reached only through static
 * events that adapter components such as AdmobController subscribe to, and their closed and
 * purchase events feed back here.
 */
using com.ootii.Messages;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

public class AdManager : MonoBehaviour
{
    public delegate void AdController();
    public static event AdController InitAds;

    public List<AdSDKInterface> adSDKList;
    
    public delegate void AdmobControllerDelegate();
    public static event AdmobControllerDelegate LoadAdmobInterstitual;
    public static event AdmobControllerDelegate ShowAdmobInterstitual;
    public static event AdmobControllerDelegate StartBanners;
    public static event AdmobControllerDelegate DestroyBanners;


    public delegate void UnityAdsControllerDelegate();
    public static event UnityAdsControllerDelegate LoadUnityAdsInterstitual;
    public static event UnityAdsControllerDelegate ShowUnityAdsInterstitual;

    public delegate void ChartboostControllerDelegate();
    public static event ChartboostControllerDelegate LoadChartboostInterstitual;
    public static event ChartboostControllerDelegate ShowChartboostInterstitual;
    /// <summary>
    /// Interstitial share per network, compared cumulatively against a roll from 1 to 99 in
    /// chooseNetwork and OnCheckAds. The JSON config replaces them when it loads, and any roll past
    /// the first three shares goes to the kidoz branch.
    /// </summary>
    [Header("weights")]
    public int AdmobWeight;
    public int SuperAVideoWeight, KidozWeight, SuperAIntertitialWeight;
    public delegate void SAkidozDelegate();
    public static event SAkidozDelegate ShowkidozInterstitual;
    public static event SAkidozDelegate ShowSuperAInterstitual;
    public static event SAkidozDelegate kidozStartBanners;
    public static event SAkidozDelegate SuperAStartBanners;
    public static event SAkidozDelegate SAkidozDestroyBanners;
    public static event SAkidozDelegate ShowSuperAVideo;
    [Header("Times")]
    public int numberOfActivitiesBetweenAds, numberOfScenesBetweenAds;
    /// <summary>
    /// Last roll made by chooseNetwork, reused by OnCheckAds. Until the first roll it is 0, which
    /// lands in the Admob branch whenever AdmobWeight is 0 or more.
    /// </summary>
    private int randomAd;
    [Header("Banner/Interstitial state")]
    public int questionNumber;
    [SerializeField]
    public bool admobBanner = true;
    public bool saBanner, kidozBanner, canShowAds;
    [Header("Json")]
    public string url, jsonVersion;
    /// <summary>
    /// Running totals fed by QUESTIONOVER and OnSceneOver messages, reset to 0 only when a
    /// threshold is crossed on a non-purchased install.
    /// </summary>
    private float adPoints = 0, scenePoints = 0;
    public bool IAPIsBought;
    /// <summary>
    /// Set only by OnNetWorkCheck messages. It stays false until one arrives, and while false
    /// neither chooseNetwork nor OnCheckAds shows anything.
    /// </summary>
    private bool IsNetworkAvail;
    /// <summary>
    /// Set when enough question points gather; cleared when OnCheckAds shows an ad or when any ad
    /// closes.
    /// </summary>
    public bool isAdsReady = false;

    private static AdManager adManager;
    private string JsonString;
    LitJson.JsonData itemData;
    private static AdManager _instance;

    public static AdManager instance
    {
        get
        {
            if (!_instance)
            {
                _instance = (AdManager)FindObjectOfType(typeof(AdManager));
                DontDestroyOnLoad(_instance);
            }

            return _instance;
        }
    }

    /// <summary>
    /// The first AdManager to wake becomes the instance and survives scene loads. Any later copy,
    /// such as one placed in a reloaded scene, destroys its whole GameObject.
    /// </summary>
    void Awake()
    {
        if (!_instance)
        {
            _instance = this;
            DontDestroyOnLoad(this);
        }
        else if (this != _instance)
        {
            Destroy(gameObject);
        }
    }

    void OnEnable()
    {
        // Ads are blocked again each time the component is enabled; only HandleOnQuestionFinished
        // sets this field back to true.
        canShowAds = false;
        //Admob
        AdmobController.InterstitualNotLoaded += AdmobInterstitualNotLoaded;
        //Kidoz
        SuperAwesomeKidoz.KiduzInterstitualNotLoaded += kidozFullscreenNotLoaded;
        SuperAwesomeKidoz.SAInterstitualNotLoaded += SAInterstitualAdsNotLoaded;
        SuperAwesomeKidoz.SAVideoNotLoaded += SAVideoAdsNotLoaded;
        AdmobController.AdsClosed += OnAdsWasClosed;
        SuperAwesomeKidoz.AdsClosed += OnAdsWasClosed;
        Purchaser.OnIAPBought += HandleOnIAPBought;
        //init Ads handlers
        MessageDispatcher.AddListener("QUESTIONOVER", OnQuestionOver, true);
        MessageDispatcher.AddListener("OnSceneOver", OnSceneOver, true);
        MessageDispatcher.AddListener("OnIAPBought", OnIAPBought, true);
        MessageDispatcher.AddListener("OnNetWorkCheck", OnNetWorkCheck, true);
    }

    void OnDisable()
    {
        AdmobController.InterstitualNotLoaded -= AdmobInterstitualNotLoaded;
        SuperAwesomeKidoz.KiduzInterstitualNotLoaded -= kidozFullscreenNotLoaded;
        SuperAwesomeKidoz.SAInterstitualNotLoaded -= SAInterstitualAdsNotLoaded;
        SuperAwesomeKidoz.SAVideoNotLoaded -= SAVideoAdsNotLoaded;
        AdmobController.AdsClosed -= OnAdsWasClosed;
        SuperAwesomeKidoz.AdsClosed -= OnAdsWasClosed;
        Purchaser.OnIAPBought -= HandleOnIAPBought;
        //Init Ads
        MessageDispatcher.RemoveListener("QUESTIONOVER", OnQuestionOver, true);
        MessageDispatcher.RemoveListener("OnSceneOver", OnSceneOver, true);
        MessageDispatcher.RemoveListener("OnIAPBought", OnIAPBought, true);
        MessageDispatcher.RemoveListener("OnNetWorkCheck", OnNetWorkCheck, true);
    }

    /// <summary>
    /// Raised by both the Admob and SuperAwesomeKidoz adapters when a fullscreen ad is dismissed.
    /// It clears the ready flag, and if a GameDecider object is in the scene it sends a GameDecider
    /// message with data 1 after a 0.01 second delay.
    /// </summary>
    void OnAdsWasClosed()
    {
        Debug.Log("Ads Closed");
        isAdsReady = false;
        if (GameObject.Find("GameDecider"))
        {
            Debug.Log("Reset Game");
            MessageDispatcher.SendMessage(this, "GameDecider", 1, 0.01f);
        }
    }

    void OnNetWorkCheck(IMessage rMessage)
    {
        // The message data must be a boxed bool; NetWorkCheck sends true when its request succeeds
        // and false when it errors.
        IsNetworkAvail = (bool)rMessage.Data;
    }

    void OnQuestionOver(IMessage rMessage)
    {
        // Data must be a boxed float; an int or double would throw InvalidCastException here.
        // Example: with numberOfActivitiesBetweenAds at 3 and three messages of 1f, the third
        // brings adPoints to 3, sets isAdsReady and resets the total.
        float Questpoints = (float)rMessage.Data;
        Debug.Log(Questpoints.ToString() + " more Ad Points");
        adPoints += Questpoints;
        Debug.Log(adPoints.ToString() + " Total Ad Points " + IAPIsBought);
        // After a purchase the points keep growing, because the reset happens only inside this
        // check.
        if (adPoints >= numberOfActivitiesBetweenAds && IAPIsBought == false)
        {
            isAdsReady = true;
            adPoints = 0;
        }
    }

    /// <summary>
    /// Handles the OnIAPBought dispatcher message. Purchaser also raises its static OnIAPBought
    /// event, handled by HandleOnIAPBought, so both paths run for one purchase and each raises
    /// SAkidozDestroyBanners.
    /// </summary>
    void OnIAPBought(IMessage rMessage)
    {
        IAPIsBought = true;
        if (SAkidozDestroyBanners != null)
        {
            SAkidozDestroyBanners();
        }
    }

    void OnSceneOver(IMessage rMessage)
    {
        // Same float rule as OnQuestionOver. Crossing numberOfScenesBetweenAds rolls a network at
        // once through chooseNetwork instead of waiting for OnCheckAds.
        float ScenePoints = (float)rMessage.Data;
        Debug.Log(ScenePoints.ToString() + " more Scene Points");
        scenePoints += ScenePoints;
        Debug.Log(scenePoints.ToString() + " Total Scene Points " + IAPIsBought);
        if (scenePoints >= numberOfScenesBetweenAds && IAPIsBought == false)
        {
            chooseNetwork();
            scenePoints = 0;
        }
    }

    /// <summary>
    /// Counts questions toward the canShowAds field. With numberOfActivitiesBetweenAds at 2, the
    /// second call sets canShowAds and resets questionNumber to 0.
    /// </summary>
    void HandleOnQuestionFinished()
    {
        questionNumber += 1;
        Debug.Log("question fired from admanager : quest no:" + questionNumber);
        if (questionNumber >= numberOfActivitiesBetweenAds && IAPIsBought == false)
        {
            canShowAds = true;
            questionNumber = 0;
        }
    }

    void HandleOnIAPBought()
    {
        IAPIsBought = true;

        if (SAkidozDestroyBanners != null)
        {
            SAkidozDestroyBanners();
        }
    }

    /// <summary>
    /// A second AdManager that reaches Start while another is registered does nothing here, because
    /// Awake has already queued its destruction.
    /// </summary>
    void Start()
    {
        if (_instance && this != _instance)
        {
            return;
        }
        _instance = this;
        // RemoveAds in ES2 holds 1 after a purchase, and a missing key is written as 0. Only a
        // non-purchased install fetches the config, so after a purchase no banners or
        // interstitials are started.
        if (ES2.Exists("RemoveAds"))
        {
            if (ES2.Load<int>("RemoveAds") == 1)
            {
                IAPIsBought = true;
            }
            else
            {
                IAPIsBought = false;
                StartCoroutine(OnCheckUpdate());
            }
        }
        else
        {
            ES2.Save(0, "RemoveAds");
            IAPIsBought = false;
            StartCoroutine(OnCheckUpdate());
        }

        Debug.Log("IAPIsBought is " + IAPIsBought);
    }

    /// <summary>
    /// Fetches the remote config. A request error, an incomplete download or a purchased state
    /// falls back to setupbanner with the inspector's switches and weights.
    /// </summary>
    IEnumerator OnCheckUpdate()
    {
        WWW myWWW = new WWW(url);
        yield return myWWW;
        if (myWWW.progress == 1 && IAPIsBought == false)
        {
            if (!string.IsNullOrEmpty(myWWW.error))
            {
                setupbanner();
                yield break;
            }
            else
            {
                 
                print("good");
                var text = myWWW.text;
                var readjson = LitJson.JsonMapper.ToObject(text);
                // The "update" value acts as a version. The cached JsonFile.json is rewritten only
                // when this value differs from the one stored in PlayerPrefs; otherwise the
                // earlier file is kept.
                jsonVersion = readjson["update"].ToString();
                if (PlayerPrefs.GetString("jsonversion") != jsonVersion)
                {
                    PlayerPrefs.SetString("jsonversion", jsonVersion);
                    JsonString = myWWW.text;
                    File.WriteAllText(Application.persistentDataPath + "/JsonFile.json", myWWW.text);
                }


                // OnStartJson reads the settings from the cached file, not from this response.
                StartCoroutine(OnStartJson());
            }
        }
        else
        {
            setupbanner();
        }
    }

    IEnumerator OnStartJson()
    {
        // When a cached file exists it is used without another request. Only a first run without a
        // cache downloads again, and a failed download leaves the inspector defaults to
        // setupbanner.
        if (File.Exists(Application.persistentDataPath + "/JsonFile.json"))
        {
            JsonString = File.ReadAllText(Application.persistentDataPath + "/JsonFile.json");
            itemData = LitJson.JsonMapper.ToObject(JsonString);
            OnDoneLoadedJson();
        }
        else
        {
            WWW myWWW = new WWW(url);
            yield return myWWW;
            if (myWWW.progress == 1 && IAPIsBought == false && string.IsNullOrEmpty(myWWW.error))
            {
                JsonString = myWWW.text;
                LitJson.JsonData data = LitJson.JsonMapper.ToObject(JsonString);
                File.WriteAllText(Application.persistentDataPath + "/JsonFile.json", myWWW.text);
                itemData = LitJson.JsonMapper.ToObject(JsonString);
                OnDoneLoadedJson();
                yield break;
            }
            else
            {
                setupbanner();
            }
        }
    }

    void OnDoneLoadedJson()
    {
        // Every key below must be present: the indexers throw on a missing key and int.Parse
        // throws on non-numeric text, which stops this method before setupbanner runs.
        AdmobWeight = int.Parse(itemData["interstitial"]["admob"].ToString());
        KidozWeight = int.Parse(itemData["interstitial"]["kidoz"].ToString());
        SuperAVideoWeight = int.Parse(itemData["interstitial"]["saVideo"].ToString());
        SuperAIntertitialWeight = int.Parse(itemData["interstitial"]["saIntertitial"].ToString());
        print("added to load ");
        // A banner is on only when the value's text is exactly "True", which is how a JSON true
        // prints; any other value turns it off.
        if (itemData["banners"]["admobBanner"].ToString() == "True")
        {
            admobBanner = true;
        }
        else
        {
            admobBanner = false;
        }
        if (itemData["banners"]["saBanner"].ToString() == "True")
        {
            saBanner = true;
        }
        else
        {
            saBanner = false;
        }
        if (itemData["banners"]["kidozBanner"].ToString() == "True")
        {
            kidozBanner = true;
        }
        else
        {
            kidozBanner = false;
        }
        // Banners and interstitial loads start only after the weights and switches above are set.
        setupbanner();
        Debug.Log("Admob Banner : " + admobBanner);
        Debug.Log("SA Banner : " + saBanner);
        Debug.Log("Kidoz Banner : " + kidozBanner);
        Debug.Log("Admob Weight : " + AdmobWeight);
        Debug.Log("kidoz Weight : " + KidozWeight);
        Debug.Log("SA Video Weight : " + SuperAVideoWeight);
        Debug.Log("SA Intertitial Weight : " + SuperAIntertitialWeight);
    }

    /// <summary>
    /// Starts one banner network in priority order, then asks every loader to cache an
    /// interstitial; on a purchased install it does nothing.
    /// </summary>
    void setupbanner()
    {
        if (IAPIsBought == false)
        {

            if (admobBanner)
            {
                if (StartBanners != null)
                {
                    StartBanners();
                }
                // InitAds fires only when the Admob banner is the one chosen.
                if (InitAds != null)
                {
                    InitAds();
                }
            }
            else if (saBanner)
            {
                if (SuperAStartBanners != null)
                {
                    SuperAStartBanners();
                }
            }
            else if (kidozBanner)
            {
                if (kidozStartBanners != null)
                {
                    kidozStartBanners();
                }
            }
            loadAllInterstituals();
        }
    }
    #region test
    public void chooseNetwork()
    {
        // The integer Random.Range excludes its upper bound, so rolls run from 1 to 99. Example:
        // with weights 40, 30 and 20, a roll of 55 is past 40 but within 70, so the SuperA
        // interstitial shows; a roll of 95 is past 90 and goes to kidoz.
        randomAd = Random.Range(1, 100);
        Debug.Log("Ad choice number is " + randomAd);
        // The roll is stored even without a network, and a later OnCheckAds uses it.
        if (IsNetworkAvail)
        {

            if (randomAd <= AdmobWeight)
            {
                if (ShowAdmobInterstitual != null)
                {
                    ShowAdmobInterstitual();
                }
            }
            else if (randomAd <= AdmobWeight + SuperAIntertitialWeight)
            {
                if (ShowSuperAInterstitual != null)
                {
                    ShowSuperAInterstitual();
                }
            }
            else if (randomAd <= AdmobWeight + SuperAIntertitialWeight + SuperAVideoWeight)
            {
                if (ShowSuperAVideo != null)
                {
                    ShowSuperAVideo();
                }
            }
            else
            {
                if (ShowkidozInterstitual != null)
                {
                    ShowkidozInterstitual();
                }
            }
        }
    }

    /// <summary>
    /// Raises each loader event that has a subscriber; a network with no subscribed component is
    /// skipped.
    /// </summary>
    void loadAllInterstituals()
    {
        if (LoadAdmobInterstitual != null)
        {
            LoadAdmobInterstitual();
        }
        if (LoadUnityAdsInterstitual != null)
        {
            LoadUnityAdsInterstitual();
        }
        if (LoadChartboostInterstitual != null)
        {
            LoadChartboostInterstitual();
        }

    }
    #region not loaded
    /// <summary>
    /// Handlers for the not-loaded events subscribed in OnEnable; they take no action.
    /// </summary>
    void UnityAdsNotLoaded()
    {
    }

    void AdmobInterstitualNotLoaded()
    {
    }

    void kidozFullscreenNotLoaded()
    {
    }

    void SAVideoAdsNotLoaded()
    {
    }

    void SAInterstitualAdsNotLoaded()
    {
    }
    #endregion
    #endregion

    /// <summary>
    /// Returns whether an ad was shown at this break. It needs a network, the ready flag from
    /// question points and the roll left by the last chooseNetwork. The chosen adapter must sit on
    /// this same GameObject, because readiness is read through GetComponent.
    /// </summary>
    public bool OnCheckAds()
    {
        // This local hides the canShowAds field, so this method leaves the field unchanged.
        bool canShowAds = false;
        if (IsNetworkAvail && isAdsReady)
        {
            if (randomAd <= AdmobWeight)
            {
                // Admob needs an interstitial that has already been received. Otherwise a new load
                // is requested and false is returned, with isAdsReady left set so the next call
                // tries again.
                if (gameObject.GetComponent<AdmobController>().admobInterstitualReceived)
                {
                    canShowAds = true;
                    isAdsReady = false;
                    adPoints = 0;
                    if (ShowAdmobInterstitual != null)
                    {
                        ShowAdmobInterstitual();
                    }
                }
                else
                {
                    LoadAdmobInterstitual();
                    canShowAds = false;
                }
            }
            else if (randomAd <= AdmobWeight + SuperAIntertitialWeight)
            {
                // Both SuperA branches depend on the SuperAwesomeKidoz component's canShowAds;
                // when it is false nothing is requested and isAdsReady stays set.
                if (gameObject.GetComponent<SuperAwesomeKidoz>().canShowAds)
                {
                    canShowAds = true;
                    isAdsReady = false;
                    adPoints = 0;
                    if (ShowSuperAInterstitual != null)
                    {
                        ShowSuperAInterstitual();
                    }
                }
                else
                {
                    canShowAds = false;
                }
            }
            else if (randomAd <= AdmobWeight + SuperAIntertitialWeight + SuperAVideoWeight)
            {
                if (gameObject.GetComponent<SuperAwesomeKidoz>().canShowAds)
                {
                    canShowAds = true;
                    isAdsReady = false;
                    adPoints = 0;
                    if (ShowSuperAVideo != null)
                    {
                        ShowSuperAVideo();
                    }
                }
                else
                {
                    canShowAds = false;
                }

            }
            else
            {
                // The kidoz branch reports success without checking whether its ad is loaded.
                canShowAds = true;
                isAdsReady = false;
                adPoints = 0;
                if (ShowkidozInterstitual != null)
                {
                    ShowkidozInterstitual();
                }
            }
        }
        return canShowAds;
    }
}
