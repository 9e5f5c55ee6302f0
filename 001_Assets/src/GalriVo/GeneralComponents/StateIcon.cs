using GalriVo.CharacterFramework;
using GalriVo.MonsterFramework;

namespace GalriVo.GeneralComponents
{
	// The icon of a unit's state (its spriteIndex, -1 for none): on the team's de-buff bar of the LevelScene when a
	// doctor holds it, else on the monster.
	public static class StateIcon
	{
		public static void UpdateLabel(uint eid, int spriteIndex, int turnsRemaining)
		{
			if (spriteIndex < 0)
			{
				return;
			}
			if (DWCharacterManager.Instance.GetCharacterObjByEID(eid) != null)
			{
				LevelScene scene = SceneManager.instance.currentScene as LevelScene;
				if (scene != null && scene.DeBuffIcon.ContainsKey(spriteIndex))
				{
					scene.DeBuffIcon[spriteIndex].label.text = turnsRemaining.ToString();
				}
			}
			else
			{
				MonsterObject monster = DWMonsterManager.Instance.GetMonsterObjByEID(eid);
				if (monster != null)
				{
					monster.UpdateDebBuffLabel(spriteIndex, turnsRemaining);
				}
			}
		}

		public static void Remove(uint eid, int spriteIndex)
		{
			if (spriteIndex < 0)
			{
				return;
			}
			if (DWCharacterManager.Instance.GetCharacterObjByEID(eid) != null)
			{
				LevelScene scene = SceneManager.instance.currentScene as LevelScene;
				if (scene != null)
				{
					scene.RemoveDeBuffByIndex(spriteIndex);
				}
			}
			else
			{
				MonsterObject monster = DWMonsterManager.Instance.GetMonsterObjByEID(eid);
				if (monster != null)
				{
					monster.RemoveDeBuffByIndex(spriteIndex);
				}
			}
		}
	}
}
