/*
 * Shows question text sent through the message dispatcher: while the component is enabled, each
 * "OnSetQuestion" message's data is cast to string and written to the label.
 */
using UnityEngine;
using UnityEngine.UI;
using com.ootii.Messages;
using TMPro;

public class QuestionManager : MonoBehaviour {
	public TextMeshProUGUI QuestionText;
	// Use this for initialization

	void OnEnable () {
		MessageDispatcher.AddListener ("OnSetQuestion", OnSetQuestion, true);
	}

	void OnDisable () {
		MessageDispatcher.RemoveListener ("OnSetQuestion", OnSetQuestion, true);
	}

	private void OnSetQuestion (IMessage rMessage) {
		QuestionText.text = (string)rMessage.Data;
	}

}
