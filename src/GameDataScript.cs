/*
 * Keeps the statistics and the saved single-player games in PlayerPrefs, so that they survive a
 * restart of the program: one saved game for each difficulty, under the keys that
 * MainMenuController passes to HasSavedGame (easy, expert and master for AI_DIFFICULTY 0, 1, 2).
 */
using System.Collections;
using UnityEngine;

public class GameDataScript {
	private const string SAVED_GAME_KEY = "saved_game_";
	private static readonly string[] DIFFICULTY_KEYS = { "easy", "expert", "master" };

	private static GameDataScript instance;

	public static GameDataScript Instance() {
		if(instance == null) {
			instance = new GameDataScript();
		}
		return instance;
	}

	public StatisticsData GetStatistics() {
		StatisticsData data = new StatisticsData();
		data.wonLocalGames = PlayerPrefs.GetInt("won_local_games");
		data.lostLocalGames = PlayerPrefs.GetInt("lost_local_games");
		data.drawLocalGames = PlayerPrefs.GetInt("draw_local_games");
		data.wonMultiplayerGames = PlayerPrefs.GetInt("won_multiplayer_games");
		data.lostMultiplayerGames = PlayerPrefs.GetInt("lost_multiplayer_games");
		data.drawMultiplayerGames = PlayerPrefs.GetInt("draw_multiplayer_games");
		return data;
	}

	// A figure of -1 stays as it is.
	public void UpdateStatistics(int lostLocal, int wonLocal, int drawLocal, int lostMultiplayer, int wonMultiplayer, int drawMultiplayer) {
		SetFigure("lost_local_games", lostLocal);
		SetFigure("won_local_games", wonLocal);
		SetFigure("draw_local_games", drawLocal);
		SetFigure("lost_multiplayer_games", lostMultiplayer);
		SetFigure("won_multiplayer_games", wonMultiplayer);
		SetFigure("draw_multiplayer_games", drawMultiplayer);
		PlayerPrefs.Save();
	}

	private void SetFigure(string key, int value) {
		if(value != -1) {
			PlayerPrefs.SetInt(key, value);
		}
	}

	public bool HasSavedGame(string key) {
		return PlayerPrefs.HasKey(SAVED_GAME_KEY + key);
	}

	public void SaveGame() {
		FieldData fieldData = BoardScript.instance.CollectDataForSaving();

		ArrayList icons = new ArrayList();
		foreach(IconsData icon in fieldData.icons) {
			Hashtable item = new Hashtable();
			item.Add("type", icon.type);
			item.Add("possibleType", icon.possibleType);
			item.Add("player", icon.player);
			item.Add("x", (int)icon.position.x);
			item.Add("y", (int)icon.position.y);
			icons.Add(item);
		}

		Hashtable game = new Hashtable();
		game.Add("movesMade", fieldData.movesMade);
		game.Add("icons", icons);

		PlayerPrefs.SetString(CurrentSavedGameKey(), MiniJSON.jsonEncode(game));
		PlayerPrefs.Save();
	}

	public FieldData GetSavedGameData() {
		Hashtable game = MiniJSON.jsonDecode(PlayerPrefs.GetString(CurrentSavedGameKey())) as Hashtable;

		FieldData fieldData = new FieldData((int)game["movesMade"]);
		foreach(Hashtable item in (ArrayList)game["icons"]) {
			fieldData.AddItem(new IconsData((int)item["type"], (int)item["possibleType"], (int)item["player"], new Vector3((int)item["x"], (int)item["y"])));
		}
		return fieldData;
	}

	public void RemoveSavedGame() {
		PlayerPrefs.DeleteKey(CurrentSavedGameKey());
		PlayerPrefs.Save();
	}

	private string CurrentSavedGameKey() {
		return SAVED_GAME_KEY + DIFFICULTY_KEYS[Config.AI_DIFFICULTY];
	}
}
