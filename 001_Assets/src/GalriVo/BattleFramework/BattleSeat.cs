namespace GalriVo.BattleFramework
{
	// A place of the battle field as the wave set it: the monster standing there (MonsterEID), the level's enemy id it
	// was made from and its position. isMakeDirty: a monster is being spawned into it.
	public class BattleSeat
	{
		public uint MonsterEID;
		public uint enemyID;
		public float x;
		public float y;
		public bool isMakeDirty;
	}
}
