using System;
using System.IO;
using GalriVo.SkillFrameWork;
using GalriVo.SkillFrameWork.Skills;
using GalriVo.UIFramework;
using GalriVo.Utility.Tools;
using Xunit;

// A layout's button reaches its [UIMethod] through a real tap; a GM line reaches its [GmMethod].
public class CoreTests
{
	[Fact]
	public void TapOnLoadedLayoutReachesItsUIMethod()
	{
		using var run = new GameRun();
		// The stack is static. Clearing it lets Single and Empty below count only this dialog.
		UIDialog.DialogStack.Clear();
		UIDialog dialog = new UIDialog();
		UIMessageBoxDelegator delegator = new UIMessageBoxDelegator(dialog);
		UIObject received = null;
		delegator.onOKHandler = receiver => received = receiver;

		// tests/Game.Tests/Resources/UI/TestMessageBox.xml: a button "OK" at 220,160 200x80 -> UIMessageBoxDelegator.OKClicked.
		string root = UnityEngine.Resources.root;
		// The test layout is read from the test output folder. The finally block restores the
		// root, so later loads use the game's resources.
		UnityEngine.Resources.root = Path.Combine(AppContext.BaseDirectory, "Resources");
		try
		{
			Assert.True(dialog.LoadFromFile("UI/TestMessageBox", true));
		}
		finally
		{
			UnityEngine.Resources.root = root;
		}
		Futile.stage.AddChild(dialog);
		dialog.Start();

		// A tap outside the button reaches no handler and leaves the dialog open.
		run.Do("tap 100 500");
		Assert.Null(received);
		Assert.Single(UIDialog.DialogStack);

		// 320,200 lies inside the button, 220..420 across and 160..240 down.
		run.Do("tap 320 200");
		Assert.Equal("OK", received?.Name);
		Assert.Empty(UIDialog.DialogStack);

		// Destroyed: the dialog is no touch target any more.
		received = null;
		run.Do("tap 320 200");
		Assert.Null(received);
		// Keeps the delegator reachable until the last tap.
		GC.KeepAlive(delegator);
	}

	[Fact]
	public void GmCommandLineReachesTheSkillsGmMethod()
	{
		// As LevelScene does: the skills are created at its start and released at its end.
		Singleton<SkillSys>.Instance.Release();
		Singleton<SkillSys>.Instance.CreateAllSkill();
		Skill_ExtraDropGem skill = Singleton<SkillSys>.Instance.GetSkill<Skill_ExtraDropGem>();

		// Lower case is accepted. The asserts check only the last two numbers.
		GMTool.HandleSingleCommand("extradropgem 7 3 5");
		Assert.True(skill.isDropGemType);
		Assert.Equal(3u, skill.DropGemType);
		Assert.Equal(5, skill.DropGemMaxCount);

		// The game's own calls pass the parameters apart (RandomIncreaseGemPower -> DoubleToGemByType).
		GMTool.HandleSingleCommand("ExtraDropGem", "7", "2", "9");
		Assert.Equal(2u, skill.DropGemType);

		Singleton<SkillSys>.Instance.Release();
		// With the skills released, the command reports failure and the old skill keeps its type.
		Assert.False(GMTool.HandleSingleCommandAndReturnResult("ExtraDropGem 7 4 6"));
		Assert.Equal(2u, skill.DropGemType);
	}
}
