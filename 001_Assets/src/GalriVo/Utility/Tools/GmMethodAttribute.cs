using System;

namespace GalriVo.Utility.Tools
{
	// Marks a GM command: a method bool M(string[] parameters) that GMTool runs by this name.
	[AttributeUsage(AttributeTargets.Method)]
	public class GmMethodAttribute : Attribute
	{
		public string Name { get; private set; }

		public GmMethodAttribute(string name)
		{
			Name = name;
		}
	}
}
