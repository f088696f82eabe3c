// Stand-in for the Prime31 AdMob plug-in: banner and interstitial calls print what they do; a
// requested interstitial arrives at once, and a shown one is dismissed at once.
using System;

namespace Prime31
{
    public enum AdMobBanner { SmartBanner }

    public enum AdMobLocation { BottomCenter }

    public static class AdMob
    {
        public static event Action interstitialReceivedAdEvent;
        public static event Action interstitialDismissingScreenEvent;
        public static event Action<string> failedToReceiveAdEvent;
        public static event Action<string> interstitialFailedToReceiveAdEvent;

        public static void setTagForChildDirectedTreatment(bool childDirected) { }

        public static void createBanner(string iosAdUnitId, string androidAdUnitId, AdMobBanner type, AdMobLocation location) =>
            Console.WriteLine("[AdMob] banner " + type + " shown at " + location);

        public static void destroyBanner() => Console.WriteLine("[AdMob] banner destroyed");

        public static void requestInterstitial(string androidAdUnitId, string iosAdUnitId)
        {
            Console.WriteLine("[AdMob] interstitial requested");
            interstitialReceivedAdEvent?.Invoke();
        }

        public static void displayInterstitial()
        {
            Console.WriteLine("[AdMob] interstitial shown");
            interstitialDismissingScreenEvent?.Invoke();
        }
    }
}
