/*
 * Creates the action for a script step. It asks an AttributeFactory scoped to the Action namespace
 * for the type whose DialogStoryActionAttribute Name field matches name, passing eid and id as
 * constructor arguments, and returns null when nothing of type BaseDialogStoryAction is produced.
 */
using System;
using GalriVo.Utility.Tools;
using GalriVo.DialogStoryFramework;
using GalriVo.DialogStoryComponents;

namespace GalriVo.DialogStoryFramework
{
	public class DialogStoryActionCreate {
		
		private static string _MyNameSpace = "GalriVo.DialogStoryFramework.Action";
		
		public static BaseDialogStoryAction GetAction(string name, UInt32 eid, Int32 id) {
			AttributeFactory<DialogStoryActionAttribute> mAttributeFactory = new AttributeFactory<DialogStoryActionAttribute>(_MyNameSpace);
			BaseDialogStoryAction action = mAttributeFactory.FindObjectToCreateByField(name, "Name", 0, new object[]{eid, id}) as BaseDialogStoryAction;
			
			if (action != null) {
				return action;
			} else {
				return null;
			}
		}
		
	}
}
