using System;
using GalriVo.Utility.Tools;

namespace GalriVo.DialogStoryFramework.Action
{
	// <gm command="name arg1 arg2"/>: runs a GMTool command (the level's commands: ShowTeamLayer, JumpGameState,
	// CheckEnemyAttack, tutorialGem, dssprite ...), then the next script.
	[DialogStoryAction("gm")]
	public class RunCommand : BaseDialogStoryAction
	{
		public const string Command = "command";

		public RunCommand(uint EID, int id)
			: base(EID, id)
		{
		}

		public override bool Start()
		{
			CheckParamters(Command);
			GMTool.HandleSingleCommand(Parameters[Command]);
			_isChangeAction = true;
			return true;
		}
	}
}
