using UnityEngine;

// The popup over a placed piece: its undo button takes the piece back, its cancel button keeps it.
public class AlterPiecePopupScript : MonoBehaviour {
	public AlterCallback callback;

	public void UndoClick() {
		callback(true);
	}

	public void CancelClick() {
		callback(false);
	}

	public delegate void AlterCallback(bool undo);
}
