using System.Collections.Generic;
using UnityEngine;
using GalriVo.GeneralComponents;
using GalriVo.MonsterFramework;
using GalriVo.Utility.Tools;

namespace GalriVo.BattleFramework.BattleState
{
	// The monsters' turn. HandleMonsterAttack: each living monster counts its next ability down (MonsterAbility;
	// a stunned one doesn't) and uses it when the count is out; its skill plays and adds its damage to
	// BattleSys.totalDamage. WaitAttackEnd: once every monster that acted is done (its skill set it back to ReRoll)
	// and attacktime went by since, the team takes the damage and the turn goes on to MonsterTurnEnd, which ends it.
	[BattleTurn((int)BattleSys.BATTLESYSTYPE.BS_MONSTER)]
	public class MonsterTurn : BattleTurn
	{
		public const float attacktime = 0.5f;

		private float _BeginTime;
		private List<uint> _ActingMonsters = new List<uint>();

		public MonsterTurn(BattleSys battleSys) : base(battleSys)
		{
			BattleTurnEventCreator TurnEventCreator = new BattleTurnEventCreator(
				"GalriVo.BattleFramework.TurnEvent",
				"ID",
				0,
				BattleTurnEventManager.Instance,
				this
				);
			TurnEventCreator.RegisterEventID(new TurnEventFlowState[]
			{
				TurnEventFlowState.MonsterTurn,
				TurnEventFlowState.WaitAttackEnd,
				TurnEventFlowState.MonsterTurnEnd
			});
			TurnEventCreator.CreateObjects();
		}

		public override bool onEnterState(int start)
		{
			_ActingMonsters.Clear();
			BattleTurnEventManager.Instance.SetupFlowStateMachine(new TurnEventFlowState[]
			{
				TurnEventFlowState.MonsterTurn,
				TurnEventFlowState.WaitAttackEnd,
				TurnEventFlowState.MonsterTurnEnd
			});
			BattleTurnEventManager.Instance.StartFlowState(start);
			return true;
		}

		public override bool onLeaveState()
		{
			_NextState = -1;
			return true;
		}

		public override void onUpdate()
		{
			if (BattleTurnEventManager.Instance.CurrentStateID != (int)TurnEventFlowState.WaitAttackEnd || !IsAttackEnd())
			{
				return;
			}
			_BattleSys.CostPlayerHP();
			BattleTurnEventManager.Instance.JumpToState((int)TurnEventFlowState.MonsterTurnEnd);
		}

		public bool HandleMonsterAttack()
		{
			foreach (MonsterObject monster in new List<MonsterObject>(DWMonsterManager.Instance.monsterObjects))
			{
				uint eid = monster.EID;
				Monster entity = DWMonsterManager.Instance.GetEnitybyEID<Monster>(eid);
				MonsterAbility ability = DWMonsterManager.Instance.GetEnitybyEID<MonsterAbility>(eid);
				if (entity == null || entity.state == Monster.State.Die || ability == null)
				{
					continue;
				}
				ability.Decrement();
				if (StunnedState.IsStunned(eid) || ability.nowRunability == null || ability.nowRunability.NowRound > 0)
				{
					continue;
				}
				if (ability.UseAbility())
				{
					_ActingMonsters.Add(eid);
				}
			}
			_BeginTime = Time.time;
			return true;
		}

		private bool IsAttackEnd()
		{
			if (_ActingMonsters.Count > 0 && Time.time - _BeginTime <= attacktime)
			{
				return false;
			}
			foreach (uint eid in _ActingMonsters)
			{
				Monster entity = DWMonsterManager.Instance.GetEnitybyEID<Monster>(eid);
				if (entity != null && (entity.state == Monster.State.Attack || entity.state == Monster.State.UseAbility))
				{
					return false;
				}
			}
			return true;
		}
	}
}
