using System.Collections.Generic;

// A saved game: the moves made so far and every piece on the board.
public class FieldData {
	public int movesMade;
	public List<IconsData> icons = new List<IconsData>();

	public FieldData(int movesMade) {
		this.movesMade = movesMade;
	}

	public void AddItem(IconsData item) {
		icons.Add(item);
	}
}
