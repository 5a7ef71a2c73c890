using UnityEngine;
using UnityEngine.UI;

// The in-game message box: a title, a text and an OK button that calls the callback it was given.
public class MessageBoxScript : MonoBehaviour {
	public Text title;
	public Text contentText;

	private OkCallback okCallback;

	public void SetTitle(string text) {
		title.text = text;
	}

	public void SetContentText(string text) {
		contentText.text = text;
	}

	public void SetOkCallback(OkCallback callback) {
		okCallback = callback;
	}

	public void OkClick() {
		okCallback();
	}

	public delegate void OkCallback();
}
