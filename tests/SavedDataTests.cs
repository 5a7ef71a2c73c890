/*
 * Checks what the game keeps between sessions: the six win, loss and draw figures, one saved game
 * per difficulty, and both surviving a program restart. Each test builds a fresh Play, seeds data
 * through GameDataScript or Play.SavedGame, then runs newline-separated scripts of menu actions,
 * clicks and waits and checks the log that Play.Do returns.
 */
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class SavedDataTests
{
	[Fact]
	public void TheStatisticsPageShowsTheSixFiguresAndResetSetsThemToZero()
	{
		var play = new Play();
		// As the expected texts show, the arguments map to lostLocal, wonLocal, drawLocal,
		// lostMult, wonMult and drawMult; in the second call -1 leaves a figure as it is, so only
		// drawLocal changes, from 3 to 7.
		GameDataScript.Instance().UpdateStatistics(1, 2, 3, 4, 5, 6);
		GameDataScript.Instance().UpdateStatistics(-1, -1, 7, -1, -1, -1);
		var seen = play.Start().Do("MainMenu.GoToInfoMenu\nMainMenu.GoToInfoStatMenu\nwait 0.1");
		foreach (var shown in new[] { "wonLocal: 2", "lostLocal: 1", "drawLocal: 7", "wonMult: 5", "lostMult: 4", "drawMult: 6" })
		{
			Assert.Contains("text " + shown, seen);
		}
		play.Do("infoStatPage.ResetStat");
		Assert.All(new[] { "wonLocal", "lostLocal", "drawLocal", "wonMult", "lostMult", "drawMult" },
			name => Assert.Equal("0", GameObject.Find(name).GetComponent<Text>().text));
		Assert.Equal(0, GameDataScript.Instance().GetStatistics().drawLocalGames);
	}

	/// <summary>
	/// Sorts both players' pieces by x then y, so two boards compare equal as strings whatever
	/// order Pieces returns them in.
	/// </summary>
	static string Board() => string.Join(";", new[] { 0, 1 }.SelectMany(p => Play.Player(p).Pieces())
		.OrderBy(p => p.position.x).ThenBy(p => p.position.y).Select(p => p.position + " " + p.Type + " " + p.SavedType + " " + p.Player));

	[Fact]
	public void AGameLeftForTheMenuIsSavedForItsDifficultyContinuedOrReplaced()
	{
		var play = new Play();
		// This master save must outlive the whole test, including the expert save being replaced.
		Play.SavedGame("master", 4, (0, 0, 0, 3, 3), (1, -1, 1, 3, 6));
		play.Start().Do("MainMenu.StartExpertGame\nwait 0.5\nmessageBox.OkClick\nBoard.PlacePiecesRandomly\n" + Play.Click(3, 2) + "\n" + Play.Click(3, 3));
		Assert.True(play.PlayersTurn());
		var board = Board();
		play.Do("InGameUI.GoToPauseMenu\nInGameUI.GoToMainMenu\nwait 0.5");
		Assert.True(GameDataScript.Instance().HasSavedGame("expert"));
		Assert.False(GameDataScript.Instance().HasSavedGame("easy"));

		// An easy game that is left straight after it starts must leave no save.
		play.Do("MainMenu.StartEasyGame\nwait 0.5\nInGameUI.GoToPauseMenu\nInGameUI.GoToMainMenu\nwait 0.5");
		Assert.False(GameDataScript.Instance().HasSavedGame("easy"));
		// Because an expert save exists, starting an expert game asks whether to continue it
		// rather than starting fresh.
		play.Do("MainMenu.GoToSinglePlayerMenu\nMainMenu.StartExpertGame");
		Assert.True(Play.Shown("savedGameFoundedMenu"));
		play.Do("MainMenu.ContinueSavedGame\nwait 0.5");
		Assert.Equal(board, Board());
		Assert.Equal(1, Play.Board<int>("_numberOfMoves"));
		Assert.All(Play.Player(1).Pieces(), p => Assert.Equal("Sprites/SD/pieces/b_1_2", p.GetSign().GetComponent<SpriteRenderer>().sprite.name));
		Assert.False(Play.Shown("messageBox"));
		play.Do(Play.Click(3, 3) + "\n" + Play.Click(3, 4));
		Assert.True(play.PlayersTurn());
		Assert.Equal(0, Play.PieceAt(3, 4).Player);

		// Choosing a new game over the found save deletes the expert save and empties the player's
		// side, while the master save stays.
		play.Do("InGameUI.GoToPauseMenu\nInGameUI.GoToMainMenu\nwait 0.5\nMainMenu.GoToSinglePlayerMenu\nMainMenu.StartExpertGame\nMainMenu.StartNewGame\nwait 0.5");
		Assert.False(GameDataScript.Instance().HasSavedGame("expert"));
		Assert.Equal(0, Play.Player(0).PiecesCount());
		Assert.True(GameDataScript.Instance().HasSavedGame("master"));
	}

	[Fact]
	public void ASavedGameAndTheStatisticsSurviveARestartOfTheProgram()
	{
		var play = new Play();
		GameDataScript.Instance().UpdateStatistics(-1, 3, -1, -1, -1, -1);
		// Each Program call runs its own session over the same play.Data, so the second call sees
		// only what the first one stored.
		Play.Program(play.Data, "MainMenu.StartMasterGame\nwait 0.5\nmessageBox.OkClick\nBoard.PlacePiecesRandomly\nInGameUI.QuitAndSaveGame\n");
		var seen = Play.Program(play.Data, "wait 0.1\nMainMenu.GoToInfoStatMenu\nwait 0.1\nMainMenu.GoToSinglePlayerMenu\nMainMenu.StartMasterGame\nMainMenu.ContinueSavedGame\nwait 0.5\n");
		Assert.Contains("text wonLocal: 3", seen);
		Assert.Contains("show savedGameFoundedMenu", seen);
		// Fifteen signs per side, the computer's all with the b_1_2 sprite, show that the saved
		// board came back whole.
		Assert.Equal(15, seen.Split('\n').Count(l => l.StartsWith("sprite sign: Sprites/SD/pieces/") && l.EndsWith("_1")));
		Assert.Equal(15, seen.Split('\n').Count(l => l.StartsWith("sprite sign: Sprites/SD/pieces/b_1_2")));
	}
}
