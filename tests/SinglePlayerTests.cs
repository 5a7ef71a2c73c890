/*
 * Drives the single-player game through the Play harness with scripts of menu actions, cell
 * clicks, keys and waits, then checks the board, popups, sounds, statistics and saves. Game starts
 * a fresh game at a level. Other tests seed a small board through Play.SavedGame and continue it,
 * so that one move leads to a known challenge or ending. Pieces turns compact text into those
 * seeds, and PlayToTheEnd plays the player's side by a greedy rule until the game ends. The text
 * that Play.Do returns is a log of lines such as "text", "show" and "plays", searched with
 * Contains.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class SinglePlayerTests
{
	/// <summary>
	/// The level text becomes part of the menu action name, so it must be "Easy", "Expert" or
	/// "Master"; the 0.5 wait gives the game time to come up before the caller acts.
	/// </summary>
	static Play Game(string level = "Easy")
	{
		var play = new Play().Start();
		play.Do("MainMenu.GoToSinglePlayerMenu\nMainMenu.Start" + level + "Game\nwait 0.5");
		return play;
	}

	static SelectPiecePopupSctipt Popup => Play.Board<SelectPiecePopupSctipt>("selectPiecePopupSctipt");

	static string Sprite(PieceScript piece) => piece.GetSign().GetComponent<SpriteRenderer>().sprite.name;

	/// <summary>
	/// Each level sets its own AI_DIFFICULTY, 0 to 2, while the starting layout is the same: 15
	/// computer pieces in rows 6 to 8, five of each type, all with the b_1_2 sprite, and none for
	/// the player yet.
	/// </summary>
	[Theory]
	[InlineData("Easy", 0)]
	[InlineData("Expert", 1)]
	[InlineData("Master", 2)]
	public void StartAtALevelShowsTheComputersPiecesFromTheBackAndTheStartMessage(string level, int difficulty)
	{
		Game(level);
		Assert.Equal(difficulty, Config.AI_DIFFICULTY);
		var computer = Play.Player(1).Pieces();
		Assert.Equal(15, computer.Count);
		Assert.All(computer, p => Assert.InRange(p.position.y, 6, 8));
		Assert.All(computer, p => Assert.Equal("Sprites/SD/pieces/b_1_2", Sprite(p)));
		Assert.Equal(new[] { 5, 5, 5 }, new[] { 0, 1, 2 }.Select(t => Play.Player(1).GetPiecesCountByType(t)));
		Assert.Empty(Play.Player(0).Pieces());
		Assert.Equal("Start Game", GameObject.Find("title").GetComponent<Text>().text);
		Assert.True(Play.Shown("messageBox"));
	}

	[Fact]
	public void PlacingByHandUsesTheSelectPopupForEachEdgeAndTheAlterPopupUndoes()
	{
		var play = Game();
		// A click made before the start message is dismissed must not open the placing popup.
		play.Do(Play.Click(0, 2));
		Assert.False(Play.Shown("selectPiecePopup"));
		play.Do("messageBox.OkClick");
		Assert.False(Play.Shown("messageBox"));

		// Each cell asks for a different popup layout, from rockTopCell at (0,2) to plain rockCell
		// inside. The random button shows only while the player has fewer than 4 pieces, so it is
		// hidden before the fifth placement. Five rocks use up the rock supply.
		foreach (var (i, j, layoutCell) in new[] { (0, 2, "rockTopCell"), (6, 2, "paperTopCell"), (2, 0, "scissorsTopCell"), (3, 2, "rockCell"), (4, 2, "rockCell") })
		{
			Assert.Equal(Play.Player(0).PiecesCount() < 4, (bool)Play.Shown("randomPlacingButton"));
			play.Do(Play.Click(i, j));
			Assert.True(Play.Shown("selectPiecePopup"));
			Assert.True(Play.Shown(layoutCell));
			play.Do("selectPiecePopup.RockClick");
			Assert.Equal(PieceScript.TYPE_ROCK, Play.PieceAt(i, j).Type);
		}
		Assert.Equal("0", Popup.rockLeft.text);

		// With no rocks left, choosing rock places nothing; choosing scissors then does, and the
		// scissors count drops from 5 to 4.
		play.Do(Play.Click(5, 2) + "\nselectPiecePopup.RockClick");
		Assert.Null(Play.PieceAt(5, 2));
		play.Do("selectPiecePopup.ScissorsClick");
		Assert.Equal(PieceScript.TYPE_SCISSORS, Play.PieceAt(5, 2).Type);
		Assert.Equal("4", Popup.scissorsLeft.text);

		// Clicking a placed piece opens the alter popup instead: cancel keeps the piece, undo
		// removes it and gives its rock back, leaving 5 pieces, 4 of them rocks.
		play.Do(Play.Click(6, 2) + "\nalterPiecePopup.CancelClick");
		Assert.NotNull(Play.PieceAt(6, 2));
		play.Do(Play.Click(0, 2));
		Assert.True(Play.Shown("alterPiecePopup"));
		play.Do("alterPiecePopup.UndoClick");
		Assert.False(Play.Shown("alterPiecePopup"));
		Assert.Null(Play.PieceAt(0, 2));
		Assert.Equal(5, Play.Player(0).PiecesCount());
		Assert.Equal(4, Play.Player(0).GetPiecesCountByType(PieceScript.TYPE_ROCK));
		Assert.Equal("1", Popup.rockLeft.text);

		// These ten, with the 4 rocks and 1 scissors already placed, make 5 of each type.
		// gameState stays 2 while placing and becomes 0 once all 15 are down.
		var rest = new[] { (0, 2, "Rock"), (1, 2, "Paper"), (2, 2, "Paper"), (3, 0, "Paper"), (4, 0, "Paper"), (1, 1, "Paper"), (2, 1, "Scissors"), (3, 1, "Scissors"), (4, 1, "Scissors"), (5, 1, "Scissors") };
		foreach (var (i, j, type) in rest)
		{
			Assert.Equal(2, Play.Board<int>("gameState"));
			play.Do(Play.Click(i, j) + "\nselectPiecePopup." + type + "Click");
		}
		Assert.Equal(15, Play.Player(0).PiecesCount());
		Assert.Equal(0, Play.Board<int>("gameState"));
	}

	[Fact]
	public void PlacePiecesRandomlyFillsTheRestFiveOfEachType()
	{
		var play = Game();
		// The paper placed by hand stays where it is, and random placing adds the other 14 so the
		// counts reach 5, 5 and 5.
		play.Do("messageBox.OkClick\n" + Play.Click(3, 2) + "\nselectPiecePopup.PaperClick\nBoard.PlacePiecesRandomly");
		Assert.Equal(PieceScript.TYPE_PAPER, Play.PieceAt(3, 2).Type);
		Assert.Equal(new[] { 5, 5, 5 }, new[] { 0, 1, 2 }.Select(t => Play.Player(0).GetPiecesCountByType(t)));
		Assert.False(Play.Shown("randomPlacingButton"));
		Assert.Equal(0, Play.Board<int>("gameState"));
	}

	[Fact]
	public void TheComputersGuessOfThePlayersPiecesIsDrawnFromTheCountsNotCopied()
	{
		var play = Game();
		play.Do("messageBox.OkClick\nBoard.PlacePiecesRandomly");
		var pieces = Play.Player(0).Pieces();
		// SavedType keeps the same 5, 5, 5 counts as the real types, yet at least one piece
		// differs from its own Type.
		Assert.Equal(new[] { 5, 5, 5 }, new[] { 0, 1, 2 }.Select(t => pieces.Count(p => p.SavedType == t)));
		Assert.Contains(pieces, p => p.SavedType != p.Type);
	}

	[Fact]
	public void APieceMovesToAHighlightedCellOnlyAndTheComputerAnswers()
	{
		var play = Game();
		play.Do("messageBox.OkClick\nBoard.PlacePiecesRandomly\n" + Play.Click(3, 2));
		// From (3,2) only the three cells of the row ahead are marked, in yellow; the cell beside
		// it and the cell behind are not.
		Assert.True(Play.Cell(3, 3).isSelected && Play.Cell(2, 3).isSelected && Play.Cell(4, 3).isSelected);
		Assert.Equal((Color32)Color.yellow, Play.Cell(3, 3).selectColor);
		Assert.False(Play.Cell(2, 2).isSelected || Play.Cell(3, 1).isSelected);
		var computer = Play.Player(1).Pieces().Select(p => p.position).ToList();

		// A click on an unmarked cell moves nothing, and the computer does not move either, even
		// after a second's wait.
		play.Do(Play.Click(3, 5) + "\nwait 1");
		Assert.NotNull(Play.PieceAt(3, 2));
		Assert.Equal(computer, Play.Player(1).Pieces().Select(p => p.position));

		play.Do(Play.Click(3, 3));
		Assert.True(play.PlayersTurn());
		Assert.Null(Play.PieceAt(3, 2));
		Assert.Equal(0, Play.PieceAt(3, 3).Player);
		Assert.NotEqual(computer, Play.Player(1).Pieces().Select(p => p.position));
	}

	[Theory]
	[InlineData(PieceScript.TYPE_ROCK, "s_1_2_broken", "pieceWinSound")]
	[InlineData(PieceScript.TYPE_PAPER, "p_1_1_broken", "pieceLoseSound")]
	[InlineData(PieceScript.TYPE_SCISSORS, null, null)]
	public void AChallengeShowsThePopupThenRemovesTheLoser(int attacker, string broken, string sound)
	{
		var play = new Play();
		// The player's piece of the tested type stands at (3,4), below the computer's piece at
		// (3,5), whose type is shown as Scissors. The other pieces give each side something left
		// after the challenge.
		Play.SavedGame("expert", 3, (attacker, attacker, 0, 3, 4), (0, 0, 0, 0, 2), (1, 1, 0, 1, 2), (2, 2, 0, 2, 2),
			(1, -1, 1, 3, 5), (0, -1, 1, 6, 6), (1, -1, 1, 5, 6), (2, -1, 1, 4, 7));
		play.Continue("Expert");
		play.Do(Play.Click(3, 4));
		// A marked cell that holds an enemy piece shows in red.
		Assert.Equal((Color32)Color.red, Play.Cell(3, 5).selectColor);
		var seen = play.Do(Play.Click(3, 5) + "\nwait 2");

		Assert.Contains("text moveText: Your Move", seen);
		Assert.Contains("text textLeft: " + PieceScript.GetTypeName(attacker), seen);
		Assert.Contains("text textRight: Scissors", seen);
		if (broken != null)
		{
			Assert.Contains("popups/challenge/" + broken, seen);
			Assert.Contains("plays " + sound, seen);
		}
		Assert.True(play.Until(() => !Play.Shown("challengePopup")));
		var winner = Play.PieceAt(3, 5);
		// Rock wins and moves into (3,5), leaving 4 player pieces; Paper loses, so (3,5) stays the
		// computer's and 3 pieces remain; Scissors ties, both pieces stay and the player keeps 4.
		Assert.Equal(attacker == PieceScript.TYPE_ROCK ? 0 : 1, winner.Player);
		Assert.Equal(attacker == PieceScript.TYPE_SCISSORS ? attacker : (int?)null, Play.PieceAt(3, 4)?.Type);
		Assert.Equal(attacker == PieceScript.TYPE_PAPER ? 3 : 4, Play.Player(0).PiecesCount());
		Assert.True(play.PlayersTurn());
	}

	/// <summary>
	/// Positions are floats, so they are cast to the integer cell indices that Play.Click takes.
	/// </summary>
	static string Click(PieceScript piece) => Play.Click((int)piece.position.x, (int)piece.position.y);

	/// <summary>Plays the player's side to the end: an attack that wins where there is one, else the step nearest to an enemy that the piece beats.</summary>
	static void PlayToTheEnd(Play play)
	{
		// The board cells are collected once from objects tagged "Cell", and Distance is the
		// Manhattan distance between two positions.
		var cells = GameObject.FindGameObjectsWithTag("Cell").Select(g => g.GetComponent<CellScript>().position).ToHashSet();
		float Distance(Vector2 a, Vector2 b) => Mathf.Abs(a.x - b.x) + Mathf.Abs(a.y - b.y);
		// The 400-move cap stops the loop if the game never ends; the assert after the loop then
		// fails.
		for (int move = 0; move < 400 && !play.Ended; move++)
		{
			// A candidate is any cell one step away in x, y or both that is empty or holds a
			// computer piece this piece beats; the game itself decides whether the move is legal.
			// Candidates are ranked by distance to the nearest enemy they beat, and with no such
			// enemy by 20 minus the row, so a step to row 6 (14) comes before row 5 (15). Ties are
			// broken at random, and First throws if there is no candidate.
			var (piece, cell) = Play.Player(0).Pieces()
				.SelectMany(p => cells.Where(c => c != p.position && Mathf.Abs(c.x - p.position.x) <= 1 && Mathf.Abs(c.y - p.position.y) <= 1).Select(c => (p, c)))
				.Where(m => Play.PieceAt((int)m.c.x, (int)m.c.y) is var target && (target == null || target.Player == 1 && m.p.Wins(target.Type)))
				.OrderBy(m => Play.Player(1).Pieces().Where(e => m.p.Wins(e.Type)).Select(e => Distance(e.position, m.c)).DefaultIfEmpty(20 - m.c.y).Min())
				.ThenBy(m => UnityEngine.Random.Range(0, 100)).First();
			play.Do(Click(piece) + "\n" + Play.Click((int)cell.x, (int)cell.y));
			Assert.True(play.PlayersTurn(), "the computer answers move " + move);
		}
		Assert.True(play.Ended);
		Assert.True(Play.Shown("gameEndedMenu"));
	}

	[Theory]
	[InlineData("Easy")]
	[InlineData("Expert")]
	[InlineData("Master")]
	public void TheComputerAnswersEveryMoveToTheEndOfAGame(string level)
	{
		var play = Game(level);
		play.Do("messageBox.OkClick\nBoard.PlacePiecesRandomly");
		PlayToTheEnd(play);
	}

	/// <summary>Pieces as "type,savedType,player,x,y" joined by ';'.</summary>
	static (int, int, int, int, int)[] Pieces(string pieces) =>
		pieces.Split(';').Select(p => p.Split(',').Select(int.Parse).ToArray()).Select(v => (v[0], v[1], v[2], v[3], v[4])).ToArray();

	/// <summary>
	/// The four boards end in two wins, one loss and one draw after a single move. Each case names
	/// the move, the background and sound expected, and the pieces the player has left.
	/// </summary>
	[Theory]
	[InlineData("0,0,0,3,4;1,1,0,0,2;2,2,0,1,2;1,-1,1,3,5", "3 4 3 5", "gameWonBackground", "popupWinSound", "3")]
	[InlineData("2,2,0,2,8;1,1,0,3,8;0,0,0,4,7;0,-1,1,0,4;1,-1,1,1,4;2,-1,1,6,4", "4 7 4 8", "gameWonBackground", "popupWinSound", "3")]
	[InlineData("0,0,0,3,3;2,-1,1,3,5;0,-1,1,2,8;1,-1,1,4,8", "3 3 3 4", "gameLostBackground", "popupLoseSound", "0")]
	[InlineData("0,0,0,3,3;1,1,0,0,2;1,-1,1,3,6;2,-1,1,6,4", "0 2 0 3", "gameDrawBackground", "popupWinSound", "2")]
	public void TheGameEndsWonLostOrDrawnAndCountsIt(string pieces, string move, string background, string sound, string piecesLeft)
	{
		var play = new Play();
		Play.SavedGame("master", 6, Pieces(pieces));
		play.Continue("Master");
		var m = move.Split(' ').Select(int.Parse).ToArray();
		var seen = play.Do(Play.Click(m[0], m[1]) + "\n" + Play.Click(m[2], m[3]));
		Assert.True(play.Until(() => play.Ended && Play.Shown("gameEndedMenu")));
		// The seeded 6 plus the one move made give the stepsMade of 7. The long wait lets the end
		// screen finish, and no "error:" line may appear after the end menu shows.
		seen += play.Do("wait 12");

		Assert.DoesNotContain("error:", seen.Substring(seen.IndexOf("show gameEndedMenu")));
		Assert.True(Play.Shown(background));
		Assert.Contains("plays " + sound, seen);
		Assert.Contains("text stepsMade: 7", seen);
		Assert.Contains("text piecesLeft: " + piecesLeft, seen);
		var stats = GameDataScript.Instance().GetStatistics();
		// Only the local figure matching the result goes up to 1, the multiplayer figures stay 0,
		// and the finished master save is removed.
		Assert.Equal(new[] { background == "gameWonBackground" ? 1 : 0, background == "gameLostBackground" ? 1 : 0, background == "gameDrawBackground" ? 1 : 0, 0, 0, 0 },
			new[] { stats.wonLocalGames, stats.lostLocalGames, stats.drawLocalGames, stats.wonMultiplayerGames, stats.lostMultiplayerGames, stats.drawMultiplayerGames });
		Assert.False(GameDataScript.Instance().HasSavedGame("master"));
	}

	[Theory]
	[InlineData("1,1,1,3,5", false)]
	[InlineData("1,-1,1,3,5", true)]
	public void TheMasterRetreatsARevealedPieceButAdvancesAnUnrevealedOneIntoAChallenge(string computer, bool challenge)
	{
		var play = new Play();
		// The computer's piece at (3,5) is either revealed (savedType 1) or not (-1), and the
		// player's move (0,2) to (0,3) does not touch it.
		Play.SavedGame("master", 0, Pieces("0,0,0,3,4;1,1,0,0,2;2,2,0,1,2;" + computer + ";2,-1,1,6,6"));
		play.Continue("Master");
		var mover = Play.Player(1).Pieces()[0];
		var start = mover.position;
		play.Do(Play.Click(0, 2) + "\n" + Play.Click(0, 3));
		// Waits until the mover has either stepped away or been flipped. A revealed piece must
		// step back to row 6 without flipping, and an unrevealed one must be flipped by a
		// challenge.
		Assert.True(play.Until(() => mover.position != start || mover._isFliped));
		Assert.Equal(challenge, mover._isFliped);
		Assert.True(challenge || mover.position.y == 6);
	}

	[Fact]
	public void PauseMenuOpensReturnsRestartsAndQuitsAndTheGamesSoundToggles()
	{
		var play = Game();
		play.Do("messageBox.OkClick\nBoard.PlacePiecesRandomly\nkey Escape");
		Assert.True(Play.Shown("pauseMenu"));
		Assert.False(Play.Shown("inGameGUI"));
		play.Do("key Escape");
		Assert.False(Play.Shown("pauseMenu"));
		Assert.True(Play.Shown("inGameGUI"));
		play.Do("InGameUI.GoToPauseMenu\nInGameUI.GoBackToGame");
		Assert.False(Play.Shown("pauseMenu"));

		// While the computer is answering, INTERACTION_IS_FORBIDDEN is set and Escape must not
		// open the pause menu.
		play.Do(Play.Click(3, 2) + "\n" + Play.Click(3, 3));
		Assert.True(play.Until(() => Config.INTERACTION_IS_FORBIDDEN));
		play.Do("key Escape");
		Assert.False(Play.Shown("pauseMenu"));
		play.PlayersTurn();

		// Sound off stops the music, swaps the button sprite, silences the select sound and stores
		// 0 under "sound_enabled"; the second toggle brings the music and the sound back.
		var seen = play.Do("Board.ToggleSound\n" + Play.Click(3, 3));
		Assert.Contains("sound GameAudio stops", seen);
		Assert.Contains("sprite toggleSoundButton: Sprites/SD/b_sound_off", seen);
		Assert.DoesNotContain("plays selectPieceSound", seen);
		Assert.Equal(0, PlayerPrefs.GetInt("sound_enabled"));
		seen = play.Do("Board.ToggleSound\n" + Play.Click(3, 3));
		Assert.Contains("sound GameAudio plays gameMusic", seen);
		Assert.Contains("plays selectPieceSound", seen);

		// A new game from the pause menu clears the player's side and shows the start message
		// again, and quitting without saving sets Engine.quit and leaves no easy save.
		play.Do("InGameUI.GoToPauseMenu\nInGameUI.StartNewGame\nwait 0.1");
		Assert.Equal(0, Play.Player(0).PiecesCount());
		Assert.Equal(15, Play.Player(1).PiecesCount());
		Assert.True(Play.Shown("messageBox"));
		play.Do("messageBox.OkClick\nBoard.PlacePiecesRandomly\nInGameUI.GoToPauseMenu\nInGameUI.QuitWithoutSavingGame");
		Assert.True(Engine.quit);
		Assert.False(GameDataScript.Instance().HasSavedGame("easy"));
	}

	[Theory]
	[InlineData("OnRedBlueColorScheme", 0, 0, 1, 1, 0, 0)]
	[InlineData("OnBlackWhiteColorScheme", 0, 0, 0, 1, 1, 1)]
	[InlineData("OnGoldSilverColorScheme", 0.5f, 0.5f, 0.5f, 1, 0.92156863f, 0.015686275f)]
	[InlineData("OnWoodColorScheme", 1, 1, 1, 1, 1, 1)]
	public void TheWinFieldSignsTakeTheSchemesColoursAndTheUIHandlerWakesHiddenObjects(string scheme, float r1, float g1, float b1, float r2, float g2, float b2)
	{
		var play = new Play().Start();
		// The scheme is chosen before the game starts, so the colours it sets on the win-field
		// signs are what the game applies.
		play.Do("MainMenu." + scheme + " true");
		var seen = play.Do("MainMenu.StartEasyGame\nwait 0.5");
		var one = GameObject.Find("playerOneSign1").GetComponent<Renderer>().material.color;
		var two = GameObject.Find("playerTwoSign3").GetComponent<Renderer>().material.color;
		Assert.Equal((r1, g1, b1), (one.r, one.g, one.b));
		Assert.Equal((r2, g2, b2), (two.r, two.g, two.b));

		// The pause menu and the challenge popup must each be shown and then hidden while the game
		// starts, and none of the three menus may stay visible.
		Assert.True(seen.IndexOf("show pauseMenu") < seen.IndexOf("hide pauseMenu"));
		Assert.True(seen.IndexOf("show challengePopup") < seen.IndexOf("hide challengePopup"));
		Assert.False(Play.Shown("pauseMenu") || Play.Shown("challengePopup") || Play.Shown("gameEndedMenu"));
	}

	[Fact]
	public void DeviceKeysSetTheResolutionAndWriteScreenshots()
	{
		var play = Game();
		// Alpha1 sets 1920x1080 and writes one screenshot; with LeftShift first, Alpha2 gives the
		// portrait 1440x2560.
		play.Do("key Alpha1");
		Assert.Equal((1920, 1080), (Screen.width, Screen.height));
		Assert.Single(System.IO.Directory.GetFiles(Application.dataPath, "*.png"));
		play.Do("key LeftShift\nkey Alpha2");
		Assert.Equal((1440, 2560), (Screen.width, Screen.height));
		// Alpha0 writes 16 screenshots into a single Screenshots folder, one of them named for a
		// portrait resolution.
		play.Do("key Alpha0\nwait 1");
		var folder = Assert.Single(System.IO.Directory.GetDirectories(Application.dataPath, "Screenshots*"));
		Assert.Equal(16, System.IO.Directory.GetFiles(folder, "*.png").Length);
		Assert.Contains(System.IO.Directory.GetFiles(folder), f => f.Contains("NEXUS_7_RESOLUTION_portrait"));
	}

	[Theory]
	[InlineData("Easy", false)]
	[InlineData("Expert", false)]
	[InlineData("Master", true)]
	public void OnlyTheMasterAlwaysMakesTheSameChoice(string level, bool always)
	{
		// Twenty runs each seed UnityEngine.Random with the run number, so the runs differ only by
		// their random stream. Each run records the computer positions that are new after one
		// move.
		var choices = Enumerable.Range(0, 20).Select(run =>
		{
			var play = new Play();
			UnityEngine.Random.InitState(run);
			Play.SavedGame(level.ToLower(), 0, Pieces("0,0,0,3,4;1,1,0,0,2;2,2,0,1,2;0,-1,1,2,6;1,-1,1,4,7;2,-1,1,6,6"));
			play.Continue(level);
			var before = Play.Player(1).Pieces().Select(p => p.position).ToList();
			play.Do(Play.Click(0, 2) + "\n" + Play.Click(0, 3));
			Assert.True(play.PlayersTurn());
			return string.Join(";", Play.Player(1).Pieces().Select(p => p.position).Except(before));
		}).ToList();
		// The Master must move to (2,5) in every run, while the other levels must choose something
		// else in at least one run.
		Assert.Equal(always, choices.All(c => c == "(2, 5)"));
	}
}
