/*
 * Applies the move-time debuff as a move phase begins. In the Normal phase, onUpdate checks
 * whether any character has a MoveTimeState entry. If one does, it plays a clock effect, shortens
 * the touch time and decrements the debuff, then waits half a second before WaveInMoveTouch. The
 * phase field is reset on each entry, and expired MoveTimeState entries are removed when the state
 * is left.
 */
namespace GalriVo.GameStateFramework.LevelSceneState
{
    using UnityEngine;
    using GalriVo.Utility.Tools;
    using GalriVo.GeneralComponents;
    using GalriVo.MonsterFramework;
    using GalriVo.CharacterFramework;
    using GalriVo.Utility;
    using GalriVo.Effects;
    using GalriVo.BattleFramework;

    [LSGameState(LSGameStateMachine.StateID.WaveEarlyReaction)]
    public class WaveEarlyReactionState : LSGameState
    {
        enum MoveTimeMode
        {
            Normal,
            PlayEffect,
            MAX
        }
        /// <summary>
        /// Normal checks and applies the debuff; PlayEffect only waits for _EndTime.
        /// </summary>
        MoveTimeMode isMoveTimePlayEffect;
        private float _EndTime;

        public WaveEarlyReactionState() { }

        public override bool onEnterState()
        {
            isMoveTimePlayEffect = MoveTimeMode.Normal;
            return true;
        }

        public override void onUpdate()
        {
            int numOfSeconds = 0;
            bool isAlreadyPlayEffect = false;
            switch (isMoveTimePlayEffect)
            {
                // 検査Debuff & 発動_頭上ねじクロックEffecttimer
                case MoveTimeMode.Normal:
                    // When several characters carry the debuff, numOfSeconds keeps the seconds of
                    // the last one in list order. Only one effect and one time decrease are
                    // applied.
                    for (int i = 0; i < DWCharacterManager.Instance.characterObjects.Count; ++i)
                    {
                        CharacterObject characterObj = DWCharacterManager.Instance.characterObjects[i];

                        if (MoveTimeState.entities.ContainsKey(characterObj.EID))
                        {
                            numOfSeconds = MoveTimeState.entities[characterObj.EID].seconds;
                            DebugUtils.Log("WaveEarlyReactionState onUpdate MoveTimeState Seconds : " + numOfSeconds);
                            isAlreadyPlayEffect = true;
                        }
                    }

                    if(isAlreadyPlayEffect)
                    {
                        LevelScene scene = SceneManager.instance.currentScene as LevelScene;
                        // Without a LevelScene the debuff cannot be applied, so the state moves
                        // straight on.
                        if (null == scene)
                        {
                            _NextState = LSGameStateMachine.StateID.WaveInMoveTouch;
                        }
                        else
                        {
                            // With no monsters left, the effect, the time decrease and the
                            // decrement are skipped, but the half-second wait still happens.
                            if (DWMonsterManager.Instance.monsterObjects.Count > 0)
                            {
                                EffectManager.Instance.PlayEffect("MoveTimeClock", new Vector2(320, 200), null);
                                // The arguments go as strings: the seconds found above, then 1.
                                scene.GMDecreaseTouchTime(new string[2] { numOfSeconds.ToString(), 1.ToString() });
                                MoveTimeState.Decrement();
                            }

                            isMoveTimePlayEffect = MoveTimeMode.PlayEffect;
                            _EndTime = Time.time + 0.5f;
                        }
                    }
                    else
                    {
                        _NextState = LSGameStateMachine.StateID.WaveInMoveTouch;
                    }
                    break;

                case MoveTimeMode.PlayEffect:
                    if (Time.time < _EndTime)
                        return;
                    
                    _NextState = LSGameStateMachine.StateID.WaveInMoveTouch;
                    break;

                default:
                    DebugUtils.LogWarning("no define isMoveTimePlayEffect");
                    _NextState = LSGameStateMachine.StateID.WaveInMoveTouch;
                    break;
            }

        }

        public override bool onLeaveState() 
        {
            // Expired() is evaluated before RemoveExpired runs, so the list handed to BattleSys is
            // taken first.
            BattleSys.RemoveDeBuff<MoveTimeState>(MoveTimeState.entities, MoveTimeState.Expired().ToArray());
            MoveTimeState.RemoveExpired();

            return base.onLeaveState();
        }

        public override bool HandleTouchEvent(StateInput stateInput)
        {
            return true;
        }
    }
}
