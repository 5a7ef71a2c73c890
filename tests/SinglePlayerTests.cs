using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class SinglePlayerTests
{
	static Play Game(string level = "Easy")
	{
		var play = new Play().Start();
		play.Do("MainMenu.Start" + level + "Game\nwait 0.5");
		return play;
	}

	static SelectPiecePopupSctipt Popup => Play.Board<SelectPiecePopupSctipt>("selectPiecePopupSctipt");

	static string Sprite(PieceScript piece) => piece.GetSign().GetComponent<SpriteRenderer>().sprite.name;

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
		play.Do(Play.Click(0, 2));
		Assert.False(Play.Shown("selectPiecePopup"));
		play.Do("messageBox.OkClick");
		Assert.False(Play.Shown("messageBox"));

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

		play.Do(Play.Click(5, 2) + "\nselectPiecePopup.RockClick");
		Assert.Null(Play.PieceAt(5, 2));
		play.Do("selectPiecePopup.ScissorsClick");
		Assert.Equal(PieceScript.TYPE_SCISSORS, Play.PieceAt(5, 2).Type);
		Assert.Equal("4", Popup.scissorsLeft.text);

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
		Assert.Equal(new[] { 5, 5, 5 }, new[] { 0, 1, 2 }.Select(t => pieces.Count(p => p.SavedType == t)));
		Assert.Contains(pieces, p => p.SavedType != p.Type);
	}

	[Fact]
	public void APieceMovesToAHighlightedCellOnlyAndTheComputerAnswers()
	{
		var play = Game();
		play.Do("messageBox.OkClick\nBoard.PlacePiecesRandomly\n" + Play.Click(3, 2));
		Assert.True(Play.Cell(3, 3).isSelected && Play.Cell(2, 3).isSelected && Play.Cell(4, 3).isSelected);
		Assert.Equal((Color32)Color.yellow, Play.Cell(3, 3).selectColor);
		Assert.False(Play.Cell(2, 2).isSelected || Play.Cell(3, 1).isSelected);
		var computer = Play.Player(1).Pieces().Select(p => p.position).ToList();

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
		Play.SavedGame("expert", 3, (attacker, attacker, 0, 3, 4), (0, 0, 0, 0, 2), (1, 1, 0, 1, 2), (2, 2, 0, 2, 2),
			(1, -1, 1, 3, 5), (0, -1, 1, 6, 6), (1, -1, 1, 5, 6), (2, -1, 1, 4, 7));
		play.Continue("Expert");
		play.Do(Play.Click(3, 4));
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
		Assert.Equal(attacker == PieceScript.TYPE_ROCK ? 0 : 1, winner.Player);
		Assert.Equal(attacker == PieceScript.TYPE_SCISSORS ? attacker : (int?)null, Play.PieceAt(3, 4)?.Type);
		Assert.Equal(attacker == PieceScript.TYPE_PAPER ? 3 : 4, Play.Player(0).PiecesCount());
		Assert.True(play.PlayersTurn());
	}
}
