/*
 * Idle wave state that names no next state itself, calls scene.monkey.TouchDialog every frame and
 * returns true for touches without acting on them.
 */
namespace GalriVo.GameStateFramework.LevelSceneState
{
    using UnityEngine;
    using GalriVo.Utility;
    using GalriVo.Utility.Tools;

    [LSGameState(LSGameStateMachine.StateID.WaveNoWork)]
    public class WaveNoWorkState : LSGameState
    {
        public WaveNoWorkState() { }

        public override bool onEnterState()
        {
            return true;
        }

        public override void onUpdate()
        {
            scene.monkey.TouchDialog();
        }

        public override bool HandleTouchEvent(StateInput stateInput)
        {
            return true;
        }

    }
}
