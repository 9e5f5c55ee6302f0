using System;

namespace GalriVo.Utility.Tools
{
	// Marks a UI event handler, found by this name from the layouts' "Class.Method" bindings.
	[AttributeUsage(AttributeTargets.Method)]
	public class UIMethodAttribute : Attribute
	{
		public string Name { get; private set; }

		public UIMethodAttribute(string name)
		{
			Name = name;
		}
	}
}
