/*
 * Starts a wave. Entry calls onWaveStart and refreshes the HP UI, and onUpdate keeps refilling and
 * moving gems until a pass removes nothing. It then applies the wave perk results and names Play.
 */
namespace GalriVo.GameStateFramework.LevelSceneState
{
    using UnityEngine;
    using GalriVo.Utility;
    using GalriVo.Utility.Tools;
    using GalriVo.PerkSkillFrameWork;
    using GalriVo.PerkSkillFrameWork.Input;
    using GalriVo.PerkSkillFrameWork.Output;

    [LSGameState(LSGameStateMachine.StateID.WaveStart)]
    public class WaveStartState : LSGameState
    {
        public WaveStartState() { }

        public override bool onEnterState()
        {
            scene.onWaveStart();

            scene.CallupdateHPUI();

            return true;
        }

        public override void onUpdate()
        {
            bool hasGemRemoved = scene.FillEmptySpaces(3);

            if (hasGemRemoved)
            {
                scene.MoveGems(false);
            }
            else
            {
                // Queries the perk system with WAVE_STRONG_IPT(20). For each totalPercentage entry
                // it runs DoubleToGemByType with 0, the key and the value as string arguments.
                var ipt = new WAVE_STRONG_IPT(20);
                WAVE_STRONG_OPT opt = (WAVE_STRONG_OPT)Singleton<PerkSkillSys>.Instance.TriggetCommand(ipt);
                foreach(var n in opt.totalPercentage)
                {
                    GMTool.HandleSingleCommand("DoubleToGemByType", new string[] {0.ToString(), n.Key.ToString(), n.Value.ToString()});
                }
                _NextState = LSGameStateMachine.StateID.Play;
            }
        }

        public override bool HandleTouchEvent(StateInput stateInput)
        {
            return true;
        }
    }
}
