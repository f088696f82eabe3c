// The host's part: lays out the game's objects with their inspector values, as the scenes would,
// activates them, then runs the commands of standard input (see README.md).
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using com.ootii.Messages;
using SRDebugger.Internal;
using TMPro;
using UnityEngine;

public static class Scene
{
    /// <summary>
    /// Set once by Build; Command writes screenshot.png here.
    /// </summary>
    static string dataDir;

    /// <summary>
    /// Deactivated at once so that components added later get their fields before Awake or
    /// OnEnable: a behaviour on an inactive object wakes only when the object is activated.
    /// </summary>
    static GameObject Make(string name)
    {
        var gameObject = new GameObject(name);
        gameObject.SetActive(false);
        return gameObject;
    }

    static TextMeshProUGUI MakeText(string name) => new GameObject(name).AddComponent<TextMeshProUGUI>();

    public static void Build(string dataDirectory, string adsUrl, string netUrl)
    {
        dataDir = dataDirectory;
        Directory.CreateDirectory(dataDir);
        // Must come before activation: PlayerPrefs takes its file from this path on first use and
        // writes there, so the directory created above must exist.
        Application.persistentDataPath = dataDir;
        // Laying out is the scene file's part, not what a player sees; activating is.
        var output = Console.Out;
        Console.SetOut(TextWriter.Null);

        var music = Make("MusicManager");
        music.AddComponent<AudioSource>();

        var ads = Make("AdManager");
        var adManager = ads.AddComponent<AdManager>();
        adManager.url = adsUrl;
        adManager.numberOfActivitiesBetweenAds = 3;
        adManager.numberOfScenesBetweenAds = 2;
        var admob = ads.AddComponent<AdmobController>();
        admob.admobAndroidBanner = admob.admobIOSBanner = "banner-unit";
        admob.admobAndroidInterstitual = admob.admobIOSInterstitual = "interstitial-unit";
        adManager.adSDKList = new System.Collections.Generic.List<AdSDKInterface> { admob };
        ads.AddComponent<SuperAwesomeKidoz>();
        var purchaser = ads.AddComponent<Purchaser>();
        purchaser.kProductNameAppleNonConsumable = purchaser.kProductNameGooglePlayNonConsumable = "remove_ads";
        ads.AddComponent<NetWorkCheck>().url = netUrl;

        var settings = Make("Settings");
        var settingController = settings.AddComponent<SettingController>();
        settingController.settingObj = Make("SettingsPanel");
        settingController.creditObj = Make("CreditsPanel");
        settingController.musicText = MakeText("MusicText").gameObject;
        settingController.titleApp = "Quiz Stickers";
        settingController.GplayBundleId = "com.example.quizstickers";

        var gate = Make("Gate").AddComponent<ParentGate>();
        gate.gatePanel = Make("GatePanel");
        gate.questionText = MakeText("GateQuestion");

        var adsButtons = Make("AdsButtons").AddComponent<ButtonsRemove>();
        adsButtons.RemoveAdsBtn = new GameObject("RemoveAdsBtn");
        adsButtons.RestoreAdsBtn = new GameObject("RestoreAdsBtn");

        var question = Make("Question").AddComponent<QuestionManager>();
        question.QuestionText = MakeText("QuestionText");

        var counter = Make("Counter");
        counter.AddComponent<TextMeshProUGUI>();
        counter.AddComponent<ScoreManager>();

        // Never activated below, so this prefab's DragScript never wakes and Find skips it; copies
        // made by Instantiate start active and wake on their own.
        var prefab = Make("Sticker");
        prefab.AddComponent<SpriteRenderer>();
        prefab.AddComponent<DragScript>();
        var character = new GameObject("Character");
        character.AddComponent<Animator>();
        var stickers = Make("Stickers").AddComponent<StickerController>();
        stickers.stickerPrefab = prefab;
        stickers.character = character;
        stickers.stickerObjects = new[] { "frame", "star", "moon", "sun", "cloud", "rainbow" }
            .Select(name => new Sprite { name = name }).ToList();

        var menuButtons = Make("MenuButtons");
        menuButtons.AddComponent<UIButtonScenes>();
        var touchButtons = Make("TouchButtons");
        touchButtons.AddComponent<TouchChangeScene>();
        var mainApp = Make("MainAppManager");
        mainApp.AddComponent<MainAppManager>();

        Console.SetOut(output);
        // Awake then OnEnable run per object in this order as each is activated; every Start waits
        // for the first frame in Main, after all of them.
        foreach (var gameObject in new[] { music, ads, settings, gate.gameObject, adsButtons.gameObject, question.gameObject,
            counter, stickers.gameObject, menuButtons, touchButtons, mainApp })
            gameObject.SetActive(true);
    }

    /// <summary>Runs one command line, then lets a frame pass.</summary>
    public static void Command(string line)
    {
        // At most three parts, the last keeping its spaces: "X M 1 2" gives rest "1 2".
        var words = line.Split(' ', 3, StringSplitOptions.RemoveEmptyEntries);
        string rest = words.Length > 2 ? words[2] : null;
        if (words.Length == 0) return;
        // The first word picks send, mouse, wait or screenshot, or else names an object for Tap; a
        // missing word makes an index or parse call throw, which Main reports.
        if (words[0] == "send")
        {
            // Float first, then bool, else the text: "send X 3" sends 3f, "send X true" sends
            // true, and "send X" sends null.
            object data = float.TryParse(rest, NumberStyles.Float, CultureInfo.InvariantCulture, out var number) ? number
                : bool.TryParse(rest, out var flag) ? flag : rest;
            // No sender and no delay, so listeners run before this returns; ParentGate, seeing no
            // Purchaser, answers on PARENTGATERETURN.
            MessageDispatcher.SendMessage(null, words[1], data, 0);
        }
        else if (words[0] == "mouse")
            Input.mousePosition = new Vector3(Number(words[1]), Number(rest), 0);
        else if (words[0] == "wait")
            Engine.Advance(Number(words[1]));
        else if (words[0] == "screenshot")
        {
            // Run stops at the routine's first yield; the next frame lets a routine waiting a
            // frame finish before ScreenshotData is read.
            Engine.Run(BugReportScreenshotUtil.ScreenshotCaptureCo());
            Engine.Advance(0);
            string png = Path.Combine(dataDir, "screenshot.png");
            File.WriteAllBytes(png, BugReportScreenshotUtil.ScreenshotData);
            Console.WriteLine("[screenshot] " + BugReportScreenshotUtil.ScreenshotData.Length + " bytes in " + png);
        }
        else Tap(words[0], words.Length > 1 ? words[1] : "", rest);
        // Each command that returns ends with one 0.02 s frame, so "wait 1" passes a little over a
        // second; one that throws skips it.
        Engine.Advance(0);
    }

    /// <summary>
    /// Invariant culture, so "0.5" parses alike everywhere; bad or null text throws.
    /// </summary>
    static float Number(string text) => float.Parse(text, CultureInfo.InvariantCulture);

    static void Tap(string objectName, string methodName, string rest)
    {
        // Only active objects are found, so a hidden panel or the Sticker prefab gives the message
        // below.
        var target = GameObject.Find(objectName);
        if (!target)
        {
            Console.WriteLine("no active object " + objectName);
            return;
        }
        bool answered = false;
        // Every MonoBehaviour on the object that has the method is called, in component order,
        // private methods included.
        foreach (var behaviour in target.GetComponents<MonoBehaviour>())
        {
            var method = behaviour.GetType().GetMethod(methodName, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
            if (method == null) continue;
            var parameters = method.GetParameters();
            // One parameter takes the whole rest, spaces included; several take a word each, and
            // too few words throw.
            var texts = parameters.Length == 1 ? new[] { rest } : (rest ?? "").Split(' ', StringSplitOptions.RemoveEmptyEntries);
            // Vector3 parameters are read from "x,y,z" by Point; other types go through Convert,
            // so "3" for an int parameter becomes 3.
            var args = parameters.Select((p, i) => p.ParameterType == typeof(Vector3) ? Point(texts[i])
                : Convert.ChangeType(texts[i], p.ParameterType, CultureInfo.InvariantCulture)).ToArray();
            // DoNotWrapExceptions lets the method's own exception reach Main rather than a
            // TargetInvocationException.
            object result = method.Invoke(behaviour, BindingFlags.DoNotWrapExceptions, null, args, null);
            if (method.ReturnType != typeof(void)) Console.WriteLine(methodName + " -> " + result);
            answered = true;
        }
        if (!answered) Console.WriteLine("nothing on " + objectName + " answers " + methodName);
    }

    static Vector3 Point(string text)
    {
        // "1,2.5,0" gives (1, 2.5, 0); fewer than three numbers throw.
        var xyz = text.Split(',').Select(Number).ToArray();
        return new Vector3(xyz[0], xyz[1], xyz[2]);
    }
}

public static class Program
{
    public static void Main(string[] args)
    {
        if (args.Length != 3)
        {
            Console.WriteLine("usage: dotnet run --project example -- DATA_DIR ADS_URL NET_URL");
            return;
        }
        Scene.Build(args[0], args[1], args[2]);
        // Every behaviour activated in Build gets its Start in the first of these frames, before
        // any command is read.
        Engine.Advance(0.1f);
        string line;
        while ((line = Console.ReadLine()) != null)
        {
            try
            {
                Scene.Command(line);
            }
            catch (Exception e)
            {
                Console.WriteLine("error: " + e.Message);
            }
        }
    }
}
