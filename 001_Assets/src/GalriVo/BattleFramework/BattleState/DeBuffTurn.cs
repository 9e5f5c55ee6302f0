using System.Collections.Generic;
using UnityEngine;
using GalriVo.CharacterFramework;
using GalriVo.Effects;
using GalriVo.GemFramework;
using GalriVo.GeneralComponents;
using GalriVo.MonsterFramework;
using GalriVo.Utility.Animation;
using GalriVo.Utility.Tools;

namespace GalriVo.BattleFramework.BattleState
{
	// The de-buffs' turn, after the team's attack. GemDebuff: the gems' states count down (blind, locks, bombs: a bomb
	// that runs out explodes on the team) and the de-buffs on the team strike (poison: percentage of the max HP,
	// life tap: its damage, a time bomb that runs out: its damage); the team takes it at once. MonsterDeBuff: the
	// same de-buffs strike the monsters (poison: percentage of the monster's HP; a life tap's damage heals the team).
	// RemoveDeBuff: once the monsters' hurt is shown, every state of the units counts a turn down and those that ran
	// out are taken off (stuns and pierces are taken off when the level leaves its attack). DeBuffEnd ends the turn.
	[BattleTurn((int)BattleSys.BATTLESYSTYPE.BS_DEBUFF)]
	public class DeBuffTurn : BattleTurn
	{
		public const float debufftime = 0.5f;
		public const float bombtime = 0.6f;

		private float _BeginTime;

		public DeBuffTurn(BattleSys battleSys) : base(battleSys)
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
				TurnEventFlowState.GemDebuff,
				TurnEventFlowState.MonsterDeBuff,
				TurnEventFlowState.RemoveDeBuff,
				TurnEventFlowState.DeBuffEnd
			});
			TurnEventCreator.CreateObjects();
		}

		public override bool onEnterState(int start)
		{
			BattleTurnEventManager.Instance.SetupFlowStateMachine(new TurnEventFlowState[]
			{
				TurnEventFlowState.GemDebuff,
				TurnEventFlowState.MonsterDeBuff,
				TurnEventFlowState.RemoveDeBuff,
				TurnEventFlowState.DeBuffEnd
			});
			BattleTurnEventManager.Instance.StartFlowState(start);
			return true;
		}

		public override bool onLeaveState()
		{
			_NextState = -1;
			return true;
		}

		public bool GemDebuff()
		{
			LevelScene scene = SceneManager.instance.currentScene as LevelScene;
			int playMaxHp = scene != null ? scene.playMaxHp : 0;

			BlindState.Decrement();
			GemState.Decrement();
			GemTimeBomb.Decrement();
			List<uint> explodedBombs = GemTimeBomb.Expired();
			foreach (uint gemEID in explodedBombs)
			{
				GemTimeBomb bomb = GemTimeBomb.entities[gemEID];
				_BattleSys.totalDamage += bomb.damage + (int)(playMaxHp * bomb.percentage);
				GemSprite gem = DWGemManager.Instance.FindGemWithEID(gemEID);
				if (gem != null)
				{
					EffectManager.Instance.PlayEffect("EndBomb", gem.Position);
				}
				global::GalriVo.BattleFramework.TurnEvent.GemDebuff.WaitingTime = bombtime;
			}
			BattleSys.RemoveDeBuff<GemTimeBomb>(GemTimeBomb.entities, explodedBombs.ToArray());
			GemTimeBomb.RemoveExpired();

			foreach (CharacterObject character in DWCharacterManager.Instance.characterObjects)
			{
				_BattleSys.totalDamage += DeBuffDamage(character.EID, playMaxHp);
			}
			_BattleSys.CostPlayerHP();
			return true;
		}

		public bool MonsterDeBuff()
		{
			int heal = 0;
			foreach (MonsterObject monster in new List<MonsterObject>(DWMonsterManager.Instance.monsterObjects))
			{
				MonsterHealth health = DWMonsterManager.Instance.GetEnitybyEID<MonsterHealth>(monster.EID);
				int damage = DeBuffDamage(monster.EID, health != null ? health.Hp : 0);
				if (LifeTapState.IsLifeTap(monster.EID))
				{
					heal += LifeTapState.entities[monster.EID].damage;
				}
				if (damage != 0)
				{
					monster.StartHurt(damage);
				}
			}

			LevelScene scene = SceneManager.instance.currentScene as LevelScene;
			if (heal > 0 && scene != null)
			{
				scene.HealPlayerHP(heal);
				GMTool.HandleSingleCommand("RunPlayerHpAni", heal.ToString(), ((int)DamageNumberType.Heal).ToString());
			}
			_BeginTime = Time.time;
			return true;
		}

		public bool RemoveDeBuff()
		{
			if (Time.time - _BeginTime <= debufftime)
			{
				return false;
			}
			foreach (MonsterObject monster in DWMonsterManager.Instance.monsterObjects)
			{
				if (!monster.isEndHurt())
				{
					return false;
				}
			}

			PoisonState.Decrement();
			TimeBombState.Decrement();
			LifeTapState.Decrement();
			ShadowState.Decrement();
			ReflectState.Decrement();
			PierceState.Decrement();
			StunnedState.Decrement();
			ComboShieldState.Decrement();
			ImmuneState.Decrement();

			BattleSys.RemoveDeBuff<PoisonState>(PoisonState.entities, PoisonState.Expired().ToArray());
			PoisonState.RemoveExpired();
			BattleSys.RemoveDeBuff<TimeBombState>(TimeBombState.entities, TimeBombState.Expired().ToArray());
			TimeBombState.RemoveExpired();
			BattleSys.RemoveDeBuff<LifeTapState>(LifeTapState.entities, LifeTapState.Expired().ToArray());
			LifeTapState.RemoveExpired();
			BattleSys.RemoveDeBuff<ShadowState>(ShadowState.entities, ShadowState.Expired().ToArray());
			ShadowState.RemoveExpired();
			BattleSys.RemoveDeBuff<ReflectState>(ReflectState.entities, ReflectState.Expired().ToArray());
			ReflectState.RemoveExpired();
			BattleSys.RemoveDeBuff<ComboShieldState>(ComboShieldState.entities, ComboShieldState.Expired().ToArray());
			ComboShieldState.RemoveExpired();
			BattleSys.RemoveDeBuff<ImmuneState>(ImmuneState.entities, ImmuneState.Expired().ToArray());
			ImmuneState.RemoveExpired();
			return true;
		}

		// What the de-buffs on the unit take from it this turn; poison takes percentage of poisonBase.
		private static int DeBuffDamage(uint eid, int poisonBase)
		{
			int damage = 0;
			if (PoisonState.IsPoison(eid))
			{
				damage += (int)(poisonBase * PoisonState.entities[eid].percentage);
			}
			if (LifeTapState.IsLifeTap(eid))
			{
				damage += LifeTapState.entities[eid].damage;
			}
			if (TimeBombState.IsExploding(eid))
			{
				damage += TimeBombState.entities[eid].damage;
			}
			return damage;
		}
	}
}
