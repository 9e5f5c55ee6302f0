/*
 * Input for PoisonResistancce, which returns its configured percentage parameter as given.
 */
namespace GalriVo.PerkSkillFrameWork.Input
{
	public class POISON_RESISTANCE_IPT : CommandInput
	{
		public float percentage;
		
		
		public POISON_RESISTANCE_IPT (int commandID) : base(commandID)
		{		
		}
	}
}
