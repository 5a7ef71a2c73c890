/*
 * Checks the main menu scene driven in-process through Play: startup reading the stored sound and
 * colour scheme, menu navigation and the Escape chain, scheme storage and dimming, the sound
 * toggle, persistence across two real runs of the program, and the preloader's progress and art
 * folder. Each test builds a fresh Play, which resets the static Config values and points the data
 * folder at a new temporary directory before any scene loads.
 */
using System.IO;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class MainMenuTests
{
	[Fact]
	public void StartAppliesTheStoredSoundAndSchemeAndHidesTheSmokeOnANarrowScreen()
	{
		var play = new Play();
		// The preferences are written before Start, because the menu reads them when its scene
		// loads.
		PlayerPrefs.SetInt("sound_enabled", 0);
		PlayerPrefs.SetInt("color_scheme", 2);
		PlayerPrefs.Save();
		var seen = play.Start().Do("wait 0");

		Assert.Contains("sound MenuAudio stops", seen);
		Assert.DoesNotContain("plays menuMusic", seen);
		Assert.Contains("sprite toggleSoundButton: Sprites/SD/b_sound_off", seen);
		// At the default test resolution the smoke is hidden, while the 1280x800 run below keeps
		// it shown.
		Assert.Contains("hide smoke", seen);
		Assert.Equal(2, Config.COLOR_SCHEME);

		// A second Play with sound left enabled and a wider screen checks the opposite branch of
		// each startup rule.
		seen = new Play(1280, 800).Start().Do("wait 0");
		Assert.Contains("sound MenuAudio plays menuMusic", seen);
		Assert.Contains("sprite toggleSoundButton: Sprites/SD/b_sound_on", seen);
		Assert.True(Play.Shown("smoke"));
	}

	[Fact]
	public void EachHandlerOpensItsMenuAndEscapeUnwindsPageThenSubmenuThenAsksToExit()
	{
		var play = new Play().Start();
		// The two multiplayer handlers both show the Bluetooth menu, so a single menu name can
		// appear for two handlers.
		foreach (var (handler, menu) in new[] {
			("GoToInfoMenu", "infoMenuButtons"), ("GoToSinglePlayerMenu", "singlePlayerButtons"),
			("GoToPickMultiplayerMenu", "bluetoothMultiplayerMenu"), ("GoToBluetoothMultiplayerMenu", "bluetoothMultiplayerMenu"),
			("GoToColorSchemeMenu", "colorSchemeMenu"), ("GoToConfirmGameExitMenu", "confirmGameExitMenu") })
		{
			play.Do("MainMenu." + handler);
			Assert.True(Play.Shown(menu), handler);
			play.Do("MainMenu.GoToMainMenu");
			Assert.False(Play.Shown(menu), handler);
			Assert.True(Play.Shown("mainMenuButtons"));
		}

		play.Do("MainMenu.GoToPickMultiplayerMenu\nMainMenu.GoToInternetMultiplayerMenu");
		Assert.False(Play.Shown("bluetoothMultiplayerMenu"));
		Assert.True(Play.Shown("internetMultiplayerMenu"));
		Assert.True(Config.IS_MULTIPLAYER);
		// Escape closes the internet menu without any handler call, unlike the handler loop above.
		play.Do("key Escape");
		Assert.False(Play.Shown("internetMultiplayerMenu"));

		play.Do("MainMenu.GoToInfoMenu");
		Assert.False(Play.Shown("mainMenuButtons"));
		foreach (var (handler, page) in new[] { ("GoToInfoRulesMenu", "infoRulesPage"), ("GoToInfoHowToMenu", "infoHowToPage"), ("GoToInfoAboutMenu", "infoAboutPage"), ("GoToInfoStatMenu", "infoStatPage") })
		{
			play.Do("MainMenu." + handler);
			Assert.True(Play.Shown(page), handler);
			play.Do("MainMenu.ClosePopupMenu");
			Assert.False(Play.Shown(page), handler);
		}

		// Escape unwinds one level per press: the page, then the info submenu, and only on the
		// main menu does it open the exit confirmation.
		play.Do("MainMenu.GoToInfoRulesMenu\nkey Escape");
		Assert.False(Play.Shown("infoRulesPage"));
		Assert.True(Play.Shown("infoMenuButtons"));
		play.Do("key Escape");
		Assert.False(Play.Shown("infoMenuButtons"));
		Assert.True(Play.Shown("mainMenuButtons"));
		Assert.False(Play.Shown("confirmGameExitMenu"));
		play.Do("key Escape");
		Assert.True(Play.Shown("confirmGameExitMenu"));
		play.Do("MainMenu.ExitGame");
		Assert.True(Engine.quit);
	}

	[Fact]
	public void SchemeChoicesAreStoredAndTheStoredOneIsDimmed()
	{
		var play = new Play().Start();
		var schemes = new[] { "OnRedBlueColorScheme", "OnBlackWhiteColorScheme", "OnGoldSilverColorScheme", "OnWoodColorScheme", "OnGlowColorScheme" };
		for (int scheme = 0; scheme < 5; scheme++)
		{
			// Selecting scheme i with true stores i, and deselecting the next scheme with false
			// must leave it unchanged; for scheme 4 the next is (4 + 1) % 5 = 0, the red and blue
			// scheme.
			play.Do("MainMenu." + schemes[scheme] + " true");
			Assert.Equal(scheme, PlayerPrefs.GetInt("color_scheme"));
			play.Do("MainMenu." + schemes[(scheme + 1) % 5] + " false");
			Assert.Equal(scheme, PlayerPrefs.GetInt("color_scheme"));
		}
		var buttons = new[] { "btnRedAndBlue", "btnBlackAndWhite", "btnGoldAndSilver" };
		var clicks = new[] { "RedAndBlueSchemeClick", "BlackAndWhiteSchemeClick", "GoldAndSilverSchemeClick" };
		for (int scheme = 0; scheme < 3; scheme++)
		{
			// After each click the Glow choice is deselected and the scheme menu is reopened, so
			// the dimming is drawn from the stored value.
			play.Do("MainMenu." + clicks[scheme] + "\nMainMenu.OnGlowColorScheme false\nMainMenu.GoToColorSchemeMenu");
			Assert.Equal(scheme, PlayerPrefs.GetInt("color_scheme"));
			for (int button = 0; button < 3; button++)
			{
				// The stored scheme's button has alpha 100 out of 255 and the other two stay fully
				// opaque.
				Assert.Equal(button == scheme ? 100 : 255, ((Color32)GameObject.Find(buttons[button]).GetComponent<RawImage>().color).a);
			}
		}
	}

	[Fact]
	public void SoundToggleStopsAndStartsTheMusicAndSilencesTheClicks()
	{
		var play = new Play().Start();
		var seen = play.Do("MainMenu.ToggleSound\nMainMenu.GoToInfoMenu");
		Assert.False(Config.SOUND_ENABLED);
		Assert.Equal(0, PlayerPrefs.GetInt("sound_enabled"));
		Assert.Contains("sound MenuAudio stops", seen);
		Assert.Contains("b_sound_off", seen);
		// With sound off, the click that opens the info menu must make no sound.
		Assert.DoesNotContain("plays buttonClickSound", seen);

		seen = play.Do("MainMenu.ToggleSound\nMainMenu.GoToMainMenu");
		Assert.Equal(1, PlayerPrefs.GetInt("sound_enabled"));
		Assert.Contains("sound MenuAudio plays menuMusic", seen);
		Assert.Contains("b_sound_on", seen);
		// Once sound is back on, returning to the main menu plays the popup close sound.
		Assert.Contains("plays popupCloseSound", seen);
	}

	[Fact]
	public void SoundAndSchemeSurviveARestartOfTheProgram()
	{
		var data = Directory.CreateTempSubdirectory("game").FullName;
		// Both runs share the data folder, so the second run sees only what the first one stored.
		Play.Program(data, "MainMenu.ToggleSound\nMainMenu.OnWoodColorScheme true\n");
		var seen = Play.Program(data, "wait 0.1\nMainMenu.StartEasyGame\nwait 1\n");
		Assert.Contains("sound MenuAudio stops", seen);
		Assert.Contains("b_sound_off", seen);
		Assert.Contains("COLOR_SCHEME = 3", seen);
		Assert.Contains("Sprites/SD/pieces/b_4_2", seen);
	}

	[Fact]
	public void PreloaderShowsItsProgressThenOpensTheGameWithArtForTheScreenSize()
	{
		var play = new Play().Start();
		var seen = play.Do("MainMenu.StartEasyGame\nwait 1");
		Assert.Contains("text progress: 0%", seen);
		Assert.Contains("text progress: 90%", seen);
		Assert.Equal(2, Application.loadedLevel);
		Assert.Equal("SD/", PreloaderScript.EXTRA_FILE_PATH);
		Assert.Contains("Sprites/SD/pieces/", seen);

		seen = new Play(768, 1024).Start().Do("MainMenu.StartEasyGame\nwait 1");
		Assert.Equal("HD/", PreloaderScript.EXTRA_FILE_PATH);
		Assert.Contains("Sprites/HD/pieces/", seen);
	}
}
