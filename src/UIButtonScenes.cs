using UnityEngine;
using com.ootii.Messages;

//This just deal with all the scene control
public class UIButtonScenes : MonoBehaviour {



	//This change menu page between main to game
	public void changeScene(string SceneName){
		MessageDispatcher.SendMessage(this, "PopButton",1, 0);
		// OnSceneOver goes out before the async load begins, while the current scene's listeners
		// still exist.
		MessageDispatcher.SendMessage(this, "OnSceneOver",1f, 0);
		Application.LoadLevelAsync(SceneName);
	}

	public void gameSelect(int buttonNumber){
		MessageDispatcher.SendMessage(this, "PopButton",1, 0);
		MainAppManager.Instance.setLevel(buttonNumber);
		Application.LoadLevelAsync("GameScene");

	}

	

}
