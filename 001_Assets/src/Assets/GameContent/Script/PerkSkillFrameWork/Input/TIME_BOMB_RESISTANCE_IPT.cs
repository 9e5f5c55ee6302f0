/*
 * Time bomb damage that TimeBombResistancce multiplies by its configured fraction, dropping any
 * fraction of the result.
 */
namespace GalriVo.PerkSkillFrameWork.Input
{
	public class TIME_BOMB_RESISTANCE_IPT : CommandInput
	{
		public int TimeBombDamage;
		
		public TIME_BOMB_RESISTANCE_IPT (int commandID) : base(commandID)
		{		
		}
	}
}
