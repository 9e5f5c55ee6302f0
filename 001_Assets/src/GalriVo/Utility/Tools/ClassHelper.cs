/*
 * Finds classes through reflection by the attribute they carry and reads a named value off that
 * attribute. GetClassAttributeField turns the read value into a string, so factories can compare
 * it with a key.
 */
using System;
using System.Collections.Generic;
using System.Reflection;

namespace GalriVo.Utility.Tools
{
	public static class ClassHelper
	{
		// The classes of the given namespace that carry the attribute T.
		public static List<Type> GetClassesWithAttribute<T>(string nameSpace) where T : Attribute
		{
			List<Type> classes = new List<Type>();
			foreach (Type type in Assembly.GetExecutingAssembly().GetTypes())
			{
				// Abstract classes and open generic definitions are skipped, since Activator
				// cannot create them. An attribute counts only when it is declared on the class
				// itself, because IsDefined gets false. The namespace must match exactly, so
				// classes in "A.B" are not found for "A".
				if (type.IsClass && !type.IsAbstract && !type.IsGenericTypeDefinition
					&& type.Namespace == nameSpace && type.IsDefined(typeof(T), false))
				{
					classes.Add(type);
				}
			}
			return classes;
		}

		// The field (or property) fieldName of the index-th attribute T on the class.
		public static object GetClassAttributeValue<T>(Type type, int index, string fieldName) where T : Attribute
		{
			object[] attributes = type.GetCustomAttributes(typeof(T), false);
			if (index < 0 || index >= attributes.Length)
			{
				return null;
			}
			return GetAttributeFieldValue((Attribute)attributes[index], fieldName);
		}

		public static string GetClassAttributeField<T>(Type type, int index, string fieldName) where T : Attribute
		{
			object value = GetClassAttributeValue<T>(type, index, fieldName);
			return value == null ? null : value.ToString();
		}

		public static object GetAttributeFieldValue(Attribute attribute, string fieldName)
		{
			Type type = attribute.GetType();
			// A public instance field is tried before a property of the same name. When neither
			// exists, the result is null.
			FieldInfo field = type.GetField(fieldName, BindingFlags.Public | BindingFlags.Instance);
			if (field != null)
			{
				return field.GetValue(attribute);
			}
			PropertyInfo property = type.GetProperty(fieldName, BindingFlags.Public | BindingFlags.Instance);
			if (property != null)
			{
				return property.GetValue(attribute, null);
			}
			return null;
		}
	}
}
