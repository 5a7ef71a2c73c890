/*
 * Runs the main menu scene. Button handlers show one submenu at a time through currentMenu and one
 * info page at a time through currentPopupMenu. Escape in Update unwinds them: the page first,
 * then the submenu, then the exit confirmation. Difficulty buttons set Config.AI_DIFFICULTY, then
 * either show the saved-match prompt or give the game scene name to PreloaderScript and load the
 * preloader. Colour scheme and sound choices go into Config and are saved in PlayerPrefs.
 */
using UnityEngine;
using UnityEngine.UI;

public class MainMenuController : MonoBehaviour
{
	public const string GAME_SCENE_NAME = "Main";
	public const string PRELOADER_SCENE_NAME = "Preloader";

	/// <summary>
	/// Keys passed to GameDataScript.HasSavedGame, each paired with the AI_DIFFICULTY value its
	/// Start method sets: easy 0, expert 1, master 2.
	/// </summary>
	private const string EASY_GAME 		= "easy";
	private const string EXPERT_GAME 	= "expert";
	private const string MASTER_GAME 	= "master";

	public GameObject mainMenuButtons;
	public GameObject infoMenuButtons;
	public GameObject singlePlayerButtons;
	public GameObject confirmGameExitMenu;
	public GameObject savedGameFoundedMenu;
	public GameObject pickMultiplayerMenu;
	public GameObject internetMultiplayerMenu;
	public GameObject bluetoothMultiplayerMenu;
	public GameObject colorSchemeMenu;

	// Information popup menus
	public GameObject infoRulesPage;
	public GameObject infoHowToPage;
	public GameObject infoAboutPage;
	public GameObject infoStatPage;

	public Button btnRedAndBlue;
	public Button btnBlackAndWhite;
	public Button btnGoldAndSilver;
	public Button toggleSoundButton;

	public GameObject smoke;

	/// <summary>
	/// The submenu opened last. GoToMainMenu and ShowHasSavedGameMenu deactivate whatever it holds,
	/// so it must be assigned before they run.
	/// </summary>
	private GameObject currentMenu;
	/// <summary>
	/// Kept apart from currentMenu so that Escape closes an info page before the submenu under it.
	/// </summary>
	private GameObject currentPopupMenu;

	/// <summary>
	/// SOUND_ENABLED is read from Config twice, once after the saved data is applied and again
	/// after Config.ResetConfigData. The second read means the button and audio show what that call
	/// leaves behind.
	/// </summary>
	private void Start()
	{
		Config.UPDATE_GAME_WITH_SAVED_DATA();

		MainMenuAudioPlayerScript.instance.SetSound();
		UpdateToggleButtonImage();

		// Turns the smoke object off when the display is under 1280 pixels wide; a display exactly
		// 1280 wide keeps it.
		if (Screen.currentResolution.width < 1280)
		{
			smoke.SetActive(false);
		}
	
		// При запуске с экрана главного меню, обновляемся за данными конфигурации
		Config.ResetConfigData();
	
		// И обновляем картинку кнопки Вкл/Выкл звук
		UpdateToggleButtonImage();

		MainMenuAudioPlayerScript.instance.SetSound();
	}

	private void Update()
	{
		if (Input.GetKeyDown(KeyCode.Escape))
		{
			// Both references stay set after their objects are hidden, so the active check, not
			// only the null check, decides whether a layer is still open.
			if (currentPopupMenu && currentPopupMenu.GetActive())
			{
				// Если есть активное информационное меню закрываем его
				ClosePopupMenu();
			}
			else if (currentMenu && currentMenu.GetActive())
			{
				// Если есть активное меню возвращаемся назад в главное
				GoToMainMenu();
			}
			else
			{
				// Если главное меню открыто, но запрашивает подтверждение выходи из игры
				GoToConfirmGameExitMenu();
			}
		}
	}

	/// <summary>
	/// Opens over the main buttons without hiding them, so Escape here takes the currentMenu branch
	/// and returns to the main menu.
	/// </summary>
	public void GoToConfirmGameExitMenu()
	{
		currentMenu = confirmGameExitMenu;
		currentMenu.SetActive(true);
		MainMenuAudioPlayerScript.instance.PlaySound(MainMenuAudioPlayerScript.SOUND_BUTTON_CLICK);
	}

	/// <summary>
	/// Unlike the other openers, this one hides the main buttons first; GoToMainMenu shows them
	/// again.
	/// </summary>
	public void GoToInfoMenu()
	{
		mainMenuButtons.SetActive(false);
		currentMenu = infoMenuButtons;
		currentMenu.SetActive(true);
		MainMenuAudioPlayerScript.instance.PlaySound(MainMenuAudioPlayerScript.SOUND_BUTTON_CLICK);
	}

	/// <summary>
	/// Marks the session as single-player in Config before any difficulty is chosen.
	/// </summary>
	public void GoToSinglePlayerMenu()
	{
		Config.IS_MULTIPLAYER = false;
		currentMenu = singlePlayerButtons;
		currentMenu.SetActive(true);
		MainMenuAudioPlayerScript.instance.PlaySound(MainMenuAudioPlayerScript.SOUND_BUTTON_CLICK);
	}
	
	/// <summary>
	/// Hides the menu already held in currentMenu before switching, so some menu must have been
	/// opened first.
	/// </summary>
	public void GoToInternetMultiplayerMenu()
	{
		Config.IS_MULTIPLAYER = true;
		currentMenu.SetActive(false);
		currentMenu = internetMultiplayerMenu;
		currentMenu.SetActive(true);
		MainMenuAudioPlayerScript.instance.PlaySound(MainMenuAudioPlayerScript.SOUND_BUTTON_CLICK);
	}

	public void GoToBluetoothMultiplayerMenu()
	{
		currentMenu = bluetoothMultiplayerMenu;
		currentMenu.SetActive(true);
		MainMenuAudioPlayerScript.instance.PlaySound(MainMenuAudioPlayerScript.SOUND_BUTTON_CLICK);
	}

	public void GoToPickMultiplayerMenu()
	{
		GoToBluetoothMultiplayerMenu();
	}

	public void GoToColorSchemeMenu()
	{
		// При переходе в меню Цветовая схема выделяем выбранную ранее кнопку в этом меню принудительно
		currentMenu = colorSchemeMenu;
		currentMenu.SetActive(true);
		MainMenuAudioPlayerScript.instance.PlaySound(MainMenuAudioPlayerScript.SOUND_BUTTON_CLICK);

		// All three buttons are reset to opaque white, then only the stored scheme is dimmed to
		// alpha 100 of 255, about 39%. A COLOR_SCHEME of 3 or 4 leaves all three opaque.
		btnRedAndBlue.GetComponent<RawImage>().color = new Color32(255, 255, 255, 255);
		btnBlackAndWhite.GetComponent<RawImage>().color = new Color32(255, 255, 255, 255);
		btnGoldAndSilver.GetComponent<RawImage>().color = new Color32(255, 255, 255, 255);

		if (Config.COLOR_SCHEME == Config.COLOR_SCHEME_REDBLUE)
		{
			btnRedAndBlue.GetComponent<RawImage>().color = new Color32(255, 255, 255, 100);
		}
		else if (Config.COLOR_SCHEME == Config.COLOR_SCHEME_BLACKWHITE)
		{
			btnBlackAndWhite.GetComponent<RawImage>().color = new Color32(255, 255, 255, 100);
		}
		else if (Config.COLOR_SCHEME == Config.COLOR_SCHEME_GOLDSILVER)
		{
			btnGoldAndSilver.GetComponent<RawImage>().color = new Color32(255, 255, 255, 100);
		}
	}

	/// <summary>
	/// The info page openers change only currentPopupMenu, so the submenu below stays open and
	/// Escape returns to it.
	/// </summary>
	public void GoToInfoRulesMenu()
	{
		currentPopupMenu = infoRulesPage;
		currentPopupMenu.SetActive(true);
		MainMenuAudioPlayerScript.instance.PlaySound(MainMenuAudioPlayerScript.SOUND_BUTTON_CLICK);
	}

	public void GoToInfoHowToMenu()
	{
		currentPopupMenu = infoHowToPage;
		currentPopupMenu.SetActive(true);
		MainMenuAudioPlayerScript.instance.PlaySound(MainMenuAudioPlayerScript.SOUND_BUTTON_CLICK);
	}

	public void GoToInfoAboutMenu()
	{
		currentPopupMenu = infoAboutPage;
		currentPopupMenu.SetActive(true);
		MainMenuAudioPlayerScript.instance.PlaySound(MainMenuAudioPlayerScript.SOUND_BUTTON_CLICK);
	}

	public void GoToInfoStatMenu()
	{
		currentPopupMenu = infoStatPage;
		currentPopupMenu.SetActive(true);
		MainMenuAudioPlayerScript.instance.PlaySound(MainMenuAudioPlayerScript.SOUND_BUTTON_CLICK);
	}

	/// <summary>
	/// Hides the page but keeps the reference; the active check in Update then treats the page as
	/// closed.
	/// </summary>
	public void ClosePopupMenu()
	{
		currentPopupMenu.SetActive(false);
	}

	/// <summary>
	/// currentMenu still points at the hidden menu until another opener replaces it.
	/// </summary>
	public void GoToMainMenu()
	{
		currentMenu.SetActive(false);
		mainMenuButtons.SetActive(true);
		MainMenuAudioPlayerScript.instance.PlaySound(MainMenuAudioPlayerScript.SOUND_POPUP_CLOSE);
	}
	
	/// <summary>
	/// Replaces the difficulty submenu with the saved-match prompt. Its buttons lead to
	/// StartNewGame or ContinueSavedGame, with the difficulty already in Config.
	/// </summary>
	private void ShowHasSavedGameMenu()
	{
		currentMenu.SetActive(false);
		currentMenu = savedGameFoundedMenu;
		currentMenu.SetActive(true);
		MainMenuAudioPlayerScript.instance.PlaySound(MainMenuAudioPlayerScript.SOUND_BUTTON_CLICK);
	}
	
	/// <summary>
	/// Deletes the stored match before loading. Config.AI_DIFFICULTY keeps the value set by the
	/// difficulty button.
	/// </summary>
	public void StartNewGame()
	{
		GameDataScript.Instance().RemoveSavedGame();
		Config.LOAD_SAVED_GAME = false;
		// SCENE_TO_LOAD is set before LoadLevel so the value is in place when the preloader scene
		// starts.
		PreloaderScript.SCENE_TO_LOAD = GAME_SCENE_NAME;
		Application.LoadLevel(PRELOADER_SCENE_NAME);
		MainMenuAudioPlayerScript.instance.PlaySound(MainMenuAudioPlayerScript.SOUND_BUTTON_CLICK);
	}

	public void ContinueSavedGame()
	{
		// Keeps the stored match and flags it in Config for loading.
		Config.LOAD_SAVED_GAME = true;
		PreloaderScript.SCENE_TO_LOAD = GAME_SCENE_NAME;
		Application.LoadLevel(PRELOADER_SCENE_NAME);
		MainMenuAudioPlayerScript.instance.PlaySound(MainMenuAudioPlayerScript.SOUND_BUTTON_CLICK);
	}

	public void StartEasyGame()
	{
		Config.AI_DIFFICULTY = Config.AI_LOW;

		if (GameDataScript.Instance().HasSavedGame(EASY_GAME))
		{
			ShowHasSavedGameMenu();
		}
		else
		{
			// If no easy match is saved, the scene loads at once. LOAD_SAVED_GAME is not set on
			// this path, so it keeps whatever Config already holds.
			PreloaderScript.SCENE_TO_LOAD = GAME_SCENE_NAME;
			Application.LoadLevel(PRELOADER_SCENE_NAME);
		}
		
		MainMenuAudioPlayerScript.instance.PlaySound(MainMenuAudioPlayerScript.SOUND_BUTTON_CLICK);
	}

	public void StartExpertGame()
	{
		Config.AI_DIFFICULTY = Config.AI_MEDIUM;

		if (GameDataScript.Instance().HasSavedGame(EXPERT_GAME))
		{
			ShowHasSavedGameMenu();
		}
		else
		{
			PreloaderScript.SCENE_TO_LOAD = GAME_SCENE_NAME;
			Application.LoadLevel(PRELOADER_SCENE_NAME);
		}
	
		MainMenuAudioPlayerScript.instance.PlaySound(MainMenuAudioPlayerScript.SOUND_BUTTON_CLICK);
	}

	public void StartMasterGame()
	{
		Config.AI_DIFFICULTY = Config.AI_HIGH;

		if (GameDataScript.Instance().HasSavedGame(MASTER_GAME))
		{
			ShowHasSavedGameMenu();
		}
		else
		{
			PreloaderScript.SCENE_TO_LOAD = GAME_SCENE_NAME;
			Application.LoadLevel(PRELOADER_SCENE_NAME);
		}
	
		MainMenuAudioPlayerScript.instance.PlaySound(MainMenuAudioPlayerScript.SOUND_BUTTON_CLICK);
	}

	public void ExitGame()
	{
		Application.Quit();
		MainMenuAudioPlayerScript.instance.PlaySound(MainMenuAudioPlayerScript.SOUND_BUTTON_CLICK);
	}

	/// <summary>
	/// Only a true value stores scheme 0. A call with false changes nothing but still plays the
	/// click.
	/// </summary>
	public void OnRedBlueColorScheme(bool value)
	{
		if (value)
		{
			Config.COLOR_SCHEME = Config.COLOR_SCHEME_REDBLUE;
			UpdateColorScheme();
		}
	
		MainMenuAudioPlayerScript.instance.PlaySound(MainMenuAudioPlayerScript.SOUND_BUTTON_CLICK);
	}

	public void OnBlackWhiteColorScheme(bool value)
	{
		if (value)
		{
			Config.COLOR_SCHEME = Config.COLOR_SCHEME_BLACKWHITE;
			UpdateColorScheme();
		}
	}

	public void OnGoldSilverColorScheme(bool value)
	{
		if (value)
		{
			Config.COLOR_SCHEME = Config.COLOR_SCHEME_GOLDSILVER;
			UpdateColorScheme();
		}
	
		MainMenuAudioPlayerScript.instance.PlaySound(MainMenuAudioPlayerScript.SOUND_BUTTON_CLICK);
	}

	/// <summary>
	/// Schemes 3 and 4 are stored like the others, but the scheme menu highlight and WinFieldScript
	/// react only to 0, 1 and 2.
	/// </summary>
	public void OnWoodColorScheme(bool value)
	{
		if (value)
		{
			Config.COLOR_SCHEME = Config.COLOR_SCHEME_WOOD;
			UpdateColorScheme();
		}
		
		MainMenuAudioPlayerScript.instance.PlaySound(MainMenuAudioPlayerScript.SOUND_BUTTON_CLICK);
	}

	public void OnGlowColorScheme(bool value)
	{
		if (value)
		{
			Config.COLOR_SCHEME = Config.COLOR_SCHEME_GLOW;
			UpdateColorScheme();
		}
	
		MainMenuAudioPlayerScript.instance.PlaySound(MainMenuAudioPlayerScript.SOUND_BUTTON_CLICK);
	}

	/// <summary>
	/// Stores scheme 0 and disables its own button so it can't be pressed again while selected. It
	/// re-enables the other two and dims itself to alpha 100, matching GoToColorSchemeMenu.
	/// </summary>
	public void RedAndBlueSchemeClick()
	{
		Config.COLOR_SCHEME = Config.COLOR_SCHEME_REDBLUE;
		UpdateColorScheme();
		btnRedAndBlue.enabled = false;
		btnBlackAndWhite.enabled = true;
		btnGoldAndSilver.enabled = true;

		btnRedAndBlue.GetComponent<RawImage>().color = new Color32(255, 255, 255, 100);
		btnBlackAndWhite.GetComponent<RawImage>().color = new Color32(255, 255, 255, 255);
		btnGoldAndSilver.GetComponent<RawImage>().color = new Color32(255, 255, 255, 255);
	}

	public void BlackAndWhiteSchemeClick()
	{
		Config.COLOR_SCHEME = Config.COLOR_SCHEME_BLACKWHITE;
		UpdateColorScheme();
		btnRedAndBlue.enabled = true;
		btnBlackAndWhite.enabled = false;
		btnGoldAndSilver.enabled = true;

		btnRedAndBlue.GetComponent<RawImage>().color = new Color32(255, 255, 255, 255);
		btnBlackAndWhite.GetComponent<RawImage>().color = new Color32(255, 255, 255, 100);
		btnGoldAndSilver.GetComponent<RawImage>().color = new Color32(255, 255, 255, 255);
	}

	public void GoldAndSilverSchemeClick()
	{
		Config.COLOR_SCHEME = Config.COLOR_SCHEME_GOLDSILVER;
		UpdateColorScheme();
		btnRedAndBlue.enabled = true;
		btnBlackAndWhite.enabled = true;
		btnGoldAndSilver.enabled = false;

		btnRedAndBlue.GetComponent<RawImage>().color = new Color32(255, 255, 255, 255);
		btnBlackAndWhite.GetComponent<RawImage>().color = new Color32(255, 255, 255, 255);
		btnGoldAndSilver.GetComponent<RawImage>().color = new Color32(255, 255, 255, 100);
	}

	public void ToggleSound()
	{
		// Инвертируем состояние флага
		Config.SOUND_ENABLED = !Config.SOUND_ENABLED;

		int flagValue = Config.SOUND_ENABLED ? 1 : 0;
		// Sound is stored as 1 for on and 0 for off under the key sound_enabled.
		PlayerPrefs.SetInt("sound_enabled", flagValue);
	
		// Сохранение настроек
		PlayerPrefs.Save();
	
		// Применяем/выключаем ранее запущенный звук	
		MainMenuAudioPlayerScript.instance.SetSound();
	
		// Обновляем картинку кнопки
		UpdateToggleButtonImage();
	}

	private void UpdateToggleButtonImage()
	{
		// Устанавливаем картинку соответствующую состоянию звука фона
		if (Config.SOUND_ENABLED)
		{
			// The sprite path is Sprites/ followed by PreloaderScript.EXTRA_FILE_PATH and then the
			// file name, so that prefix picks which asset folder is used.
			toggleSoundButton.GetComponent<Image>().sprite =
				Resources.Load<Sprite>("Sprites/" + PreloaderScript.EXTRA_FILE_PATH + "b_sound_on");
		}
		else
		{
			// Устанавливаем картинку cоответствующую состоянию звука фона
			toggleSoundButton.GetComponent<Image>().sprite =
				Resources.Load<Sprite>("Sprites/" + PreloaderScript.EXTRA_FILE_PATH + "b_sound_off");
		}
	}

	private void UpdateColorScheme()
	{
		// Сохраняем цветовую схему
		PlayerPrefs.SetInt("color_scheme", Config.COLOR_SCHEME);
	
		// Сохранение настроек
		PlayerPrefs.Save();
	}
}
