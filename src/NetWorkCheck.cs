/*
 * Checks connectivity once at Start with a single web request and broadcasts the result as an
 * OnNetWorkCheck message, which AdManager stores.
 */
using com.ootii.Messages;
using System.Collections;
using UnityEngine;

public class NetWorkCheck : MonoBehaviour
{
    public string url = "http://google.com";

    IEnumerator checkInternetConnection()
    {
        WWW www = new WWW(url);
        yield return www;
        // Any request error counts as no network, and the check is not repeated.
        if (www.error != null)
        {
            print("no net");
       
            MessageDispatcher.SendMessage(this, "OnNetWorkCheck", false, 0);
        }
        else
        {
            print("yes net");
            MessageDispatcher.SendMessage(this, "OnNetWorkCheck", true, 0);
        }
        www.Dispose();

    }

    void Start()
    {
        StartCoroutine(checkInternetConnection());
    }
}
