/*
 * Scene buttons: Awake raises the MusicManager's volume to full if that object exists. Both
 * handlers send "PopButton" and then load a scene asynchronously, either by build index or as
 * "GameScreen" after passing the button number to MainAppManager.setLevel.
 */
using UnityEngine;
using com.ootii.Messages;

public class TouchChangeScene : MonoBehaviour {

	GameObject touchManager;

	// Use this for initialization
	void Awake () {
		if(GameObject.Find("MusicManager")){
			print("on");
			GameObject.Find("MusicManager").GetComponent<AudioSource>().volume = 1.0f;


		}		
	}

	public void changeScene(int numSceneHome){
		MessageDispatcher.SendMessage(this, "PopButton",1, 0);
		MessageDispatcher.SendMessage(this, "OnSceneOver",1f, 0);
		Application.LoadLevelAsync(numSceneHome);
	}

	public void gameSelect(int buttonNumber){
		MessageDispatcher.SendMessage(this, "PopButton",1, 0);
		MainAppManager.Instance.setLevel(buttonNumber);
		Application.LoadLevelAsync("GameScreen");
	}

	
}
