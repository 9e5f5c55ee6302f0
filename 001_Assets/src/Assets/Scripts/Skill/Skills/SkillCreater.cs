/*
 * Creates one instance of each skill class that AttributeFactory finds in a namespace, and stores
 * it in SkillSys under the lower-cased name read from the class's SkillAttribute.
 */
using GalriVo.Utility.Tools;
using System;

namespace GalriVo.SkillFrameWork
{
	public class SkillCreater : AttributeFactory<SkillAttribute>
	{
		protected string _FieldName;
		protected int _FieldIndex;

		public SkillCreater(string NameSpcae,string FieldName,int FieldIndex) : base(NameSpcae)
		{
			_FieldName = FieldName;
			_FieldIndex  =FieldIndex;
			HandleCreateObjs += HandleCreate;
		}

		public void HandleCreate(Type t)
        {
            var Name = ClassHelper.GetClassAttributeField<SkillAttribute>(t, _FieldIndex, _FieldName);
			// Dictionary.Add throws on a duplicate key, so two skills whose names differ only in
			// case cannot both be registered.
			Singleton<SkillSys>.Instance.Skills.Add(Name.ToLower(), (SkillInterface)Activator.CreateInstance(t));
        }
	}
}
