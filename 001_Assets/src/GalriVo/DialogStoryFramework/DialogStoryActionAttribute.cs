using System;

namespace GalriVo.DialogStoryFramework
{
	// Names a story action class (a BaseDialogStoryAction): the tag of its script in a story's Action list.
	[AttributeUsage(AttributeTargets.Class)]
	public class DialogStoryActionAttribute : Attribute
	{
		/// <summary>
		/// One name per class, since AllowMultiple is left at its default of false.
		/// </summary>
		public string Name;

		public DialogStoryActionAttribute(string name)
		{
			Name = name;
		}
	}
}
