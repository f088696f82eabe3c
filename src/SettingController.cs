/*
 * Runs the settings and credits panels: button taps are routed by name, link buttons send a
 * "PARENTGATE" request through the dispatcher, and the "PARENTGATERETURN" reply opens a web page,
 * a store page or a mail draft. Music state is kept in ES2 under "musicCheck" as 1 or 2; a tap
 * toggles it, and Start and OnDisable each flip it.
 */
using UnityEngine;
using com.ootii.Messages;
using TMPro;

public class SettingController : MonoBehaviour {

	public GameObject settingObj;
	public GameObject creditObj;


	public string titleApp;
	public string iOSAppID;
	public string GplayBundleId;


	bool musicToggle;
	GameObject musicManager;
	public GameObject musicText;


	void OnEnable(){
		MessageDispatcher.AddListener ("PARENTGATERETURN", OnParentGateReturn, true);


	}

	void OnDisable(){
		MessageDispatcher.RemoveListener ("PARENTGATERETURN", OnParentGateReturn, true);

		// Start and OnDisable each swap 1 and 2, so opening and closing with no music tap leaves
		// the stored value as it was.
		int musicCheck = ES2.Load< int >("musicCheck") ; 
		if (musicCheck == 2) {
			ES2.Save< int > (1, "musicCheck");
			
		} else if (musicCheck == 1) {
			ES2.Save< int > (2, "musicCheck");
		}

	}

	// Use this for initialization
	void Start () {
		creditObj.SetActive (false);
		settingObj.SetActive (false);

		// Looked up by name once; the music button needs an object named MusicManager with an
		// AudioSource.
		musicManager = GameObject.Find("MusicManager");

		if (ES2.Exists ("musicCheck")) {
			int musicCheck = ES2.Load< int > ("musicCheck");
			if(musicCheck == 1){
				musicText.GetComponent<TextMeshProUGUI>().text = "On";
				ES2.Save< int > (2, "musicCheck");


			} else if(musicCheck == 2){
				musicText.GetComponent<TextMeshProUGUI>().text = "Off";
				ES2.Save< int > (1, "musicCheck");

			}

		}
	}

	public void BtnTapped(string btnName){
		// Every tap first sends "PopButton", whatever the button name.
		MessageDispatcher.SendMessage(this, "PopButton",1, 0);
		if(btnName == "likeus"){
			MessageDispatcher.SendMessage(this, "PARENTGATE", "LIKEUS", 0.0f);
		}

		else if (btnName == "music") {
			AudioSource bgm = musicManager.GetComponent<AudioSource>();
			// A stored 1 becomes 2 with music playing and "On"; anything else, including 2,
			// becomes 1 with music stopped and "Off".
			int musicCheck = ES2.Load< int > ("musicCheck") ; 
			if (musicCheck == 1) {
				ES2.Save< int > (2, "musicCheck");
				musicText.GetComponent<TextMeshProUGUI>().text = "On";
				bgm.Play();
				
			} else {
				ES2.Save< int > (1, "musicCheck");
				musicText.GetComponent<TextMeshProUGUI>().text = "Off";
				bgm.Stop();
			}
			print(ES2.Load< int > ("musicCheck")) ;

		} else if(btnName == "moregames"){
			MessageDispatcher.SendMessage(this, "PARENTGATE", "MOREGAMES", 0.0f);
		
		}

		else if(btnName == "privacy"){
			MessageDispatcher.SendMessage(this, "PARENTGATE", "PRIVACY", 0.0f);

		}
		

		else if(btnName == "contactus"){
			MessageDispatcher.SendMessage(this, "PARENTGATE", "CONTACTUS", 0.0f);


		} else if(btnName == "moreApps"){
			MessageDispatcher.SendMessage(this, "PARENTGATE", "FPSITE", 0.0f);

		} else if(btnName == "rateme"){
			MessageDispatcher.SendMessage(this, "PARENTGATE", "RATEME", 0.0f);

		} else if(btnName == "closeSettings"){
			// Panels are switched only through SetActive; the credit buttons swap credits and
			// settings so one shows at a time.
			settingObj.SetActive(false);

		} else if(btnName == "credits"){
			creditObj.SetActive(true);
			settingObj.SetActive(false);

		} else if(btnName == "closeCredits"){
			creditObj.SetActive(false);
			settingObj.SetActive(true);
		} else if (btnName == "settingOpen"){
			settingObj.SetActive(true);
		}
	}

	string MyEscapeURL (string url)
	{
		return WWW.EscapeURL(url).Replace("+","%20");
	}


	private void OnParentGateReturn(IMessage rMessage){
		Debug.Log ("fired PGreturn");
		// The message data must be a string; each branch matches it against a lowercase tag.
		string strPurchaseID = (string)rMessage.Data;		
		
		if(strPurchaseID == "likeus"){
			Application.OpenURL("https://www.facebook.com/SampleStudioApps");			
		}else if(strPurchaseID == "moregames"){
			Application.OpenURL("https://play.google.com/store/apps/developer?id=Sample%20Studio%20ltd&hl=en");			

		}else if(strPurchaseID == "privacy"){
			Application.OpenURL("http://samplestudio.example/privacy-policy-sample-studio/");			

		}else if(strPurchaseID == "contactus"){
			string email = "support@samplestudio.example";
			string subject = MyEscapeURL("Feedback for " + titleApp + " Gplay");
			string body = MyEscapeURL("Your Message:");

			Application.OpenURL("mailto:" + email + "?subject=" + subject + "&body=" + body);


		}else if(strPurchaseID == "restore"){
		
		} else if(strPurchaseID=="rateme"){
			// GplayBundleId is appended as the store listing id, so it must be set in the
			// Inspector.
			Application.OpenURL("https://play.google.com/store/apps/details?id=" + GplayBundleId);
		}

		else if(strPurchaseID == "fpsite"){
			Application.OpenURL("http://samplestudio.example");			
		}
		
	}

	
}
