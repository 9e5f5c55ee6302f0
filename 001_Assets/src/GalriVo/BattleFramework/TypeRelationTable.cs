using GalriVo.Utility.Tools;

namespace GalriVo.BattleFramework
{
	// The colour relations of the units and gems (1 red, 2 blue, 3 yellow, 4 green, 5 black): red is strong
	// against green, green against blue, blue against red, yellow and black against each other. A hit on a colour
	// it is strong against counts StrongRate, on the colour that is strong against it WeakRate, else NormalRate.
	public class TypeRelationTable : Singleton<TypeRelationTable>
	{
		public const float StrongRate = 2f;
		public const float WeakRate = 0.5f;
		public const float NormalRate = 1f;
		public const int TypeCount = 7;

		private const int RED = 1;
		private const int BLUE = 2;
		private const int YELLOW = 3;
		private const int GREEN = 4;
		private const int BLACK = 5;

		private float[,] m_DamageTable;

		public TypeRelationTable()
		{
			buildDamageTable();
		}

		public void buildDamageTable()
		{
			m_DamageTable = new float[TypeCount, TypeCount];
			for (int attack = 0; attack < TypeCount; attack++)
			{
				for (int defend = 0; defend < TypeCount; defend++)
				{
					m_DamageTable[attack, defend] = NormalRate;
				}
			}
			SetStrong(RED, GREEN);
			SetStrong(GREEN, BLUE);
			SetStrong(BLUE, RED);
			m_DamageTable[YELLOW, BLACK] = StrongRate;
			m_DamageTable[BLACK, YELLOW] = StrongRate;
		}

		private void SetStrong(int attack, int defend)
		{
			m_DamageTable[attack, defend] = StrongRate;
			m_DamageTable[defend, attack] = WeakRate;
		}

		// The rate of a hit of colour attackType on a unit of colour defendType; colours out of the table (0 none,
		// 6 heal) are neutral.
		public float GetRate(int attackType, int defendType)
		{
			if (attackType < 0 || attackType >= TypeCount || defendType < 0 || defendType >= TypeCount)
			{
				return NormalRate;
			}
			return m_DamageTable[attackType, defendType];
		}
	}
}
