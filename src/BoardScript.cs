/*
 * Runs a two-player rock-scissors-paper board game on 51 cells cut from a 7x9 array. It builds the
 * cells, places each side's fifteen pieces, turns clicks into selections, moves and challenges,
 * and decides win, loss or draw. Play moves through gameState: placing, then player-move, where a
 * click on a highlighted empty cell calls MovePieceToCell and a click on an adjacent enemy flips
 * it and starts the TimedChallenge coroutine. Moves are asynchronous: MovePieceToCell hands
 * _onMoveAnimationEnd to the piece, and that callback later advances the turn and calls
 * CheckForWin. Single-player turns of PLAYER_2 go to AIMove; multiplayer moves travel through
 * GameMultiplayerScript and arrive via PlayOpponentsHit and MakeOpponentsMove.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.UI;

public class BoardScript : Photon.MonoBehaviour {
	/// <summary>
	/// No-argument callback that a piece invokes when its move or flip animation finishes; the
	/// board chains turn logic through it (NextMove, NextMoveTimeout, ContinueChallengeAfterFlip,
	/// ContinueAIAttackPiece).
	/// </summary>
	public delegate void OnMoveAnimationEnd ();

	// // Game field size.
	private const int 	GRID_WIDTH = 7;
	/// <summary>
	/// Cells and Pieces are [GRID_WIDTH][GRID_HEIGHT] arrays indexed [x][y]; only 51 of the 63
	/// slots hold a cell, because Start trims the corners (rows 0 and 8 keep x 2..4, rows 1 and 7
	/// keep x 1..5, rows 2..6 keep all 7).
	/// </summary>
	private const int 	GRID_HEIGHT = 9;
	private const int 	CELL_SIZE = 10;

	/// <summary>
	/// Values of gameState: STATE_PLAYER_PLACING while the local side places pieces,
	/// STATE_PLAYER_MOVE when clicks select, move or challenge, and STATE_MOVING, which makes both
	/// click branches in Update do nothing until a callback or TimedChallenge restores
	/// STATE_PLAYER_MOVE.
	/// </summary>
	private const int 	STATE_PLAYER_MOVE = 0;
	private const int 	STATE_PIECE_CHALLENGE = 1;
	private const int 	STATE_PLAYER_PLACING = 2;
	private const int 	STATE_MOVING = 3;

	/// <summary>
	/// Screen origin and spacing of the grid: Start puts array cell (x, y) at (78 + 63x, 191 +
	/// 63y), so the centre cell (3, 4) lands at (267, 443).
	/// </summary>
	private const float CELL_GRID_START_X = 78f;
	private const float CELL_GRID_START_Y = 191f;
	private const float CELL_WIDTH_SMTH = 63f;
	private const float CELL_WIDTH = 51f;

	private const float BOARD_WIDTH = 350f;
	/// <summary>
	/// Scale magnitude given to opponent pieces in CreatePieceAt; the Y component there is negated,
	/// which mirrors those pieces vertically.
	/// </summary>
	private const float PIECE_SCALE = 40f;

	// // Singletone
	public static BoardScript instance;

	// Current gameState - stage in game.
	private int gameState;
	// Playing player index 0 or 1.
	private int playerToMove;
	/// <summary>
	/// Side this device controls: always PLAYER_1 in single-player; in multiplayer set by
	/// GetPlayersIndexes and again by CollectPiecesData and PlacePiecesRandomly.
	/// </summary>
	private int localPlayerIndex;
	/// <summary>
	/// Only assigned on multiplayer paths; single-player code uses fixed indexes instead.
	/// </summary>
	private int opponentIndex;
	/// <summary>
	/// True when the running challenge came from a local click, false when it was received through
	/// PlayOpponentsHit; TimedChallenge uses it to decide whether to send the hit, which piece to
	/// unflip and how the turn passes.
	/// </summary>
	private bool isCurrentPlayersHit;

	// Sprites of pieces.
	private Sprite[][] cellSprites;
	/// <summary>
	/// cellSprites is indexed [player][type] and backSprites [player]; both are loaded in Awake for
	/// the active colour scheme, and backSprites is the face-down look for pieces this device must
	/// not see.
	/// </summary>
	private Sprite[] 	backSprites;
	private Sprite piecePaperImg;
	private Sprite pieceScissorsImg;
	private Sprite pieceRockImg;

	/// <summary>
	/// Each side's fifteen start cells as array coordinates: red (player 1) fills rows 0, 1, 2 with
	/// 3 + 5 + 7 cells, blue (player 2) rows 6, 7, 8 with 7 + 5 + 3.
	/// </summary>
	private Vector2[] blue_start_pos;
	private Vector2[] red_start_pos;    
            
    // Array of cells in game field.
	private CellScript[][] Cells;
	// Array of pieces in game field.
	private PieceScript[][] Pieces;

    // For keeping track of selected cells (to highlight for example).
	private List<CellScript> selectedCells;
    // Piece to move during move stage.
	private PieceScript selectedPieceScript;
	// Target piece - during challenge stage.
	private PieceScript targetPieceScript;
	// array of two owning players.
	private PlayerScript[] players;
	/// <summary>
	/// Found by tag on first use and cached; each multiplayer helper repeats this lookup, and
	/// indexing [0] needs a MultiplayerController-tagged object in the scene.
	/// </summary>
	private GameObject multiplayerController;

    // Prefabs.
	public GameObject cellTilePrefab;
	public GameObject piecePrefab;
	public GameObject signPrefab;
	/// <summary>
	/// Popups are shown and hidden with SetActive; while the select, alter or message popup is
	/// active, Update drops board clicks through CanMakeMove.
	/// </summary>
	public GameObject challengePopup;
	public GameObject selectPiecePopup;
	public GameObject alterPiecePopup;
	public GameObject messageBox;
	public Camera camera;
    // UI Scripts
	private SelectPiecePopupSctipt selectPiecePopupSctipt;
	private AlterPiecePopupScript alterPiecePopupScript;
	private MessageBoxScript messageBoxScript;
	private ChallengePopupScript challengePopupScript;
	/// <summary>
	/// Shows placing messages and end-of-game results, holds the canSaveGame flag, and its
	/// IsAnyUIActive gates every click in Update.
	/// </summary>
	public InGameUIControllerScript uiController;

    // Colors for players pieces and for selection.
	private Color32 cellColor1;
	/// <summary>
	/// cellColor1 and cellColor2 paint the win cells of red's row 0 and blue's row 8; the piece
	/// colours use alpha 150 and are all set by SetupColorScheme.
	/// </summary>
	private Color32 cellColor2;
	private Color32 pieceColor1;
	private Color32 pieceColor2;
	/// <summary>
	/// Cell chosen for the next placed piece: stored when a highlighted start cell is clicked and
	/// read by OnSelectPieceTypeCollback when the type popup answers.
	/// </summary>
	private Vector2 placingPiecePos;

	/// <summary>
	/// Callback MovePieceToCell hands to the moving piece: NextMoveTimeout after a human move in
	/// single-player, NextMove after an AI move; in multiplayer MovePieceToCell always overwrites
	/// it with NextMove.
	/// </summary>
	public OnMoveAnimationEnd _onMoveAnimationEnd;

	// // Keep track of moves made to save along side with saved game.
	private int _numberOfMoves;

    // // For Toggle Sound feature

    public Button toggleSoundButton;
	/// <summary>
	/// Hidden after random placing, when a saved game loads, or from the fourth manual placement
	/// on.
	/// </summary>
	public Button randomPlacingButton;
	public Button pauseButton;

	/// <summary>
	/// Set by every ending branch of CheckForWin; once true, CanMakeMove makes Update ignore all
	/// board clicks.
	/// </summary>
	private bool gameEnded;

	#region "pieces random placing"
	//------------------------------------------------------------------------
	private int _piecesPlacedManually;
	

	#endregion
	//------------------------------------------------------------------------

	#region "Auto changing moves for AI"
	// -----------------------------------------------------------------------
	private PieceScript lastAIPieceMoved;
	/// <summary>
	/// Counts consecutive AI moves made with lastAIPieceMoved; from 4 on, AIMove may swap to a
	/// random piece, but only when no enemy was within one step.
	/// </summary>
	private int numberOfMovesWithSamePiece;

	/// <summary>
	/// Attacker and defender cells of a local challenge, copied at click time so TimedChallenge can
	/// send them to the opponent after the flip animation.
	/// </summary>
	Vector2 oldHitPosition;
	Vector2 newHitPosition;
	// -----------------------------------------------------------------------
	#endregion

	//INITIALIZATION FUNCTIONS------------------------------------------------
	void SetupColorScheme() {
		// Picks board and piece colours from Config.COLOR_SCHEME; the glow branch and any unlisted
		// scheme leave all four colours at the Color32 default, every channel zero.
		if (Config.COLOR_SCHEME == Config.COLOR_SCHEME_REDBLUE) {
			cellColor1 = Color.red;
			cellColor2 = Color.blue;

			pieceColor1 = new Color32(255, 53, 55, 150);
			pieceColor2 = new Color32(68, 68, 255, 150);
		} else if (Config.COLOR_SCHEME == Config.COLOR_SCHEME_BLACKWHITE) {
			cellColor1 = Color.white;
			cellColor2 = Color.black;

			pieceColor1 = new Color32(220, 220, 220, 150);
			pieceColor2 = new Color32(0, 0, 0, 150);
		} else if (Config.COLOR_SCHEME == Config.COLOR_SCHEME_GOLDSILVER) {
			cellColor1 = new Color32(255, 226, 66, 255);
			cellColor2 = new Color32(200, 200, 200, 255);

			pieceColor1 = new Color32(255, 226, 66, 150);
			pieceColor2 = new Color32(200, 200, 200, 150);
		} else if (Config.COLOR_SCHEME == Config.COLOR_SCHEME_WOOD) {
			cellColor1 = new Color32(114, 62, 37, 255);
			cellColor2 = new Color32(216, 143, 63, 255);

			pieceColor1 = new Color32(114, 62, 37, 150);
			pieceColor2 = new Color32(216, 143, 63, 150);
		} else if (Config.COLOR_SCHEME == Config.COLOR_SCHEME_GLOW) {
			
		}
	}

	/// <summary>
	/// Runs before Start: sets the singleton, colours, starting turn, empty grids, sprites, start
	/// tables and the two PlayerScript references, all of which Start and the placing code read.
	/// </summary>
	void Awake()
    {
        instance = this;

        SetupColorScheme();
        gameState = STATE_PLAYER_MOVE;

        playerToMove = PlayerScript.PLAYER_1;

        // In multiplayer each device starts with playerToMove equal to its own side's index, the
        // same choice GetPlayersIndexes makes for localPlayerIndex; clicks are further gated by
        // the multiplayer lock in Update.
        if(Config.IS_MULTIPLAYER) {
        	// && binds tighter than ||, so this reads (online and master client) or (Bluetooth and
        	// flagged first); the same expression decides the first player everywhere in this
        	// class.
        	bool isFirstPlayer = !Config.BLUETOOTH_GAME && PhotonNetwork.isMasterClient || Config.BLUETOOTH_GAME && Config.IS_FIRST_BLUETOOTH_PLAYER;

			if (isFirstPlayer) {
                playerToMove = PlayerScript.PLAYER_1;
            } else {
                playerToMove = PlayerScript.PLAYER_2;
            }
        }


		// Slots the board does not cover stay null; IsValidCell, ShowMoveGrid and the neighbour
		// scans test for that null.
		Cells = new CellScript[GRID_WIDTH][];
		for (int i = 0; i < GRID_WIDTH; i++) {
			Cells[i] = new CellScript[GRID_HEIGHT];
		}

		Pieces = new PieceScript[GRID_WIDTH][];
		for (int i = 0; i < GRID_WIDTH; i++) {
			Pieces[i] = new PieceScript[GRID_HEIGHT];
		}

		Debug.Log("COLOR_SCHEME = "+Config.COLOR_SCHEME);

		// One row per player (file suffix _1 or _2) and one column per type in rock, scissors,
		// paper order, matching type values 0, 1, 2; the scheme number is stored plus one, so
		// scheme 2 rock for player 1 loads pieces/r_3_1.
		cellSprites = new Sprite[3][];
		cellSprites[0] = new Sprite[3];
		cellSprites[0][0] = Resources.Load<Sprite>("Sprites/"+PreloaderScript.EXTRA_FILE_PATH+"pieces/"+ "r_"+(Config.COLOR_SCHEME+1)+"_1");
		cellSprites[0][1] = Resources.Load<Sprite>("Sprites/"+PreloaderScript.EXTRA_FILE_PATH+"pieces/"+ "s_"+(Config.COLOR_SCHEME+1)+"_1");
		cellSprites[0][2] = Resources.Load<Sprite>("Sprites/"+PreloaderScript.EXTRA_FILE_PATH+"pieces/"+ "p_"+(Config.COLOR_SCHEME+1)+"_1");
		
		cellSprites[1] = new Sprite[3];
		cellSprites[1][0] = Resources.Load<Sprite>("Sprites/"+PreloaderScript.EXTRA_FILE_PATH+"pieces/"+ "r_"+(Config.COLOR_SCHEME+1)+"_2");
		cellSprites[1][1] = Resources.Load<Sprite>("Sprites/"+PreloaderScript.EXTRA_FILE_PATH+"pieces/"+ "s_"+(Config.COLOR_SCHEME+1)+"_2");
		cellSprites[1][2] = Resources.Load<Sprite>("Sprites/"+PreloaderScript.EXTRA_FILE_PATH+"pieces/"+ "p_"+(Config.COLOR_SCHEME+1)+"_2");

		backSprites = new Sprite[2];
		backSprites[0] = Resources.Load<Sprite>("Sprites/"+PreloaderScript.EXTRA_FILE_PATH+"pieces/"+ "b_"+(Config.COLOR_SCHEME+1)+"_1");
		backSprites[1] = Resources.Load<Sprite>("Sprites/"+PreloaderScript.EXTRA_FILE_PATH+"pieces/"+ "b_"+(Config.COLOR_SCHEME+1)+"_2");

		// RandomizePiecesFor and the placing methods walk these arrays by index 0..14, so each
		// must keep exactly 15 entries that are real board cells.
		red_start_pos = new Vector2[] { 
			new Vector2(2,0),
			new Vector2(3,0),
			new Vector2(4,0),
			new Vector2(1,1),
			new Vector2(2,1),
			new Vector2(3,1),
			new Vector2(4,1),
			new Vector2(5,1),
			new Vector2(0,2),
			new Vector2(1,2),
			new Vector2(2,2),
			new Vector2(3,2),
			new Vector2(4,2),
			new Vector2(5,2),
			new Vector2(6,2)
		};
		
		blue_start_pos = new Vector2[] { 
			new Vector2(0,6),
			new Vector2(1,6),
			new Vector2(2,6),
			new Vector2(3,6),
			new Vector2(4,6),
			new Vector2(5,6),
			new Vector2(6,6),
			new Vector2(1,7),
			new Vector2(2,7),
			new Vector2(3,7),
			new Vector2(4,7),
			new Vector2(5,7),
			new Vector2(2,8),
			new Vector2(3,8),
			new Vector2(4,8)
		};            

		// Players are looked up by scene object name; index 0 is PLAYER_1 and 1 is PLAYER_2, as
		// CheckForWin and GetOpponent assume.
		players = new PlayerScript[2];
		players[0] = (PlayerScript)GameObject.Find("Player1").GetComponent(typeof(PlayerScript));
		players[1] = (PlayerScript)GameObject.Find("Player2").GetComponent(typeof(PlayerScript));

		// // Number of moves starts from 0
		_numberOfMoves = 0;

		// // Number of times local player has placed his pieces manually.
		_piecesPlacedManually = 0;
    }

    /// <summary>
    /// Runs after Awake: fixes player indexes, fits board sprite, camera and buttons to the screen
    /// aspect, builds the 51 cells and their win cells, then creates or loads pieces and, in
    /// multiplayer, hides the opponent's faces.
    /// </summary>
    void Start()
    {
		if (!Config.IS_MULTIPLAYER) {
			localPlayerIndex = PlayerScript.PLAYER_1;
		} else {
			GetPlayersIndexes();
		}

		Debug.Log("Board::Start screen size: "+Screen.width+" "+Screen.height);

		// Portrait width/height ratios tested by MatchesDeviceAspect; a 1080x1920 screen gives
		// 0.5625 and takes the first branch.
		float ipadRetinaScreenRatio = 0.6666667f;
		float square_ratio = 0.625f;
		float iphone5_ratio = 0.75f;
		float iphone4_ratio = 0.5625f;
		float iphone6_ratio = 0.6f;


		// The narrow and 5:8 aspects use the plain board sprite at scale 45 with a fixed camera
		// size; 2:3 and every other aspect keep the extended board and the scene's camera size.
		// The ratios are at least 0.025 apart, so no two branches can both match.
		if (MatchesDeviceAspect(iphone4_ratio) || MatchesDeviceAspect(iphone6_ratio)) {
			gameObject.GetComponent<SpriteRenderer>().sprite = Resources.Load<Sprite>("Sprites/"+PreloaderScript.EXTRA_FILE_PATH+"board");
			gameObject.transform.localScale = new Vector3(45, 45, 1);
			camera.orthographicSize = 402.3f;

			pauseButton.GetComponent<RectTransform>().offsetMin = new Vector2(34, 0);
			pauseButton.GetComponent<RectTransform>().offsetMax = new Vector2(35, 0);

			toggleSoundButton.GetComponent<RectTransform>().offsetMin = new Vector2(-84, -41);
			toggleSoundButton.GetComponent<RectTransform>().offsetMax = new Vector2(-1, 41);


		} else if (MatchesDeviceAspect(square_ratio)) {
			gameObject.GetComponent<SpriteRenderer>().sprite = Resources.Load<Sprite>("Sprites/"+PreloaderScript.EXTRA_FILE_PATH+"board");
			gameObject.transform.localScale = new Vector3(45, 45, 1);
			camera.orthographicSize = 388;

			pauseButton.GetComponent<RectTransform>().offsetMin = new Vector2(34, 0);
			pauseButton.GetComponent<RectTransform>().offsetMax = new Vector2(35, 0);

			toggleSoundButton.GetComponent<RectTransform>().offsetMin = new Vector2(-84, -41);
			toggleSoundButton.GetComponent<RectTransform>().offsetMax = new Vector2(-1, 41);

			
		} else if (MatchesDeviceAspect(ipadRetinaScreenRatio)) {
			pauseButton.GetComponent<RectTransform>().offsetMin = new Vector2(34, 0);
			pauseButton.GetComponent<RectTransform>().offsetMax = new Vector2(35, 0);

			toggleSoundButton.GetComponent<RectTransform>().offsetMin = new Vector2(-84, -41);
			toggleSoundButton.GetComponent<RectTransform>().offsetMax = new Vector2(-1, 41);


			gameObject.GetComponent<SpriteRenderer>().sprite = Resources.Load<Sprite>("Sprites/"+PreloaderScript.EXTRA_FILE_PATH+"board_extended");
			
		} else {
			// Default. Covers 16:9, iphones 6 and 5 and other aspects.
			gameObject.GetComponent<SpriteRenderer>().sprite = Resources.Load<Sprite>("Sprites/"+PreloaderScript.EXTRA_FILE_PATH+"board_extended");
		}


		// Popups start hidden, and their scripts are cached once here for the click handlers and
		// callbacks.
		selectPiecePopup.SetActive(false);
		alterPiecePopup.SetActive(false);

		selectPiecePopupSctipt = selectPiecePopup.GetComponent<SelectPiecePopupSctipt>();
		alterPiecePopupScript = alterPiecePopup.GetComponent<AlterPiecePopupScript>();
		messageBoxScript = messageBox.GetComponent<MessageBoxScript>();
		challengePopupScript = challengePopup.GetComponent<ChallengePopupScript>();

		Debug.Log("selectPiecePopup pos: "+selectPiecePopup.transform.position.x+":"+selectPiecePopup.transform.position.y);
		selectPiecePopup.transform.position = new Vector2(-194, 127); // Moving select popup off screen.
		
		// Both loops run -4..4 around the centre; x = ±4 is dropped, leaving 7 columns, and the
		// |y| test trims corners: |y| = 4 keeps x -1..1, |y| = 3 keeps -2..2, other rows keep all
		// 7, giving 3 + 5 + 35 + 5 + 3 = 51 cells.
		for (int x = -GRID_HEIGHT/2; x <= GRID_HEIGHT/2; x++) 
		{
		    for (int y = -GRID_HEIGHT/2; y <= GRID_HEIGHT/2; y++) 
		    {                    
		        if (x == -GRID_HEIGHT/2 || x == GRID_HEIGHT/2) {
					continue;
				}
				if (x < Mathf.Abs(y)-5 || x > 5-Mathf.Abs(y)) {
					continue;
				}

				Vector3 point = new Vector3(x, y, 0);
				GameObject tile = Instantiate(cellTilePrefab, point, Quaternion.identity) as GameObject;
				CellScript script = (CellScript)tile.GetComponent(typeof(CellScript));

				// Local (x, y) maps to array (x + 3, y + 4), since GRID_WIDTH/2 is 3 and the +1
				// adds the fourth row. Local (-1, -4) becomes array (2, 0) at screen (78 + 2*63,
				// 191) = (204, 191).
				var screenPos = new Vector2(CELL_GRID_START_X+(x+GRID_WIDTH/2)*CELL_WIDTH_SMTH, CELL_GRID_START_Y+(y+GRID_WIDTH/2+1)*CELL_WIDTH_SMTH);

				script.position = new Vector2(x+GRID_WIDTH/2, y+GRID_WIDTH/2+1);
				script.transform.position = screenPos;
				Cells[x+GRID_WIDTH/2][y+GRID_WIDTH/2+1] = script;
		    }
		}

		// First column of red player cells is win cell.
		Cells[2][0].isWinCell = true;
		// Each side's three end cells each demand one type; CheckForWin counts opposing pieces
		// whose type equals winType there. Row 0 runs rock, scissors, paper from x 2 to 4, row 8
		// the reverse.
		Cells[2][0].winType = PieceScript.TYPE_ROCK;
		// Middle column of red player cells is win cell.
		Cells[3][0].isWinCell = true;
		Cells[3][0].winType = PieceScript.TYPE_SCISSORS;
		// Last column of red player cells is win cell.
		Cells[4][0].isWinCell = true;
		Cells[4][0].winType = PieceScript.TYPE_PAPER;

		// First column of blue player cells is win cell.
		Cells[2][8].isWinCell = true;
		Cells[2][8].winType = PieceScript.TYPE_PAPER;
		// Middle column of blue player cells is win cell.
		Cells[3][8].isWinCell = true;
		Cells[3][8].winType = PieceScript.TYPE_SCISSORS;
		// Last column of blue player cells is win cell.
		Cells[4][8].isWinCell = true;
		Cells[4][8].winType = PieceScript.TYPE_ROCK;
        
        // Colorize win cells.
		Cells[2][0].gameObject.renderer.material.color = cellColor1;
		Cells[3][0].gameObject.renderer.material.color = cellColor1;
		Cells[4][0].gameObject.renderer.material.color = cellColor1;
		Cells[2][8].gameObject.renderer.material.color = cellColor2;
		Cells[3][8].gameObject.renderer.material.color = cellColor2;
		Cells[4][8].gameObject.renderer.material.color = cellColor2;

		// Must follow cell creation, because piece creation looks cells up in Cells; it may also
		// load a save or start the placing state.
		FillRandomPieces();

		// HideOponentsItems reads opponentIndex, which GetPlayersIndexes set at the top of Start.
		if (Config.IS_MULTIPLAYER) {
			HideOponentsItems();
		}

        UpdateToggleButtonImage();

    }

    /// <summary>
    /// True when width/height is within 0.01 of the given ratio, so odd pixel sizes still match:
    /// 750x1334 gives 0.5622, close enough to 0.5625.
    /// </summary>
    bool MatchesDeviceAspect(float aspect_to_compare_with) {
		var deviceAspect = (float)Screen.width/(float)Screen.height;

		// Allow preciseness.
		if (Mathf.Abs(deviceAspect-aspect_to_compare_with) <= 0.01f) {
            return true;
        }
        return false;
    }

    // Saving game.
    // // This populates FieldData wich will later be serialized and saved to file.
    public FieldData CollectDataForSaving() {

        // // Pass number of moves made so far.
        FieldData fieldData = new FieldData(_numberOfMoves);

		// Visits every slot but skips the 12 corner slots that have no cell, the same shape Start
		// builds, and records each present piece with its real type, SavedType, owner and
		// whole-number position.
		for (var x = 0; x < GRID_WIDTH; x++) {
            for (var y = 0; y < GRID_HEIGHT; y++) {
                // // For 7x9 array not all cells contain pieces, so skip not in-game cells.
                if ((y == 1 && (x == 0 || x == 6)) ||
                    (y == 0 && 
                        (x == 0 || x == 1 || x == 5 || x == 6)
                    ) ||
                    (y == 7 && (x == 0 || x == 6)) ||
                    (y == 8 &&
                        (x == 0 || x == 1 || x == 5 || x == 6)
                    )) {
                    continue;
                }

                PieceScript piece = Pieces[x][y];
                if (piece != null) {
                    // Save piece if present.
                    fieldData.AddItem(new IconsData(Pieces[x][y].Type, Pieces[x][y].SavedType, Pieces[x][y].Player, new Vector3((int)Pieces[x][y].position.x, (int)Pieces[x][y].position.y)));
                }
            }
        }
        return fieldData;
    }	

    // ------------------------------
    // MULTIPLAYER
	// ------------------------------

	void GetPlayersIndexes() {
		// Sets which index is local and which is the opponent; anything reading localPlayerIndex
		// or opponentIndex in multiplayer depends on this running first.
		bool isFirstPlayer = !Config.BLUETOOTH_GAME && PhotonNetwork.isMasterClient || Config.BLUETOOTH_GAME && Config.IS_FIRST_BLUETOOTH_PLAYER;

		if (isFirstPlayer) {
			localPlayerIndex = PlayerScript.PLAYER_1;
			opponentIndex = PlayerScript.PLAYER_2;
		} else {
			localPlayerIndex = PlayerScript.PLAYER_2;
			opponentIndex = PlayerScript.PLAYER_1;
		}
	}

	/// <summary>
	/// Packs the local side's pieces into Hashtables with keys x, y and type. The loop rows run
	/// xStart..xEnd (0..2 for the first player, 6..8 otherwise), and yEnd and yStart name the
	/// five-cell and three-cell rows whose corner slots are skipped, leaving exactly 15 entries;
	/// each of those cells must already hold a piece, since Pieces is read without a null test.
	/// </summary>
	public Hashtable[] CollectPiecesData() {
		int xStart, xEnd, yStart, yEnd;


		bool isFirstPlayer = !Config.BLUETOOTH_GAME && PhotonNetwork.isMasterClient || Config.BLUETOOTH_GAME && Config.IS_FIRST_BLUETOOTH_PLAYER;

		if (isFirstPlayer) {
			xStart = 0;
			xEnd = 2;
			yStart = 0;
			yEnd = 1;
			localPlayerIndex = PlayerScript.PLAYER_1;
			opponentIndex = PlayerScript.PLAYER_2;
		} else {
			xStart = 6;
			xEnd = 8;
			yStart = 8;
			yEnd = 7;
			localPlayerIndex = PlayerScript.PLAYER_2;
			opponentIndex = PlayerScript.PLAYER_1;
		}

		Hashtable[] piecesData = new Hashtable[15];
		uint index = 0;

		for (int x = 0; x < GRID_WIDTH; x++) {
			for (int y = xStart; y <= xEnd; y++) {

				if (y == yEnd && (x == 0 || x == GRID_WIDTH-1)) {
					continue;
				}

				if (y == yStart && (x == 0 || x == 1 || x == 5 || x == 6)) {
					continue;
				}

				var pieceData = new Hashtable();
				pieceData.Add("x", (int)Pieces[x][y].position.x);
				pieceData.Add("y", (int)Pieces[x][y].position.y);
				pieceData.Add("type", Pieces[x][y].Type);
				piecesData[index] = pieceData;
				index++;
			}
		}
		return piecesData;
	}	

	/// <summary>
	/// Builds the opponent's pieces from received Hashtables: entries that are null, not ints, off
	/// the board, of a type outside 0..2 or aimed at an occupied cell are skipped, so a short array
	/// just yields fewer pieces. Each created piece ends up showing the back sprite, because the
	/// second sprite assignment replaces the first.
	/// </summary>
	public void CreateOpponentsPieces(Hashtable[] array) {
		bool isFirstPlayer = !Config.BLUETOOTH_GAME && PhotonNetwork.isMasterClient || Config.BLUETOOTH_GAME && Config.IS_FIRST_BLUETOOTH_PLAYER;
		int playerIndex = isFirstPlayer ? PlayerScript.PLAYER_2 : PlayerScript.PLAYER_1;

		Color32 pieceColor = (playerIndex == PlayerScript.PLAYER_1 ? pieceColor1 : pieceColor2);

		if (array == null) {
			return;
		}

		// At most 15 entries are read, the size CollectPiecesData sends.
		for (int i = 0; i < 15 && i < array.Length; i++) {
			if (array[i] == null || !(array[i]["x"] is int) || !(array[i]["y"] is int) || !(array[i]["type"] is int)) {
				continue;
			}

			int pieceX = (int)array[i]["x"];
			int pieceY = (int)array[i]["y"];
			int pieceType = (int)array[i]["type"];

			if (!IsValidCell(new Vector2(pieceX, pieceY)) || pieceType < 0 || pieceType >= cellSprites[playerIndex].Length) {
				continue;
			}

			if (Pieces[pieceX][pieceY] != null) {
				continue;
			}

			var cell = Cells[pieceX][pieceY];
			var cellPosition = cell.gameObject;

			// Same 0.01 z offset from the cell as every other piece-creation path and
			// GetCellPosition.
			var piecePos = new Vector3(cellPosition.transform.position.x, cellPosition.transform.position.y, cellPosition.transform.position.z - 0.01f);
			GameObject newPiece = Instantiate(piecePrefab, piecePos, Quaternion.identity) as GameObject;
			PieceScript script = (PieceScript)newPiece.GetComponent(typeof(PieceScript));

			script.Type = pieceType;
			script.Player = playerIndex;
			script.position = new Vector2(pieceX, pieceY);
			Pieces[pieceX][pieceY] = script;

			script.GetSign().GetComponent<SpriteRenderer>().sprite = cellSprites[playerIndex][script.Type];
			script.GetSign().GetComponent<SpriteRenderer>().sprite = backSprites[playerIndex];

			players[playerIndex].AddPiece(script);
		}
	}


    // Start placing pieces from saved values.
    private void LoadSavedGame() {
        // Rebuilds the board from GameDataScript's saved FieldData: restores the move count, sets
        // NextMoveTimeout as the move callback, recreates each piece with type, SavedType and
        // owner, then hides the opponent's faces; random placing is turned off since pieces
        // already exist.
        uiController.canSaveGame = true;
		randomPlacingButton.gameObject.SetActive(false);
        
        FieldData fieldData = GameDataScript.Instance().GetSavedGameData();
        _numberOfMoves = fieldData.movesMade;
        _onMoveAnimationEnd = NextMoveTimeout;

        var icons = fieldData.icons.ToArray();

		for (var i = 0; i < icons.Length; i++) {
		
			var pieceColor = (icons[i].player == PlayerScript.PLAYER_1 ? pieceColor1 : pieceColor2);

			var cell = Cells[(int)icons[i].position.x][(int)icons[i].position.y];
			var cellPosition = cell.gameObject;

			var piecePos = new Vector3(cellPosition.transform.position.x, cellPosition.transform.position.y, cellPosition.transform.position.z - 0.01f);
			GameObject newPiece = Instantiate(piecePrefab, piecePos, Quaternion.identity) as GameObject;
			PieceScript script = (PieceScript)newPiece.GetComponent(typeof(PieceScript));

			script.Type = icons[i].type;
			script.SavedType = icons[i].possibleType;
			script.Player = icons[i].player;
			script.position = new Vector2((int)icons[i].position.x, (int)icons[i].position.y);
			Pieces[(int)icons[i].position.x][(int)icons[i].position.y] = script;

			script.GetSign().GetComponent<SpriteRenderer>().sprite = cellSprites[icons[i].player][icons[i].type];

			players[icons[i].player].AddPiece(script);		
		}

		// Outside multiplayer this hides player index 1.
		HideOponentsItems();
    }

	/// <summary>
	/// Replays a challenge the opponent started, attacker at oldPos and defender at newPos; invalid
	/// cells or an empty slot end it silently. It highlights the pair, opens the popup and flips
	/// the attacker; ContinueChallengeAfterFlip then starts TimedChallenge.
	/// </summary>
	public void PlayOpponentsHit(Vector2 oldPos, Vector2 newPos) {
		if (!IsValidCell(oldPos) || !IsValidCell(newPos)) {
			return;
		}

		selectedPieceScript = Pieces[(int)oldPos.x][(int)oldPos.y];
		targetPieceScript = Pieces[(int)newPos.x][(int)newPos.y];

		if (selectedPieceScript == null || targetPieceScript == null) {
			return;
		}

		ShowPiecesFighting(Cells[(int)selectedPieceScript.position.x][(int)selectedPieceScript.position.y], Cells[(int)targetPieceScript.position.x][(int)targetPieceScript.position.y]);

		challengePopup.SetActive(true);

		isCurrentPlayersHit = false;

		// Argument order depends on the local index: with PLAYER_2 local the defender's type goes
		// first, with PLAYER_1 the attacker's.
		if (localPlayerIndex == PlayerScript.PLAYER_2) {
			challengePopupScript.SetInfo(cellSprites, targetPieceScript.Type, selectedPieceScript.Type, false);
		} else {
			challengePopupScript.SetInfo(cellSprites, selectedPieceScript.Type, targetPieceScript.Type, false);
		}
			
		selectedPieceScript.Flip(new OnMoveAnimationEnd(ContinueChallengeAfterFlip));

		// Once a challenge reveals both fighters, SavedType becomes their true type; AIMove judges
		// enemy pieces by SavedType, so a challenge is how it learns a type.
		selectedPieceScript.SavedType = selectedPieceScript.Type;
		targetPieceScript.SavedType = targetPieceScript.Type;
	}

	/// <summary>
	/// True while GameMultiplayerScript's lock message is up; Update drops clicks then.
	/// </summary>
	bool CanNotMakeMoveInMultiplayer() {
		if (multiplayerController == null) {
			multiplayerController = GameObject.FindGameObjectsWithTag("MultiplayerController")[0];
		}
		GameMultiplayerScript multiplayerScript = multiplayerController.GetComponent<GameMultiplayerScript>();
		return multiplayerScript.LockMessageIsActive();
	}

    /// <summary>
    /// Turns a left click into board actions: it returns early if UI, the interaction lock, the
    /// multiplayer lock, an open popup or an ended game blocks input, then raycasts at the cursor
    /// and dispatches on collider tag ('Piece' or 'Cell') and gameState.
    /// </summary>
    void Update()
    {
		// The interaction lock is set during challenges and AI turns and cleared again in
		// NextMove.
		if (Input.GetMouseButtonDown(0) && !uiController.IsAnyUIActive() && !Config.INTERACTION_IS_FORBIDDEN) 
        {
        	if (Config.IS_MULTIPLAYER && CanNotMakeMoveInMultiplayer()) {
        		return;
        	}

        	// CanMakeMove returns true while the select, alter or message popup is active or the
        	// game has ended, and the click is dropped in that case.
        	if (CanMakeMove()) {
        		return;
        	}

			Vector3 screenPoint = Input.mousePosition;
			screenPoint.z = 10f; //distance of the plane from the camera
			Vector3 desiredPos = Camera.main.ScreenToWorldPoint(screenPoint);
			// A 2D raycast with zero direction returns the collider under that world point, which
			// is how a tile or piece is picked.
			RaycastHit2D hit = Physics2D.Raycast(desiredPos, Vector2.zero);

			Debug.Log("hit = "+hit+" hit.collider = "+hit.collider);


			if (hit.collider != null) {
				Debug.Log("I'm hitting "+hit.collider.tag);
				if (hit.collider.tag == "Piece") {
					
					var go = hit.collider.gameObject;
					PieceScript script = (PieceScript)go.GetComponent(typeof(PieceScript));
					
					Debug.Log("Player: "+script.Player+" type: "+script.Type+" coords: "+go.transform.position.x+":"+go.transform.position.y+":"+go.transform.position.z);

					// In the move state a click on a piece not owned by playerToMove is a
					// challenge attempt, and a click on an own piece selects it.
					if (gameState == STATE_PLAYER_MOVE) {

						if (script.Player != playerToMove) {
							// Challenge piece.

							// Cancel if challenged piece is not close to your piece.
							if (selectedPieceScript == null) {
								return;
							}

							// Only the 8 neighbours of the selected piece can be challenged: both
							// coordinate gaps must be at most 1, so (3,4) may hit (4,5) but not
							// (5,4).
							if (Mathf.Abs(selectedPieceScript.position.x-script.position.x) > 1 || Mathf.Abs(selectedPieceScript.position.y-script.position.y) > 1) {
								return;
							}
							// Blocks further input until the challenge resolves; NextMove clears
							// the lock.
							Config.INTERACTION_IS_FORBIDDEN = true;
							Debug.Log("challenge");
							targetPieceScript = script;

							isCurrentPlayersHit = true;
							
							// TimedChallenge sends these copies to the opponent when this device
							// made the hit.
							oldHitPosition = new Vector2(selectedPieceScript.position.x, selectedPieceScript.position.y);
							newHitPosition = new Vector2(script.position.x, script.position.y);
							
							HideMoveGrid();
							// The defender turns face up; when its animation ends,
							// ContinueChallengeAfterFlip fills the popup and starts
							// TimedChallenge.
							targetPieceScript.Flip(new OnMoveAnimationEnd(ContinueChallengeAfterFlip));

							
							targetPieceScript.SavedType = targetPieceScript.Type;
							selectedPieceScript.SavedType = selectedPieceScript.Type;
							
							// Makes later board clicks inert until TimedChallenge sets
							// STATE_PLAYER_MOVE again.
							gameState = STATE_MOVING;

						} else if (script.Player == localPlayerIndex) {
							// Select piece
							selectedPieceScript = script;
							// Clears the old highlight before ShowMoveGrid replaces selectedCells;
							// otherwise cells lit for the previous selection would stay lit.
							HideMoveGrid();
							ShowMoveGrid(script.position);

							GameAudioPlayerScript.instance.PlaySound(GameAudioPlayerScript.SOUND_SELECT_PIECE);
						} 

					} else if (gameState == STATE_PLAYER_PLACING) {
						// During placing only the local side's pieces open the undo popup;
						// PLAYER_1 is local in single-player.
						if ((!Config.IS_MULTIPLAYER && script.Player != PlayerScript.PLAYER_1) || 
							(Config.IS_MULTIPLAYER && script.Player != localPlayerIndex)) {
							return;
						}

						selectedPieceScript = script;

						// The alter popup opens over the piece and answers through
						// OnAlterPieceCollback, which can undo the placement.
						alterPiecePopupScript.callback = OnAlterPieceCollback;
						alterPiecePopupScript.transform.position = new Vector2(selectedPieceScript.transform.position.x, selectedPieceScript.transform.position.y);
						alterPiecePopup.SetActive(true);
					}

				} else if (hit.collider.tag == "Cell") {
					
					var go = hit.collider.gameObject;
					CellScript script = (CellScript)go.GetComponent(typeof(CellScript));
					Debug.Log("This is cell at "+script.position.x+":"+script.position.y+" gameState: "+gameState);

					if (gameState == STATE_PLAYER_MOVE) {
						Debug.Log("Cell hit script.isSelected = "+ script.isSelected);
						// Only cells highlighted by ShowMoveGrid react to a click in the move
						// state.
						if (!script.isSelected) {
							return;
						}

						Debug.Log("Pieces["+(int)script.position.x+"]["+(int)script.position.y+"] = "+Pieces[(int)script.position.x][(int)script.position.y]);
						if (Pieces[(int)script.position.x][(int)script.position.y] == null) {
							// Do move.

							var piecePos = new Vector2(selectedPieceScript.position.x, selectedPieceScript.position.y);
							var cellPos = new Vector2(script.position.x, script.position.y);

							// In multiplayer the move is sent before the local animation starts,
							// and SendMovementData also hands playerToMove to the opponent.
							if (Config.IS_MULTIPLAYER) {
								SendMovementData(piecePos, cellPos);
							}
							// Set before MovePieceToCell because that call passes the current
							// delegate to the piece; in multiplayer MovePieceToCell replaces it
							// with NextMove.
							_onMoveAnimationEnd = NextMoveTimeout;
							MovePieceToCell(selectedPieceScript, cellPos);
							HideMoveGrid();

							GameAudioPlayerScript.instance.PlaySound(GameAudioPlayerScript.SOUND_PIECE_MOVE);

						} else {
							Debug.Log("type: "+Pieces[(int)script.position.x][(int)script.position.y].Type);
						}

						// Clicks stay inert until the move callback brings the state back to
						// STATE_PLAYER_MOVE.
						gameState = STATE_MOVING;

					} else if (gameState == STATE_PLAYER_PLACING) {
                        
                        if (uiController.IsAnyUIActive()) {
						    return;
                        }

						// Highlighted start cells are the empty ones from ShowCellsForPlacing;
						// clicking one opens the type popup over it and remembers placingPiecePos.
						if (script.isSelected) {
							selectPiecePopup.SetActive(true);
							Debug.Log("script.position.y = "+script.position.y);
							selectPiecePopup.transform.position = new Vector2(script.transform.position.x, script.transform.position.y);
							Debug.Log("selectPiecePopup.transform.position: "+selectPiecePopup.transform.position.x+" : "+selectPiecePopup.transform.position.y);
							placingPiecePos = new Vector2(script.position.x, script.position.y);

							Debug.Log("script.position.x = "+script.position.x+" script.position.y = "+script.position.y);

							// Layout is chosen by position to keep the popup on screen; the tests
							// run in order, so the edge-column checks win over the bottom-row
							// check.
							if (script.position.x == 0) {
								// Move select popup to right
								selectPiecePopupSctipt.SetAppearance(SelectPiecePopupSctipt.LAYOUT_LEFT);
							} else if (script.position.x == GRID_WIDTH-1) {
								// Move select popup to left
								selectPiecePopupSctipt.SetAppearance(SelectPiecePopupSctipt.LAYOUT_RIGHT);
							} else if (script.position.y == 0) {
								// Move select popup to top
								selectPiecePopupSctipt.SetAppearance(SelectPiecePopupSctipt.LAYOUT_BOTTOM);
							} else {
								selectPiecePopupSctipt.SetAppearance(SelectPiecePopupSctipt.LAYOUT_NORMAL);
							}

							selectPiecePopupSctipt.callback = OnSelectPieceTypeCollback;

							// While the popup is open only the chosen start cell stays
							// highlighted.
							SelectCellForPlacing(placingPiecePos);
						}
					} 
				}
			}
		}
    }
    
    // Make move of challenged piece when local player is losing the match.
    public void MakeOpponentsMove(Vector2 oldPos, Vector2 newPos) {
		// Moves the piece at oldPos to newPos, ignoring invalid cells or an empty source, then
		// returns the turn to the local side; SwitchCurrentPlayerToLocal also runs CheckForWin,
		// and in multiplayer NextMove runs again when the animation ends.
		if (!IsValidCell(oldPos) || !IsValidCell(newPos)) {
			return;
		}

		var movingPiece = Pieces[(int)oldPos.x][(int)oldPos.y];
		if (movingPiece == null) {
			return;
		}
		MovePieceToCell(movingPiece, newPos);
		SwitchCurrentPlayerToLocal();
	}

    /// <summary>
    /// Forwards the move to GameMultiplayerScript and, as a side effect, sets playerToMove to the
    /// opponent; TimedChallenge passes true for the flag when the move was a hit on an opponent
    /// piece.
    /// </summary>
    void SendMovementData(Vector2 oldPos, Vector2 newPos, bool opponentisItemWasHitted = false) {
    	if (multiplayerController == null) {
			multiplayerController = GameObject.FindGameObjectsWithTag("MultiplayerController")[0];
		}
		GameMultiplayerScript multiplayerScript = multiplayerController.GetComponent<GameMultiplayerScript>();
		multiplayerScript.SendMovementData(oldPos, newPos, opponentisItemWasHitted);
		playerToMove = opponentIndex;
    }

    /// <summary>
    /// Shows the lock message through GameMultiplayerScript, then checks for a win with the current
    /// playerToMove.
    /// </summary>
    void ShowMultiplayerLockMessage() {
		if (multiplayerController == null) {
			multiplayerController = GameObject.FindGameObjectsWithTag("MultiplayerController")[0];
		}
		GameMultiplayerScript multiplayerScript = multiplayerController.GetComponent<GameMultiplayerScript>();
		multiplayerScript.ShowMultiplayerLockMessage();

		CheckForWin();
    }

    /// <summary>
    /// Sets the back sprite on every piece of the hidden side: index 1 in single-player,
    /// opponentIndex in multiplayer. The outer loop walks both players, but only the hidden one is
    /// changed.
    /// </summary>
    void HideOponentsItems() {
    	int oponnentIndex = 1;
    	if (Config.IS_MULTIPLAYER) {
    		oponnentIndex = opponentIndex;
    	}

    	for (int playerIndex = PlayerScript.PLAYER_1; playerIndex <= PlayerScript.PLAYER_2; playerIndex++) {
    		PlayerScript ps = players[playerIndex];

    		for (int i = 0; i < ps.PiecesCount(); i++) {
				var piece = ps.GetPiece(i);

				if (playerIndex == oponnentIndex) {
					// Hide opponents piece
					piece.GetSign().GetComponent<SpriteRenderer>().sprite = backSprites[oponnentIndex];
				}
			}
    	}
    }

    public void GetPiecesData() {
    	
    }
    

    // // Populate field randomly.
    void FillRandomPieces()
    {
        // Reset counters.
        selectPiecePopupSctipt.ResetCounters();

        // If loading saved game then populate pieces using already saved values.
        if (Config.LOAD_SAVED_GAME) {

            // The flag is cleared after loading, so the next board setup generates pieces instead
            // of loading again.
            LoadSavedGame();
            Config.LOAD_SAVED_GAME = false;
            return;
        }

		int playerEndIndex = PlayerScript.PLAYER_2;


		int startIndex = 0;
		// Multiplayer returns before any piece is created; the opponent's pieces come from
		// CreateOpponentsPieces.
		if (Config.IS_MULTIPLAYER) {
			return;
		} else {
			// With random placing both sides are randomized (indexes 0 and 1); otherwise the
			// placing state starts for the player and only the AI side, PLAYER_2, is randomized.
			if (Config.PLAYER_RANDOM_PLACING) {
				startIndex = PlayerScript.PLAYER_1;
			} else {
				startIndex = PlayerScript.PLAYER_2;
				InitPlacingPieces();
			}
		}


		for (int i = startIndex; i <= playerEndIndex; i++) {
			RandomizePiecesFor(i);
		}
    }

    // // Populate player with random pieces.
    private void RandomizePiecesFor(int playerId)
    {
		// Fills a side's empty start cells so it ends with five of each type: types the side
		// already owns are subtracted first, so after three manual rocks only two more rocks can
		// be drawn.
		Debug.Log("RandomizePiecesFor playerId = "+playerId);
		Vector2[] start_pos = (playerId == PlayerScript.PLAYER_1 ? red_start_pos : blue_start_pos);

		int[] rock_scissors_paper = {5,5,5}; // Rock, Scissors, Paper
        rock_scissors_paper[PieceScript.TYPE_ROCK] -= players[playerId].GetPiecesCountByType(PieceScript.TYPE_ROCK);
        rock_scissors_paper[PieceScript.TYPE_SCISSORS] -= players[playerId].GetPiecesCountByType(PieceScript.TYPE_SCISSORS);
        rock_scissors_paper[PieceScript.TYPE_PAPER] -= players[playerId].GetPiecesCountByType(PieceScript.TYPE_PAPER);

        Debug.Log("rock_scissors_paper[TYPE_ROCK] = "+rock_scissors_paper[PieceScript.TYPE_ROCK]);
        Debug.Log("rock_scissors_paper[TYPE_SCISSORS] = "+rock_scissors_paper[PieceScript.TYPE_SCISSORS]);
        Debug.Log("rock_scissors_paper[TYPE_PAPER] = "+rock_scissors_paper[PieceScript.TYPE_PAPER]);

		for (var i = 0; i < 15; i++) 
		{	
			int type = 0; // Rock, Scissors, Paper

			// Draws types until one with stock left comes up, at most 1000 tries; if none does,
			// the last draw is kept.
			for (int success = 0, tries = 0; success == 0 && tries < 1000; tries++) // 1000 tries is little hack
			{
				type = UnityEngine.Random.Range(0,3); // Rock, Scissors, Paper
				success = rock_scissors_paper[type];
			}

			// Is cell occupide?
            if (Pieces[(int)start_pos[i].x][(int)start_pos[i].y] != null) {
                Debug.Log("skipped cell at "+start_pos[i].x+":"+start_pos[i].y);
                continue;
            }

			CreatePieceAt(start_pos[i], type, playerId);

			rock_scissors_paper[type]--;
		}
    }

    // Create piece on field. Display sprite of piece, add piece to player.
	private void CreatePieceAt(Vector2 pos, int type, int playerIndex) {
		// Instantiates a piece on the cell at pos, registers it in Pieces and with its player, and
		// shows its face unless it belongs to this device's opponent.
		Color32 pieceColor = (playerIndex == PlayerScript.PLAYER_1 ? pieceColor1 : pieceColor2);

		var cell = Cells[(int)pos.x][(int)pos.y];
		var cellPosition = cell.gameObject;
		
		var piecePos = new Vector3(cellPosition.transform.position.x, cellPosition.transform.position.y, cellPosition.transform.position.z - 0.01f);
		GameObject newPiece = Instantiate(piecePrefab, piecePos, Quaternion.identity) as GameObject;
		PieceScript script = (PieceScript)newPiece.GetComponent(typeof(PieceScript));

		script.Player = playerIndex;
		
		script.position = new Vector2((int)pos.x, (int)pos.y);
		Pieces[(int)pos.x][(int)pos.y] = script;

		script.GetSign().GetComponent<SpriteRenderer>().sprite = cellSprites[playerIndex][type];


		// Opponent's pieces are shown from the back and mirrored.
		var isOpponent = playerIndex == PlayerScript.PLAYER_2;
		// From this device's view the opponent is PLAYER_2, except on the second multiplayer
		// device, where the roles swap.
		if (Config.IS_MULTIPLAYER) {
			bool isFirstPlayer = !Config.BLUETOOTH_GAME && PhotonNetwork.isMasterClient || Config.BLUETOOTH_GAME && Config.IS_FIRST_BLUETOOTH_PLAYER;
			if (!isFirstPlayer) {
				isOpponent = !isOpponent;
			}
		}

		// Opponent pieces get the back sprite and a negative Y scale.
		if (isOpponent) {
			script.GetSign().GetComponent<SpriteRenderer>().sprite = backSprites[playerIndex];
			script.transform.localScale = new Vector3(PIECE_SCALE, -PIECE_SCALE, 40);
		}

		script.Type = type; // Rock = 0, Scissors = 1, Paper = 2

		if (playerIndex == PlayerScript.PLAYER_2) {
			// PLAYER_2's SavedType starts at -1 until a challenge records its real type;
			// PLAYER_1's SavedType is filled with guesses by SetSuggestedTypes in single-player.
			script.SavedType = -1;
		}

		players[playerIndex].AddPiece(script);
	}

    // // Slecetable cell highlight.
    void ShowMoveGrid(Vector2 centerPosition)
    {        
		// Highlights the existing neighbours of centerPosition, up to 8: empty cells yellow, cells
		// with a piece not owned by playerToMove red; own-piece cells are left out. The new list
		// lets HideMoveGrid clear exactly these cells.
		Debug.Log("ShowMoveGrid centerPosition = "+centerPosition.x+":"+centerPosition.y);
		selectedCells = new List <CellScript>();

		Color32 selectColor;
		for (int x = (int)centerPosition.x-1; x <= (int)centerPosition.x+1; x++) 
		{
			for (int y = (int)centerPosition.y-1; y <= (int)centerPosition.y+1; y++) 
		    {
				if (x == (int)centerPosition.x && y == (int)centerPosition.y) {
					continue;
				}
				if (x < 0 || y < 0 || x >= GRID_WIDTH || y >= GRID_HEIGHT) {
					continue;
				}

				var script = Cells[x][y];
				if (script == null) {
					continue;
				}

				if (Pieces[x][y] != null) {
					if (Pieces[x][y].Player == playerToMove) {
						continue;
					} else {
						selectColor = Color.red;
					}
				} else {
					selectColor = Color.yellow;
				}
				script.selectColor = selectColor;
				script.isSelected = true;

				selectedCells.Add(script);
		    }
		}
    }

    /// <summary>
    /// Replaces the highlight list with just the two fighting cells, red for the first argument and
    /// green for the second, so HideMoveGrid clears them later; callers pass the attacker first.
    /// </summary>
    void ShowPiecesFighting(CellScript opponentPiece, CellScript localPlayerPiece) {
    	selectedCells = new List <CellScript>();

    		opponentPiece.selectColor = Color.red;
    		localPlayerPiece.selectColor = Color.green;
    		opponentPiece.isSelected = localPlayerPiece.isSelected = true;

    		selectedCells.Add(opponentPiece);
    		selectedCells.Add(localPlayerPiece);
    }

    // // Hide hilight.
    void HideMoveGrid()
    {
    	// Unselects every cell in selectedCells but keeps the list, so calling it twice is
    	// harmless; the next ShowMoveGrid or ShowPiecesFighting replaces the list.
    	if (selectedCells == null || selectedCells.Count == 0) {
			return;
		}

		for (int i = 0; i < selectedCells.Count; i++) {
			selectedCells[i].isSelected = false;
		}
    }

	/// <summary>
	/// Gives the turn to the local side, then checks for a win from that side's point of view.
	/// </summary>
	public void SwitchCurrentPlayerToLocal() {
		playerToMove = localPlayerIndex;
		CheckForWin();
	}

	// // After move animation ended switch to next player.
	private void NextMoveTimeout() {
		// Waits Config.MOVE_TIME_DELAY seconds in a coroutine before NextMove, so a finished
		// animation pauses before the turn passes.
		StartCoroutine(NextMoveDelayed());
	}

    IEnumerator NextMoveDelayed() {
		yield return new WaitForSeconds(Config.MOVE_TIME_DELAY);
		Debug.Log("NextMoveDelayed calling NextMove...");
		
		NextMove();
    }

	/// <summary>
	/// Ends a turn. In multiplayer it only reopens input, checks for a win and counts the move on
	/// this device's turn; playerToMove changes elsewhere. In single-player it toggles
	/// playerToMove, counts one move each time the turn passes to PLAYER_2, resets the selection,
	/// stops on a win and otherwise starts the AI.
	/// </summary>
	private void NextMove()
    {
        if (Config.IS_MULTIPLAYER) {
        	gameState = STATE_PLAYER_MOVE;
        	Config.INTERACTION_IS_FORBIDDEN = false;

			CheckForWin();

			if (playerToMove == localPlayerIndex) {
				_numberOfMoves++;
			}

			selectedPieceScript = null;
			targetPieceScript = null;

			return;
        }

		playerToMove = (playerToMove == PlayerScript.PLAYER_1 ? PlayerScript.PLAYER_2 : PlayerScript.PLAYER_1);

		if (playerToMove == PlayerScript.PLAYER_2) {
			_numberOfMoves++;
		}
		
		HideMoveGrid();
		selectedPieceScript = null;
		targetPieceScript = null;
		gameState = STATE_PLAYER_MOVE;

		// On a win the interaction lock stays set, so the board remains locked after the game
		// ends.
		if (CheckForWin()) {
			return;
		}

		Config.INTERACTION_IS_FORBIDDEN = false;

		if (!Config.IS_MULTIPLAYER && playerToMove == PlayerScript.PLAYER_2) {
			AIMove();
		}
    }

    /// <summary>
    /// Resolves a challenge after 8 seconds (5 in debug) with the popup shown. Equal types leave
    /// both pieces; if the attacker wins, it moves into the defender's cell and the defender is
    /// removed; otherwise the attacker is removed. Then pieces hidden from this device turn face
    /// down again and the turn advances.
    /// </summary>
    IEnumerator TimedChallenge()
	{
		// Only the device that made the hit sends it, using the cells recorded at click time.
		if (Config.IS_MULTIPLAYER && isCurrentPlayersHit) {
			SendMovementData(oldHitPosition, newHitPosition, true);
		}


		if (selectedPieceScript != null && targetPieceScript != null) {
			Debug.Log("Challenge start selected:"+selectedPieceScript.Type+" vs target:"+targetPieceScript.Type);
		}

		float seconds = Config.DEBUG ? 5f : 8f;
		yield return new WaitForSeconds (seconds);

		// If either fighter was cleared during the wait, the challenge is dropped and flipped
		// pieces are turned back.
		if (selectedPieceScript != null && targetPieceScript != null) {
			Debug.Log("selected:"+selectedPieceScript.Type+" vs target:"+targetPieceScript.Type);
		} else {
			UnflipAllFlipedPieces();
			yield break;
		}

		// When the attacker wins, the callback of its move animation (the current
		// _onMoveAnimationEnd) advances the turn, so NextMoveTimeout is called below only in the
		// other cases.
		bool winningPieceMoving = false;

		// // There was challenge

		if (selectedPieceScript.Type == targetPieceScript.Type) // Both of one type
		{
			Debug.Log("Equal");
		}
        
		else if (selectedPieceScript.Wins(targetPieceScript.Type)) // Selected wins
		{
			Debug.Log("selectedPieceScript wins");
			// Moving onto the defender's cell overwrites its Pieces slot, so the defender is off
			// the grid before RemovePiece drops it from its player.
			MovePieceToCell(selectedPieceScript, new Vector2 (targetPieceScript.position.x, targetPieceScript.position.y));
			
			if (Config.IS_MULTIPLAYER) {		
				players[targetPieceScript.Player].RemovePiece(targetPieceScript);
			} else {
				GetOpponent().RemovePiece(targetPieceScript);
			}
			
			winningPieceMoving = true;
		}

		else // Target wins
		{
			Debug.Log("targetPieceScript wins");
			var playerNumber = playerToMove;
			
			if (Config.IS_MULTIPLAYER) {		
				players[selectedPieceScript.Player].RemovePiece(selectedPieceScript);
			} else {
				players[playerNumber].RemovePiece(selectedPieceScript);
			}
		}

		// Close challenge popup.
		challengePopup.SetActive(false);
		Debug.Log("Challenge end");
		// Single-player turns the AI's PLAYER_2 pieces face down whatever their role; multiplayer
		// turns down the opponent's piece, target or attacker depending on who made the hit.
		if (!Config.IS_MULTIPLAYER && targetPieceScript != null && targetPieceScript.Player == PlayerScript.PLAYER_2) {
			targetPieceScript.Unflip();	
		}
		if (Config.IS_MULTIPLAYER && targetPieceScript.Player != localPlayerIndex && isCurrentPlayersHit) {
			targetPieceScript.Unflip();	
		}
		if (Config.IS_MULTIPLAYER && selectedPieceScript.Player != localPlayerIndex && !isCurrentPlayersHit) {
			selectedPieceScript.Unflip();	
		}
		
		if ((Config.IS_MULTIPLAYER && selectedPieceScript.Player != localPlayerIndex) ||
			(!Config.IS_MULTIPLAYER && selectedPieceScript != null && selectedPieceScript.Player == PlayerScript.PLAYER_2)) {
			selectedPieceScript.Unflip();	
		}

		if (!winningPieceMoving) {
			NextMoveTimeout();
		}

		// In multiplayer a received hit gives the turn back to this device, while a hit this
		// device made shows the lock message instead.
		if (Config.IS_MULTIPLAYER) {
			if (!isCurrentPlayersHit) {
				SwitchCurrentPlayerToLocal();
			} else {
				ShowMultiplayerLockMessage();
			}
		}
		

		HideMoveGrid();
		gameState = STATE_PLAYER_MOVE;
	}

	/// <summary>
	/// TimedChallenge calls it only in single-player, where it returns the side that is not
	/// playerToMove.
	/// </summary>
	PlayerScript GetOpponent() {
		if (Config.IS_MULTIPLAYER) {
			bool isFirstPlayer = !Config.BLUETOOTH_GAME && PhotonNetwork.isMasterClient || Config.BLUETOOTH_GAME && Config.IS_FIRST_BLUETOOTH_PLAYER;
			return isCurrentPlayersHit ? (isFirstPlayer ? players[0] : players[1]) : (isFirstPlayer ? players[1] : players[0]);
		}

		return playerToMove == PlayerScript.PLAYER_1 ? players[1] : players[0];
	}

	/// <summary>
	/// Starts the move animation with the current callback, then updates the grid at once. The old
	/// slot is cleared using piece.position before that position is overwritten, so the order of
	/// these three lines matters.
	/// </summary>
	private void MovePieceToCell(PieceScript piece, Vector2 cell) {

		var cellScript = Cells[(int)cell.x][(int)cell.y];

		if (Config.IS_MULTIPLAYER) {
			_onMoveAnimationEnd = NextMove;
		}

		piece.SetMoveCallback(_onMoveAnimationEnd);
		piece.MoveTo(cell);

		Pieces[(int)piece.position.x][(int)piece.position.y] = null;
		piece.position = new Vector2(cell.x, cell.y);
		Pieces[(int)cell.x][(int)cell.y] = piece;
	}

    /// <summary>
    /// Judges the game from playerToMove's side and reports it from the local side's view,
    /// returning true when the game ended. Checked in order: a side with no pieces, neither side
    /// able to win (draw), then all three of playerToMove's home win cells held by opposing pieces
    /// of the matching type.
    /// </summary>
    private bool CheckForWin()
    {
        PlayerScript opponent = (playerToMove == PlayerScript.PLAYER_1 ? players[1] : players[0]);

		if (players[playerToMove].PiecesCount() == 0) { // Lost all pieces.
			
			if (playerToMove == localPlayerIndex) {
				Debug.Log("You lost!");
                gameEnded = true;
				uiController.ShowGameLostMessageAndStatUpdate(_numberOfMoves);
			} else {
				Debug.Log("You won!");
                gameEnded = true;
				uiController.ShowGameWonMessageAndStatUpdate(_numberOfMoves, opponent.PiecesCount());
			}
			return true;

		} else if (opponent.PiecesCount() == 0) {
			if (playerToMove == localPlayerIndex) {
				Debug.Log("You won!");
                gameEnded = true;
				uiController.ShowGameWonMessageAndStatUpdate(_numberOfMoves, players[playerToMove].PiecesCount());
			} 
			if (playerToMove != localPlayerIndex) {
				Debug.Log("You lost!");
                gameEnded = true;
				uiController.ShowGameLostMessageAndStatUpdate(_numberOfMoves);
			}
			return true;
		}

		// In multiplayer the flags come from fixed indexes instead of relative to playerToMove;
		// only the case where both are false is acted on, so the outcome is the same.
		bool opponentCanStillWin;
		bool playerCanStillWin;
		if (Config.IS_MULTIPLAYER) {
			opponentCanStillWin = players[PlayerScript.PLAYER_1].CanStillWin();
			playerCanStillWin = players[PlayerScript.PLAYER_2].CanStillWin();
		} else {
			opponentCanStillWin = opponent.CanStillWin();
			playerCanStillWin = players[playerToMove].CanStillWin();
		}
		

		if (opponentCanStillWin == false && playerCanStillWin == false) { // If both people can not still win make it a draw.
			Debug.Log("Draw!");
            gameEnded = true;
			uiController.ShowGameDrawMessageAndStatUpdate(_numberOfMoves, opponent.PiecesCount());
			return true;
		}

		// playerToMove's home row is 0 for PLAYER_1 and 8 for PLAYER_2, and x 2 to 4 are checked:
		// blue rock, scissors and paper on (2,0), (3,0), (4,0) give win_pieces 3, so PLAYER_1
		// loses.
		int start_pos = (playerToMove == PlayerScript.PLAYER_1 ? 0 : GRID_HEIGHT-1);

		int win_pieces = 0;
		for (int i = 2; i <= GRID_WIDTH-1-2; i++) {
			// Prevent all null errors.
			if (Pieces[i][start_pos] == null) {
				continue;
			}

			if (Pieces[i][start_pos].Player != playerToMove && Pieces[i][start_pos].Type == Cells[i][start_pos].winType) {
				win_pieces++;
			}
		}

		if (win_pieces == 3) {
			if (playerToMove == localPlayerIndex) {
				Debug.Log("You lost!");
                gameEnded = true;
				uiController.ShowGameLostMessageAndStatUpdate(_numberOfMoves);
			} else {
				Debug.Log("You have won!");
                gameEnded = true;
    				uiController.ShowGameWonMessageAndStatUpdate(_numberOfMoves, opponent.PiecesCount());
			}
			return true;
		}

		return false;
    }

    /// <summary>
    /// True only inside the array on a slot holding a cell; the raw float bounds are tested before
    /// truncation, so (-0.5, 2) is rejected by x &lt; 0, and || short-circuits before
    /// Cells[x].Length is read.
    /// </summary>
    private bool IsValidCell(Vector2 cellPosition) {
		if (cellPosition.x < 0 || cellPosition.y < 0 || cellPosition.x >= Cells.Length || cellPosition.y >= Cells[(int)cellPosition.x].Length) {
			return false;
		}

		if (Cells[(int)cellPosition.x] == null || Cells[(int)cellPosition.x][(int)cellPosition.y] == null) {
			return false;
		}

		return true;
	}

	/// <summary>
	/// Returns the candidate with the smallest Manhattan distance to posToGetCloseTo when
	/// attacking, or the largest otherwise, keeping the earlier one on ties. Target (3,0) with
	/// candidates (2,2) and (3,1) gives distances 3 and 1, so (3,1) wins; the list must not be
	/// empty.
	/// </summary>
	private Vector2 FindBestPosition(List<Vector2> positionsToMove, Vector2 posToGetCloseTo, bool positionForAttack = true) {
		Vector2 bestPosition = positionsToMove[0];
		int minDistance = positionForAttack ? 999 : -1;

		//go through all possible positions and see which is closest to player we want to get close to. It is done since AI decided 
		//which piece to move after seeing how far does each piece have to travel.

		for (int j = 0; j < positionsToMove.Count; j++) {
			int distanceBestPosition = (int)(Mathf.Abs(posToGetCloseTo.x - positionsToMove[j].x) + Mathf.Abs(posToGetCloseTo.y - positionsToMove[j].y));

			if (positionForAttack) { // Count attempt so cut the distance
				if (distanceBestPosition < minDistance) {
					minDistance = distanceBestPosition;
					bestPosition = positionsToMove[j];
				}
			} else {
				if (distanceBestPosition > minDistance) {
					minDistance = distanceBestPosition;
					bestPosition = positionsToMove[j];
				}
			}
			
		}

		return bestPosition;
	}

	// --------------------------------------------------------------
	// The following functions are used for AI logic.
	//---------------------------------------------------------------

	private void AIMove() 
	{
		// Chooses and plays one move for PLAYER_2. It collects each AI piece with a legal
		// neighbour, then tries in order to attack an enemy whose known SavedType it beats, to
		// retreat a revealed piece from adjacent enemies, or to advance the piece nearest row 0
		// toward the win cell of its type. Lower difficulties may swap in a random move, and a
		// piece used four times running can be replaced.
		Config.INTERACTION_IS_FORBIDDEN = true;

		//basically a 3d array in which i store where every piece can go. The first piece will be stored in array 0, second in 1 etc.
		//so to the end of this for loop movesList will be filled by every move AI can play.
		List <PieceScript> pieces = new List <PieceScript>();
		List <List <Vector2> > movesList = new List <List <Vector2> >();
		// pieces and movesList stay parallel: movesList[k] holds the empty or enemy neighbours of
		// pieces[k], and a piece with no such neighbour is in neither list.
		for (int i = 0; i < players[PlayerScript.PLAYER_2].PiecesCount(); i++) {
			PieceScript piece = players[PlayerScript.PLAYER_2].GetPiece(i);
			//Adds all cells around current piece to positionsToMove. We want to check all 8 of them
			//to see which piece is the best choice to play with in current situation.
			List <Vector2> positionsToMove = new List <Vector2>();
			positionsToMove.Add(new Vector2(piece.position.x-1, piece.position.y-1));
			positionsToMove.Add(new Vector2(piece.position.x-1, piece.position.y));
			positionsToMove.Add(new Vector2(piece.position.x-1, piece.position.y+1));
			positionsToMove.Add(new Vector2(piece.position.x, piece.position.y-1));
			positionsToMove.Add(new Vector2(piece.position.x, piece.position.y+1));
			positionsToMove.Add(new Vector2(piece.position.x+1, piece.position.y-1));
			positionsToMove.Add(new Vector2(piece.position.x+1, piece.position.y));
			positionsToMove.Add(new Vector2(piece.position.x+1, piece.position.y+1));

			bool wasAddedToList = false;

			//For every position we want to check the validity. We discard the ones that are disallowed.
			for (int j = 0; j <= 7; j++) {
				Vector2 posValue = positionsToMove[j];
				if (IsValidCell(new Vector2(posValue.x, posValue.y))) {
					if (Pieces[(int)posValue.x][(int)posValue.y] == null || 		//either the cell is empty
						Pieces[(int)posValue.x][(int)posValue.y].Player != piece.Player) { 	//or it is occupided by a rival

						if (!wasAddedToList) {
							pieces.Add(piece);						
						}
						wasAddedToList = true;

						if (movesList.Count < pieces.Count) {
							movesList.Add(new List <Vector2>());
						}
						movesList [pieces.Count-1].Add(new Vector2(posValue.x, posValue.y));
					}
				}
			}
		}

		float probability;
		Vector2 posToMove = new Vector2(0,0);
		bool enemyAttacked = false;

        int moveNum = UnityEngine.Random.Range(0, pieces.Count - 1);

		int attackAttempt = 0;

		//we check how far would one piece have to travel to reach the rival. First neighbouring cells are checked, then cells two steps away.
		List <Vector2> attackingPositions = new List<Vector2>();
		List <Vector2> testWhereToGet = new List<Vector2>();
		List <List <Vector2> > bestChoices = new List<List<Vector2>>();
		Vector2 tempPos;
		bool found_enemy_near = false;
		List <int> indexes = new List<int>();

		// Pass 1 looks for enemies one step away, pass 2 two steps away; the loop stops at the
		// first pass that finds any, and attackAttempt ends as 1 only when an enemy was adjacent.
		for (int j = 1; j <= 2; j++) {
			attackAttempt++;
			attackingPositions = new List<Vector2>();
			testWhereToGet = new List<Vector2>();
			bestChoices = new List<List<Vector2>>();
			indexes = new List<int>();

			//go through all pieces to see which player we want to attack and does it have a chance to win.
			for (int i = 0; i < pieces.Count; i++) {
				tempPos = new Vector2(pieces [i].position.x, pieces [i].position.y);

				// EnemiesNear compares against playerToMove, which is PLAYER_2 during the AI turn,
				// so it returns PLAYER_1 pieces.
				List <Vector2> enemiesNear = EnemiesNear(tempPos, j);
				if (enemiesNear == null) {
					testWhereToGet.Add(tempPos);
					continue;
				}

				indexes.Add(i);
				found_enemy_near = true;
				attackingPositions.Add(tempPos);
				bestChoices.Add(enemiesNear);
			}

			if (found_enemy_near) {
				break;
			}
		}

		if (attackingPositions.Count > 0) {
			for (int playerIndex = 0; playerIndex < attackingPositions.Count; playerIndex++) {
				for (int j = 0; j < bestChoices[playerIndex].Count; j++) {
					PieceScript itemAttacking = Pieces [(int)attackingPositions[playerIndex].x] [(int)attackingPositions[playerIndex].y];

					// The enemy is judged by SavedType, the AI's current belief about its type,
					// not by its hidden real type.
					if (itemAttacking.Wins(Pieces [(int)bestChoices [playerIndex] [j] .x][(int)bestChoices [playerIndex] [j] .y].SavedType) == true) {

						selectedPieceScript = itemAttacking;
						// An adjacent enemy is attacked directly; one two steps away is approached
						// through the move target closest to it.
						if (attackAttempt == 1) {
							posToMove = bestChoices [playerIndex] [j];
						} else {
							posToMove = FindBestPosition(movesList [indexes[playerIndex]], bestChoices [playerIndex] [j], true);
						}
						enemyAttacked = true;

						break;
					}
				}
				if (enemyAttacked) {
					break;
				}
			}

			// Retreat is tried only when an enemy is adjacent; it picks one adjacent enemy at
			// random and a random empty cell with no enemy next to it.
			if (!enemyAttacked && attackAttempt <= 1) {
				for (int playerIndex = 0; playerIndex < attackingPositions.Count; playerIndex++) {
					List <Vector2> temp = PositionsToRetreatFrom(new Vector2(attackingPositions[playerIndex].x, attackingPositions[playerIndex].y), bestChoices[playerIndex][UnityEngine.Random.Range(0, bestChoices [playerIndex].Count)]);

					if (temp != null && temp.Count > 0) {
						// Only pieces whose SavedType equals their real type retreat; AI pieces
						// start at SavedType -1, so only those already revealed by a challenge
						// qualify.
						if (Pieces[(int)attackingPositions[playerIndex].x][(int)attackingPositions[playerIndex].y].SavedType != Pieces[(int)attackingPositions[playerIndex].x][(int)attackingPositions[playerIndex].y].Type) {
							continue;
						}
						selectedPieceScript = Pieces[(int)attackingPositions[playerIndex].x][(int)attackingPositions[playerIndex].y];
						posToMove = temp[UnityEngine.Random.Range(0, temp.Count)];
						enemyAttacked = true;

						break;
					}		
				}
			}
		}

		// No attack or retreat: move the most advanced piece towards its win cell.
		if (attackingPositions.Count == 0 || !enemyAttacked) {
			// Red's three win cells indexed by type (rock 0, scissors 1, paper 2), the same order
			// as the winType values set in Start.
			Vector2[] startPositions = new Vector2[3];
			startPositions[0] = new Vector2(2,0);
			startPositions[1] = new Vector2(3,0);
			startPositions[2] = new Vector2(4,0);

			PieceScript enePiece = pieces[0];
			int upper_limit = 9;
			int move_number = 0;
			for (int i = 0; i < pieces.Count; i++) {
				// While more than one piece remains, pieces already on the win cell of their own
				// type are skipped; among the rest the one with the smallest y, nearest row 0,
				// wins, earliest on ties, and starting upper_limit at 9 lets any row qualify.
				if (
						movesList [i].Count < 1 || (
							pieces [i].Type == PieceScript.TYPE_ROCK && pieces [i].position == startPositions[0] || 
							pieces [i].Type == PieceScript.TYPE_SCISSORS && pieces [i].position == startPositions[1] ||
							pieces [i].Type == PieceScript.TYPE_PAPER && pieces [i].position == startPositions[2]
						) &&
						pieces.Count > 1
						) {
					continue;
				}

				if (pieces [i].position.y < upper_limit) {
					move_number = i;
					upper_limit = (int)pieces [i].position.y;
					enePiece = pieces [i];
				}
			}

			selectedPieceScript = enePiece;
			// FindBestPosition defaults to attack mode, so the chosen neighbour is the one closest
			// to the win cell matching the piece's type.
			posToMove = FindBestPosition(movesList [move_number], startPositions[selectedPieceScript.Type]);
		}

		//add probability for EASY or MEDIUM difficulty
		if (Config.AI_DIFFICULTY == Config.AI_LOW || Config.AI_DIFFICULTY == Config.AI_MEDIUM) {
			// Random.Range with int bounds excludes the upper one, giving 1 to 98: low difficulty
			// (100) always makes a random move, medium (45) for 45 of the 98 values.
			probability = UnityEngine.Random.Range(1,99);
			float probabilitySucceed = 0;
			switch (Config.AI_DIFFICULTY) {
				case Config.AI_LOW: probabilitySucceed = 100; break;
				case Config.AI_MEDIUM: probabilitySucceed = 45; break;
			}
			if (probability <= probabilitySucceed) {
				Debug.LogError("EASY TYPE MOVE MADE. value =" + probability);
				//EASY
				moveNum = UnityEngine.Random.Range(0, pieces.Count);
				selectedPieceScript = pieces [moveNum];
				posToMove = movesList [moveNum] [UnityEngine.Random.Range (0, movesList [moveNum].Count)];
				enemyAttacked = true;
			}
		}

		// A repeat of the same piece grows the streak; from the fourth repeat, and only when no
		// enemy was adjacent, a random piece and target replace the choice and the streak restarts
		// at 1.
		if (lastAIPieceMoved == selectedPieceScript) {
			numberOfMovesWithSamePiece++;
			if (numberOfMovesWithSamePiece >= 4) {
				if (attackAttempt > 1) {
					moveNum = UnityEngine.Random.Range(0, pieces.Count);
					selectedPieceScript = pieces [moveNum];
					posToMove = movesList [moveNum] [UnityEngine.Random.Range (0, movesList [moveNum].Count)];
					enemyAttacked = true;
					numberOfMovesWithSamePiece = 1;
					lastAIPieceMoved = selectedPieceScript;
					Debug.LogError ("Too Much times moved!!!!");
				}
			}
		} else {
			lastAIPieceMoved = selectedPieceScript;
			numberOfMovesWithSamePiece = 1;
		}

		// Every target comes from movesList, an enemy list or a retreat list, so an occupied
		// target is always an enemy: the AI piece flips, ContinueAIAttackPiece opens the popup and
		// TimedChallenge resolves it.
		if (Pieces[(int)posToMove.x][(int)posToMove.y] == null) { // If cell is empty move
			_onMoveAnimationEnd = NextMove;
			MovePieceToCell(selectedPieceScript, posToMove);

		} else {
			// If cell not empty attack piece
			targetPieceScript = Pieces[(int)posToMove.x][(int)posToMove.y];

			selectedPieceScript.Flip(new OnMoveAnimationEnd(ContinueAIAttackPiece));

			targetPieceScript.SavedType = targetPieceScript.Type;
			selectedPieceScript.SavedType = selectedPieceScript.Type;

			ShowPiecesFighting(Cells[(int)selectedPieceScript.position.x][(int)selectedPieceScript.position.y], Cells[(int)targetPieceScript.position.x][(int)targetPieceScript.position.y]);
		}
	}

	/// <summary>
	/// Runs when the AI piece's flip ends; if either fighter is missing it closes the popup and
	/// unflips instead of fighting.
	/// </summary>
	void ContinueAIAttackPiece() {
		challengePopup.SetActive(true);

		if (targetPieceScript != null && selectedPieceScript != null) {
			challengePopupScript.SetInfo(cellSprites, selectedPieceScript.Type, targetPieceScript.Type, false);
			StartCoroutine(TimedChallenge());
		} else {
			challengePopup.SetActive(false);
			UnflipAllFlipedPieces();
		}
	}

	//go through the list with and checks if there are any enemies around specified piece.
	//distanced is from how far will we check.
	private List <Vector2> EnemiesNear(Vector2 piecePosition, int distance = 1) {
		// Collects pieces not owned by playerToMove within the square of the given radius (radius
		// 2 covers 24 cells around the centre) and returns null, never an empty list, when there
		// are none.
		List <Vector2> enemyPieces = new List <Vector2>();

		for (int x = (int)piecePosition.x-distance; x <= (int)piecePosition.x+distance; x++) {
			for (int y = (int)piecePosition.y-distance; y <= (int)piecePosition.y+distance; y++) {
		        if (x == (int)piecePosition.x && y == (int)piecePosition.y) {
		            continue;
		        }

				if (!IsValidCell(new Vector2(x, y))) {
					continue;
				}

				if (Pieces[x][y] != null && Pieces[x][y].Player != playerToMove) {
					enemyPieces.Add(Pieces[x][y].position);
				}
		    }
		}

		return enemyPieces.Count > 0 ? enemyPieces : null;
	}

	//go through the list with and checks if there are cells that aren't occupided by enemies around specified piece.
	private List <Vector2> PositionsToRetreatFrom(Vector2 piecePosition, Vector2 enemyPosition) {
		// Returns the empty neighbour cells that have no enemy within one step, or null when there
		// are none.
		List <Vector2> posToRetreat = new List <Vector2>();

		for (int x = (int)piecePosition.x-1; x <= (int)piecePosition.x+1; x++) {
			for (int y = (int)piecePosition.y-1; y <= (int)piecePosition.y+1; y++) {
		        if (x == (int)piecePosition.x && y == (int)piecePosition.y) {
		            continue;
		        }

				if (!IsValidCell(new Vector2(x, y))) {
					continue;
				}

				if (Pieces[x][y] != null) {
					continue;
				}

				// If any enemies will be near player's piece, then don't retreat there.
				if (EnemiesNear(new Vector2(x,y), 1) == null) {
					posToRetreat.Add(new Vector2(x, y));
				}
		    }
		}

		return posToRetreat.Count > 0 ? posToRetreat : null;
	}

	/// <summary>
	/// Same radius-1 scan as EnemiesNear but collecting cells holding playerToMove's pieces;
	/// returns null instead of an empty list.
	/// </summary>
	private List <Vector2> OwnPiecesNear(Vector2 position) {
		List <Vector2> ownPieces = new List <Vector2>();

		for (int x = (int)position.x-1; x <= (int)position.x+1; x++) {
			for (int y = (int)position.y-1; y <= (int)position.y+1; y++) {
		        if (x == (int)position.x && y == (int)position.y) {
		            continue;
		        }

				if (!IsValidCell(new Vector2(x, y))) {
					continue;
				}

				if (Pieces[x][y] != null && Pieces[x][y].Player == playerToMove) {
					ownPieces.Add(new Vector2(x, y));
				}
		    }
		}

		return ownPieces.Count > 0 ? ownPieces : null;
	}
    

    // Piece placing phase.


	// --------------------------------------
	// Functions for placing pieces logic
	// --------------------------------------	

	public void InitPlacingPieces() {
        // Switches to the placing state, shows the start message and highlights this device's
        // empty start cells.
        gameState = STATE_PLAYER_PLACING;
        uiController.ShowStartPlacingMessage();
		StartPlacing();
	}

	private void StartPlacing() {
		ShowCellsForPlacing();
	}

	private void SelectCellForPlacing(Vector2 cellPos) {
		// Of this side's 15 start cells, keeps only cellPos highlighted, and only while it is
		// still empty; every other start cell is unselected.
		Vector2[] start_pos = red_start_pos;
		if (Config.IS_MULTIPLAYER) {
			bool isFirstPlayer = !Config.BLUETOOTH_GAME && PhotonNetwork.isMasterClient || Config.BLUETOOTH_GAME && Config.IS_FIRST_BLUETOOTH_PLAYER;
			if (!isFirstPlayer) {
				start_pos = blue_start_pos;
			}
		}


		for (int i = 0; i < 15; i++) 
		{
			CellScript script = Cells[(int)start_pos[i].x][(int)start_pos[i].y];

			if (start_pos[i].x == cellPos.x &&
			start_pos[i].y == cellPos.y &&
			Pieces[(int)start_pos[i].x][(int)start_pos[i].y] == null) {
				script.selectColor = Color.yellow;
				script.isSelected = true;
			} else {
				script.isSelected = false;
			}
		}
	}
	private void UnselectAllCellsForPlacing() {
		// Clears the highlight on all 15 start cells of this side when random placing ends the
		// placing phase.
		Vector2[] start_pos = red_start_pos;
		if (Config.IS_MULTIPLAYER) {
			bool isFirstPlayer = !Config.BLUETOOTH_GAME && PhotonNetwork.isMasterClient || Config.BLUETOOTH_GAME && Config.IS_FIRST_BLUETOOTH_PLAYER;
			if (!isFirstPlayer) {
				start_pos = blue_start_pos;
			}
		}

		for (int i = 0; i < 15; i++) 
		{
			CellScript script = Cells[(int)start_pos[i].x][(int)start_pos[i].y];
			script.isSelected = false;
		}
	}

	private void ShowCellsForPlacing() {
		// Highlights yellow every still-empty start cell of this side and unhighlights filled
		// ones, refreshing the choices after each placement or undo.
		Vector2[] start_pos = red_start_pos;
		if (Config.IS_MULTIPLAYER) {
			bool isFirstPlayer = !Config.BLUETOOTH_GAME && PhotonNetwork.isMasterClient || Config.BLUETOOTH_GAME && Config.IS_FIRST_BLUETOOTH_PLAYER;
			if (!isFirstPlayer) {
				start_pos = blue_start_pos;
			}
		}

		for (int i = 0; i < 15; i++) 
		{
			CellScript script = Cells[(int)start_pos[i].x][(int)start_pos[i].y];
			if (Pieces[(int)start_pos[i].x][(int)start_pos[i].y] == null) {
				script.selectColor = Color.yellow;
				script.isSelected = true;
			} else {
				script.isSelected = false;
			}
		}
	}

	/// <summary>
	/// Single-player only: gives each local piece a SavedType drawn at random from the local side's
	/// own type counts, so the AI starts with guesses that have the real mix of types but not their
	/// positions; with five of each type, each guessed type is handed out five times while stock
	/// lasts.
	/// </summary>
	private void SetSuggestedTypes() {
		// Select suggested types.
		int[] suggested_types = new int[3]; // Rock, Scissors, Paper
        suggested_types[PieceScript.TYPE_ROCK] = players[localPlayerIndex].GetPiecesCountByType(PieceScript.TYPE_ROCK);
        suggested_types[PieceScript.TYPE_SCISSORS] = players[localPlayerIndex].GetPiecesCountByType(PieceScript.TYPE_SCISSORS);
        suggested_types[PieceScript.TYPE_PAPER] = players[localPlayerIndex].GetPiecesCountByType(PieceScript.TYPE_PAPER);

		for (int i = 0; i < players[localPlayerIndex].PiecesCount(); i++) 
		{
			int typeIndex = 0; // Rock, Scissors, Paper

			for (int success = 0, tries = 0; success == 0 && tries < 1000; tries++) // 1000 tries is little hack
			{
				typeIndex = UnityEngine.Random.Range(0,3); // Rock, Scissors, Paper
				success = suggested_types[typeIndex];
			}

            PieceScript pieceScript = players[localPlayerIndex].Pieces()[i];
            pieceScript.SavedType = typeIndex;
			suggested_types[typeIndex]--;
		}
	}

	/// <summary>
	/// Handles the type popup's answer: creates the piece at placingPiecePos for this device's
	/// side, then either ends placing (move state, saving allowed, then the multiplayer ready event
	/// or SetSuggestedTypes) or re-highlights the free start cells.
	/// </summary>
	private void OnSelectPieceTypeCollback(int type, bool finishedPlacing) {
		selectPiecePopup.SetActive(false);
		Debug.Log("Selected piece at "+placingPiecePos.x+":"+placingPiecePos.y+" type is "+type+" finishedPlacing = "+finishedPlacing);

		int playerIndex = PlayerScript.PLAYER_1;
		// Parsed as (multiplayer, online and not master) or (Bluetooth and not first), and either
		// case places for PLAYER_2.
		if (Config.IS_MULTIPLAYER && !PhotonNetwork.isMasterClient && !Config.BLUETOOTH_GAME || Config.BLUETOOTH_GAME && !Config.IS_FIRST_BLUETOOTH_PLAYER) {
			playerIndex = PlayerScript.PLAYER_2;
		}

		CreatePieceAt(placingPiecePos, type, playerIndex);

		if (finishedPlacing) {
			Cells[(int)placingPiecePos.x][(int)placingPiecePos.y].isSelected = false;
			gameState = STATE_PLAYER_MOVE;

            uiController.canSaveGame = true;

            if (Config.IS_MULTIPLAYER) {
                if (multiplayerController == null) {
                    multiplayerController = GameObject.FindGameObjectsWithTag("MultiplayerController")[0];
                }
                GameMultiplayerScript mpscript = multiplayerController.GetComponent<GameMultiplayerScript>();
                mpscript.ProcessPlayerReadyEvent();
            } else {
                // Select suggested types.
                SetSuggestedTypes();
            }
            Debug.Log("game starts!");
		} else {
			ShowCellsForPlacing();
		}

		// Counts every answered placement, the last one included; from the fourth on, the
		// random-placing button is hidden.
		_piecesPlacedManually++;
		if (_piecesPlacedManually >= 4) {
			randomPlacingButton.gameObject.SetActive(false);
		}
	}

	/// <summary>
	/// On undo, hands the piece back to the select popup's counters, clears its grid slot, removes
	/// it from the local player and re-highlights the free start cells; otherwise it only closes
	/// the popup.
	/// </summary>
	private void OnAlterPieceCollback(bool undo) {
		alterPiecePopup.SetActive(false);

		Debug.Log("Undo = "+undo);
		if (undo) {
			selectPiecePopupSctipt.UndoPiece(selectedPieceScript);
			Pieces[(int)selectedPieceScript.position.x][(int)selectedPieceScript.position.y] = null;
			players[localPlayerIndex].RemovePiece(selectedPieceScript);
			selectedPieceScript = null;
			targetPieceScript = null;
			ShowCellsForPlacing();
		}
	}

	//helper function. Since we save cells positions into grid if want to know the exact world position you have to call this function
	//and specify the cell’s vector position on the grid.
	public Vector3 GetCellPosition(Vector2 cell) {
		// Uses the same 0.01 z offset as piece creation; cell must be a valid board cell, because
		// the slot is read without checks.
		return (new Vector3(Cells[(int)cell.x][(int)cell.y].transform.position.x, Cells[(int)cell.x][(int)cell.y].transform.position.y, Cells[(int)cell.x][(int)cell.y].transform.position.z - 0.01f));
	}

	/// <summary>
	/// Runs when a challenge flip ends and fills the popup in single-player or when this device
	/// made the hit; a received hit keeps what PlayOpponentsHit set. It then starts TimedChallenge,
	/// or, if a fighter is missing, closes the popup and unflips.
	/// </summary>
	private void ContinueChallengeAfterFlip() {
        challengePopup.SetActive(true);

		if (targetPieceScript != null && selectedPieceScript != null) {
			if (!Config.IS_MULTIPLAYER) {
				challengePopupScript.SetInfo(cellSprites, selectedPieceScript.Type, targetPieceScript.Type, true);
			} else if (isCurrentPlayersHit) {
				if (localPlayerIndex == PlayerScript.PLAYER_2) {
					challengePopupScript.SetInfo(cellSprites, targetPieceScript.Type, selectedPieceScript.Type, true);
				} else {
					challengePopupScript.SetInfo(cellSprites, selectedPieceScript.Type, targetPieceScript.Type, true);
				}
			}
			StartCoroutine(TimedChallenge());
		} else {
			challengePopup.SetActive(false);
			UnflipAllFlipedPieces();
		}
	}

	/// <summary>
	/// Single-player only: turns every flipped AI piece face down and resets the state to
	/// STATE_PLAYER_MOVE; in multiplayer it does nothing.
	/// </summary>
	private void UnflipAllFlipedPieces() {
		if (!Config.IS_MULTIPLAYER) {
			var pieces = players[PlayerScript.PLAYER_2].Pieces();
			foreach(var piece in pieces) {
				if (piece._isFliped) {
					piece.Unflip();
					gameState = STATE_PLAYER_MOVE;
				}
			}
		}
		
	}

    bool CanMakeMove() { 
    	return selectPiecePopup.GetActive() || alterPiecePopup.GetActive() || messageBox.GetActive() || gameEnded;
    }

    // // Sound button functions.

    public void ToggleSound()
    {
        // Toggles sound, stores it under 'sound_enabled' as 1 or 0 in PlayerPrefs so it survives
        // restarts, then updates the audio player and the button sprite.
        Config.SOUND_ENABLED = !Config.SOUND_ENABLED;
        int val = Config.SOUND_ENABLED ? 1 : 0;
        PlayerPrefs.SetInt("sound_enabled", val);
        PlayerPrefs.Save();

        GameAudioPlayerScript.instance.SetSound();
        UpdateToggleButtonImage();
    }

    void UpdateToggleButtonImage()
    {
        if (Config.SOUND_ENABLED) {
            toggleSoundButton.GetComponent<Image>().sprite = Resources.Load<Sprite>("Sprites/"+PreloaderScript.EXTRA_FILE_PATH+"b_sound_on");
        } else {
            toggleSoundButton.GetComponent<Image>().sprite = Resources.Load<Sprite>("Sprites/"+PreloaderScript.EXTRA_FILE_PATH+"b_sound_off");
        }
    }

    /// <summary>
    /// Ends manual placing by randomizing the rest of the local side, keeping pieces already placed
    /// and counting them as RandomizePiecesFor does, then starts play the same way the last manual
    /// placement does.
    /// </summary>
    public void PlacePiecesRandomly() {

		randomPlacingButton.gameObject.SetActive(false);
		selectPiecePopup.SetActive(false);

		// Recomputes local and opponent indexes with the same first-player rule as
		// GetPlayersIndexes before the local side is randomized.
		if (Config.IS_MULTIPLAYER) {
			bool isFirstPlayer = !Config.BLUETOOTH_GAME && PhotonNetwork.isMasterClient || Config.BLUETOOTH_GAME && Config.IS_FIRST_BLUETOOTH_PLAYER;
			if (isFirstPlayer) {
				localPlayerIndex = PlayerScript.PLAYER_1;
				opponentIndex = PlayerScript.PLAYER_2;
			} else {
				localPlayerIndex = PlayerScript.PLAYER_2;
				opponentIndex = PlayerScript.PLAYER_1;
			}
		}
		Debug.Log("localPlayerIndex = "+localPlayerIndex);
		RandomizePiecesFor(localPlayerIndex);
		UnselectAllCellsForPlacing();
		gameState = STATE_PLAYER_MOVE;
        uiController.canSaveGame = true;

        if (Config.IS_MULTIPLAYER) {
            if (multiplayerController == null) {
                multiplayerController = GameObject.FindGameObjectsWithTag("MultiplayerController")[0];
            }

            GameMultiplayerScript mpscript = multiplayerController.GetComponent<GameMultiplayerScript>();
            mpscript.ProcessPlayerReadyEvent();
        } else {
            SetSuggestedTypes();
        }

        Debug.Log("game starts!");
    }
}
