/*
 * Tweens the alpha of a character sprite that an earlier actor step stored in the run's
 * DSCharacterImage.Characters. Start checks the parameters. The first AsynchronousUpdate reads the
 * ease type, duration and optional start and target alpha, then launches a GoKit tween through
 * Factory. It marks the action finished at once, so the fade keeps playing while the story moves
 * on.
 */
using System;
using System.Linq;
using GalriVo.DialogStoryComponents;
using GalriVo.Utility.Tools;
using GalriVo.Utility.GoKitTween;
using GalriVo.Utility;

namespace GalriVo.DialogStoryFramework.Action
{
    [DialogStoryAction("fade")]
    public class FadeActor : BaseDialogStoryAction
    {
        #region Parameters

        public const string _name = "name";
        public const string _easeType = "ease_type";
        public const string _duration = "duration";
        public const string _from = "from";
        public const string _to = "to";

        #endregion

        public FadeActor(uint EID, int id)
            : base(EID, id)
        {
        }

        #region Implement BaseDialogStoryAction

        public override bool Start()
        {
            // from is the only key left optional; duration and to also have defaults in
            // AsynchronousUpdate, but Start lists them as required.
            CheckParamters(_name, _easeType, _duration, _to);
            return base.Start();
        }

        public override bool AsynchronousUpdate()
        {
            DSCharacterImage cis = DialogStoryManager.Instance.GetEnitybyEID<DSCharacterImage>(_CurrRunDialogStoryEID);
            if (cis != null)
            {
                string param;
                if (Parameters.TryGetValue(_name, out param))
                {
                    // The sprite is looked up by the name an actor step stored it under.
                    FSprite sprite = cis.Characters[param];
                    if (sprite != null)
                    {
                        //Determine ease type
                        GoEaseType type = GoEaseType.Linear;
                        if (Parameters.TryGetValue(_easeType, out param))
                        {
                            // Matching ignores case: fadein uses CubicIn, fadeout uses CubicOut,
                            // and any other value is logged and stays Linear.
                            switch (param.ToLower())
                            {
                                case "fadein":
                                    type = GoEaseType.CubicIn;
                                    break;
                                case "fadeout":
                                    type = GoEaseType.CubicOut;
                                    break; 
                                default:
                                    DebugUtils.LogAlways("Unknown ease type: " + Parameters[_easeType].ToLower() + ", defaulting to linear");
                                    break;
                            }
                        }
                        //Get desired duration
                        float duration = 1;
                        if (Parameters.TryGetValue(_duration, out param))
                        {
                            duration = float.Parse(param);
                        }

                        //Get from value
                        if (Parameters.TryGetValue(_from, out param))
                        {
                            // A from value is applied at once, so the tween starts from it;
                            // without one, the fade starts from the sprite's current alpha.
                            sprite.alpha = float.Parse(param);
                        }
                        //Get to value
                        float to = 1;
                        if (Parameters.TryGetValue(_to, out param))
                        {
                            to = float.Parse(param);
                        }

                        // The config is taken from Factory's pool and targets alpha as an absolute
                        // value rather than a relative one. It is pushed back once the tween has
                        // been created.
                        GoTweenConfig tweenConfig = Factory.PopConfig()
                            .floatProp("alpha", to, false)
                            .setEaseType(type);
                        Factory.CreateGoTo(sprite, duration, tweenConfig);
                        Factory.PushConfig(tweenConfig);
                    }
                    else
                    {
                        DebugUtils.Log("Fade action: Couldn't find actor");
                    }
                }
                else
                {
                    DebugUtils.Log("Fade action: No actor name specified");
                }
            }
            else
            {
                DebugUtils.Log("Fade action: Couldn't find character images");
            }
            // The action finishes after one update whether or not a sprite was found; it does not
            // wait for the tween to end.
            _isChangeAction = true;
            return true;
        }

        public override bool TouchEvent(FTouch touch)
        {
            return true;
        }

        #endregion
    }
}
