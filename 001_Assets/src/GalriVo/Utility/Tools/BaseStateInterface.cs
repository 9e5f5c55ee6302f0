/*
 * State hooks: enter, update, leave, an int ShouldChangeState query, and touch handling.
 */
using UnityEngine;
namespace GalriVo.Utility.Tools
{
	public interface BaseStateInterface
	{
		bool onEnterState ();

		void onUpdate ();

		bool onLeaveState ();
		
		int ShouldChangeState();

		bool HandleTouchEvent( StateInput stateInput );

	}
}
