/*
 * Singleton that counts questions from 1 to 5 and shows "n/5" on its own TextMeshPro label; the
 * increment after question 5 resets the count and loads the sticker scene two seconds later.
 */
using UnityEngine;
using System.Collections;
using TMPro;

public class ScoreManager : MonoBehaviour {

	static ScoreManager _instance;
	TextMeshProUGUI tmp;
	int questionNumber = 1;

	public static ScoreManager Instance {
		get { return _instance; }
	}

	// Use this for initialization
	void Awake () {
		if (_instance == null) {
			_instance = this;
		} else {
			Destroy(this.gameObject);
		}
		
		questionNumber = 1;
		tmp = gameObject.GetComponent<TextMeshProUGUI>();
		tmp.text = questionNumber + "/5";
	}

	public void increaseQuestionNumber(){
		questionNumber++;

		// At 6 the label stays at "5/5" during the two-second wait, since only the else branch
		// updates it.
		if (questionNumber > 5) {
			StartCoroutine (getSticker());
			resetQuestionNumber();
		} else {
			tmp.text = questionNumber + "/5";
		}

	}

	IEnumerator getSticker(){
		yield return new WaitForSeconds(2.0f);
		Application.LoadLevel("StickerScene");
	}

	public int checkScore(){
		return questionNumber;	
	}

	public void resetQuestionNumber(){
		questionNumber = 1;
	}
}
