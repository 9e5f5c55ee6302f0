/*
 * Starting step of the tutorial chain: on Handle it swaps the context's State for the tutorial
 * matching context.StateType, then subscribes the context's Update to Futile's per-frame signal.
 */
using GalriVo.UIFramework;

namespace GalriVo.UITutorial
{
	public class FirstState : State
	{
        public FirstState(TutorialContext context) : base (context)
		{
		}

        public override bool Start()
        {            
            return base.Start();
        }

		public override void Handle()
		{
            SwitchState ();
			Futile.instance.SignalUpdate += context.Update;
		}

		public override void SwitchState()
		{
			if(context.StateType==TutorialStateType.WELCOME)
			{
				context.State= new WelcomeTutorial(context);
                // Clearing HaveActive makes the next context.Update call ActiveTutorial, which
                // handles the state just assigned.
                context.HaveActive = false;               
			}
			else if(context.StateType==TutorialStateType.TEAM_SELECT)
			{                
                context.State = new TeamSelectTutorial(context);
                context.HaveActive = false;                
			}
			else if(context.StateType==TutorialStateType.TARDIS)
			{
				context.State= new TardisTutorial(context);
                context.HaveActive = false;
			}
			else
			{
				// Any other type, COMPLETE included, ends in FinalState.
				context.StateType=TutorialStateType.COMPLETE;                
                context.State = new FinalState(context);
                context.HaveActive = false;
            }
					
		}

	}
}
