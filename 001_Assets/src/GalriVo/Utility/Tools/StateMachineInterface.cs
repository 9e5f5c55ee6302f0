/*
 * State machine contract: Init, a starting state ID, and per-update input.
 */
namespace GalriVo.Utility.Tools
{
	public interface StateMachineInterface
	{
		bool Init();
		void Update( StateInput stateInput );
		void SetInitialState( int stateID );
	}
}
