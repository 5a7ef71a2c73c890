/*
 * Checks internet multiplayer, both in-process for the second player's undo and with two real
 * program instances on one free port playing through a match. The Match, Place and Move helpers
 * turn board coordinates into typed clicks and wait on each screen for the other side's echo, so
 * every step stays in order across both processes.
 */
using System.Collections;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

public class MultiplayerTests
{
	/// <summary>The game scene of the second player of a match, the match object handed in as the master's instance would.</summary>
	static Play SecondPlayer()
	{
		var play = new Play().Start();
		// The internet menu is opened first so the scene loads in multiplayer mode; the match
		// object is then placed by hand.
		play.Do("MainMenu.GoToPickMultiplayerMenu\nMainMenu.GoToInternetMultiplayerMenu");
		Engine.LoadScene("Main");
		Object.Instantiate(Resources.Load<GameObject>("MultiplayerObject"), new Vector3(0, 0), Quaternion.identity);
		play.Do("wait 0.1");
		return play;
	}

	[Fact]
	public void TheSecondPlayersUndoTakesThePieceFromItsOwnList()
	{
		var play = SecondPlayer();
		play.Do("messageBox.OkClick\n" + Play.Click(3, 6) + "\nselectPiecePopup.RockClick");
		Assert.Equal(1, Play.PieceAt(3, 6).Player);
		// Undoing the second player's piece must leave player 1 with no pieces and player 0 with
		// no rocks.
		play.Do(Play.Click(3, 6) + "\nalterPiecePopup.UndoClick\nwait 0.1");
		Assert.Equal(0, Play.Player(1).PiecesCount());
		Assert.Equal(0, Play.Player(0).GetPiecesCountByType(PieceScript.TYPE_ROCK));
	}

	const string Join = "MainMenu.GoToPickMultiplayerMenu\nMainMenu.GoToInternetMultiplayerMenu\ninternetMultiplayerMenu.JoinGame";

	/// <summary>Two instances of the program in one room, both at their 'Start Game' message.</summary>
	static (Instance first, Instance second) Match()
	{
		var port = Instance.FreePort();
		var first = new Instance(port);
		var second = new Instance(port);
		first.Type(Join);
		// The second instance waits one game second before joining, so the first one is waiting
		// for an opponent first.
		second.Type("wait 1\n" + Join);
		first.WaitFor("text messageText: Waiting for opponent to connect...");
		foreach (var instance in new[] { first, second })
		{
			// WaitFor resumes after its previous match, so two calls require the title to be
			// printed twice.
			instance.WaitFor("text title: Start Game");
			instance.WaitFor("text title: Start Game");
		}
		return (first, second);
	}

	/// <summary>
	/// Turns "x,y,Type" entries separated by semicolons into a click and a popup choice; "0,2,Rock"
	/// becomes "click 78 317" followed by "selectPiecePopup.RockClick".
	/// </summary>
	static string Place(string pieces) => string.Join("\n", pieces.Split(';').Select(p => p.Split(','))
		.Select(p => Play.Click(int.Parse(p[0]), int.Parse(p[1])) + "\nselectPiecePopup." + p[2] + "Click"));

	static void Move(Instance mover, int player, Instance other, int fromX, int fromY, int toX, int toY, bool challenge = false)
	{
		mover.Type("wait 0.3\n" + Play.Click(fromX, fromY) + "\n" + Play.Click(toX, toY));
		if (challenge)
		{
			// A challenge must end with the target winning on both screens; a plain move only has
			// to reach the other player.
			Assert.Contains("targetPieceScript wins", mover.WaitFor("Challenge end"));
			Assert.Contains("targetPieceScript wins", other.WaitFor("Challenge end"));
		}
		else
		{
			other.WaitFor("player:" + player + " position: " + fromX + ":" + fromY + " MoveTo");
		}
	}

	[Fact]
	public void TwoInstancesPlayAMatchToADrawCountItAndSendUnansweredDataAgain()
	{
		var (a, b) = Match();
		using (a)
		using (b)
		{
			a.Type("messageBox.OkClick\n" + Place("0,2,Rock;1,2,Rock;2,2,Rock;1,1,Rock;2,1,Rock;5,2,Paper;3,2,Paper;4,2,Paper;3,1,Paper;4,1,Paper;2,0,Scissors;3,0,Scissors;4,0,Scissors;5,1,Scissors;6,2,Scissors"));
			a.WaitFor("text messageText: Waiting for opponent to finish...");
			b.Type("messageBox.OkClick\n" + Place("4,6,Rock;5,6,Rock;6,6,Rock;4,7,Rock;5,7,Rock;1,6,Paper;2,6,Paper;3,6,Paper;2,7,Paper;3,7,Paper;0,6,Scissors;1,7,Scissors;2,8,Scissors;3,8,Scissors;4,8,Scissors"));
			var seen = a.WaitFor("start game logic with first move");
			Assert.Equal(15, seen.Split('\n').Count(l => l.StartsWith("sprite sign: Sprites/SD/pieces/b_1_2")));
			seen = b.WaitFor("start game with waiting for opponent move");
			Assert.Equal(15, seen.Split('\n').Count(l => l.StartsWith("sprite sign: Sprites/SD/pieces/b_1_1")));
			Assert.Contains("text messageText: Waiting for opponent to finish...", seen);

			a.Type(Play.Click(5, 2) + "\n" + Play.Click(5, 3));
			// Pausing the second process for 12 seconds leaves the move unanswered, so the first
			// instance sends it again.
			b.Stall(12);
			a.WaitFor("REQUEST RESENDED");
			b.WaitFor("player:0 position: 5:2 MoveTo");
			b.WaitFor("DATA RECEIVED");

			Move(b, 1, a, 1, 6, 1, 5);
			Move(a, 0, b, 5, 3, 5, 4);
			Move(b, 1, a, 1, 5, 1, 4);
			Move(a, 0, b, 5, 4, 5, 5);
			Move(b, 1, a, 1, 4, 1, 3);
			// Each round, a row-2 piece attacks cell 1,3 and a row-6 piece attacks cell 5,5.
			foreach (var (x, y) in new[] { (0, 2), (1, 2), (2, 2) })
			{
				Move(a, 0, b, x, y, 1, 3, true);
				Move(b, 1, a, x + 4, 6, 5, 5, true);
			}
			Move(a, 0, b, 1, 1, 1, 2);
			Move(b, 1, a, 4, 7, 4, 6);
			Move(a, 0, b, 2, 1, 2, 2);
			Move(b, 1, a, 5, 7, 5, 6);
			Move(a, 0, b, 1, 2, 1, 3, true);
			Move(b, 1, a, 4, 6, 5, 5, true);
			Move(a, 0, b, 2, 2, 1, 3, true);
			// The draw must not be declared before the last challenge.
			Assert.DoesNotContain("Draw!", a.Screen + b.Screen);
			Move(b, 1, a, 5, 6, 5, 5, true);
			foreach (var instance in new[] { a, b })
			{
				instance.WaitFor("Draw!");
				instance.WaitFor("show gameDrawBackground");
				instance.WaitFor("plays popupWinSound");
				// Each instance counts the draw in its own prefs.json as a multiplayer game, not
				// as a local one.
				var prefs = (Hashtable)MiniJSON.jsonDecode(File.ReadAllText(Path.Combine(instance.Data, "prefs.json")));
				Assert.Equal(1, prefs["draw_multiplayer_games"]);
				Assert.False(prefs.ContainsKey("draw_local_games"));
			}
		}
	}

	[Fact]
	public void LeavingAMatchMakesTheOtherInstanceLoadTheGameScene()
	{
		var (a, b) = Match();
		using (a)
		using (b)
		{
			b.Type("messageBox.OkClick\nkey Escape\nInGameUI.GoToMainMenu");
			b.WaitFor("show pauseMenu");
			// The other instance must run Board::Start again before printing its waiting message.
			Assert.Contains("Board::Start", a.WaitFor("text messageText: Waiting for opponent to connect..."));
		}
	}
}
