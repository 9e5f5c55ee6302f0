using System;
using GalriVo.DialogStoryComponents;
using GalriVo.Text;
using GalriVo.UIFramework;
using GalriVo.Utility.Tools;

namespace GalriVo.DialogStoryFramework.Action
{
	// <text text="id"/>: shows a line (a localisation id, or the text itself) in the story's dialog window, with the
	// skip button, and goes on to the next script when the window is tapped (UIBuilder.DialogStoryTouch).
	[DialogStoryAction("text")]
	public class ShowText : BaseDialogStoryAction
	{
		public const string Text = "text";

		public ShowText(uint EID, int id)
			: base(EID, id)
		{
		}

		public override bool Start()
		{
			CheckParamters(Text);
			DialogStorySys dialogStory = Singleton<DialogStorySys>.Instance;
			dialogStory.ShowDialogStoryWnd();
			uint wndEID = DialogStoryManager.Instance.GetEnitybyEID<DialogBackground>(_CurrRunDialogStoryEID).WndEID;
			((Wnds)DWUIManager.Instance.FindWndInstance(wndEID)).text.text = Localization.GetString(Parameters[Text]);
			dialogStory.ShowSkipButton();
			return base.Start();
		}

		public override bool TouchEvent(FTouch touch)
		{
			_isChangeAction = true;
			return true;
		}
	}
}
