// An item in the player's bag (crystals, time fragments...): its unit id and how many the player holds.
public class ItemData
{
	public uint id;
	public int count;
}
