/*
 * Singleton registry of skill instances keyed by lower-cased name: CreateAllSkill fills it,
 * TriggerSkill runs a skill by key, GetSkill looks one up by its class, and Release releases every
 * skill before the singleton itself.
 */
using GalriVo.CharacterFramework;
using GalriVo.Effects;
using GalriVo.Gem;
using GalriVo.GemFramework;
using GalriVo.GeneralComponents;
using GalriVo.Utility;
using GalriVo.Utility.GoKitTween;
using GalriVo.Utility.Tools;
using System;
using System.Collections.Generic;

namespace GalriVo.SkillFrameWork
{
    public class SkillSys : Singleton<SkillSys>
    {
        Dictionary<string, SkillInterface> _Skills = new Dictionary<string, SkillInterface>();
        public Dictionary<string, SkillInterface> Skills
        {
            get { return _Skills; }
        }
        public override void Release()
        {
            foreach (var skill in _Skills)
            {
                skill.Value.Release();
            }
            base.Release();
        }

        public void CreateAllSkill()
        {
            // Reads the Name field, at index 0, from the SkillAttribute of each class in the
            // skills namespace.
            SkillCreater sc = new SkillCreater("GalriVo.SkillFrameWork.Skills", "Name", 0);
            sc.CreateObjects();
        }

        public void TriggerSkill(string SkillName, string[] parameters)
        {
            // Keys are stored lower-cased, so SkillName must already be in lower case; for example
            // "MonsterStun" is not found, while "monsterstun" is.
            DebugUtils.Assert(_Skills.ContainsKey(SkillName), "Should found Skill : " + SkillName);
            
            if (!_Skills.ContainsKey(SkillName)){
                DebugUtils.LogError(_Skills.ContainsKey(SkillName)+", Should found Skill : " + SkillName);
                return;
            }
            // A false result from Run is only logged; the caller gets no return value.
            if(!_Skills[SkillName].Run(parameters)){
                DebugUtils.LogWarning("Run Skill unSuccessfull SkillName : " + SkillName);
			}
        }

        public SkillType GetSkill<SkillType>() where SkillType : class
        {
            Type t = typeof(SkillType);
            string Name = ClassHelper.GetClassAttributeField<SkillAttribute>(t, 0, "Name");
            // Returns null when the class has no registered instance, for example before
            // CreateAllSkill has run.
            if (!this.Skills.ContainsKey(Name.ToLower()))
            {
                return null;
            }
            return (SkillType)this.Skills[Name.ToLower()];
        }
    }
}
