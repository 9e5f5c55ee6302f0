/*
 * Carries the player's max HP and max heal, which AddBaseAttr scales by its configured multiplier.
 */
namespace GalriVo.PerkSkillFrameWork.Input
{
	public class ADD_BASE_ATTR_IPT : CommandInput
	{
		public int playerMaxhp;
		public int playerMaxheal;
		
		public ADD_BASE_ATTR_IPT (int commandID) : base(commandID)
		{		
		}
	}
}
