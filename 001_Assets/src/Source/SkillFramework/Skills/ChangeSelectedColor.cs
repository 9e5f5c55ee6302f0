/*
 * Skill that recolors the gem currently grabbed in the level scene. It switches the grab mode,
 * then passes the gem's current type and the target color to GMGrabSelectedGem.
 */
using UnityEngine;
using GalriVo.Utility;
using GalriVo.CharacterFramework;
using GalriVo.GemFramework;
using GalriVo.Utility.Tools;
using GalriVo.Effects;

namespace GalriVo.SkillFrameWork.Skills
{
	[Skill("ChangeSelectedColor")]
	public class Skill_ChangeSelectedColor:BaseCharacterSkill<Skill_ChangeSelectedColor>
	{
		
		public Skill_ChangeSelectedColor()
		{

		}
		
		#region implemented abstract members of Skill
		#pragma warning disable 414
		[GmMethod("ChangeSelectedColor")]
		public override bool Run(string[] parameters)
		{
			if (parameters.Length < 2)
			{
				DebugUtils.LogWarning("Not enough parameters. usage ChangeSelectedColor <EID><Color>");
				return false;
			}
			
			// Without a grabbed gem there is nothing to recolor, so Run returns false and the grab
			// mode is left unchanged.
			if (levelscene == null || levelscene.grabGem == null)
			{
				return false;
			}
			
			levelscene.InGameGrabGemMode = LevelScene.GrabGemMode.ChangeSelectedColor;
			
			uint eid = levelscene.grabGem.eID;
			// Only the first entry of the gem's types list is taken as its current color.
			uint nowtype = DWGemManager.Instance.gemtypes[eid].types[0];
			levelscene.GMGrabSelectedGem(new[]{nowtype.ToString(), parameters[1]});
			
			return true;
		}
		#pragma warning restore 414
		#endregion
	}
}
