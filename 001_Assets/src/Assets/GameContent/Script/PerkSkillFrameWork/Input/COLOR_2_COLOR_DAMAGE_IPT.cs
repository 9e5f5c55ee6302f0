/*
 * Attack and defense colors; Color2ColorDamage needs both to match before it gives a nonzero
 * magnification.
 */
namespace GalriVo.PerkSkillFrameWork.Input
{
	public class COLOR_2_COLOR_DAMAGE_IPT : CommandInput
	{
		public int AttackColor;
		public int DefenseColor;
		
		public COLOR_2_COLOR_DAMAGE_IPT (int commandID) : base(commandID)
		{		
		}
	}
}
