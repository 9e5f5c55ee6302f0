/// <summary>
/// Holds a season entry: names, image, unsigned cost and lock flag.
/// </summary>
public class SeasonItem
{
	public string SeasonName;
	public string Title;
	public uint Cost;
	public string ItemImage;
	public bool Locked;
}
