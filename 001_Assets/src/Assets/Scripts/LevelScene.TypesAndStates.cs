/*
 * Holds LevelScene's nested data types and the level-scene game states, each registered under an
 * LSGameState id, that step a battle from entering the level to leaving it. Each state does its
 * setup in onEnterState, polls progress in onUpdate, and picks its successor by setting
 * _NextState; onLeaveState undoes effects that last only one phase. After a move, GemMoveState
 * hands over to CheckPathState, which sends found matches to DestoryPathState, or, when there are
 * none, goes to ReflectAttackState and then AttackState. The states share data through the scene
 * object and singleton managers (gem board, monsters, characters, combo manager, UserData) rather
 * than through fields of their own.
 */
using System;
using System.Collections.Generic;
using Assets.Scripts.Common.Import;
using JsonFx.Json;
using GalriVo;
using GalriVo.BattleFramework;
using GalriVo.CharacterFramework;
using GalriVo.DialogStoryFramework;
using GalriVo.DoubleProtocol;
using GalriVo.DropFramework;
using GalriVo.Effects;
using GalriVo.GameStateFramework;
using GalriVo.GameStateFramework.LevelSceneState;
using GalriVo.GemFramework;
using GalriVo.LevelFramework;
using GalriVo.MonsterFramework;
using GalriVo.PerkSkillFrameWork.Output;
using GalriVo.PerkSkillFrameWork;
using GalriVo.TrapFramework;
using GalriVo.Text;
using GalriVo.UIFramework;
using GalriVo.Utility.Animation;
using GalriVo.Utility.Math;
using GalriVo.Utility.Tools;
using GalriVo.Utility;
using GalriVo.Achievement;
using GalriVo.ComboSys;
using GalriVo.GeneralComponents;
using GalriVo.ObstacleFramework;
using GalriVo.PerkSkillFrameWork.Input;
using GalriVo.SeedsModel;
using UnityEngine;

public partial class LevelScene : Scene, FSingleTouchableInterface, GemComboDestroyEventListen, BasicGemGameInterface
{
    #region Class
    /// <summary>
    /// Chooses how the board refills. In Normal every shown refill path calls FillEmptySpaces;
    /// FullCombo skips that refill and, after an attack, goes to LoadGemState instead.
    /// </summary>
    public enum ConditionMode
    {
        Normal,
        FullCombo,
        MAX,
    }

    public enum GrabGemMode
    {
        Normal,
        GrabSelectedColor,
        GrabSelectedRow,
        GrabSelectedColumn,
        GrabSelectedColumnRow,
        ChangeSelectedColor,
        RemoveSelectedSapLock,
        MAX,
    }

    public enum ModeType
    {
        Normal,
        Tutorial,    
        TimeLimit,
        TurnLimit,
        MAX,
    }

    /// <summary>
    /// Collects achievement counters keyed by the constant names below. FirstInGameState adds one
    /// BeatLevelWith* key with value 1, and GameOverState passes the whole object to the
    /// achievement reporter.
    /// </summary>
    public class ReportAchievementData
    {
        public Dictionary<string, int> ReportProperty = new Dictionary<string, int>();
        public const string BeatLevelWithRed = "BeatLevelWithRed";
        public const string BeatLevelWithBlue = "BeatLevelWithBlue";
        public const string BeatLevelWithYellow = "BeatLevelWithYellow";
        public const string BeatLevelWithGreen = "BeatLevelWithGreen";
        public const string BeatLevelWithBlack = "BeatLevelWithBlack";
        public const string DefeatRedEnemies = "DefeatRedEnemies";
        public const string DefeatBlueEnemies = "DefeatBlueEnemies";
        public const string DefeatYellowEnemies = "DefeatYellowEnemies";
        public const string DefeatGreenEnemies = "DefeatGreenEnemies";
        public const string DefeatBlackEnemies = "DefeatBlackEnemies";
        public const string UseAllyAbilitise = "UseAllyAbilitise";
    }

    /// <summary>
    /// Tracks a tutorial drag: a start cell, an end cell and the list of cells passed through.
    /// isGotoEnd checks the board against that list.
    /// </summary>
    public class TutorialData
    {
        public struct RowColData
        {
            /// <summary>
            /// Parameter order is column then row, the reverse of the field declaration order.
            /// </summary>
            public RowColData(int col, int row, uint EID)
            {
                Col = col;
                Row = row;
                this.EID = EID;
            }
            public int Row;
            public int Col;
            public uint EID;
        }

        public List<RowColData> pathData = new List<RowColData>();

        public TutorialData()
        {
            isGetToEnd = false;

        }

        public bool isGetToEnd
        {
            get;
            private set;
        }

        private bool _isOpenTutorialGem;
        private RowColData _Strat;
        private RowColData _End;

        /// <summary>
        /// Resets the path so it holds only the start cell, arms the tutorial and clears any
        /// earlier success. Entries added to pathData after this call form the rest of the path.
        /// </summary>
        public void OpenTutorialGem(RowColData strat, RowColData end)
        {
            pathData.Clear();
            _Strat = strat;
            _End = end;
            pathData.Add(_Strat);

            _isOpenTutorialGem = true;
			isGetToEnd = false;
		}

        public bool isOpenTutorialGem
        {
            get
            {
                return _isOpenTutorialGem;
            }
        }

        /// <summary>
        /// Succeeds only when every checked step matches and the end cell now holds the start gem's
        /// EID. On success it sets isGetToEnd and disarms the tutorial, so later calls compare
        /// against a closed tutorial.
        /// </summary>
        public bool isGotoEnd()
        {
            bool result = true;

            // Compares the gem now at each path cell with the EID recorded for the next cell. With
            // 4 entries, i runs 0 and 1: cell 0 must hold entry 1's EID and cell 1 must hold entry
            // 2's EID. With fewer than 3 entries the loop does not run and result stays true.
            for (int i = 0; i < pathData.Count - 2; i++)
            {
                RowColData nowdata = pathData[i];

                uint eid = DWGemManager.Instance.gemBoard.GetGemAtColRow((uint)nowdata.Col, (uint)nowdata.Row);

                result &= eid == pathData[i + 1].EID;
            }


            uint endEID = DWGemManager.Instance.gemBoard.GetGemAtColRow((uint)_End.Col, (uint)_End.Row);

            if (endEID == _Strat.EID && result)
            {
                isGetToEnd = true;
                _isOpenTutorialGem = false;
                return true;
            }

            return false;
        }
    }

    #endregion

    #region VisualGiftClass
    public class VisualGift
    {
        public FSprite Sprite;
        public BezierPath Path;
    }
    #endregion

    #region DeBuffData
	public class DeBuffData
	{
		public FSprite sprite;
		public FLabel label;
	}
	#endregion
}

namespace GalriVo.GameStateFramework.LevelSceneState
{
	/// <summary>
	/// Runs the battle turn after matches are resolved and chooses what follows once the turn
	/// finishes.
	/// </summary>
	[LSGameState(5)]
	public class AttackState : LSGameState
	{
		public override bool onEnterState()
		{
			return true;
		}

		public override void onUpdate()
		{
			// TurnUpdate returning true means the turn is still running, so the state stays put. A
			// condition mode outside Normal and FullCombo leaves _NextState unchanged.
			if (!this.scene.battleSys.TurnUpdate())
			{
				if (DWMonsterManager.Instance.monsterObjects.Count == 0)
				{
					// No monsters left after the turn.
					this._NextState = 12;
				}
				else if (this.scene.InGameConditionMode == LevelScene.ConditionMode.Normal)
				{
					this._NextState = 22;
				}
				else if (this.scene.InGameConditionMode == LevelScene.ConditionMode.FullCombo)
				{
					// Id 15 is LoadGemState, which may flush the board before play continues.
					this._NextState = 15;
				}
			}
			// In Normal mode the board is topped up every frame during the attack, and gems are
			// animated only when FillEmptySpaces returns true.
			if (this.scene.InGameConditionMode == LevelScene.ConditionMode.Normal && this.scene.FillEmptySpaces(3))
			{
				this.scene.MoveGems(false);
			}
		}

		public override bool onLeaveState()
		{
			GalriVo.Utility.DebugUtils.Log("Decrementing stunned states.");
			// Expired stun entries are removed through BattleSys first, then the StunnedState list
			// is pruned. Poison and pierce are then handled through PierceState.RemoveExpired.
			BattleSys.RemoveDeBuff<StunnedState>(StunnedState.entities, StunnedState.Expired().ToArray());

			StunnedState.RemoveExpired();

			GalriVo.Utility.DebugUtils.Log("Decrementing Poison states.");

			PierceState.RemoveExpired();

            foreach (CharacterObject chara in DWCharacterManager.Instance.characterObjects)
            {
                chara.CloseAttackMathLabel();

            }

            // Ends a temporary max-HP boost once its turn counter reaches 0, but not when the
            // player is at 0 HP. Both values are divided by (1 + percentage). With a 0.2 boost,
            // max 1200 becomes 1000 and current 500 becomes 416.67, rounded to 417. Current HP is
            // kept at least 1.
            if (scene != null && scene.AddMaxHpTurn == 0 && scene.playerHp != 0)
            {
                scene.playMaxHp = (int)Math.Round(scene.playMaxHp / (1 + scene.AddMaxHPPercetage), MidpointRounding.AwayFromZero);
                scene.playerHp = (int)Math.Round(scene.playerHp / (1 + scene.AddMaxHPPercetage), MidpointRounding.AwayFromZero);
                if (scene.playerHp < 1)
                {
                    scene.playerHp = 1;
                }
                // -1 and a zero percentage mark that no boost is active, so this block does not
                // run again on later turns.
                scene.AddMaxHpTurn = -1;
                scene.AddMaxHPPercetage = 0;
                scene.CallupdateHPUI();

                scene.RemoveDeBuffByIndex(scene.AddMaxHPIconIndex);
            }
			return base.onLeaveState();
		}

		/// <summary>
		/// Touches are accepted but ignored while the attack plays out. Every other state here
		/// handles them the same way.
		/// </summary>
		public override bool HandleTouchEvent(StateInput stateInput)
		{
		    
            return true;
		}
	}

    /// <summary>
    /// Decides whether any enemy attacks now. The first monster whose ability round counter is 0 is
    /// enough, unless the story dialog is waiting on an enemy attack.
    /// </summary>
    [LSGameState((int)LevelSceneState.CheckEnemyAttackState)]
    public class CheckEnemyAttackState : LSGameState
    {
        public override bool onEnterState()
        {
            bool HaveEnemyToAttack = false;
            for (int i = 0; i < DWMonsterManager.Instance.monsterObjects.Count; ++i)
            {
                MonsterObject obj = DWMonsterManager.Instance.monsterObjects[i];

                // Monsters without a MonsterAbility entity can never trigger an attack here.
                var monsterAbility = DWMonsterManager.Instance.GetEnitybyEID<MonsterAbility>(obj.EID);

                if (monsterAbility != null)
                {
                    if (monsterAbility.nowRunability.NowRound == 0)
                    {
						if (!Singleton<DialogStorySys>.Instance.isWaitEnemyAttack)
						{
							HaveEnemyToAttack = true;
							break;

						}

                    }
                }
            }

			if (HaveEnemyToAttack)
			{
				// Starts the battle flow and goes to ReflectAttackState (id 19), which then leads
				// to AttackState. Otherwise play returns to the touch-move phase.
				scene.battleSys.StartFlowState(0);
				_NextState = 19;
			}
			else
			{
				_NextState = (int) LevelSceneState.WaveInMoveTouchState;
			}
			
            return true;
        }

        public override void onUpdate()
        {
        }

        public override bool HandleTouchEvent(StateInput stateInput)
        {
            return true;
        }
    }

	/// <summary>
	/// Looks for matches on the board after a move and branches on whether any combos are waiting
	/// to be destroyed.
	/// </summary>
	[LSGameState(6)]
	public class CheckPathState : LSGameState
	{
		public override bool onEnterState()
		{
		    return true;
		}

		public override void onUpdate()
		{
			// Timing wrapper around the match search; Start and End use the same label.
			SeedWatchTime.Start("LookForMatchesData");
			this.scene.LookForMatchesData();
            SeedWatchTime.End("LookForMatchesData");

            // comboNoUseIndex above 0 means there are unprocessed combos. Destruction is started
            // here and carried on frame by frame in DestoryPathState (id 7).
            if (GemComboManager.Instance.comboNoUseIndex > 0)
			{
				this._NextState = 7;

                GemComboManager.Instance.startDestoryCombo();


			}
			else
			{
				this._NextState = 19;

                // With no combos, combo handling is closed and the battle flow starts before
                // moving to ReflectAttackState (id 19).
                GemComboManager.Instance.endDestoryCombo();
				this.scene.battleSys.StartFlowState(0);
			}
		}

		public override bool HandleTouchEvent(StateInput stateInput)
		{
		    return true;
		}
	}

	/// <summary>
	/// Destroys pending combos one update at a time and leaves only after they are used up and the
	/// board has holes to fill.
	/// </summary>
	[LSGameState(7)]
	public class DestoryPathState : LSGameState
	{
		public override bool onEnterState()
		{
		    return true;
		}

		public override void onUpdate()
		{
		    GemComboManager.Instance.DestoryCombo(scene);

			// If comboNoUseIndex reaches 0 but no cell is empty, _NextState is not set and
			// DestoryCombo keeps being called on later frames.
			if (GemComboManager.Instance.comboNoUseIndex == 0)
			{
				if (this.scene.ContainsEmptyCells())
				{
					switch (this.scene.InGameConditionMode)
					{
						case LevelScene.ConditionMode.Normal:
								this.scene.FillEmptySpaces(3);
							break;
						case LevelScene.ConditionMode.FullCombo:
							// FullCombo does not refill here, but MoveGems still runs so the gems
							// already on the board settle.
							break;
						default:
							DebugUtils.LogWarning("no define ConiditionMode");
							break;
					}
					this.scene.MoveGems(false);
					this._NextState = 20;
				}
			}
		}

		public override bool HandleTouchEvent(StateInput stateInput)
		{
		    return true;
		}
	}

	/// <summary>
	/// Starts the level's opening story. If there is none, it shows the team and board and goes
	/// straight to loading the first wave.
	/// </summary>
	[LSGameState(1)]
	public class EnterSceneState : LSGameState
	{
		public override bool onEnterState()
		{
			// The story key is the first level's id plus "1". A false result means no such story
			// exists.
			bool flag1 = this.scene.GMRunStory(new string[]
			{
				this.scene.levelBuilder.Levels[0].id.ToString(),
				"1"
			});
			bool flag2 = !flag1;
			if (flag2)
			{
				GalriVo.Utility.DebugUtils.LogWarning("Story ID " + this.scene.levelBuilder.Levels[0].id + " not found.  Entering wave start.");
				// Id 16 is PreloadFirstWave. The team layers and board background become visible
				// only on this no-story path. When a story runs, only the background is set up
				// here.
				this._NextState = 16;
				this.scene.teamLayer.isVisible = true;
				this.scene.teamLayerBG.isVisible = true;
				this.scene.teamLayerFG.isVisible = true;
                this.scene.gemBoardBg.visable = true;
			}
			else
			{
				this.scene.SetupBackground();
			}

			
			// Gifts and earned exp are cleared on both paths, so the level's totals start at zero.
			UserData.Instance.data.giftdatalist.Clear();
            UserData.Instance.data.stageEarnedExp = 0; 
          
            CharacterHeadAnimation.IsActive = false;
			

			return true;
		}

		public override void onUpdate()
		{
			// Passes each frame to the dialog handler so the story can advance.
			this.scene.monkey.TouchDialog();
		}

		public override bool HandleTouchEvent(StateInput stateInput)
		{
		    return true;
		}
	}

    /// <summary>
    /// Repeatedly fills cells emptied by CrackInTime, waiting 0.3 s (0.2 + 0.1) between rounds,
    /// until nothing more is filled. Subclasses only choose the state that follows.
    /// </summary>
    public abstract class FillCrackInTimeEmptyCellState : LSGameState
    {
        protected abstract int GetNextState();

        public override bool onEnterState()
        {
            m_WaitingTime = Time.time + 0.2f + 0.1f;
            return true;
        }

        public override void onUpdate()
        {
            // Each successful fill animates the gems and restarts the wait. The first false result
            // ends the loop.
            if (Time.time >= m_WaitingTime)
            {
                if (scene.FillCrackInTimeEmptyCells())
                {
                    scene.MoveGems(false);
                    m_WaitingTime = Time.time + 0.2f + 0.1f;
                }
                else
                {
                    _NextState = GetNextState();
                }
            }
        }

        public override bool HandleTouchEvent(StateInput stateInput)
        {
            return true;
        }

        private float m_WaitingTime;
    }


    [LSGameState((int) LevelSceneState.FillCrackInTimeEmptyCellThenCheckPathState)]
    public class FillCrackInTimeEmptyCellThenCheckPathState : FillCrackInTimeEmptyCellState
    {
        protected override int GetNextState()
        {
            return (int) LevelSceneState.CheckPathState;
        }
    }
    [LSGameState((int) LevelSceneState.FillCrackInTimeEmptyCellThenWaveInMoveTouchState)]
    public class FillCrackInTimeEmptyCellThenWaveInMoveTouchState : FillCrackInTimeEmptyCellState
    {
        protected override int GetNextState()
        {
            return (int) LevelSceneState.WaveInMoveTouchState;
        }
    }

    
    /// <summary>
    /// First wave entry: starts the wave, adjusts gem drop rates for perks, records a single-colour
    /// team achievement, then fills the board and applies wave-start perks.
    /// </summary>
    [LSGameState(14)]
	public class FirstInGameState : LSGameState
	{
		public const float waittime = 0.5f;

		private float _EndTime;

        public override bool onEnterState()
		{
            scene.onWaveStart();
            scene.CallupdateHPUI();



            scene.levelBuilder.FixDropGemRateByPerk(0);

            // firstType 0 means "not yet read", so a character whose first type is 0 is skipped as
            // the reference. With no characters isOnlyType stays true but firstType stays 0, and
            // no key is added.
            bool isOnlyType = true;
            int firstType = 0;
            foreach (uint eid in DWCharacterManager.Instance.GetAllEID())
            {
                if (firstType == 0)
                {
                    firstType = DWCharacterManager.Instance.GetEnitybyEID<CharacterAttribute>(eid).types[0];
                }
                else if (firstType != DWCharacterManager.Instance.GetEnitybyEID<CharacterAttribute>(eid).types[0])
                {
                    isOnlyType = false;
                }
                else
                {

                }

            }

            if (isOnlyType)
            {
                // Type codes map to achievement keys as 1 red, 2 blue, 3 yellow, 4 green, 5 black.
                // Any other code adds nothing.
                switch (firstType)
                {
                    case 1:
                        scene.reportachievementdata.ReportProperty.Add(LevelScene.ReportAchievementData.BeatLevelWithRed, 1);
                        break;
                    case 2:
                        scene.reportachievementdata.ReportProperty.Add(LevelScene.ReportAchievementData.BeatLevelWithBlue, 1);
                        break;
                    case 4:
                        scene.reportachievementdata.ReportProperty.Add(LevelScene.ReportAchievementData.BeatLevelWithGreen, 1);
                        break;
                    case 3:
                        scene.reportachievementdata.ReportProperty.Add(LevelScene.ReportAchievementData.BeatLevelWithYellow, 1);
                        break;
                    case 5:
                        scene.reportachievementdata.ReportProperty.Add(LevelScene.ReportAchievementData.BeatLevelWithBlack, 1);
                        break;
                }
            }

            return true;
		}

		

		public override void onUpdate()
		{
			this.scene.monkey.TouchDialog();
			// While FillEmptySpaces(6) reports more space to fill, every frame restarts the end
			// time and applies the wave perks again. _EndTime starts at 0, so if nothing needs
			// filling on the first frame, the state moves on at once.
			bool moreEmptySpaces = this.scene.FillEmptySpaces(6);
			if (moreEmptySpaces)
            {
				// Waits for the falling animation plus 0.5 s. At time 10 with a 1.2 s fall, the
				// state leaves after 11.7.
				this._EndTime = Time.time + this.scene.RandFallingGems(true) + 0.5f;
				
				WAVE_STRONG_IPT input =
					new WAVE_STRONG_IPT((int)PerkSkillIdentify.WAVE_STRONG);

				WAVE_STRONG_OPT output =
					Singleton<PerkSkillSys>.Instance.TriggetCommand(input)
                    as WAVE_STRONG_OPT;

                // Each perk entry becomes a GM command that doubles gems of one type (pair.Key) by
                // a percentage (pair.Value).
                foreach (KeyValuePair<int, float> pair in output.totalPercentage)
                {
                    GMTool.HandleSingleCommand("DoubleToGemByType", "0", pair.Key.ToString(), pair.Value.ToString());
                }

                ADD_TOUCH_TIME_IPT ipt1 =
                    new ADD_TOUCH_TIME_IPT((int)PerkSkillIdentify.ADD_TOUCH_TIME);

                ADD_TOUCH_TIME_OPT opt1 =
					Singleton<PerkSkillSys>.Instance.TriggetCommand(ipt1)
					as ADD_TOUCH_TIME_OPT;
                

                // 5 + addTime is added as numbers before the empty string turns it into text, so
                // an addTime of 2 passes "7".
                scene.GMChangeTouchTime(5 + opt1.addTime + "", "-1");
			}
            else if (Time.time > this._EndTime)
			{
				this._NextState = 18;
			}
		}

        public override bool onLeaveState()
        {
            if (scene != null)
            {
                // Cleared on leave so that later wave preloads go to id 2 instead of coming back
                // here.
                scene.isFirstInGame = false;
            }
            return base.onLeaveState();
        }

		public override bool HandleTouchEvent(StateInput stateInput)
		{
		    
            return true;
		}
    }

	/// <summary>
	/// Ends the run: clears CrackInTime gems, reports achievements, then offers a crystal continue
	/// or a return to the episode menu.
	/// </summary>
	[LSGameState(8)]
	public class GameOverState : LSGameState
	{
		/// <summary>
		/// Set while a dialog is open, so further HandleComplete calls return early and cannot open
		/// a second box.
		/// </summary>
		public bool isShowMessageBox = false;
        public static readonly uint ContinueCrystalCount = 1;

        public override bool onEnterState()
		{
			// Every gem in the CrackInTime state is made invisible and plays the end-crack effect
			// at its position.
			foreach (KeyValuePair<uint, GemState> item in DWGemManager.Instance.gemStates)
			{
				if (item.Value.stateType == GemState.StateType.CrackInTime)
				{
					GemSprite gem = DWGemManager.Instance.FindGemWithEID(item.Value.EID);
					if (gem != null)
					{
						gem.alpha = 0;
						EffectManager.Instance.PlayEffect("EndCrack", gem.GetPosition());
					}
				}
			}
            this.scene.CallGameOver();
            FlurryBindings.LogEventParams("Gameplay", "GameOver,FinishState");

            scene.RandFallingGems(false);

            // Achievements are reported and saved only when the current scene is a LevelScene.
            LevelScene scene1 = SceneManager.instance.currentScene as LevelScene;
            if (scene1 != null)
            {
                GalriVo.DoctorWho.GameAchievement.ReportCombos(scene1.inLevelTotalCombo);
                GalriVo.DoctorWho.GameAchievement.ReportDefeatEnemies(scene1.reportachievementdata);
                GalriVo.DoctorWho.GameAchievement.ReportUseAllyAbilitiseTimes(scene1.reportachievementdata);
                GalriVo.DoctorWho.GameAchievement.Save();
            }
			return true;
		}

		public override void onUpdate()
		{
		}

		public override bool HandleTouchEvent(StateInput stateInput)
		{
		    return true;
		}

        public override void HandleComplete(StateInput stateInput)
        {
            PopupGameStatus.OnGameOverStateHandleComplete();
	        if (isShowMessageBox)
		    {
		        return;
		    }
            LevelScene levelscene = SceneManager.instance.currentScene as LevelScene;
            var currentwaveIndex = levelscene.CurrWaveIndex;
            var currentLevelIndex = levelscene.CurrLevelIndex;
	        var currentwave = levelscene.levelBuilder.Levels[(int)currentLevelIndex].Waves[currentwaveIndex];
			FlurryBindings.LogEventParams("Gameplay", UserData.Instance.data.currentLevel.ToString() + ",DiedOnLevelId");		
            ItemData itemdata = UserData.Instance.data.bag_data.GetItemByID(45);

            // Item 45 is the crystal stack. The continue offer appears only when at least
            // ContinueCrystalCount (1) is held.
            if (itemdata != null && itemdata.count >= ContinueCrystalCount)
			{

                isShowMessageBox = true;
                UICrystalMessageBox uicm = new UICrystalMessageBox(Localization.GetString("id_game_over_state_continue_level"));
            uicm.TargetContainer = (SceneManager.instance.currentScene as LevelScene).topMostLayer;
				uicm.Start();
                uicm.SetOnYES((obj) =>
                {
	                isShowMessageBox = false;

					// Continuing restores full HP, time and turns, clears animations and the
					// board, then refills it and resets the combo total before returning to the
					// touch-move state.
					levelscene.HealPlayerHP(levelscene.playMaxHp);
					levelscene.ResetTime();
					levelscene.RestTurnCount();
					this._NextState = (int) LevelSceneState.WaveInMoveTouchState;
					levelscene.RemoveAllWaveAnimation();
					levelscene.RemoveComboShieldAnimation();
					levelscene.GMKillAllGems(null);
					levelscene.FillEmptySpaces(3);
					levelscene.MoveGems();
                    levelscene.inLevelTotalCombo = 0;

					SeedSoundManager.PlaySound("55",1.0f);
					SeedSoundManager.PlayMusicResource(SeedSoundManager.ChooseRandomInGameMusic(), 1.0f, true);

					Dictionary<string, object> dict = new Dictionary<string, object>();
					Dictionary<string, object> diedDict = new Dictionary<string, object>();
				    dict.Add("diedDict", diedDict);
					diedDict.Add("levelid", UserData.Instance.data.currentLevel.ToString());
					diedDict.Add("wave", levelscene.currWaveIndex.ToString());

                    LevelContent lc = ContentManager.instance.findContent(UserData.Instance.data.currentLevel, ContentType.Level) as LevelContent;
					if (lc != null)
					{
						string levelname;

						if (!string.IsNullOrEmpty(lc.name))
						{
							// Spaces are stripped and the name is cut to 20 characters: "Forest Of
							// Ancient Whispers" becomes "ForestOfAncientWhisp". Missing or
							// space-only names get the fixed fallback labels.
							levelname = lc.name.Replace(" ", string.Empty);
							if (string.IsNullOrEmpty(levelname))
							{
								levelname = "NullEmptyLevelName-001";
							}
							else if (levelname.Length > 20)
							{
								levelname = levelname.Substring(0, 20);
							}
						}
						else
						{
							levelname = "NullEmptyLevelName-002";
						}

						diedDict.Add("levelname", levelname);
					}
					else
					{
						diedDict.Add("levelname", "Unknown-001");
					}

                    if (currentwave != null)
                    {
                        // Turns off obstacle creation for the current wave and flags the scene
                        // that this touch-move entry follows a continue.
                        currentwave.isCreateObstacle = false;
                        levelscene.isGeameOverStateToWaveInMoveTouchState = true;
                    }

					Dictionary<string, object> bagDict = new Dictionary<string, object>();
					dict.Add("bagDict", bagDict);

					string contents = string.Empty;
					// Builds ",id_mainType" for each gift, then removes the leading comma, so two
					// gifts give "3_1,7_2". With no gifts the string stays empty.
					for (int i = 0; i < UserData.Instance.data.giftdatalist.Count; ++i)
					{
						contents += "," + UserData.Instance.data.giftdatalist[i].GiftInfo.id + "_" + UserData.Instance.data.giftdatalist[i].GiftInfo.mainType;
					}
                    if (!string.IsNullOrEmpty(contents))
                    {
                        contents = contents.Remove(0, 1);
                    }

					bagDict.Add("contents", contents);

                    // The crystal is consumed with a JSON record of the death (level, wave, name)
                    // and the collected gifts.
                    UserData.Instance.data.bag_data.ConsumeCrystal(ContinueCrystalCount, BagData.UseCrystalType.CONTINUE, dict.toJson());

					FlurryBindings.LogEventParams("Gameplay", "Continued,GameOver");

					string selectedseason = UserData.Instance.data.selectedSeason;
					// For special-level seasons the value is split on "##" and the second part is
					// logged. For example "Special Level##Winter" logs "Winter"; with no "##" the
					// full value is kept.
					if (selectedseason.IndexOf("Special Level") >= 0)
						{
						string[] sn = new string[0];
						sn = selectedseason.Split(new string[] {"##"}, StringSplitOptions.None);
						if (sn.Length >= 2)
							{
							selectedseason = sn[1];
							}
						}
					FlurryBindings.LogEventParams("Gameplay", selectedseason + ",Continued");

                    // Expired debuffs of each type are removed through BattleSys before each
                    // type's list is pruned, the same two-step order AttackState uses for stun.
                    BattleSys.RemoveDeBuff<TimeBombState>(TimeBombState.entities, TimeBombState.Expired().ToArray());
                    BattleSys.RemoveDeBuff<PoisonState>(PoisonState.entities, PoisonState.Expired().ToArray());
                    BattleSys.RemoveDeBuff<StunnedState>(StunnedState.entities, StunnedState.Expired().ToArray());
                    BattleSys.RemoveDeBuff<LifeTapState>(LifeTapState.entities, LifeTapState.Expired().ToArray());
                    BattleSys.RemoveDeBuff<GemTimeBomb>(GemTimeBomb.entities, GemTimeBomb.Expired().ToArray());
                    BattleSys.RemoveDeBuff<MoveTimeState>(MoveTimeState.entities, MoveTimeState.Expired().ToArray());
                    StunnedState.RemoveExpired();

                    PoisonState.RemoveExpired();

                    TimeBombState.RemoveExpired();

                    LifeTapState.RemoveExpired();

                    GemTimeBomb.RemoveExpired();

                    MoveTimeState.RemoveExpired();
                });
                uicm.SetOnNO((obj) =>
                {
                    isShowMessageBox = false;
                    // Index 2 is LeaveSceneConfig.GAME_OVER, which opens the episode menu.
                    scene.pickedLeaveSceneIndex = 2;
                    DebugUtils.Log("GameOverState HandleComplete");
                    _NextState = (int) LevelSceneState.LeaveSceneState;
                });

			}
			else
			{
			    isShowMessageBox = true;
                UIMessageBox uimb = new UIMessageBox(Localization.GetString("id_game_over_state_message"), UIMessageBox.ShowButton.Ok);
                uimb.TargetContainer = levelscene.topMostLayer;

                uimb.SetOnOK((obj) =>
                {
					isShowMessageBox = false;
                    scene.pickedLeaveSceneIndex = 2;
                    DebugUtils.Log("GameOverState HandleComplete");
                    _NextState = (int) LevelSceneState.LeaveSceneState;
                });
                uimb.Start();
			}
        }
    }

	/// <summary>
	/// Gives moved gems 0.1 s to settle before checking for matches in CheckPathState (id 6).
	/// </summary>
	[LSGameState(13)]
	public class GemMoveState : LSGameState
	{
		private float _EndTime;

		public override bool onEnterState()
		{
			this._EndTime = Time.time + 0.1f;
			return true;
		}

		public override void onUpdate()
		{
			if (Time.time >= this._EndTime)
			{
				this._NextState = 6;
			}
		}

		public override bool HandleTouchEvent(StateInput stateInput)
		{
		    return true;
		}
	}

	/// <summary>
	/// Leaves the level for the screen picked by pickedLeaveSceneIndex, after cancelling the OTB
	/// buff.
	/// </summary>
	[LSGameState(9)]
	public class LeaveSceneState : LSGameState
	{
		public override bool onEnterState()
		{
			UserData.Instance.OTB.CancelBuff();

			// The index is cast to LeaveSceneConfig (0 select level, 1 victory, 2 game over). Any
			// other value falls to default and no scene change happens.
			switch ((LeaveSceneConfig)this.scene.pickedLeaveSceneIndex)
			{
			case LeaveSceneConfig.SELECT_LEVEL:
				SceneManager.instance.goScene(new SelectLevelScene());
				break;
			case LeaveSceneConfig.VICTORY:
				MainFrameScene scene1 = new MainFrameScene();
				scene1.SetDefaultContentView(new ResultMenu(scene1));
			    // A UITutorialState of 2 marks the result screen as the end of the in-game
			    // tutorial.
			    if (UserData.Instance.data.UITutorialState == 2)
			    {
			        scene1.IsInGameTutorialEnd = true;
			    }
				// The sliding menu is hidden only after goScene, on the new scene object.
				SceneManager.instance.goScene(scene1);
				scene1.HideSlidingMenu();
				break;
			case LeaveSceneConfig.GAME_OVER:
				MainFrameScene scene2 = new MainFrameScene();
				scene2.SetDefaultContentView(new EpisodeMenu(scene2));
				SceneManager.instance.goScene(scene2);
				scene2.HideSlidingMenu();
				scene2.EnableSlidingMenu(true);
				break;
			default:
				break;
			};
			return true;
		}

		public override void onUpdate()
		{
		}

		public override bool HandleTouchEvent(StateInput stateInput)
		{
		    return true;
		}

		public enum LeaveSceneConfig
		{
			SELECT_LEVEL,
			VICTORY,
			GAME_OVER
		}
	}

	/// <summary>
	/// Optionally wipes the board when IsFlushGem is set, then moves on at the next update.
	/// </summary>
	[LSGameState(15)]
	public class LoadGemState : LSGameState
	{
		public override bool onEnterState()
		{
			if (this.scene.IsFlushGem)
			{
				this.scene.GMKillAllGems(null);
			}

			return true;
		}

		public override void onUpdate()
		{
			this._NextState = 22;
		}

		public override bool onLeaveState()
		{
		    if (scene != null)
            {
                // Clearing the flag on leave means the next entry will not flush again unless it
                // is set anew.
                scene.IsFlushGem = false;
            }
		    return base.onLeaveState();
		}

		public override bool HandleTouchEvent(StateInput stateInput)
		{
		    return true;
		}
	}

	/// <summary>
	/// Loads the next wave's resources asynchronously, frees resources the previous wave used but
	/// this one does not, and then moves on.
	/// </summary>
	[LSGameState(17)]
	public class PreloadWaveState : LSGameState
	{
		protected bool m_IsDone;
		protected int m_ResourceCount;

		/// <summary>
		/// Static, so the resource list carries over between state instances and waves.
		/// PreloadFirstWave resets it.
		/// </summary>
		protected static List<string> m_PreviousLoadedResource = null;

		public override bool onEnterState()
		{
			this.m_IsDone = false;

			// The callback sets m_IsDone, and onUpdate waits for that flag, so the state cannot
			// advance before loading finishes.
			this.scene.preloadWaveResources(delegate (List<string> resourceList)
			{
				if (m_PreviousLoadedResource != null)
				{
					bool foundUnused = false;
					{
						// A previous resource counts as unused when the new list has no equal
						// entry.
						foreach (string each in m_PreviousLoadedResource)
						{
							string found = resourceList.Find(delegate (string item) { return item == each; });

							if (string.IsNullOrEmpty(found))
							{
                                ResourceManager.instance.RemoveResource(each);
								foundUnused = true;
							}
						}
					}

					if (foundUnused)
					{
						// 實際做清除
						Futile.atlasManager.ForceUnloadResources();
						// Redraws now and again on the next late update. RedrawOnce removes its
						// own handler, and removal matches because delegates for the same method
						// and target compare equal.
						Futile.stage.Redraw(true, true);
						Futile.instance.SignalLateUpdate += new Futile.FutileUpdateDelegate(RedrawOnce);
					}
				}

				m_PreviousLoadedResource = resourceList;
				m_IsDone = true;
			});

			return true;
		}

		private void RedrawOnce()
		{
			Futile.instance.SignalLateUpdate -= new Futile.FutileUpdateDelegate(RedrawOnce);
			Futile.stage.Redraw(true, true);
		}

		public override void onUpdate()
		{
			// Only the first wave of a game goes to FirstInGameState (id 14). Later waves go to id
			// 2.
			if (this.m_IsDone && this.scene.isFirstInGame)
			{
				this._NextState = 14;
			}
			else if (this.m_IsDone)
			{
				this._NextState = 2;
			}
		}

		public override bool HandleTouchEvent(StateInput stateInput)
		{
		    return true;
		}
	}

	/// <summary>
	/// Same preload, except that constructing it clears the shared list, so the first wave never
	/// frees anything.
	/// </summary>
	[LSGameState(16)]
	public class PreloadFirstWave : PreloadWaveState
	{
		public PreloadFirstWave()
		{
            GalriVo.Utility.DebugUtils.Log("PreloadFirstWave");
			m_PreviousLoadedResource = null;
		}
	}

	/// <summary>
	/// Checks whether any monster is reflecting, then hands over to AttackState.
	/// </summary>
	[LSGameState(19)]
	public class ReflectAttackState : LSGameState
	{
		public override bool onEnterState()
		{
			return true;
		}

		public override void onUpdate()
		{
			bool calculatedHaveWeak = false;
			for (int index = 0; index < DWMonsterManager.Instance.monsterObjects.Count; ++index)
			{
				MonsterObject monster = DWMonsterManager.Instance.monsterObjects[index];

                if (ReflectState.IsReflect(monster.EID))
				{

					calculatedHaveWeak = true;

				}
			}

			// Both branches set id 5 (AttackState), so the reflect check does not change the next
			// state.
			if (!calculatedHaveWeak)
			{
				this._NextState = 5;
            }
            else
            {
                this._NextState = 5;
            }

		}

		public override bool HandleTouchEvent(StateInput stateInput)
		{
		    return true;
		}
	}
}
