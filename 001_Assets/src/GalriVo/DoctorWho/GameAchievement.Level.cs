using System.Collections.Generic;

namespace GalriVo.DoctorWho
{
	// The reports of a won level (LevelScene's ReportAchievementData): apart from GameAchievement.cs so that the
	// rest of the achievements stand without the level scene.
	public static partial class GameAchievement
	{
		// Levels beaten, counted by the colour of the team (BeatLevelWith...).
		public static void ReportBeatLevels(LevelScene.ReportAchievementData data)
		{
			AddProperties(data, "BeatLevelWith");
		}

		// Enemies defeated, counted by colour (Defeat...Enemies).
		public static void ReportDefeatEnemies(LevelScene.ReportAchievementData data)
		{
			AddProperties(data, "Defeat");
		}

		public static void ReportUseAllyAbilitiseTimes(LevelScene.ReportAchievementData data)
		{
			AddProperties(data, LevelScene.ReportAchievementData.UseAllyAbilitise);
		}

		static void AddProperties(LevelScene.ReportAchievementData data, string prefix)
		{
			foreach (KeyValuePair<string, int> property in data.ReportProperty)
			{
				if (property.Key.StartsWith(prefix))
				{
					Add(property.Key, property.Value);
				}
			}
		}
	}
}
