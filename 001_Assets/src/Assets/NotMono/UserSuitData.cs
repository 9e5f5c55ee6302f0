// An outfit the player owns; new_suit marks one not looked at yet.
public class UserSuitData
{
	public uint id;
	public bool new_suit;
}
