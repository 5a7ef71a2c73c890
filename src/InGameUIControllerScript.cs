/*
 * Switches among the in-game HUD, the pause menu, the end-of-game menu and the message box. It
 * keeps one current menu and a flag that blocks the pause menu while another menu is open. Each
 * end-of-game method shows its result once, adds one to the matching local or multiplayer
 * statistic, deletes the saved game and plays a sound. Leaving for the main menu goes through the
 * Preloader scene after setting PreloaderScript.SCENE_TO_LOAD; in multiplayer it only notifies the
 * other client through GameMultiplayerScript.
 */
using UnityEngine;
using UnityEngine.UI;

public class InGameUIControllerScript : MonoBehaviour {
	public const string MAIN_MENU_SCENE_NAME	= "MainMenu";
	public const string PRELOADER_SCENE_NAME = "Preloader";

	public GameObject inGameGUI;
	public GameObject pauseMenu;
	public GameObject gameEndedMenu;

	public GameObject gameLostBackground;
	public GameObject gameWonBackground;
	public GameObject gameDrawBackground;

	public GameObject gameEndedMenuNewGameButton;

	public Text stepsMade;
	public Text piecesLeft;

	public GameObject placeItemsMessage;
	public GameObject fullScreenMessage;
	public GameObject messageBox;

	/// <summary>
	/// When false, SaveCurrentGame does nothing, so quitting or leaving keeps no save.
	/// </summary>
	public bool canSaveGame = false;

	private MessageBoxScript messageBoxScript;
	/// <summary>
	/// Set by the first end-of-game method so that later calls return early and statistics are
	/// counted once.
	/// </summary>
	private bool gameEnded = false;

	private bool uiMenuActive = false;
	/// <summary>
	/// The menu that GoBackToGame or CloseShowStartPlacingMessage will hide; each method that opens
	/// a menu reassigns it.
	/// </summary>
	private GameObject currentMenu;

	// Use this for initialization
	void Start () {
		if(!Config.IS_MULTIPLAYER) {
			fullScreenMessage.SetActive (false);
		}
		messageBoxScript = messageBox.GetComponent<MessageBoxScript> ();
	}
	
	// Update is called once per frame
	void Update () {
		// Escape opens the pause menu unless interaction is forbidden. When the pause menu is
		// already open, it closes whatever menu is current.
		if(Input.GetKeyDown(KeyCode.Escape)) {

			//Running from android without checking if ui is available
			if(!pauseMenu.GetActive()) {
				if(!Config.INTERACTION_IS_FORBIDDEN) {

					GoToPauseMenu();
				}
			}else {
				GoBackToGame();
			}
		}
	}

	public bool IsAnyUIActive() {
		return uiMenuActive;
	}

	public void ShowGameLostMessageAndStatUpdate(int steps_made) {
		if(gameEnded) {
			return;
		}

		inGameGUI.SetActive(false);

		currentMenu = gameEndedMenu;
		currentMenu.SetActive(true);
		gameLostBackground.SetActive(true);
		gameWonBackground.SetActive(false);
		gameDrawBackground.SetActive(false);
		stepsMade.text = steps_made.ToString();
		piecesLeft.text = "0";
		
		gameEnded = true;

		// Stats are read before the increment: 3 lost local games passes 4 in the first slot. The
		// UpdateStatistics slots run lost local, won local, draw local, lost multiplayer, won
		// multiplayer, draw multiplayer; each call fills one slot and passes -1 in the rest.
		StatisticsData stats = GameDataScript.Instance().GetStatistics();

		if(Config.IS_MULTIPLAYER) {
			// Multiplayer games hide the new-game button on the end menu.
			gameEndedMenuNewGameButton.SetActive(false);
			int lost_multiplayer_games = stats.lostMultiplayerGames + 1;
			GameDataScript.Instance().UpdateStatistics(-1, -1, -1, lost_multiplayer_games, -1, -1);
		}else {
			int lost_local_games = stats.lostLocalGames + 1;
			GameDataScript.Instance().UpdateStatistics(lost_local_games, -1, -1, -1, -1, -1);
		}

		//remove saved game
		GameDataScript.Instance().RemoveSavedGame();

		GameAudioPlayerScript.instance.PlaySound(GameAudioPlayerScript.SOUND_POPUP_LOSE);
	}
	
	public void ShowGameWonMessageAndStatUpdate(int steps_made, int piece_left) {
		if(gameEnded) {
			return;
		}

		inGameGUI.SetActive(false);

		currentMenu = gameEndedMenu;
		currentMenu.SetActive(true);
		gameLostBackground.SetActive(false);
		gameWonBackground.SetActive(true);
		gameDrawBackground.SetActive(false);
		stepsMade.text = steps_made.ToString();
		piecesLeft.text = piece_left.ToString();

		gameEnded = true;

		StatisticsData stats = GameDataScript.Instance().GetStatistics();
		
		if(Config.IS_MULTIPLAYER) {
			gameEndedMenuNewGameButton.SetActive(false);
			int won_multiplayer_games = stats.wonMultiplayerGames + 1;
			GameDataScript.Instance().UpdateStatistics(-1, -1, -1, -1, won_multiplayer_games, -1);
		}else {
			int won_local_games = stats.wonLocalGames + 1;
			GameDataScript.Instance().UpdateStatistics(-1, won_local_games, -1, -1, -1, -1);
		}

		//remove saved game
		GameDataScript.Instance().RemoveSavedGame();

		GameAudioPlayerScript.instance.PlaySound(GameAudioPlayerScript.SOUND_POPUP_WIN);
	}

	public void ShowGameDrawMessageAndStatUpdate(int steps_made, int piece_left) {
		if(gameEnded) {
			return;
		}
		
		inGameGUI.SetActive(false);
		
		currentMenu = gameEndedMenu;
		currentMenu.SetActive(true);
		gameLostBackground.SetActive(false);
		gameWonBackground.SetActive(false);
		gameDrawBackground.SetActive(true);
		stepsMade.text = steps_made.ToString();
		piecesLeft.text = piece_left.ToString();
		
		gameEnded = true;
		
		StatisticsData stats = GameDataScript.Instance().GetStatistics();
		
		if(Config.IS_MULTIPLAYER) {
			gameEndedMenuNewGameButton.SetActive(false);
			int draw_multiplayer_games = stats.drawMultiplayerGames + 1;
			GameDataScript.Instance().UpdateStatistics(-1, -1, -1, -1, -1, draw_multiplayer_games);
		}else {
			int draw_local_games = stats.drawLocalGames + 1;
			GameDataScript.Instance().UpdateStatistics(-1, -1, draw_local_games, -1, -1, -1);
		}

		//remove saved game
		GameDataScript.Instance().RemoveSavedGame();

		GameAudioPlayerScript.instance.PlaySound(GameAudioPlayerScript.SOUND_POPUP_WIN);
	}

	private void SaveCurrentGame() {
		if(canSaveGame) {
			GameDataScript.Instance().SaveGame();
		}
	}
	

	public void GoToPauseMenu() {
		// Prevents the pause menu from opening over the start-placing message box or over itself.
		if(uiMenuActive) {
			return;
		}

		uiMenuActive = true;

		inGameGUI.SetActive(false);
		currentMenu = pauseMenu;
		currentMenu.SetActive(true);
	}


	public void GoBackToGame() {
		// Hides currentMenu, so it returns from whichever menu was opened last.
		uiMenuActive = false;

		currentMenu.SetActive(false);
		inGameGUI.SetActive(true);
	}

	public void GoToMainMenu() {
		if(Config.IS_MULTIPLAYER) {
			GameMultiplayerScript game_multiplayer_script = GameObject.FindGameObjectsWithTag ("MultiplayerController") [0].GetComponent<GameMultiplayerScript>();
			// Sends the leave notice to the other client; in multiplayer this method loads no
			// scene itself.
			game_multiplayer_script.OnPlayerLeftRoom();
		} else {
			LoadMainMenuAndSave();
		}
	}

	void LoadMainMenuAndSave() {
		// Multiplayer games and finished games are not saved. Only an unfinished single-player
		// game is saved, and then only if canSaveGame is set.
		if(Config.IS_MULTIPLAYER || gameEnded) {
			gameEnded = false;
		}else {
			SaveCurrentGame();
		}
		// The Preloader scene reads SCENE_TO_LOAD in its Start and loads that scene
		// asynchronously.
		PreloaderScript.SCENE_TO_LOAD = MAIN_MENU_SCENE_NAME;
		Application.LoadLevel(PRELOADER_SCENE_NAME);
	}

	public void QuitAndSaveGame() {
		SaveCurrentGame();
		Application.Quit();
	}

	public void QuitWithoutSavingGame() {
		Application.Quit ();
	}

	public void StartNewGame() {
		// Reloads the current scene from scratch, which resets all scene state.
		Application.LoadLevel (Application.loadedLevel);
	}

	public void ShowStartPlacingMessage() {
		// Marked active so Escape cannot open the pause menu behind the message; the OK callback
		// clears it.
		uiMenuActive = true;

		currentMenu = messageBox;
		messageBoxScript.SetTitle ("Start Game");
		messageBoxScript.SetContentText ("Set up your pieces on the first three rows on the game board by touching a square and select your piece.");
		messageBoxScript.SetOkCallback (CloseShowStartPlacingMessage);

		currentMenu.SetActive(true);

	}

	public void CloseShowStartPlacingMessage() {
		uiMenuActive = false;

		currentMenu.SetActive(false);
	}
}
