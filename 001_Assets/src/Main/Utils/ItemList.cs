// The bag items the main frame shows by id.
public enum ItemList
{
	// The crystal, the game's currency.
	CRYSTAL = (int)ClientConst.ConstGoldItemId,
}
