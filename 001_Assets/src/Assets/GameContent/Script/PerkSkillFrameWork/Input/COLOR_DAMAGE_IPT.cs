/*
 * Current color and base damage; ColorDamage scales the damage only when its configured color
 * matches.
 */
namespace GalriVo.PerkSkillFrameWork.Input
{
	public class COLOR_DAMAGE_IPT : CommandInput
	{
		public int color;
		public int damage;
		
		public COLOR_DAMAGE_IPT (int commandID) : base(commandID)
		{		
		}
	}
}
