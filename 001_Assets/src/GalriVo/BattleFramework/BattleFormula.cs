using GalriVo.GeneralComponents;

namespace GalriVo.BattleFramework
{
	// The battle's maths. A match of n gems (n >= 3) is worth value * (1 + MatchGemBonus * (n - 3)); a move of c
	// combos multiplies by (1 + ComboBonus * (c - 1)); a hit then counts the colour relation to its target
	// (TypeRelationTable) and loses the target's defence, but never falls below 1.
	public static class BattleFormula
	{
		public const float MatchGemBonus = 0.25f;
		public const float ComboBonus = 0.25f;

		// A match's worth: value (a unit's attack or the team's heal) for gemTotal matched gems of colour type.
		public static float CalculateMatchGemDamage(float value, int gemTotal, int type)
		{
			if (gemTotal <= 3)
			{
				return value;
			}
			return value * (1f + MatchGemBonus * (gemTotal - 3));
		}

		public static int CalculateComboDamage(int value, int totalCombo)
		{
			if (totalCombo <= 1)
			{
				return value;
			}
			return (int)(value * (1f + ComboBonus * (totalCombo - 1)));
		}

		public static float CalculateRateByRestrictionRelation(int attackType, int defendType)
		{
			return TypeRelationTable.Instance.GetRate(attackType, defendType);
		}

		public static float CalculateTotalDamage(int damage, int attackType, int defend, int defendType)
		{
			float total = damage * CalculateRateByRestrictionRelation(attackType, defendType) - defend;
			return total < 1f ? 1f : total;
		}

		// A hit on a reflecting monster sends part of it back: the monster takes the rest, the team's damage of the
		// round (BattleSys.totalDamage) grows by the part.
		public static void CalulateReflectTotalDamage(BattleDamage battleDamage)
		{
			if (!ReflectState.IsReflect(battleDamage.targetEID))
			{
				return;
			}
			ReflectState reflect = ReflectState.entities[battleDamage.targetEID];
			if (reflect.color != 0 && reflect.color != battleDamage.triggertype)
			{
				return;
			}
			int reflected = (int)(battleDamage.Value * reflect.percentage);
			battleDamage.Value -= reflected;
			LevelScene scene = SceneManager.instance.currentScene as LevelScene;
			if (scene != null && scene.battleSys != null)
			{
				scene.battleSys.totalDamage += reflected;
			}
		}
	}
}
