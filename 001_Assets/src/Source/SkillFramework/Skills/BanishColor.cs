/*
 * Skill that removes gems of one color. It locks gem touch, schedules an unlock 2.5 seconds later
 * through a tween chain, and asks the level scene to steal gems of the type in parameters[1].
 */
using GalriVo.Effects;
using GalriVo.Utility;
using GalriVo.Utility.GoKitTween;
using GalriVo.Utility.Tools;

namespace GalriVo.SkillFrameWork.Skills
{
	[Skill("BanishColor")]
	public class Skill_BanishColor:BaseCharacterSkill<Skill_BanishColor>
	{
		public Skill_BanishColor()
		{

		}
		
		#region implemented abstract members of Skill

		#pragma warning disable 414
		[GmMethod("BanishColor")]
		public override bool Run(string[] parameters)
		{
			if (parameters.Length < 2)
			{
				DebugUtils.Log("Not enough parameters, usage: BanishColor <EID><Color>");
				return false;
			}
			
			levelscene.LockTouchGem = true;
			GoTweenChain chain = Factory.CreateTweenChain();

			// Touch stays locked for this fixed delay, whatever the steal itself does.
			chain.appendDelay(2.5f);
			chain.setOnCompleteHandler(delegate(AbstractGoTween tween) {
				levelscene.LockTouchGem = false;
			});
			chain.play();

			levelscene.GMStealGemsOftype(new[]{parameters[1]});

			return true;
		}

		#pragma warning restore 414
		#endregion
	}
}
