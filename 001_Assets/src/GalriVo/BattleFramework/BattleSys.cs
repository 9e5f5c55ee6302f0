using System;
using System.Collections.Generic;
using System.Reflection;
using GalriVo.CharacterFramework;
using GalriVo.ComboSys;
using GalriVo.ComponentSys;
using GalriVo.GameStateFramework;
using GalriVo.GemFramework;
using GalriVo.GeneralComponents;
using GalriVo.MonsterFramework;
using GalriVo.Utility;
using GalriVo.Utility.Animation;
using GalriVo.Utility.Tools;

namespace GalriVo.BattleFramework
{
	// The battle of a level. Its states are the turns ([BattleTurn(id)] in GalriVo.BattleFramework.BattleState).
	// StartFlowState starts a round at a turn of RoundOrder: the team attacks (CharacterTurn), the de-buffs tick
	// (DeBuffTurn), the dead monsters are cleared (CheckTurn), the monsters attack (MonsterTurn). TurnUpdate steps the
	// running turn's events each frame; a turn ends when its last event calls RunNextTurn, the round after the last
	// turn (CurrentTurnID is then BS_END). JumpToState runs one turn alone (a skill's, in the level's attack). The
	// damage the team takes in a round gathers in totalDamage until CostPlayerHP takes it off the team's HP; at 0 HP
	// the round stops and the level goes to its game over. BattleSys also hears the move's combos: the colours
	// matched, their gem counts, the combo count and the shapes.
	public class BattleSys : BaseFiniteStateMachine, GemComboDestroyEventListen
	{
		// The turn ids; BS_END: no turn runs.
		public enum BATTLESYSTYPE
		{
			BS_CHARACTER = 0,
			BS_DEBUFF = 1,
			BS_MONSTER = 2,
			BS_END = 3,
			BS_CLEANUP = 4,
		}

		public enum BATTLE_STATE
		{
			MONSTER_ATTACK = (int)BATTLESYSTYPE.BS_MONSTER,
		}

		public enum BATTLE_INPUT
		{
			COST_HP,
		}

		public const string TurnNameSpace = "GalriVo.BattleFramework.BattleState";
		public const int ColorCount = 7;

		private static readonly int[] RoundOrder =
		{
			(int)BATTLESYSTYPE.BS_CHARACTER,
			(int)BATTLESYSTYPE.BS_DEBUFF,
			(int)BATTLESYSTYPE.BS_CLEANUP,
			(int)BATTLESYSTYPE.BS_MONSTER,
		};

		public uint pickedMonsterEID;
		public int totalDamage;
		public int totalCombo;
		public bool[] matchcolor = new bool[ColorCount];
		public int[] matchcolorcount = new int[ColorCount];
		public Dictionary<string, int> inThisBattleShpaName;
		public List<BattleSeat> BattleSeats = new List<BattleSeat>();

		private int[] m_TurnOrder = new int[0];
		private int m_TurnIndex;
		private bool m_IsTeamDown;

		public int CurrentTurnID
		{
			get { return m_CurrentStateID; }
		}

		public static BattleSys CreateBattleSys()
		{
			BattleSys battleSys = new BattleSys();
			battleSys.CreateTurns();
			GemComboManager.Instance.RegisterDestoryEvent(battleSys);
			return battleSys;
		}

		private void CreateTurns()
		{
			Init();
			m_CurrentStateID = (int)BATTLESYSTYPE.BS_END;
			BattleTurnEventManager.Instance.Init();
			foreach (Type type in ClassHelper.GetClassesWithAttribute<BattleTurnAttribute>(TurnNameSpace))
			{
				int turnID = Convert.ToInt32(ClassHelper.GetClassAttributeValue<BattleTurnAttribute>(type, 0, "ID"));
				AddState(turnID, (BattleTurn)Activator.CreateInstance(type, this));
			}
			FlushData();
		}

		public void Release()
		{
			EndRound();
			GemComboManager.Instance.UnRegisterDestoryEvent(this);
			BattleTurnEventManager.Instance.Init();
			Init();
			m_CurrentStateID = (int)BATTLESYSTYPE.BS_END;
			BattleSeats.Clear();
			pickedMonsterEID = 0;
			totalDamage = 0;
			FlushData();
		}

		// Starts a round at the turn turnID (0: the whole round).
		public void StartFlowState(int turnID)
		{
			int index = Array.IndexOf(RoundOrder, turnID);
			m_TurnOrder = index < 0 ? new int[] { turnID } : RoundOrder;
			m_TurnIndex = index < 0 ? 0 : index;
			m_IsTeamDown = false;
			EnterTurn(turnID);
		}

		// One frame of the round; false once no turn runs.
		public bool TurnUpdate()
		{
			Update();
			return m_CurrentState != null;
		}

		public override void Update()
		{
			if (m_CurrentState == null)
			{
				return;
			}
			BattleTurnEventManager.Instance.Update();
			m_CurrentState.onUpdate();
			if (m_IsTeamDown)
			{
				m_IsTeamDown = false;
				EndRound();
				LevelScene scene = SceneManager.instance.currentScene as LevelScene;
				if (scene != null)
				{
					scene.lsFiniteStatMachine.JumpToState(LSGameStateMachine.StateID.GameOver, null);
				}
				return;
			}
			int nextTurnID = m_CurrentState.ShouldChangeState();
			if (nextTurnID == (int)BATTLESYSTYPE.BS_END)
			{
				EndRound();
			}
			else if (HasState(nextTurnID))
			{
				m_TurnIndex++;
				EnterTurn(nextTurnID);
			}
		}

		// The turn after the running one in the round.
		public int GetNextTurnID()
		{
			if (m_TurnIndex + 1 < m_TurnOrder.Length)
			{
				return m_TurnOrder[m_TurnIndex + 1];
			}
			return (int)BATTLESYSTYPE.BS_END;
		}

		// Runs the turn stateID alone (BS_END: stops the round); the input goes to the turn. Jumping to the running
		// turn only hands it the input.
		public override bool JumpToState(int stateID, StateInput stateInput = null)
		{
			if (stateID == (int)BATTLESYSTYPE.BS_END)
			{
				EndRound();
				return true;
			}
			if (!HasState(stateID))
			{
				DebugUtils.LogWarning("BattleSys: no turn " + stateID);
				return false;
			}
			if (stateID != m_CurrentStateID || m_CurrentState == null)
			{
				m_TurnOrder = new int[] { stateID };
				m_TurnIndex = 0;
				EnterTurn(stateID);
			}
			if (stateInput != null)
			{
				m_CurrentState.HandleTouchEvent(stateInput);
			}
			// The turns run in the level's attack: a turn a skill or a GM command starts while the level waits for the
			// move (a skill's hit landing after the level left its attack) takes the level back there.
			LevelScene scene = SceneManager.instance.currentScene as LevelScene;
			if (scene != null && scene.lsFiniteStatMachine != null
				&& scene.lsFiniteStatMachine.CurrentStateID == LSGameStateMachine.StateID.WaveInMoveTouch)
			{
				scene.lsFiniteStatMachine.JumpToState(LSGameStateMachine.StateID.Attack);
			}
			return true;
		}

		public bool JumpToState(int stateID, BSStateInput stateInput)
		{
			return JumpToState(stateID, (StateInput)stateInput);
		}

		public bool JumpToState(uint stateID, BSStateInput stateInput)
		{
			return JumpToState((int)stateID, (StateInput)stateInput);
		}

		public bool JumpToState(BATTLE_STATE_DEF stateID, BSStateInput stateInput)
		{
			return JumpToState((int)stateID, (StateInput)stateInput);
		}

		private void EnterTurn(int turnID)
		{
			BattleTurn turn = (BattleTurn)GetState(turnID);
			if (m_CurrentState != null)
			{
				m_CurrentState.onLeaveState();
			}
			m_CurrentStateID = turnID;
			m_CurrentState = turn;
			turn.onEnterState(0);
		}

		private void EndRound()
		{
			BattleTurnEventManager.Instance.StopFlowState();
			if (m_CurrentState != null)
			{
				m_CurrentState.onLeaveState();
			}
			m_CurrentState = null;
			m_CurrentStateID = (int)BATTLESYSTYPE.BS_END;
			m_TurnOrder = new int[0];
			m_TurnIndex = 0;
		}

		// Takes the damage the team got (totalDamage) off its HP.
		public void CostPlayerHP()
		{
			int damage = totalDamage;
			totalDamage = 0;
			LevelScene scene = SceneManager.instance.currentScene as LevelScene;
			if (scene == null || damage <= 0)
			{
				return;
			}
			scene.playerHp = Math.Max(0, scene.playerHp - damage);
			scene.CallupdateHPUI();
			GMTool.HandleSingleCommand("RunPlayerHpAni", damage.ToString(), ((int)DamageNumberType.Damage).ToString());
			if (scene.playerHp == 0)
			{
				m_IsTeamDown = true;
			}
		}

		// Forgets the matches of the move.
		public void FlushData()
		{
			for (int i = 0; i < ColorCount; i++)
			{
				matchcolor[i] = false;
				matchcolorcount[i] = 0;
			}
			totalCombo = 0;
			inThisBattleShpaName = null;
		}

		public void processEvent(EventData eventData)
		{
			switch (eventData.destoryComboState)
			{
				case DESTORY_COMBO_STATE_TYPE.BEGIN:
					FlushData();
					break;
				case DESTORY_COMBO_STATE_TYPE.INPROCESS:
					if (eventData.comboMatch != null && eventData.comboMatch.Count > 0)
					{
						int color = (int)eventData.comboMatch[0].matchColor;
						if (color < ColorCount)
						{
							matchcolor[color] = true;
							matchcolorcount[color] += eventData.GemTotal;
						}
					}
					break;
				case DESTORY_COMBO_STATE_TYPE.END:
					totalCombo = eventData.totalCombo;
					inThisBattleShpaName = new Dictionary<string, int>(eventData.shapename);
					break;
			}
		}

		// Notes where each monster of the wave stands.
		public void SetAllMonsterSeat()
		{
			BattleSeats.Clear();
			foreach (MonsterObject monster in DWMonsterManager.Instance.monsterObjects)
			{
				BattleSeat seat = new BattleSeat();
				seat.MonsterEID = monster.EID;
				MonsterID monsterID = DWMonsterManager.Instance.GetEnitybyEID<MonsterID>(monster.EID);
				if (monsterID != null)
				{
					seat.enemyID = monsterID.id;
				}
				seat.x = monster.Position.x;
				seat.y = monster.Position.y;
				BattleSeats.Add(seat);
			}
		}

		// Takes off the screen what shows these units' (or gems') states of type T: the state's icon, a stunned
		// doctor's stun, a gem bomb's count-down. The states themselves go with T.RemoveExpired/Destroy.
		public static void RemoveDeBuff<T>(Dictionary<uint, T> entities, uint[] eids) where T : Entity
		{
			FieldInfo spriteIndexField = typeof(T).GetField("spriteIndex");
			foreach (uint eid in eids)
			{
				T state;
				if (!entities.TryGetValue(eid, out state))
				{
					continue;
				}
				if (spriteIndexField != null)
				{
					StateIcon.Remove(eid, (int)spriteIndexField.GetValue(state));
					spriteIndexField.SetValue(state, -1);
				}
				if (typeof(T) == typeof(StunnedState))
				{
					CharacterObject character = DWCharacterManager.Instance.GetCharacterObjByEID(eid);
					if (character != null)
					{
						character.DestoryStun();
					}
				}
				else if (typeof(T) == typeof(GemTimeBomb))
				{
					GemBombIcon bombIcon;
					if (GemSprite.GemBombIcons.TryGetValue(eid, out bombIcon))
					{
						bombIcon.Release();
						GemSprite.GemBombIcons.Remove(eid);
					}
				}
			}
		}
	}
}
