namespace GalriVo.DoctorWho.Config
{
	// What one bonus point adds to a unit's attribute.
	public static class UnitAttributeFactor
	{
		// AT_* are the attribute rows of the upgrade menu (1 hp, 2 atk, 3 heal).
		public enum AttributeType
		{
			HP = 1,
			ATK = 2,
			HEAL = 3,
			AT_HP = HP,
			AT_ATK = ATK,
			AT_HEAL = HEAL
		}

		const int HP_PER_POINT = 5;
		const int ATK_PER_POINT = 2;
		const int HEAL_PER_POINT = 1;

		public static int MultFactor(AttributeType type, int points)
		{
			return Factor(type) * points;
		}

		public static float MultFactor(AttributeType type, float points)
		{
			return Factor(type) * points;
		}

		static int Factor(AttributeType type)
		{
			switch (type)
			{
				case AttributeType.HP:
					return HP_PER_POINT;
				case AttributeType.ATK:
					return ATK_PER_POINT;
				default:
					return HEAL_PER_POINT;
			}
		}
	}
}
