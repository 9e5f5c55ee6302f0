using System;

namespace GalriVo.DialogStoryFramework
{
	// Names a trigger formula of DialogStoryFormual (the first word of a goto's "formula") and gives its kind
	// (DialogStoryFormual.TRIGGER_WAIT_TYPE, TRIGGER_NORMAL_TYPE or TRIGGER_JUMP_TYPE).
	[AttributeUsage(AttributeTargets.Method)]
	public class DialogStoryTriggerAttribute : Attribute
	{
		public string Name { get; private set; }
		public string Type { get; private set; }

		public DialogStoryTriggerAttribute(string name, string type)
		{
			Name = name;
			Type = type;
		}
	}
}
