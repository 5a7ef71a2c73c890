/*
 * Loads the scene named in the static SCENE_TO_LOAD asynchronously and shows progress: a progress
 * of 0.45 gives a bar 45% of the screen width and the text 45%.
 */
using UnityEngine;
using UnityEngine.UI;

public class PreloaderScript : MonoBehaviour {

	public RectTransform progressBar;
	public Text progress;

	public static string SCENE_TO_LOAD = "Main";
	public static string EXTRA_FILE_PATH = "SD/";

	private AsyncOperation operation;

	// Use this for initialization
	void Start () {
		if (Screen.width >= 1024 || Screen.height >= 1024) {
			EXTRA_FILE_PATH = "HD/";
		}
		operation = Application.LoadLevelAsync(SCENE_TO_LOAD);
	}
	
	// Update is called once per frame
	void Update () {
		progressBar.sizeDelta = new Vector2(Screen.width * operation.progress, 0);
		progress.text = ((int)(operation.progress * 100)).ToString() + "%";
	}
}
