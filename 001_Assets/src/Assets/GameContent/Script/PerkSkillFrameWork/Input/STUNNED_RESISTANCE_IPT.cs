/*
 * Incoming stun turn count, returned by StunnedResistancce as originallyStunnedturn beside the
 * configured value.
 */
namespace GalriVo.PerkSkillFrameWork.Input
{
	public class STUNNED_RESISTANCE_IPT : CommandInput
	{
		public int stunnedturn;
		
		public STUNNED_RESISTANCE_IPT (int commandID) : base(commandID)
		{		
		}
	}
}
