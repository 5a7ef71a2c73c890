// The six figures of the statistics page, as GameDataScript.GetStatistics reads them.
public class StatisticsData {
	public int wonLocalGames;
	public int lostLocalGames;
	public int drawLocalGames;
	public int wonMultiplayerGames;
	public int lostMultiplayerGames;
	public int drawMultiplayerGames;
}
