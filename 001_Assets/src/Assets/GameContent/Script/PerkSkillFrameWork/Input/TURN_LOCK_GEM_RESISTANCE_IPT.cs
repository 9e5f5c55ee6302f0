/*
 * Incoming lock turn count, echoed by TurnLockGemResistancce as originallyLockTurn.
 */
namespace GalriVo.PerkSkillFrameWork.Input
{
	public class TURN_LOCK_GEM_RESISTANCE_IPT : CommandInput
	{
 		public int LockTurn;
		
		public TURN_LOCK_GEM_RESISTANCE_IPT (int commandID) : base(commandID)
		{		
		}      
	}
}
