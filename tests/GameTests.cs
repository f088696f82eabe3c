/*
 * Drives a quiz and sticker game end to end. Each test rebuilds the scene in its own temp
 * directory with Start, feeds it text commands through Run, and asserts on game objects, saved
 * values and console output captured in a StringWriter. The ad config and the network check point
 * either at a local ads.json file URI or at an unreachable address, so both the fetched path and
 * the fallback path are covered. Engine, Application fields, the console writer and message
 * listeners are process-wide, so they are reset in the constructor, in Start and in Dispose.
 */
using System;
using System.IO;
using System.Text.RegularExpressions;
using com.ootii.Messages;
using SRDebugger.Internal;
using TMPro;
using UnityEngine;
using UnityEngine.Purchasing;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>Each test lays the game out as the example does and drives it with the example's commands.</summary>
public class GameTests : IDisposable
{
    /// <summary>
    /// The Guid gives each test its own directory, so cache and save files written by one test
    /// never reach another.
    /// </summary>
    readonly string dir = Path.Combine(Path.GetTempPath(), "game-test-" + Guid.NewGuid());
    readonly StringWriter output = new StringWriter();
    /// <summary>
    /// Resolved against the working directory and turned into a file URI, so the default config
    /// fetch and the network check read a local file.
    /// </summary>
    static readonly string adsUrl = new Uri(Path.GetFullPath("ads.json")).AbsoluteUri;
    /// <summary>
    /// A loopback address on port 1, passed where a fetch or reachability check is meant to fail.
    /// </summary>
    const string unreachable = "http://127.0.0.1:1/";

    public GameTests()
    {
        // Every Console write in the process lands here, including the game's "[AdMob]" and
        // "[store]" log lines that tests search for.
        Console.SetOut(output);
        // Both are cleared because tests assert null before expecting a URL to open or a scene to
        // load.
        Application.lastURL = Application.loadedLevel = null;
    }

    public void Dispose()
    {
        Engine.Reset();
        // Deleting recursively removes every cache and save file the test wrote.
        Directory.Delete(dir, true);
    }

    void Start(string ads = null, string net = null)
    {
        // Start may run twice in one test to simulate a relaunch; the engine is reset but the
        // directory persists, so cached config and saved values carry over.
        Engine.Reset();
        // Clearing the captured text means assertions after a relaunch see only the new run's
        // output, such as the absence of a banner once ads are removed.
        output.GetStringBuilder().Clear();
        Scene.Build(dir, ads ?? adsUrl, net ?? adsUrl);
        // Advancing 0.1 seconds lets startup work such as the config fetch, banner request and
        // network check run before any assertion.
        Engine.Advance(0.1f);
    }

    static void Run(params string[] lines)
    {
        // Lines run strictly in order, so a "wait" only advances time after the commands before
        // it.
        foreach (var line in lines) Scene.Command(line);
    }

    /// <summary>
    /// If no object has that name, GameObject.Find returns null and GetComponent throws, failing
    /// the test.
    /// </summary>
    static T Find<T>(string name) => GameObject.Find(name).GetComponent<T>();

    static bool Shown(string name) => GameObject.Find(name) != null;

    static void AnswerGate(bool right)
    {
        // The factors are read from the gate's own question. For "7 x 8" the right answer types 56
        // and the wrong one types 57.
        var factors = Regex.Match(Find<ParentGate>("Gate").questionText.text, @"(\d+) x (\d+)");
        int answer = int.Parse(factors.Groups[1].Value) * int.Parse(factors.Groups[2].Value);
        Run("Gate AnswerTyped " + (right ? answer : answer + 1));
    }

    [Fact]
    public void AdSetupFetchesAndCachesTheConfigThenStartsTheBanner()
    {
        Start();
        var adManager = Find<AdManager>("AdManager");
        // The fetched config is cached as JsonFile.json in the test directory.
        Assert.True(File.Exists(Path.Combine(dir, "JsonFile.json")));
        Assert.Equal(100, adManager.AdmobWeight);
        Assert.True(adManager.admobBanner);
        Assert.False(adManager.saBanner);
        Assert.Contains("[AdMob] banner SmartBanner shown", output.ToString());
        Assert.True(Find<AdmobController>("AdManager").admobInterstitualReceived);
        Assert.Equal(0, ES2.Load<int>("RemoveAds"));
    }

    [Fact]
    public void AdSetupReadsTheCachedConfigWhileItsVersionIsUnchanged()
    {
        Start();
        string cache = Path.Combine(dir, "JsonFile.json");
        // Rewriting the cached weight only works if the file contains that exact text. The
        // relaunch reporting 40, not the fetched 100, shows the cache was used.
        File.WriteAllText(cache, File.ReadAllText(cache).Replace("\"admob\": 100", "\"admob\": 40"));
        Start();
        Assert.Equal(40, Find<AdManager>("AdManager").AdmobWeight);
    }

    [Fact]
    public void UnreachableAdConfigStillStartsTheBannerWithDefaults()
    {
        // When the fetch fails, no cache is written, the weight stays 0 and the banner and
        // interstitial still load.
        Start(ads: unreachable);
        Assert.False(File.Exists(Path.Combine(dir, "JsonFile.json")));
        Assert.Equal(0, Find<AdManager>("AdManager").AdmobWeight);
        Assert.Contains("[AdMob] banner SmartBanner shown", output.ToString());
        Assert.True(Find<AdmobController>("AdManager").admobInterstitualReceived);
    }

    [Fact]
    public void QuestionPointsMakeTheNextCheckShowTheInterstitial()
    {
        Start();
        var adManager = Find<AdManager>("AdManager");
        // Points add up: 2 alone is not enough, 2 + 1 = 3 makes the next check show the
        // interstitial, and the check after that is false again.
        Run("send QUESTIONOVER 2");
        Assert.False(adManager.OnCheckAds());
        Run("send QUESTIONOVER 1");
        Assert.True(adManager.OnCheckAds());
        Assert.Contains("[AdMob] interstitial shown", output.ToString());
        Assert.False(adManager.OnCheckAds());

        // With the weight moved entirely to the other network, scene points of 2 and question
        // points of 3 still make one check succeed.
        adManager.AdmobWeight = 0;
        adManager.KidozWeight = 100;
        Run("send OnSceneOver 2", "send QUESTIONOVER 3");
        Assert.True(adManager.OnCheckAds());
        Assert.False(adManager.OnCheckAds());
    }

    [Fact]
    public void ScenePointsShowAnAdAndAClosedAdResetsTheGame()
    {
        Start();
        // An object named GameDecider must exist for the dispatcher listener below to receive the
        // reset message.
        new GameObject("GameDecider");
        int resets = 0;
        MessageHandler reset = message => resets++;
        MessageDispatcher.AddListener("GameDecider", reset);
        try
        {
            // One scene change does not show an ad; a second one does, and 0.1 seconds later the
            // closed ad sends exactly one reset.
            Run("MenuButtons changeScene LevelScreen");
            Assert.DoesNotContain("interstitial shown", output.ToString());
            Run("MenuButtons changeScene LevelScreen", "wait 0.1");
            Assert.Contains("[AdMob] interstitial shown", output.ToString());
            Assert.Equal(1, resets);
        }
        finally
        {
            // The dispatcher is static, so the listener is removed even on failure to keep it from
            // counting in later tests.
            MessageDispatcher.RemoveListener("GameDecider", reset);
        }
    }

    [Fact]
    public void NoAdsWithoutNetwork()
    {
        // A failed network check logs "no net", and later points then produce no interstitial.
        Start(net: unreachable);
        Assert.Contains("no net", output.ToString());
        Run("send QUESTIONOVER 3", "send OnSceneOver 2");
        Assert.False(Find<AdManager>("AdManager").OnCheckAds());
        Assert.DoesNotContain("interstitial shown", output.ToString());
    }

    [Fact]
    public void NetworkCheckReportsAReachableUrl()
    {
        Start();
        Assert.Contains("yes net", output.ToString());
    }

    [Fact]
    public void RemoveAdsIsUnpaidUntilTheStoreProcessesThePurchaseAndStaysBought()
    {
        Start();
        // The purchase goes through the parental gate first. A right answer reaches the store, but
        // nothing is stored until the purchase is processed.
        Run("AdManager BuyRemoveAds");
        AnswerGate(true);
        Assert.Contains("[store] nonconsumable not paid", output.ToString());
        Assert.Equal(0, ES2.Load<int>("RemoveAds"));
        Assert.True(Shown("RemoveAdsBtn"));

        // Calling ProcessPurchase directly stands in for the store's callback; it saves the flag,
        // destroys the banner and hides the button.
        Find<Purchaser>("AdManager").ProcessPurchase(new PurchaseEventArgs(new Product("nonconsumable")));
        Assert.Equal(1, ES2.Load<int>("RemoveAds"));
        Assert.Contains("[AdMob] banner destroyed", output.ToString());
        Assert.False(Shown("RemoveAdsBtn"));
        Run("send QUESTIONOVER 3", "send OnSceneOver 2");
        Assert.False(Find<AdManager>("AdManager").OnCheckAds());
        Assert.DoesNotContain("interstitial shown", output.ToString());

        // After a relaunch the saved flag keeps the button hidden and stops the banner from being
        // requested.
        Start();
        Assert.True(Find<AdManager>("AdManager").IAPIsBought);
        Assert.False(Shown("RemoveAdsBtn"));
        Assert.DoesNotContain("banner SmartBanner", output.ToString());
    }

    [Fact]
    public void RestoreAsksTheStoreOnIosAndARestoreShowsTheButtons()
    {
        Start();
        // Platform is static, so it is put back in finally, leaving later tests unaffected.
        Application.platform = RuntimePlatform.IPhonePlayer;
        try
        {
            Run("AdManager RestorePurchases");
            AnswerGate(true);
            Assert.Contains("[store] nothing to restore", output.ToString());
        }
        finally
        {
            Application.platform = RuntimePlatform.LinuxPlayer;
        }
        Assert.False(Shown("RestoreAdsBtn"));
        // A restore message of 1 shows both the remove and restore buttons.
        Run("send OnIAPBoughtRestore 1");
        Assert.True(Shown("RemoveAdsBtn"));
        Assert.True(Shown("RestoreAdsBtn"));
    }

    [Fact]
    public void SettingsScreenOpensPanelsAndTogglesTheMusic()
    {
        Start();
        Run("Settings BtnTapped settingOpen");
        Assert.True(Shown("SettingsPanel"));
        Run("Settings BtnTapped credits");
        Assert.True(Shown("CreditsPanel"));
        Assert.False(Shown("SettingsPanel"));
        Run("Settings BtnTapped closeCredits", "Settings BtnTapped closeSettings");
        Assert.False(Shown("CreditsPanel"));
        Assert.False(Shown("SettingsPanel"));

        var music = Find<AudioSource>("MusicManager");
        Run("Settings BtnTapped music");
        Assert.False(music.isPlaying);
        Assert.Equal("Off", Find<TextMeshProUGUI>("MusicText").text);
        Run("Settings BtnTapped music");
        Assert.True(music.isPlaying);
        Assert.Equal("On", Find<TextMeshProUGUI>("MusicText").text);

        // The last toggle left music on, so the relaunched scene shows "On" and one toggle stops
        // the new music source.
        Start();
        Assert.Equal("On", Find<TextMeshProUGUI>("MusicText").text);
        Run("Settings BtnTapped music");
        Assert.False(Find<AudioSource>("MusicManager").isPlaying);
    }

    [Fact]
    public void SettingsLinksOpenOnlyAfterTheRightGateAnswer()
    {
        Start();
        var links = new[,]
        {
            { "likeus", "https://www.facebook.com/SampleStudioApps" },
            { "moregames", "https://play.google.com/store/apps/developer?id=Sample%20Studio%20ltd&hl=en" },
            { "privacy", "http://samplestudio.example/privacy-policy-sample-studio/" },
            { "contactus", "mailto:support@samplestudio.example?subject=Feedback%20for%20Quiz%20Stickers%20Gplay&body=Your%20Message%3A" },
            { "moreApps", "http://samplestudio.example" },
            { "rateme", "https://play.google.com/store/apps/details?id=com.example.quizstickers" },
        };
        // Each link needs the gate. lastURL is cleared after every pass, so the null check before
        // the next answer stays meaningful.
        for (int i = 0; i < links.GetLength(0); i++)
        {
            Run("Settings BtnTapped " + links[i, 0]);
            Assert.True(Shown("GatePanel"));
            Assert.Null(Application.lastURL);
            AnswerGate(true);
            Assert.False(Shown("GatePanel"));
            Assert.Equal(links[i, 1], Application.lastURL);
            Application.lastURL = null;
        }

        // A wrong answer still closes the gate, and an answer typed with the gate closed opens
        // nothing.
        Run("Settings BtnTapped likeus");
        AnswerGate(false);
        Assert.False(Shown("GatePanel"));
        Run("Gate AnswerTyped 0");
        Assert.Null(Application.lastURL);
    }

    [Fact]
    public void QuestionTextShowsTheQuestionSent()
    {
        Start();
        Run("send OnSetQuestion How many apples?");
        Assert.Equal("How many apples?", Find<QuestionManager>("Question").QuestionText.text);
    }

    [Fact]
    public void CounterReturnsToOneAfterTheFifthAnswerAndLoadsStickersLater()
    {
        Start();
        var counter = Find<TextMeshProUGUI>("Counter");
        Assert.Equal("1/5", counter.text);
        // Four increments take the counter from "1/5" to "5/5". The fifth adds a point and
        // schedules the sticker scene 2 seconds later, so it is still unloaded at 1.9 and loaded
        // at 2.0.
        Run("Counter increaseQuestionNumber", "Counter increaseQuestionNumber", "Counter increaseQuestionNumber", "Counter increaseQuestionNumber");
        Assert.Equal("5/5", counter.text);
        Run("Counter increaseQuestionNumber", "wait 1.9");
        Assert.Equal(1, ScoreManager.Instance.checkScore());
        Assert.Null(Application.loadedLevel);
        Run("wait 0.1");
        Assert.Equal("StickerScene", Application.loadedLevel);
    }

    [Fact]
    public void StickerBookOffersFourStickersAndSavesTheDroppedOne()
    {
        Start();
        var offered = new int[4];
        for (int i = 0; i < 4; i++) offered[i] = Find<DragScript>("sticker" + (i + 1)).spriteNumber;
        // The four offered sprite numbers must be distinct and lie between 1 and 5.
        Assert.Equal(4, new System.Collections.Generic.HashSet<int>(offered).Count);
        Assert.All(offered, number => Assert.InRange(number, 1, 5));

        // A drag at mouse position 400, 300 moves the sticker to about (1.67, 1.25). Comparing the
        // rounded string avoids exact float equality.
        Run("mouse 400 300", "sticker2 OnMouseDrag");
        var dropped = GameObject.Find("sticker2").transform.position;
        Assert.Equal("(1.67, 1.25, 0.00)", dropped.ToString());
        // Dropping saves the sticker, and the level screen loads 3 seconds later.
        Run("sticker2 OnMouseUp", "wait 2.9");
        Assert.Null(Application.loadedLevel);
        Run("wait 0.1");
        Assert.Equal("LevelScreen", Application.loadedLevel);

        Start();
        var placed = GameObject.Find("Sticker(Clone)");
        Assert.Equal(dropped, placed.transform.position);
        // The relaunched scene rebuilds the dropped sticker at its saved position with the sprite
        // of the second offered number.
        Assert.Equal(Find<StickerController>("Stickers").stickerObjects[offered[1]].name, placed.GetComponent<SpriteRenderer>().sprite.name);
    }

    [Fact]
    public void SaveStickerWritesTheFileAndPlacesEachStickerOnce()
    {
        Start();
        Run("Stickers saveSticker 1,2,0 star", "Stickers saveSticker 3,4,0 moon");
        Assert.True(File.Exists(Path.Combine(dir, "sticker.dat")));
        Assert.Equal(new Vector3(3, 4, 0), GameObject.Find("prefabs/moon(Clone)").transform.position);
        // The star's position is logged exactly once, so each saved sticker is placed only once.
        Assert.Single(Regex.Matches(output.ToString(), @"\[prefabs/star\(Clone\)\] at \(1\.00, 2\.00"));
    }

    [Fact]
    public void SceneButtonsLoadScenesAndKeepTheLevel()
    {
        Start();
        Run("MenuButtons changeScene LevelScreen");
        Assert.Equal("LevelScreen", Application.loadedLevel);
        Run("MenuButtons gameSelect 3");
        Assert.Equal(3, Find<MainAppManager>("MainAppManager").level);
        Assert.Equal("GameScene", Application.loadedLevel);
        Run("TouchButtons gameSelect 2");
        Assert.Equal(2, Find<MainAppManager>("MainAppManager").level);
        Assert.Equal("GameScreen", Application.loadedLevel);
        Run("TouchButtons changeScene 4");
        Assert.Equal("number 4", Application.loadedLevel);

        // Lowering the volume and then creating a Home object with TouchChangeScene shows that the
        // new component sets the volume back to 1.
        Find<AudioSource>("MusicManager").volume = 0.2f;
        new GameObject("Home").AddComponent<TouchChangeScene>();
        Assert.Equal(1f, Find<AudioSource>("MusicManager").volume);
    }

    [Fact]
    public void ScreenshotGivesPngBytesAndASecondCaptureWarns()
    {
        Start();
        // Clearing the static data keeps the first capture from warning about overwriting.
        BugReportScreenshotUtil.ScreenshotData = null;
        Run("screenshot");
        // Only the first four bytes are compared, taken with a range slice.
        Assert.Equal(new byte[] { 0x89, (byte)'P', (byte)'N', (byte)'G' }, BugReportScreenshotUtil.ScreenshotData[..4]);
        Assert.DoesNotContain("overriding existing screenshot", output.ToString());
        // A second capture while data is still held logs the override warning.
        Run("screenshot");
        Assert.Contains("Warning: [SRDebugger] Warning, overriding existing screenshot data.", output.ToString());
    }
}
