using System;
using System.Collections.Generic;

namespace GalriVo.Utility.Tools
{
	// Creates the classes of one namespace that carry the attribute T: all of them through HandleCreateObjs,
	// or the one whose attribute field has a given value.
	public class AttributeFactory<T> where T : Attribute
	{
		public delegate void HandleCreateObjsDelegate(Type type);

		public event HandleCreateObjsDelegate HandleCreateObjs;

		protected string m_NameSpace;
		protected List<Type> m_Types;

		public AttributeFactory(string nameSpace)
		{
			m_NameSpace = nameSpace;
			m_Types = ClassHelper.GetClassesWithAttribute<T>(nameSpace);
		}

		public void CreateObjects()
		{
			foreach (Type type in m_Types)
			{
				if (HandleCreateObjs != null)
				{
					HandleCreateObjs(type);
				}
			}
		}

		public object FindObjectToCreateByField(string value, string fieldName, int fieldIndex, object[] args)
		{
			foreach (Type type in m_Types)
			{
				if (ClassHelper.GetClassAttributeField<T>(type, fieldIndex, fieldName) == value)
				{
					return Activator.CreateInstance(type, args);
				}
			}
			return null;
		}
	}
}
