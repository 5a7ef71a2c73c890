/*
 * The script of the internet multiplayer menu. Its join button connects and joins a random room, or
 * creates one when none is open; once the second player is in, the master client loads the game
 * scene for both.
 */
using UnityEngine;

public class MultiplayerMenuScript : MonoBehaviour {
	public const string SceneNameGame = "Main";

	public void JoinGame() {
		PhotonNetwork.automaticallySyncScene = true;
		PhotonNetwork.ConnectUsingSettings("1.0");
	}

	void OnConnectedToMaster() {
		PhotonNetwork.JoinRandomRoom();
	}

	void OnPhotonRandomJoinFailed() {
		PhotonNetwork.CreateRoom(null);
	}

	void OnPhotonPlayerConnected() {
		if(PhotonNetwork.isMasterClient) {
			PhotonNetwork.LoadLevel(SceneNameGame);
		}
	}
}
