/*
 * Base for skills: each instance registers itself with GMTool under its type parameter when
 * constructed and unregisters on Release, and subclasses get the current scene as a LevelScene.
 */
using GalriVo.Effects;
using GalriVo.Gem;
using GalriVo.Utility;
using GalriVo.Utility.GoKitTween;
using GalriVo.Utility.Tools;
using UnityEngine;

namespace GalriVo.SkillFrameWork
{
    public class Skill<T> : SkillInterface where T : class
    {
        public Skill()
        {
           GMTool.RegisterClass(typeof(T), this);
        }
        protected LevelScene levelscene
        {
            get
            {
                // The as cast yields null for any other scene type, so the assert flags it and
                // callers receive null.
                LevelScene scene = SceneManager.instance.currentScene as LevelScene;
                DebugUtils.Assert(scene != null, "scene must be LevelScene");
                return scene;
            }
        }

        /// <summary>
        /// The default reports failure; skill classes override it.
        /// </summary>
        public virtual bool Run(string[] parameters)
        {
            return false;
        }
        public void Release()
        {
            GMTool.UnregisterClass(typeof(T),this);
        }
    }
}
