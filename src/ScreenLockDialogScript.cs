/*
 * Holds a message label for a screen lock dialog, and SetMessageText replaces the text shown.
 */
using UnityEngine;
using UnityEngine.UI;

public class ScreenLockDialogScript : MonoBehaviour
{
	public Text messageText;

	private void Start() {}

	private void Update() {}

	public void SetMessageText(string text)
	{
		messageText.text = text;
	}
}
