using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using GalriVo.DialogStoryComponents;
using GalriVo.DialogStoryFramework;
using GalriVo.GameStateFramework;
using GalriVo.MonsterFramework;
using GalriVo.Utility.Tools;
using Newtonsoft.Json.Linq;
using Xunit;

// The story of the tutorial level, named by its content (LevelContent.script), plays as the level starts: the
// Wanderer comes in over the board dealt for the first wave, its lines go on with a tap on the dialog (the window's
// DialogStoryTouch), a goto skips the line meant for a lone enemy, Skip (and Yes) goes to the guided first move the
// story tags 0.
public class DialogStoryTests
{
	const string Dialog = "tap 320 150", SkipButton = "tap 580 315", Yes = "tap 190 360", Swap = "drag 70 450 170 450",
		Arrow = "FSprite element=tutorial_arrow [38,118 264x64]";
	static readonly string Guided = TutorialBattle.DragAlong(TutorialBattle.Guided);

	static DialogStorySys Story
	{
		get { return Singleton<DialogStorySys>.Instance; }
	}

	static LevelScene StartTutorial(GameRun run)
	{
		run.Do(GameRun.SignIn);
		run.Do("wait 6");
		return (LevelScene)SceneManager.instance.currentScene;
	}

	static string Line(string screen)
	{
		Match line = Regex.Match(screen, "dialog_bg.*\\n.*T25N101/image.png.*\\n\\s*FLabel text=\"([^\"]*)\"");
		return line.Success ? line.Groups[1].Value : null;
	}

	[Fact]
	public void TheLevelsStoryShowsItsActorAndLinesJumpsByItsConditionAndSkipEndsIt()
	{
		using GameRun run = new GameRun();
		LevelScene scene = StartTutorial(run);
		FSprite wanderer = DialogStoryManager.Instance.GetEnitybyEID<DSCharacterImage>(Story.EID).Characters["unit.15"];
		string screen = run.Screen();
		Assert.Equal("Welcome, traveller!\\nClockwork trouble is\\ncoming down the street.", Line(screen));
		Assert.Equal(1f, wanderer.alpha);
		Assert.Equal(30, Regex.Matches(screen, "GemSprite").Count);
		Assert.Contains("text=\"Skip\"", screen);

		// Two enemies: the goto passes over the line for one.
		run.Do(Dialog, "wait 0.5");
		Assert.Equal("Two of them! Tap one\\nto aim your strikes at it.", Line(run.Screen()));

		// Skip asks; Yes ends the talk: the Wanderer fades out, the dialog and its button go, the guided move is open.
		run.Do(SkipButton, "wait 0.5");
		Assert.Contains("Do you really want to skip", run.Screen());
		run.Do(Yes, "wait 1");
		screen = run.Screen();
		Assert.Null(Line(screen));
		Assert.DoesNotContain("text=\"Skip\"", screen);
		Assert.Contains(Arrow, screen);
		Assert.Equal(0f, wanderer.alpha);
		Assert.False(Story.isLockGamePlayTouch);
		run.Do(Guided);
		Assert.Equal(LSGameStateMachine.StateID.GemMove, scene.lsFiniteStatMachine.CurrentStateID);
	}

	// An actor named with a dot but by no unit or enemy, or given a source type the story does not know, is the image
	// of its name, as an actor with neither is; the story goes on.
	[Fact]
	public void AnActorOfAnotherDottedNameOrSourceTypeIsTheImageOfItsName()
	{
		using GameRun run = new GameRun();
		JObject level = JObject.Parse(File.ReadAllText(ContentHelper.getSystemPathWithJson(18, (uint)ContentType.Level)));
		level["script"] = level["script"].ToString().Replace("<gm command='ShowTeamLayer'/>",
			"<actor name='note.lamp' xpos='300' ypos='600'/><actor name='lamp' src_type='prop' src_value='1' xpos='200' ypos='600'/><gm command='ShowTeamLayer'/>");
		string path = ContentHelper.getDocumentPathWithJson(18, (uint)ContentType.Level);
		Directory.CreateDirectory(Path.GetDirectoryName(path));
		File.WriteAllText(path, ContentHelper.encodeText(level.ToString(), "T22N18"));
		StartTutorial(run);
		string screen = run.Screen();
		Assert.Contains("FSprite element=note.lamp [288,588 64x64]", screen);
		Assert.Contains("FSprite element=lamp [188,588 64x64]", screen);
		Assert.Contains("text=\"Welcome, traveller!", screen);
	}

	// The story holds the board while it talks the player through the first move on its scripted board (testGemdata's
	// "tutorial"), then shows the move with its arrow and waits (checkgettoend) until the player has dragged the gem
	// along it; then the board fills at random again and the move and the monsters' turns go on.
	[Fact]
	public void TheTutorialsStoryGuidesTheFirstMoveThenLetsItPlay()
	{
		using GameRun run = new GameRun();
		LevelScene scene = StartTutorial(run);
		Assert.Equal(LSGameStateMachine.StateID.WaveInMoveTouch, scene.lsFiniteStatMachine.CurrentStateID);
		run.Do(Swap, "wait 0.5");
		Assert.Equal(LSGameStateMachine.StateID.WaveInMoveTouch, scene.lsFiniteStatMachine.CurrentStateID);

		run.Do(Dialog, "wait 0.5", Dialog, "wait 0.5");
		Assert.Equal("Drag a gem across the board:\\nline up three of one colour\\nto strike.", Line(run.Screen()));
		Assert.True(Story.isWaitEnemyAttack);
		Assert.DoesNotContain(Arrow, run.Screen());
		run.Do(Dialog, "wait 1");
		Assert.Null(Line(run.Screen()));
		Assert.False(Story.isWaitEnemyAttack);
		Assert.False(Story.isLockGamePlayTouch);

		// The arrow from the red gem at (0,1) to (2,1); no other gem moves, and a drag short of its end puts the gems back.
		Assert.Contains(Arrow, run.Screen());
		uint[,] board = TutorialBattle.Board();
		Assert.Empty(TutorialBattle.Runs(TutorialBattle.Colours(board)));
		Assert.Equal(1u, TutorialBattle.Colours(board)[0, 1]);
		Assert.Equal(new[] { (2u, 1u), (2u, 2u), (2u, 3u) }, TutorialBattle.Runs(TutorialBattle.Colours(TutorialBattle.Moved(board, TutorialBattle.Guided))).Single());
		run.Do(Swap, "wait 0.5", "drag 70 150 170 150", "wait 0.5");
		Assert.Equal(board, TutorialBattle.Board());
		Assert.Equal(LSGameStateMachine.StateID.WaveInMoveTouch, scene.lsFiniteStatMachine.CurrentStateID);

		// Along it to its end: three red line up, the Wanderer strikes; the story goes on, the arrow goes and the board's
		// refills are random again.
		int hp = DWMonsterManager.Instance.monsterObjects.Sum(TutorialBattle.Hp);
		run.Do(Guided);
		Assert.Equal(LSGameStateMachine.StateID.GemMove, scene.lsFiniteStatMachine.CurrentStateID);
		run.Do("wait 6");
		Assert.True(DWMonsterManager.Instance.monsterObjects.Sum(TutorialBattle.Hp) < hp);
		Assert.DoesNotContain(Arrow, run.Screen());
		Assert.False(scene.gemMatchBuilder.isRunGemBoardData);
		Assert.Equal(LSGameStateMachine.StateID.WaveInMoveTouch, scene.lsFiniteStatMachine.CurrentStateID);
		Assert.False(Story.isWaitEnemyAttack);
	}
}
