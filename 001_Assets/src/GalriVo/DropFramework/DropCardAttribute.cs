using System;

namespace GalriVo.DropFramework
{
	// Names a drop card class (BaseDropCard) for DropCardCreater: the "type" of a card in the drop data.
	[AttributeUsage(AttributeTargets.Class)]
	public class DropCardAttribute : Attribute
	{
		public string Name;

		public DropCardAttribute(string name)
		{
			Name = name;
		}
	}
}
