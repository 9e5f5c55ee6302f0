// How many crystals the player has found in a level (held against the level's crystal_limit).
public class LevelDropCrystalData
{
	public uint level_id;
	public int crystal;
}
