/*
 * Closes a wave. Entry calls CallWaveEnd and, when CheckIsEnd reports the level finished, names
 * Victory as the next state. Otherwise onUpdate waits for onWaveEnd to return true and then names
 * NoWork.
 */
namespace GalriVo.GameStateFramework.LevelSceneState
{
    using UnityEngine;
    using GalriVo.Utility;
    using GalriVo.Utility.Tools;
    using GalriVo.CharacterFramework;
    using GalriVo.GemFramework;

    [LSGameState(LSGameStateMachine.StateID.WaveEnd)]
    public class WaveEndState : LSGameState
    {
        public WaveEndState() { }

        public override bool onEnterState()
        {
            scene.CallWaveEnd();

            if (scene.CheckIsEnd())
            {
                LevelScene levelScene = SceneManager.instance.currentScene as LevelScene;
                if (levelScene != null)
                {
                    // Victory is not requested again when the machine already reports it as its
                    // current state.
                    if (levelScene.lsFiniteStatMachine.CurrentStateID != LSGameStateMachine.StateID.Victory)
                        _NextState = LSGameStateMachine.StateID.Victory;
                }
                else
                    _NextState = LSGameStateMachine.StateID.Victory;
                return true;
            }
            return true;
        }

        public override void onUpdate()
        {
            if (scene.onWaveEnd())
            {
                _NextState = LSGameStateMachine.StateID.NoWork;
            }
        }

        public override bool HandleTouchEvent(StateInput stateInput)
        {
            return true;
        }
    }
}
