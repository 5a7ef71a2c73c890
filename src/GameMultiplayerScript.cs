/*
 * Drives the two-player session over Photon RPCs, with hooks for a Bluetooth mode whose send
 * branches are empty here. Start announces the local player. The master client then waits while
 * the other client triggers StartPlacingItems on both sides. Each side's ProcessPlayerReadyEvent
 * sends its piece layout as JSON, and CheckForStartingGame on the master sends StartGame once both
 * sides are ready. Moves then pass through SendMovementData and GetOpponentsMoveData. Outgoing
 * requests are remembered and resent every eight seconds until the receiving handler answers with
 * RequestResponce, and the shared full-screen message locks the board while a player waits for the
 * opponent.
 */
using UnityEngine;
using System.Collections;

public class GameMultiplayerScript : Photon.MonoBehaviour {

	private const string WAITING_OPPONENT_TO_CONNECT_TEXT = "Waiting for opponent to connect...";
	private const string WAITING_OPPONENT_TO_FINISH = "Waiting for opponent to finish...";

	/// <summary>
	/// Seconds between resends of an unacknowledged request, measured by Update.
	/// </summary>
	private const float REQUEST_RESEND_TIME = 8f;

	private float requestSendingTimer;
	/// <summary>
	/// Starts true so nothing is resent before the first request; SaveLastRequesData clears it and
	/// the RequestResponce RPC sets it again.
	/// </summary>
	private bool requestResponceReceived = true;

	/// <summary>
	/// Only one pending request is tracked: each SaveLastRequesData call replaces the method name
	/// and JSON payload that ResendLastData replays.
	/// </summary>
	private string lastMethodName;
	private string lastMethodData;

	private GameObject fullScreenMessage;

	void Start() {
		// Requires an object tagged FullScreenMessage in the scene; indexing [0] throws if none
		// exists. The message starts hidden.
		fullScreenMessage = GameObject.FindGameObjectsWithTag("FullScreenMessage") [0];
		fullScreenMessage.SetActive(false);

		if(!Config.BLUETOOTH_GAME){
			// Sent to all, including this client, so OnPlayerConnected runs on both sides each
			// time a player enters.
			photonView.RPC("OnPlayerConnected", PhotonTargets.All);
		}else {
			StartPlacingItems();
		}
	}

	// Update is called once per frame
	void Update () {
		requestSendingTimer += Time.deltaTime;

		// The timer wraps every REQUEST_RESEND_TIME seconds whether or not a request is pending.
		// SaveLastRequesData zeroes it, so the first resend comes a full interval after sending: a
		// send at 3.0 s is first resent at 11.0 s if no reply has come.
		if(requestSendingTimer >= REQUEST_RESEND_TIME) {
			requestSendingTimer = 0;

			if(!requestResponceReceived) {
				ResendLastData();
			}
		}
	}


	void ResendLastData() {
		Debug.LogError("REQUEST RESENDED???????");

		if(Config.BLUETOOTH_GAME){

		}else{
			// Replays the stored RPC name and payload to the other client only.
			photonView.RPC(lastMethodName, PhotonTargets.Others, lastMethodData);
		}

	}

	void SaveLastRequesData(string method, string data) {
		requestSendingTimer = 0;
		requestResponceReceived = false;
	
		lastMethodName = method;
		lastMethodData = data;
	}

	void SendDataRecievedMessage() {
		Debug.LogError("DATA RECEIVED |||||||1");
		if (Config.BLUETOOTH_GAME){

		}else{
			// Tells the sender its request arrived, which stops that sender's resend loop.
			photonView.RPC("RequestResponce", PhotonTargets.Others, string.Empty);
		}
	}


	[RPC]
	public void RequestResponce(string param = null){
		Debug.LogError("REQUEST RESPONCE RECEIVED!!!!!");
		requestResponceReceived = true;
	}

	public void OnPlayerLeftRoom(){
		if(!Config.BLUETOOTH_GAME){
			photonView.RPC("OnPlayerLeftRoomRecieve", PhotonTargets.Others);
		}else{

		}
	}

	[RPC]
	public void OnPlayerLeftRoomRecieve() {
		PhotonNetwork.LoadLevel(MultiplayerMenuScript.SceneNameGame);
	}

	[RPC]
	public void OnPlayerConnected(){
		// The master shows the wait dialog, and the non-master starts placement on both clients,
		// whose StartPlacingItems hides that dialog.
		if(PhotonNetwork.isMasterClient){
			//Show waiting for second player message
			ShowWaitingOpponentDialog();
		}else{
			photonView.RPC("StartPlacingItems", PhotonTargets.All);
		}
	}

	[RPC]
	public void StartPlacingItems() {
		HideWaitingOpponentDialog();

		if(Config.WAITING_OPPONENT_DIALOG_IS_VISIBLE){
			Config.WAITING_OPPONENT_DIALOG_IS_VISIBLE = false;
		}

		//code to start game
		BoardScript board_script = GameObject.FindGameObjectsWithTag("Board")[0].GetComponent<BoardScript>();
		// Requires an object tagged Board; its BoardScript begins the placement phase.
		board_script.InitPlacingPieces();
	}


	public void LoadMainMenu(string param = null) {
		PreloaderScript.SCENE_TO_LOAD = "MainMenu";
		Application.LoadLevel("Preloader");
	}

	[RPC]
	public void OpponentIsReady(string data){
		// Expects a JSON array whose first 15 elements are objects describing the opponent's
		// pieces; extra elements are ignored. Malformed data returns before the acknowledgement,
		// so the sender keeps resending.
		ArrayList decoded_data = MiniJSON.jsonDecode(data) as ArrayList;
		if(decoded_data == null || decoded_data.Count < 15) {
			Debug.LogError("OpponentIsReady received malformed data");
			return;
		}

		Hashtable[] pieces_data = new Hashtable[15];

		for(int i = 0; i < 15; i++) {
			Hashtable piece = decoded_data[i] as Hashtable;
			if(piece == null) {
				Debug.LogError("OpponentIsReady received malformed data");
				return;
			}
			pieces_data[i] = piece;
		}

		SendDataRecievedMessage();

		Debug.Log("OpponentIsReady data = " + data);
		// The flag is set before CheckForStartingGame so that whichever readiness arrives last,
		// local or remote, triggers the start.
		Config.OPPONENT_IS_READY = true;

		BoardScript board_script = GameObject.FindGameObjectsWithTag("Board")[0].GetComponent<BoardScript>();

		board_script.CreateOpponentsPieces(pieces_data);

		CheckForStartingGame();

	}

	[RPC]
	public void StartGame(string param = null) {
		SendDataRecievedMessage();

		Config.GAME_STARTED = true;

		// Over Photon the master client moves first; in Bluetooth mode the config flag decides.
		bool is_first = Config.BLUETOOTH_GAME? Config.IS_FIRST_BLUETOOTH_PLAYER: PhotonNetwork.isMasterClient;

		Debug.Log("GameMulitplayerScript StartGame is_first = " + is_first);
		if(is_first) {
			HideWaitingOpponentDialog();
			Debug.Log("start game logic with first move");
		}else{
			// The second player stays locked until the first player's move arrives in
			// GetOpponentsMoveData, which hides the message.
			fullScreenMessage.SetActive(true);
			SetMessageText(WAITING_OPPONENT_TO_FINISH);
			Debug.Log("start game with waiting for opponent move");
		}

		// Cleared once the game begins, so both readiness flags must be set again before
		// CheckForStartingGame can pass its first test.
		Config.OPPONENT_IS_READY = false;

	}
	/// <summary>
	/// Parameterless overload matching the StartGame RPC sent with no arguments from
	/// CheckForStartingGame; its body matches the string overload.
	/// </summary>
	[RPC]
	public void StartGame() {
		SendDataRecievedMessage();
		
		Config.GAME_STARTED = true;
		
		bool is_first = Config.BLUETOOTH_GAME? Config.IS_FIRST_BLUETOOTH_PLAYER: PhotonNetwork.isMasterClient;
		
		Debug.Log("GameMulitplayerScript StartGame is_first = " + is_first);
		if(is_first) {
			HideWaitingOpponentDialog();
			Debug.Log("start game logic with first move");
		}else{
			fullScreenMessage.SetActive(true);
			SetMessageText(WAITING_OPPONENT_TO_FINISH);
			Debug.Log("start game with waiting for opponent move");
		}
		
		Config.OPPONENT_IS_READY = false;
		
	}


	[RPC]
	public void GetOpponentsMoveData(string dat) {
		Hashtable p_data = MiniJSON.jsonDecode(dat) as Hashtable;
		// Rejects payloads that lack any position key or whose wasHitten is not a bool. Rejected
		// data is not acknowledged, so the sender resends it.
		if(p_data == null
			|| !p_data.ContainsKey("newPosX") || !p_data.ContainsKey("newPosY")
			|| !p_data.ContainsKey("oldPosX") || !p_data.ContainsKey("oldPosY")
			|| !(p_data["wasHitten"] is bool)) {
			Debug.LogError("GetOpponentsMoveData received malformed data");
			return;
		}

		SendDataRecievedMessage();
		// The cast requires each stored value to be a boxed int; a boxed value of any other type
		// throws InvalidCastException.
		float n_x = (int) p_data["newPosX"];
		float n_y = (int) p_data["newPosY"];
		Vector2 n_pos = new Vector2(n_x, n_y);

		float o_x = (int) p_data["oldPosX"];
		float o_y = (int) p_data["oldPosY"];
		Vector2 o_pos = new Vector2(o_x, o_y);

		bool is_hitten = (bool) p_data["wasHitten"];
		
		BoardScript board_script = GameObject.FindGameObjectsWithTag("Board")[0].GetComponent<BoardScript>();

		// A plain move and a hit go to different board methods, with the same old and new cells.
		if(!is_hitten){
			board_script.MakeOpponentsMove(o_pos, n_pos);
		}else{
			board_script.PlayOpponentsHit(o_pos, n_pos);
		}


		// Unlocks the local player after the opponent's move has been applied.
		fullScreenMessage.SetActive(false);
	}


	public void SendMovementData(Vector2 oldPos, Vector2 newPos, bool wasHitten) {
		// Encodes the move as a JSON object with the keys that GetOpponentsMoveData checks, then
		// sends it and records it for resending.
		Hashtable t = new Hashtable();
		t.Add("oldPosX", oldPos.x);
		t.Add("oldPosY", oldPos.y);
		t.Add("newPosX", newPos.x);
		t.Add("newPosY", newPos.y);
		t.Add("wasHitten", wasHitten);

		string s = MiniJSON.jsonEncode(t);

		if(Config.BLUETOOTH_GAME){

		}else{
			photonView.RPC("GetOpponentsMoveData", PhotonTargets.Others, s);
		}

		SaveLastRequesData("GetOpponentsMoveData", s);

		// A plain move locks the local board until the opponent's reply move arrives; after a hit
		// no lock is shown here.
		if(!wasHitten){
			ShowMultiplayerLockMessage();
		}
	}

	public void ShowMultiplayerLockMessage() {
		fullScreenMessage.SetActive(true);
		SetMessageText(WAITING_OPPONENT_TO_FINISH);
	}

	public void ProcessPlayerReadyEvent() {
		// Marks the local player ready, locks the screen, sends the board's piece data as JSON to
		// OpponentIsReady on the other client, records it for resending, then checks whether the
		// game can start.
		Debug.Log("ProcessPlayerReadyEvent");
		fullScreenMessage.SetActive(true);
		SetMessageText(WAITING_OPPONENT_TO_FINISH);

		Config.LOCAL_PLAYER_READY = true;

		BoardScript board_script = GameObject.FindGameObjectsWithTag("Board")[0].GetComponent<BoardScript>();

		string data = MiniJSON.jsonEncode(board_script.CollectPiecesData());


		if(Config.BLUETOOTH_GAME){

		}else{
			photonView.RPC("OpponentIsReady", PhotonTargets.Others, data);
		}

		SaveLastRequesData("OpponentIsReady", data);

		CheckForStartingGame();
	}

	void CheckForStartingGame() {
		Debug.Log("CheckForStartingGame Config.LOCAL_PLAYER_READY = " + Config.LOCAL_PLAYER_READY + " Config.OPPONENT_IS_READY = " + Config.OPPONENT_IS_READY +  " Config.GAME_STARTED = " + Config.GAME_STARTED + " ((Config.BLUETOOTH_GAME || PhotonNetwork.isMasterClient)) = " + (Config.BLUETOOTH_GAME || PhotonNetwork.isMasterClient));

		// Only the master client, or either side in Bluetooth mode, may send StartGame, and
		// GAME_STARTED, set by the StartGame handler, stops a second send. Example: the master is
		// ready first, then the opponent's data arrives; OpponentIsReady calls this and both flags
		// are now true.
		if(Config.LOCAL_PLAYER_READY && Config.OPPONENT_IS_READY && (Config.BLUETOOTH_GAME || PhotonNetwork.isMasterClient)) {
			if(!Config.GAME_STARTED) {
				if(Config.BLUETOOTH_GAME){

				}else{
					// Sent to all so the master also runs StartGame and sets GAME_STARTED locally.
					photonView.RPC("StartGame", PhotonTargets.All);
				}
				SaveLastRequesData("StartGame", string.Empty);
			}
		}
	}


	private void ShowWaitingOpponentDialog() {
		Config.WAITING_OPPONENT_DIALOG_IS_VISIBLE = true;

		// Falls back to a fresh lookup when the field is still unassigned.
		if(fullScreenMessage == null){
			fullScreenMessage = GameObject.FindGameObjectsWithTag ("FullScreenMessage") [0];
		}

		fullScreenMessage.SetActive(true);
		SetMessageText(WAITING_OPPONENT_TO_CONNECT_TEXT);
	}

	private void HideWaitingOpponentDialog() {
		Config.WAITING_OPPONENT_DIALOG_IS_VISIBLE = false;
		fullScreenMessage.SetActive(false);
	}

	private void SetMessageText(string messageText) {
		// Requires a ScreenLockDialogScript component on the full-screen message object.
		ScreenLockDialogScript screen_lock_script = fullScreenMessage.GetComponent<ScreenLockDialogScript>();
		screen_lock_script.SetMessageText(messageText);
	}


	public bool LockMessageIsActive() {
		return fullScreenMessage.GetActive();
	}
}
