using UnityEngine;
using com.ootii.Messages;
using TMPro;

/// <summary>
/// Asks a small multiplication that a grown-up can answer before a link opens or a purchase
/// starts. A right answer hands the key on in lower case to the screen that asked; a wrong one
/// hands nothing on.
/// </summary>
public class ParentGate : MonoBehaviour {

	public GameObject gatePanel;
	public TextMeshProUGUI questionText;

	string gateKey;
	string returnMessage;
	int answer;

	void OnEnable(){
		MessageDispatcher.AddListener ("PARENTGATE", OnParentGate, true);
	}

	void OnDisable(){
		MessageDispatcher.RemoveListener ("PARENTGATE", OnParentGate, true);
	}

	void OnParentGate(IMessage rMessage){
		gateKey = (string)rMessage.Data;
		// Purchaser waits for its own message; the settings screen waits for PARENTGATERETURN.
		returnMessage = rMessage.Sender is Purchaser ? "OnParentRemoveAds" : "PARENTGATERETURN";
		int first = Random.Range (3, 10);
		int second = Random.Range (3, 10);
		answer = first * second;
		questionText.text = first + " x " + second + " = ?";
		gatePanel.SetActive(true);
	}

	public void AnswerTyped(string typed){
		if (gateKey == null) {
			return;
		}
		gatePanel.SetActive(false);
		string key = gateKey;
		gateKey = null;
		if (typed.Trim() == answer.ToString()) {
			MessageDispatcher.SendMessage(this, returnMessage, key.ToLower(), 0);
		}
	}
}
