// Stand-in for the SuperAwesome and Kidoz ad SDKs: the members that AdManager uses. No ad of
// theirs is ever ready, so canShowAds stays false and no event is raised.
using System;
using UnityEngine;

public class SuperAwesomeKidoz : MonoBehaviour
{
    public static event Action KiduzInterstitualNotLoaded, SAInterstitualNotLoaded, SAVideoNotLoaded, AdsClosed;
    public bool canShowAds;
}
