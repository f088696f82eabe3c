/*
 * Shows or hides the remove-ads and restore buttons based on the stored RemoveAds flag and on the
 * purchase and restore messages sent by Purchaser.
 */
using com.ootii.Messages;
using UnityEngine;

public class ButtonsRemove : MonoBehaviour
{
    public GameObject RemoveAdsBtn;
    public GameObject RestoreAdsBtn;
    public bool IAPIsBought;
    void OnEnable()
    {
        print("Ads buttons Awake");
        MessageDispatcher.AddListener("OnIAPBought", OnRemoveBtns, true);
        MessageDispatcher.AddListener("OnIAPBoughtRestore", OnRemoveBtnsRestore, true);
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
            ES2.Save(0, "RemoveAds");
            IAPIsBought = false;
        }

        // A purchase hides both buttons, and the restore button is hidden on every enable either
        // way.
        if (IAPIsBought == true)
        {
            RemoveAdsBtn.SetActive(false);
            RestoreAdsBtn.SetActive(false);
        }
        RestoreAdsBtn.SetActive(false);
    }

    void OnDisable()
    {
        MessageDispatcher.RemoveListener("OnIAPBought", OnRemoveBtns, true);
        MessageDispatcher.RemoveListener("OnIAPBoughtRestore", OnRemoveBtnsRestore, true);
    }

    /// <summary>
    /// On a purchase it stores 1 so AdManager and AdmobController read the install as purchased on
    /// their next Start.
    /// </summary>
    void OnRemoveBtns(IMessage rMessage)
    {
        print("remove Ads buttons");
        ES2.Save(1, "RemoveAds");
        IAPIsBought = true;
        RemoveAdsBtn.SetActive(false);
        RestoreAdsBtn.SetActive(false);
    }

    /// <summary>
    /// A successful restore stores 0 and shows both buttons again.
    /// </summary>
    void OnRemoveBtnsRestore(IMessage rMessage)
    {
        ES2.Save(0, "RemoveAds");
        IAPIsBought = true;
        RemoveAdsBtn.SetActive(true);
        RestoreAdsBtn.SetActive(true);
    }
}
