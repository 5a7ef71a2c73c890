using System.Linq;
using UnityEngine;
using Xunit;

public class MultiplayerTests
{
	/// <summary>The game scene of the second player of a match, the match object handed in as the master's instance would.</summary>
	static Play SecondPlayer()
	{
		var play = new Play().Start();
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
		play.Do(Play.Click(3, 6) + "\nalterPiecePopup.UndoClick\nwait 0.1");
		Assert.Equal(0, Play.Player(1).PiecesCount());
		Assert.Equal(0, Play.Player(0).GetPiecesCountByType(PieceScript.TYPE_ROCK));
	}
}
