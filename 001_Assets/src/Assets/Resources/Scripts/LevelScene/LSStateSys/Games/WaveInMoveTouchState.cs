/*
 * Runs the player's move phase of a wave. Entry may pick an early exit (gift collection when no
 * monsters remain, a turn when checkturn says so), adds an obstacle and unlocks gem touches. Each
 * frame it updates monkey and touch time and refills the board, going to KeepTouch when gems were
 * removed or cells are empty. Touches reach the scene only while no transition is pending.
 */
namespace GalriVo.GameStateFramework.LevelSceneState
{
    using UnityEngine;
    using GalriVo.Utility.Tools;
    using GalriVo.MonsterFramework;
    using GalriVo.GemFramework;

    [LSGameState(LSGameStateMachine.StateID.WaveInMoveTouch)]
    public class WaveInMoveTouchState : LSGameState
    {
        public WaveInMoveTouchState() { }

        public override bool onEnterState()
        {
            if(DWMonsterManager.Instance.monsterObjects.Count == 0)
                _NextState = LSGameStateMachine.StateID.WaveGetGift;

            // This is checked after the monster count, so OnTurn overrides WaveGetGift when both
            // apply.
            if (scene.checkturn())
            {
                _NextState = LSGameStateMachine.StateID.OnTurn;
            }
            // While the flag is set, the obstacle is held back until onUpdate sees the gems
            // settled.
            if (!scene.isGeameOverStateToWaveInMoveTouchState)
            {
                scene.AddNewObstacle();
            }
            scene.LockTouchGem = false;
            return true;
        }

        public override void onUpdate()
        {
            scene.monkey.Update();

            scene.HandleTouchTime();
            bool hasGemRemoved = scene.FillEmptySpaces(3);

            if (hasGemRemoved || scene.ContainsEmptyCells())
            {
                scene.MoveGems(false);
                _NextState = LSGameStateMachine.StateID.KeepTouch;
            }

            if (scene.isGeameOverStateToWaveInMoveTouchState)
            {
                // Only the first gem that is not a crack-in-time gem is tested. If it is running
                // and fully opaque, the held-back obstacle is added and the flag cleared;
                // otherwise the check repeats next frame.
                foreach (GemSprite gem in DWGemManager.Instance.gemSprites)
                {
                    if (GemState.IsCrackInTimeGem(gem.eID))
                        continue;

                    if (gem.State == GemSprite.SpriteState.RUN && gem.alpha == 1f)
                    {
                        scene.AddNewObstacle();
                        scene.isGeameOverStateToWaveInMoveTouchState = false;
                        break;
                    }
                    else
                    {
                        break;
                    }
                }
            }
        }

        public override bool HandleTouchEvent(StateInput stateInput)
        {
            // Once a transition is pending, touches are refused with false.
            if (_NextState != LSGameStateMachine.StateID.None)
                return false;

            LSStateInput input = (LSStateInput)stateInput;
            bool result = true;
            switch (input.touchType)
            {
                case LSCtrlType.KTouchUp:
                    scene.onTouchEnded(input.touch);
                    break;

                case LSCtrlType.KTouchDown:
                    // Only touch-down passes on the scene's result; every other touch type reports
                    // true.
                    result = scene.onTouchBegan(input.touch);
                    break;

                case LSCtrlType.KTouchMove:
                    scene.onTouchMoved(input.touch);
                    break;

                case LSCtrlType.KTouchCancelled:
                    scene.CheckAndTransformTouchState();
                    break;

                default:
                    break;
            }
            return result;
        }
    }
}
