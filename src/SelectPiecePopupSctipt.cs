/*
 * A popup for choosing piece types during placement, with five pieces of each type. ResetCounters
 * fills the counts, and each type button takes one and calls the callback with whether all fifteen
 * are used. UndoPiece gives a piece back. Counts appear in two label sets, normal and top, and
 * SetAppearance decides which cell of each type is shown.
 */
using UnityEngine;
using UnityEngine.UI;

public class SelectPiecePopupSctipt : MonoBehaviour {
	public SelectCallback callback;

	public Text rockLeft;
	public Text scissorsLeft;
	public Text paperLeft;

	public Text rockLeftTop;
	public Text paperLeftTop;
	public Text scissorsLeftTop;

	public GameObject rockCell;
	public GameObject rockTopCell;

	public GameObject scissorsCell;
	public GameObject scissorsTopCell;

	public GameObject paperCell;
	public GameObject paperTopCell;

	public Image rockImage;
	public Image rockTopImage;
	public Image scrissorsImage;
	public Image scrissorsTopImage;
	public Image paperImage;
	public Image paperTopImage;

	public Sprite[] rockPiecesImages;
	public Sprite[] scrissorsPiecesImages;
	public Sprite[] paperPiecesImages;

	private Text[] textFieldsByType;
	private int[] typesLeft;

	public const int LAYOUT_NORMAL = 0;
	public const int LAYOUT_LEFT = 1;
	public const int LAYOUT_RIGHT = 2;
	public const int LAYOUT_BOTTOM = 3;

	// Use this for initialization
	void Start () {
		// The sprite index is 0, 2 or 4 by colour scheme, plus 1 for the second Bluetooth player;
		// black and white for the second player uses index 3.
		int piece_image_offset = 0;

		if (Config.COLOR_SCHEME == Config.COLOR_SCHEME_REDBLUE) {
			piece_image_offset = 0;
		} else if(Config.COLOR_SCHEME == Config.COLOR_SCHEME_BLACKWHITE) {
			piece_image_offset = 2;
		} else if(Config.COLOR_SCHEME == Config.COLOR_SCHEME_GOLDSILVER) {
			piece_image_offset = 4;
		}

		if(Config.BLUETOOTH_GAME && !Config.IS_FIRST_BLUETOOTH_PLAYER){
			piece_image_offset++;	
		}

		rockTopImage.sprite = rockImage.sprite = rockPiecesImages[piece_image_offset];
		scrissorsTopImage.sprite = scrissorsImage.sprite = scrissorsPiecesImages[piece_image_offset];
		paperTopImage.sprite = paperImage.sprite = paperPiecesImages[piece_image_offset];

	}
	
	// Update is called once per frame
	void Update () {
	
	}
	
	public void ResetCounters() {
		// Built once and indexed by the type constants 0 to 2.
		if(textFieldsByType == null) {
			textFieldsByType = new Text[3];

			textFieldsByType[PieceScript.TYPE_ROCK] = rockLeft;
			textFieldsByType[PieceScript.TYPE_SCISSORS] = scissorsLeft;
			textFieldsByType[PieceScript.TYPE_PAPER] = paperLeft;
		}
		
		// Must run before any click or undo, since typesLeft is created here.
		typesLeft = new int[]{5, 5, 5};
		
		for(int i = 0; i < 3; i++) {
			textFieldsByType[i].text = typesLeft[i].ToString();
		}

		rockLeftTop.text = "5";
		paperLeftTop.text = "5";
		scissorsLeftTop.text = "5";

	}
	

	public void RockClick(){
		OnTypeSelected(PieceScript.TYPE_ROCK);
	}

	public void ScissorsClick(){
		OnTypeSelected(PieceScript.TYPE_SCISSORS);
	}

	public void PaperClick(){
		OnTypeSelected(PieceScript.TYPE_PAPER);
	}



	private void OnTypeSelected(int type) {
		if(typesLeft[type] <= 0) {
			return;
		}
		
		typesLeft[type]--;

		textFieldsByType[type].text = typesLeft[type].ToString();
		
		// Called after the decrement, so placing the last of the fifteen pieces passes true.
		callback(type, (typesLeft[PieceScript.TYPE_ROCK] == 0 && typesLeft[PieceScript.TYPE_SCISSORS] == 0 && typesLeft[PieceScript.TYPE_PAPER] == 0));

		if(type == PieceScript.TYPE_ROCK) {
			rockLeftTop.text = typesLeft[PieceScript.TYPE_ROCK].ToString();
		}

		if(type == PieceScript.TYPE_PAPER) {
			paperLeftTop.text = typesLeft[PieceScript.TYPE_PAPER].ToString();
		}

		if(type == PieceScript.TYPE_SCISSORS) {
			scissorsLeftTop.text = typesLeft[PieceScript.TYPE_SCISSORS].ToString();
		}
	

		GameAudioPlayerScript.instance.PlaySound(GameAudioPlayerScript.SOUND_PIECE_PLACE);
		}

	public void UndoPiece(PieceScript piece) {
		// No upper bound is applied here; each undo raises that type's count by one.
		typesLeft[piece.Type]++;
		textFieldsByType[piece.Type].text = typesLeft[piece.Type].ToString();
		rockLeftTop.text = typesLeft[PieceScript.TYPE_ROCK].ToString();
		paperLeftTop.text = typesLeft[PieceScript.TYPE_PAPER].ToString();
		scissorsLeftTop.text = typesLeft[PieceScript.TYPE_SCISSORS].ToString();
	}

	public void SetAppearance(int layout) {
		// Each layout moves one type to its top cell: LEFT moves rock, RIGHT moves paper, BOTTOM
		// moves scissors, and NORMAL shows only the three normal cells.
		rockCell.SetActive(layout == LAYOUT_NORMAL || layout == LAYOUT_RIGHT || layout == LAYOUT_BOTTOM);
		paperCell.SetActive(layout == LAYOUT_NORMAL || layout == LAYOUT_LEFT || layout == LAYOUT_BOTTOM);
		rockTopCell.SetActive(layout == LAYOUT_LEFT);
		paperTopCell.SetActive(layout == LAYOUT_RIGHT);
		scissorsCell.SetActive(layout == LAYOUT_NORMAL || layout == LAYOUT_LEFT || layout == LAYOUT_RIGHT);
		scissorsTopCell.SetActive(layout == LAYOUT_BOTTOM);
	}

	/// <summary>
	/// Receives the chosen type and whether every type count has reached zero.
	/// </summary>
	public delegate void SelectCallback(int type, bool finishedPlacing);
}
