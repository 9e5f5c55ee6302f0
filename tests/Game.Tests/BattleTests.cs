using System;
using System.Xml;
using GalriVo.BattleFramework;
using GalriVo.CharacterFramework;
using GalriVo.Effects;
using GalriVo.GeneralComponents;
using GalriVo.MonsterFramework;
using GalriVo.GameStateFramework;
using GalriVo.UIFramework;
using GalriVo.Utility.Tools;
using UnityEngine;
using Xunit;

// The tutorial level (18: The Wanderer, red, and Mira Holt, yellow, against a red Clockwork Drone, 40 HP, attack 5
// every 3 turns, and a blue Static Wisp, 30 HP, attack 4 every 2 turns) started as LoadingScene.StartTutorial starts
// it, after what LoadingScene sets up for it (effects, contents). Today the start stops in LevelScene.SetupUI: there
// is no Resources/UIdata (nor GamePlay layout, matcheventdata, testGemdata, DropData, DialogStoryData, nor a layout
// registering the fonts); the rest of SetupUI/CreateGamePlaySys is then done here as LevelScene does it, with the HP
// window of UIdata given below, and the first wave comes in through LevelBuilder.CreateWave. Leaving the level
// releases it as the game does.
public sealed class BattleLevel : IDisposable
{
	const string HpWindow = "<ui><window id='10' classType='wnds' x='20' y='520' width='600' height='30'>"
		+ "<child>11</child><Action>ActPlayerHpHUD</Action></window>"
		+ "<window id='11' classType='wnd' icon='hp_bar' x='0' y='0' width='600' height='30' anx='0'/></ui>";

	public readonly GameRun Run;
	public readonly LevelScene Scene;
	public readonly MonsterObject Drone, Wisp;

	public BattleLevel(Action<string> beforeStart = null)
	{
		Run = new GameRun();
		ContentManager.instance.release();
		new UIBuilder().Release(); // a level left on stage by another test keeps UIBuilder's static instance
		foreach (string font in new[] { "FontDroid32", "FontNicotine40", "FontNicotine120" })
			Futile.atlasManager.LoadFont(font, font, font, 0, 0);
		EffectManager.Instance.Initialize();
		beforeStart?.Invoke(Run.DataPath);
		ContentManager.instance.addLoadFile(ContentType.Config, true);
		ContentManager.instance.addLoadFile(ContentType.PerkConfig, true);
		ContentManager.instance.load(false, true);
		Run.Do("wait 1");

		var data = UserData.Instance.data;
		data.selectedSeason = "Season 7";
		data.currentLevel = 18;
		data.team_data.TeamUnit[0] = TeamData.default_team;
		data.team_data.Index = 0;
		data.teamUnitIds = data.team_data.GetSelectTeam();
		data.bag_data.AddNewUnit(BagData.DefaultDoctorID, false, false);
		data.bag_data.AddNewUnit(BagData.DefaultCompanionID, false, false);
		data.UITutorialState = 1;
		SceneManager.instance.goScene(new LevelScene());
		Run.Do("wait 3");

		Scene = (LevelScene)SceneManager.instance.currentScene;
		Assert.Equal(2, DWCharacterManager.Instance.characterObjects.Count);
		if (Scene.battleSys == null)
		{
			XmlDocument doc = new XmlDocument();
			doc.LoadXml(HpWindow);
			Scene.UIBuilder.ParseUIXmlDoc(ref doc);
			Scene.CharacterHpEID = UIBuilder.CreateUI((uint)Define.UIID.HPUI, Scene.teamLayer);
			Scene.CreateGamePlaySys();
			Scene.levelBuilder.CreateWave(0, 1, Scene.monsterLayer);
			Scene.battleSys.SetAllMonsterSeat();
		}
		else
		{
			// The level starts by itself (its data is there): its first wave comes in on its own.
			for (int frame = 0; Scene.lsFiniteStatMachine.CurrentStateID != LSGameStateMachine.StateID.WaveInMoveTouch; frame++)
			{
				Assert.True(frame < 1800, "the level's first wave does not come in");
				PlayerLoop.Frame();
			}
		}
		Drone = DWMonsterManager.Instance.monsterObjects.Find(m => Hp(m) == 40);
		Wisp = DWMonsterManager.Instance.monsterObjects.Find(m => Hp(m) == 30);
	}

	public static int Hp(MonsterObject monster)
	{
		return DWMonsterManager.Instance.GetEnitybyEID<MonsterHealth>(monster.EID).Hp;
	}

	// The team's move matched these colours (count gems each, one combo); its turn runs to its end.
	public void TeamAttack(MonsterObject target, int count, params int[] colors)
	{
		BattleSys battle = Scene.battleSys;
		battle.pickedMonsterEID = target.EID;
		foreach (int color in colors)
		{
			battle.matchcolor[color] = true;
			battle.matchcolorcount[color] = count;
		}
		battle.totalCombo = 1;
		RunTurn(BattleSys.BATTLESYSTYPE.BS_CHARACTER);
	}

	// Runs that turn alone, or the level's whole round from it (team, de-buffs, clean-up, monsters) as the level
	// starts it after a move.
	public void RunTurn(BattleSys.BATTLESYSTYPE turn, bool wholeRound = false)
	{
		if (wholeRound)
			Scene.battleSys.StartFlowState((int)turn);
		else
			Scene.battleSys.JumpToState((int)turn);
		for (int frame = 0; Scene.battleSys.TurnUpdate(); frame++)
		{
			Assert.True(frame < 300, turn + " does not end");
			PlayerLoop.Frame();
		}
		Run.Do("wait 1");
	}

	public void Dispose()
	{
		SceneManager.instance.goScene(new LogoScene());
		Run.Dispose();
	}
}

public class BattleTests
{
	[Fact]
	public void TeamHitCountsColourRelationOfTarget()
	{
		using var level = new BattleLevel();
		// Red on the red drone: 11 (the Wanderer's level-1 attack (10+13)/2); red on the blue wisp: half.
		level.TeamAttack(level.Drone, 3, 1);
		Assert.Equal(29, BattleLevel.Hp(level.Drone));
		level.TeamAttack(level.Wisp, 3, 1);
		Assert.Equal(25, BattleLevel.Hp(level.Wisp));
		// Red on a green monster: twice; yellow (Mira, 7) is neutral to it and adds its own hit.
		DWMonsterManager.Instance.GetEnitybyEID<MonsterVulnerability>(level.Drone.EID).type = 4;
		level.TeamAttack(level.Drone, 3, 1, 3);
		Assert.Equal(29 - 22 - 7, BattleLevel.Hp(level.Drone));
	}

	[Fact]
	public void MonstersAttackOnTheirTurnAndTheTeamFallsAtZeroHp()
	{
		using var level = new BattleLevel();
		Assert.Equal(180, level.Scene.playerHp);
		// Whole rounds without a match: the wisp attacks (4) every 2nd round, the drone (5) every 3rd.
		int[] hpAfterRound = { 180, 176, 171 };
		foreach (int hp in hpAfterRound)
		{
			level.RunTurn(BattleSys.BATTLESYSTYPE.BS_CHARACTER, true);
			Assert.Equal(hp, level.Scene.playerHp);
		}
		level.Scene.playerHp = 3;
		level.RunTurn(BattleSys.BATTLESYSTYPE.BS_MONSTER);
		Assert.Equal(0, level.Scene.playerHp);
		Assert.Equal(LSGameStateMachine.StateID.GameOver, level.Scene.lsFiniteStatMachine.CurrentStateID);
	}

	[Fact]
	public void PoisonStrikesEachDeBuffTurnUntilItsTurnsRunOut()
	{
		using var level = new BattleLevel();
		uint doctor = DWCharacterManager.Instance.characterObjects[0].EID;
		level.Scene.battleSys.pickedMonsterEID = level.Drone.EID;
		// PoisonEnemy as a doctor's ability runs it (doctor, turns, share of HP, ability index): the picked monster, 2 turns.
		Assert.True(GMTool.HandleSingleCommandAndReturnResult("PoisonEnemy", doctor.ToString(), "2", "0.25", "0"));
		level.RunTurn(BattleSys.BATTLESYSTYPE.BS_DEBUFF);
		Assert.Equal(30, BattleLevel.Hp(level.Drone));
		Assert.True(PoisonState.IsPoison(level.Drone.EID));
		level.RunTurn(BattleSys.BATTLESYSTYPE.BS_DEBUFF);
		Assert.Equal(23, BattleLevel.Hp(level.Drone));
		Assert.False(PoisonState.entities.ContainsKey(level.Drone.EID));
		level.RunTurn(BattleSys.BATTLESYSTYPE.BS_DEBUFF);
		Assert.Equal(23, BattleLevel.Hp(level.Drone));
	}
}
