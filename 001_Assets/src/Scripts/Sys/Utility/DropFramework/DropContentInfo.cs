// Something that can drop (or be rolled) in a drop list: its content and the chance of it in its list.
public class DropContentInfo
{
	public uint id;
	public uint type;
	public InGameContentInfo info;
	public float chance;

	public float getChance()
	{
		return chance;
	}
}
