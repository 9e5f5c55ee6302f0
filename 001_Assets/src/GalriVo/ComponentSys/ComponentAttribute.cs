using System;

namespace GalriVo.ComponentSys
{
	// Names a component class (an Entity): the tag of its element in the data that builds it.
	[AttributeUsage(AttributeTargets.Class)]
	public class ComponentAttribute : Attribute
	{
		public string Name;

		public ComponentAttribute(string name)
		{
			Name = name;
		}
	}
}
