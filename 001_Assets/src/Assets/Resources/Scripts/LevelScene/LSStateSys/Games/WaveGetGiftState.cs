/*
 * Flies the wave's gift sprites to their destination. Entry resets each sprite, onUpdate moves
 * them along their Bezier paths, and a shrink tween on the last gift reports completion to the
 * state machine's onComplete. HandleComplete clears the gifts and names WaveEnd; with no gifts,
 * entry names WaveEnd directly.
 */
namespace GalriVo.GameStateFramework.LevelSceneState
{
    using UnityEngine;
    using GalriVo.Utility;
    using GalriVo.Utility.Tools;
    using GalriVo.MonsterFramework;
    using GalriVo.CharacterFramework;
    using GalriVo.Utility.GoKitTween;

    [LSGameState(LSGameStateMachine.StateID.WaveGetGift)]
    public class WaveGetGiftState : LSGameState
    {
        /// <summary>
        /// Entry time, from which onUpdate measures progress along the path.
        /// </summary>
        private float startTime;
        /// <summary>
        /// Makes sure the shrink tween is created once per entry rather than every frame.
        /// </summary>
        private bool scaleTweenStarted;

        public WaveGetGiftState() { }

        public override bool onEnterState()
        {
            LevelScene scene = SceneManager.instance.currentScene as LevelScene;
            if (scene != null && scene.GetVisualGiftCount() == 0)
            {
                _NextState = LSGameStateMachine.StateID.WaveEnd;
            }

            var vCount = scene.GetVisualGiftCount();
            for (int i = 0; i < vCount; i++)
            {
                var p = scene.GetVisualGiftAt(i);
                if (p != null && p.Sprite != null)
                {
                    p.Sprite.alpha = 1;
                    // Stops tweens left on the sprite so they no longer change it while it follows
                    // its path.
                    Go.killAllTweensWithTarget(p.Sprite);
                }
            }

            startTime = Time.time;
            scaleTweenStarted = false;

            return true;
        }

        public override void onUpdate()
        {
            LevelScene scene = SceneManager.instance.currentScene as LevelScene;
            // Gifts only move while at least one character exists.
            if (scene != null && DWCharacterManager.Instance.characterObjects.Count > 0)
            {
                var count = scene.GetVisualGiftCount();
                // The path takes 0.5 s. For example, 0.25 s after entry gives t = 0.5, the middle
                // of the curve.
                float t = (Time.time - startTime) / 0.5f;
                for (int i = 0; i < count; i++)
                {
                    var p = scene.GetVisualGiftAt(i);
                    if (p != null && p.Sprite != null)
                    {
                        Vector3 po = p.Path.SampleBezierPoint(t);

                        p.Sprite.SetPosition(po.x, po.y);

                        if (i == (count - 1) && !scaleTweenStarted)
                        {
                            scaleTweenStarted = true;
                            var config = Factory.PopConfig().floatProp("scale", 0.1f, false).setEaseType(GoEaseType.ExpoIn);
                            // Shrinks the last gift to scale 0.1 over 0.5 s with ExpoIn easing and
                            // passes completion to the state machine's onComplete. The pooled
                            // config is pushed back once used.
                            Factory.CreateGoTo(p.Sprite, 0.5f, config.onComplete(scene.lsFiniteStatMachine.onComplete));
                            Factory.PushConfig(config);
                        }
                    }
                }
            }
        }

        public override bool HandleTouchEvent(StateInput stateInput)
        {
            return true;
        }

        public override void HandleComplete(StateInput stateInput)
        {
            LevelScene scene = SceneManager.instance.currentScene as LevelScene;
            if (scene != null)
            {
                scene.RemoveAllVisualGift();
            }
            DebugUtils.Log("WaveGetGiftState HandleComplete");
            _NextState = LSGameStateMachine.StateID.WaveEnd;
        }
    }
}
