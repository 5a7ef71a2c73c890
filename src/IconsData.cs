using UnityEngine;

// One piece of a saved game: its type, the type the computer holds for it, its player and its cell.
public class IconsData {
	public int type;
	public int possibleType;
	public int player;
	public Vector3 position;

	public IconsData(int type, int possibleType, int player, Vector3 position) {
		this.type = type;
		this.possibleType = possibleType;
		this.player = player;
		this.position = position;
	}
}
