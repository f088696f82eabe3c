using UnityEngine;

/// <summary>
/// Keeps the level chosen on the menu for the game scene that loads next.
/// </summary>
public class MainAppManager : MonoBehaviour {

	static MainAppManager _instance;
	public int level;

	public static MainAppManager Instance {
		get { return _instance; }
	}

	void Awake () {
		if (_instance == null) {
			_instance = this;
			DontDestroyOnLoad(gameObject);
		} else {
			Destroy(this.gameObject);
		}
	}

	public void setLevel(int levelNumber){
		level = levelNumber;
	}
}
