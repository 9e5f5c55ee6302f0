using System.Collections.Generic;

// What can still drop in a drop list (UserData.droppableList: "LevelDrop" and each season's roll), by content key:
// enableList the droppable, disableList the outfits held back until their unit is owned.
public class DroppableLists
{
	public Dictionary<string, DropContentInfo> enableList = new Dictionary<string, DropContentInfo>();
	public Dictionary<string, DropContentInfo> disableList = new Dictionary<string, DropContentInfo>();
}
