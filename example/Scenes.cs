using System;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The scenes MainMenu, Preloader and Main and the prefabs, as code: objects, tags, components, the
/// inspector references and the animation events.
/// </summary>
public static class Scenes
{
	public const int ScreenWidth = 540;
	public const int ScreenHeight = 960;
	static bool registered;

	public static void Register()
	{
		if (registered)
		{
			return;
		}
		registered = true;
		Screen.SetResolution(ScreenWidth, ScreenHeight, false);
		Engine.AddScene("MainMenu", MainMenu);
		Engine.AddScene("Preloader", Preloader);
		Engine.AddScene("Main", GameScene);
		Resources.Register("MultiplayerObject", Engine.Prefab("MultiplayerObject", "MultiplayerController", go =>
		{
			go.AddComponent<PhotonView>();
			go.AddComponent<GameMultiplayerScript>();
		}));
	}

	static GameObject Make(string name, GameObject parent = null, string tag = "Untagged")
	{
		var go = new GameObject(name) { tag = tag };
		go.transform.SetParent(parent?.transform);
		return go;
	}

	/// <summary>
	/// Fills each unassigned public field of the script that holds an object, a component, a sprite or a
	/// sound with a fresh one named after the field, under the script's object; those named in hidden
	/// start hidden. A button gets its Image and RawImage.
	/// </summary>
	static T Wire<T>(T script, params string[] hidden) where T : Component
	{
		foreach (var field in typeof(T).GetFields(BindingFlags.Public | BindingFlags.Instance).Where(f => f.GetValue(script) == null))
		{
			var type = field.FieldType;
			if (type == typeof(Sprite) || type == typeof(AudioClip))
			{
				var asset = (UnityEngine.Object)Activator.CreateInstance(type);
				asset.name = field.Name;
				field.SetValue(script, asset);
			}
			else if (type == typeof(GameObject) || typeof(Component).IsAssignableFrom(type))
			{
				var go = Make(field.Name, script.gameObject);
				if (type == typeof(Button))
				{
					go.AddComponent<Image>();
					go.AddComponent<RawImage>();
				}
				field.SetValue(script, type == typeof(GameObject) ? go : go.GetComponent(type) ?? go.AddComponent(type));
				go.SetActive(!hidden.Contains(field.Name));
			}
		}
		return script;
	}

	static void MakeCamera()
	{
		var camera = Make("Main Camera", null, "MainCamera");
		camera.AddComponent<Camera>();
		camera.AddComponent<CameraScript>();
	}

	static void MainMenu()
	{
		MakeCamera();
		var audio = Make("MenuAudio").AddComponent<AudioSource>();
		audio.clip = new AudioClip { name = "menuMusic" };
		Wire(audio.gameObject.AddComponent<MainMenuAudioPlayerScript>());
		var menu = Wire(Make("MainMenu").AddComponent<MainMenuController>(), "infoMenuButtons", "singlePlayerButtons",
			"confirmGameExitMenu", "savedGameFoundedMenu", "pickMultiplayerMenu", "internetMultiplayerMenu", "bluetoothMultiplayerMenu",
			"colorSchemeMenu", "infoRulesPage", "infoHowToPage", "infoAboutPage", "infoStatPage");
		Wire(menu.infoStatPage.AddComponent<StatisticsPageScript>());
		menu.internetMultiplayerMenu.AddComponent<MultiplayerMenuScript>();
	}

	static void Preloader()
	{
		MakeCamera();
		Wire(Make("Preloader").AddComponent<PreloaderScript>());
	}

	static void GameScene()
	{
		MakeCamera();
		var canvas = Make("Canvas");
		canvas.AddComponent<il2cpp_ui_handler>().handleThis = canvas;

		var ui = Make("InGameUI", canvas).AddComponent<InGameUIControllerScript>();
		ui.fullScreenMessage = Make("FullScreenMessage", canvas, "FullScreenMessage");
		Wire(ui.fullScreenMessage.AddComponent<ScreenLockDialogScript>());
		ui.messageBox = Make("messageBox", canvas);
		Wire(ui.messageBox.AddComponent<MessageBoxScript>());
		ui.messageBox.SetActive(false);
		Wire(ui, "pauseMenu", "gameEndedMenu", "placeItemsMessage", "gameLostBackground", "gameWonBackground", "gameDrawBackground");

		var challenge = Make("challengePopup", canvas);
		var animator = challenge.AddComponent<Animator>();
		animator.events["StartShowAnimation"] = new[] { "OnStartAnimationEnd" };
		animator.events["StartBeatAnimation"] = new[] { "OnAttack", "OnAttackEnd" };
		Wire(challenge.AddComponent<ChallengePopupScript>());
		challenge.SetActive(false);

		var select = Wire(Make("selectPiecePopup", canvas).AddComponent<SelectPiecePopupSctipt>());
		select.rockPiecesImages = Sprites("r");
		select.scrissorsPiecesImages = Sprites("s");
		select.paperPiecesImages = Sprites("p");
		var alter = Make("alterPiecePopup", canvas).AddComponent<AlterPiecePopupScript>();

		var gameAudio = Make("GameAudio").AddComponent<AudioSource>();
		gameAudio.clip = new AudioClip { name = "gameMusic" };
		Wire(gameAudio.gameObject.AddComponent<GameAudioPlayerScript>());

		Make("Player1").AddComponent<PlayerScript>();
		Make("Player2").AddComponent<PlayerScript>();

		var boardObject = Make("Board", null, "Board");
		boardObject.AddComponent<SpriteRenderer>();
		var board = boardObject.AddComponent<BoardScript>();
		board.cellTilePrefab = Engine.Prefab("cellTile", "Cell", go =>
		{
			go.AddComponent<SpriteRenderer>();
			go.AddComponent<BoxCollider2D>().size = new Vector2(60, 60);
			go.AddComponent<CellScript>();
		});
		board.piecePrefab = Engine.Prefab("piece", "Piece", go =>
		{
			go.AddComponent<SpriteRenderer>();
			go.AddComponent<BoxCollider2D>().size = new Vector2(50, 50);
			var pieceAnimator = go.AddComponent<Animator>();
			pieceAnimator.events["isFlipped"] = new[] { "OnFlipAnimationEnd" };
			pieceAnimator.events["isUnflipped"] = new[] { "OnSignUnfipAnimationEnd", "OnBackUnfipAnimationEnd" };
			Make("shadow", go).AddComponent<SpriteRenderer>();
			Make("sign", go).AddComponent<SpriteRenderer>();
			go.AddComponent<PieceScript>();
		});
		board.challengePopup = challenge;
		board.selectPiecePopup = select.gameObject;
		board.alterPiecePopup = alter.gameObject;
		board.messageBox = ui.messageBox;
		board.camera = Camera.main;
		board.uiController = ui;
		Wire(board);

		Wire(Make("MultiplayerController").AddComponent<MultiplayerControllerScript>(), "bluetoothController");

		var winField = Make("WinField").AddComponent<WinFieldScript>();
		winField.playerOneSigns = Enumerable.Range(1, 3).Select(i => Sign("playerOneSign" + i, winField.gameObject)).ToArray();
		winField.playerTwoSigns = Enumerable.Range(1, 3).Select(i => Sign("playerTwoSign" + i, winField.gameObject)).ToArray();

		var view = Make("GameViewController").AddComponent<GameViewController>();
		view.customDeviceWidth = ScreenWidth;
		view.customDeviceHeight = ScreenHeight;
	}

	static GameObject Sign(string name, GameObject parent)
	{
		var sign = Make(name, parent);
		sign.AddComponent<SpriteRenderer>();
		return sign;
	}

	static Sprite[] Sprites(string type) =>
		Enumerable.Range(0, 6).Select(i => new Sprite { name = type + "_" + (i / 2 + 1) + "_" + (i % 2 + 1) }).ToArray();
}
