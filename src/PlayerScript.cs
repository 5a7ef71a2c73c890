/*
 * Keeps one player's piece list and per-type counts, updated on add and remove; CanStillWin
 * becomes false as soon as any of the three types runs out.
 */
using UnityEngine;
using System.Collections.Generic;

public class PlayerScript : MonoBehaviour {
	
	public const int PLAYER_1 = 0;
	public const int PLAYER_2 = 1;
	/// <summary>
	/// Shares the value 1 with PLAYER_2.
	/// </summary>
	public const int PLAYER_AI = 1;

	private List<PieceScript> _pieces;

	private int piecesRock = 0;
	private int piecesScissors = 0;
	private int piecesPaper = 0;
	
	void Awake () {
		_pieces = new List<PieceScript>();
	}
	
	// Use this for initialization
	void Start () {
	
	}
	
	// Update is called once per frame
	void Update () {
	
	}
	
	public void AddPiece(PieceScript piece) {
		_pieces.Add(piece);

		if(piece.Type == PieceScript.TYPE_ROCK) {
			piecesRock++;
		}else if(piece.Type == PieceScript.TYPE_SCISSORS) {
			piecesScissors++;
		}else if(piece.Type == PieceScript.TYPE_PAPER) {
			piecesPaper++;
		}
	}
	
	public void RemovePiece(PieceScript piece) {
		_pieces.Remove(piece);
		// Destroy takes effect at the end of the frame, so piece.Type can still be read below.
		Destroy(piece.gameObject);
		Destroy(piece);

		if(piece.Type == PieceScript.TYPE_ROCK) {
			piecesRock--;
		}else if(piece.Type == PieceScript.TYPE_SCISSORS) {
			piecesScissors--;
		}else if(piece.Type == PieceScript.TYPE_PAPER) {
			piecesPaper--;
		}
	}
	
	public int PiecesCount () {
		return _pieces.Count;
	}
	
	/// <summary>
	/// Returns the live list, so callers see later adds and removes.
	/// </summary>
	public List<PieceScript> Pieces () {
		return _pieces;
	}
	
	public int GetPiecesCountByType(int type) {
		if(type == PieceScript.TYPE_ROCK) {
			return piecesRock;
		}else if(type == PieceScript.TYPE_SCISSORS) {
			return piecesScissors;
		}else if(type == PieceScript.TYPE_PAPER) {
			return piecesPaper;
		}
		
		return 0;
	}
	
	public PieceScript GetPiece(int index) {
		// An index past the end returns null; a negative index still throws from the list indexer.
		if(index >= PiecesCount()) {
			return null;
		}
		return _pieces[index];
	}

	public bool CanStillWin() {
		Debug.Log("pieces piecesRock left:" + piecesRock + "pieces scrissors left:" + piecesScissors + "pieces piecesPaper left:" + piecesPaper);
		if(piecesRock <= 0 || piecesScissors <= 0 || piecesPaper <= 0) {
			return false;
		}
		return true;
	}
}
