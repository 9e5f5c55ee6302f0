/*
 * Gem total and lock count, echoed by CountLockGemResistancce next to its configured lock count.
 */
namespace GalriVo.PerkSkillFrameWork.Input
{
	public class COUNT_LOCK_GEM_RESISTANCE_IPT : CommandInput
	{
		public int TotalGemCount;
		public int LockCount;

		public COUNT_LOCK_GEM_RESISTANCE_IPT (int commandID) : base(commandID)
		{		
		}	
	}
}
