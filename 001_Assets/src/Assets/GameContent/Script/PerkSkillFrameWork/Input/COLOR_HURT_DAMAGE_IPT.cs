/*
 * Color and damage that ColorHurtDamage scales into a hurt value when the colors match.
 */
namespace GalriVo.PerkSkillFrameWork.Input
{
	public class COLOR_HURT_DAMAGE_IPT : CommandInput
	{
		public int color;
		public int damage;
		
		public COLOR_HURT_DAMAGE_IPT (int commandID) : base(commandID)
		{		
		}
	}
}
