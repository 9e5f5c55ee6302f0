namespace GalriVo.BattleFramework
{
	// One hit of the team in CharacterTurn: the doctor who deals it (AttacterEID; 0 and type Heal for the team's
	// heal), the monster it goes to (target: its index; targetEID), the matched colour it comes from (triggertype),
	// the colour it is shown in (colortype), the combos of the move and its value.
	public class BattleDamage
	{
		// Normal: one monster (the picked one, if any); all: every monster.
		public enum AttackType
		{
			Normal,
			all,
		}

		public enum BattleType
		{
			attack,
			Heal,
		}

		public uint AttacterEID;
		public int target;
		public uint targetEID;
		public int triggertype;
		public int colortype;
		public int Value;
		public int totalcombo;
		public AttackType attacktype = AttackType.Normal;
		public BattleType type = BattleType.attack;
	}
}
