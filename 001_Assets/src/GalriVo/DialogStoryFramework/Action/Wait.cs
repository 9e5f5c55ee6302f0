using System.Reflection;
using GalriVo.Utility.Tools;

namespace GalriVo.DialogStoryFramework.Action
{
	// <wait formula="name,arg1,..."/>: the story stops and hands the level back (the board takes the player's moves,
	// the monsters' turns go on) until the trigger formula (DialogStoryFormual's "wait" kind: checkgettoend,
	// checkgamestate ...) holds; then DialogStorySys.TriggerDialogStory goes on with the next script.
	[DialogStoryAction(DialogStoryFormual.TRIGGER_WAIT_TYPE)]
	public class Wait : BaseDialogStoryAction
	{
		string m_FormulaName;
		string[] m_FormulaParameters;
		MethodInfo m_Formula;

		public Wait(uint EID, int id)
			: base(EID, id)
		{
		}

		public override bool Start()
		{
			CheckParamters(Goto.formula);
			DialogStoryFormual.SplitParameter(Parameters[Goto.formula], ref m_FormulaName, ref m_FormulaParameters);
			Singleton<DialogStorySys>.Instance.dialogStoryFormula.CreateFormulaDelegate(HandleCreateFormula);
			return base.Start();
		}

		// The story lets go of the level here.
		public override bool AsynchronousUpdate()
		{
			return false;
		}

		public override void SynchronousUpdate()
		{
			DialogStorySys dialogStory = Singleton<DialogStorySys>.Instance;
			if (!dialogStory.isLockGamePlayTouch && (bool)m_Formula.Invoke(dialogStory.dialogStoryFormula, new object[] { m_FormulaParameters }))
			{
				Leave();
				dialogStory.TriggerDialogStory(false);
			}
		}

		void HandleCreateFormula(object attr, MethodInfo info)
		{
			if (((DialogStoryTriggerAttribute)attr).Name == m_FormulaName)
			{
				m_Formula = info;
			}
		}
	}
}
