/*
 * Skill that fires one comet effect from a character toward every monster, then damages all
 * monsters together once the effect has completed for each of them. Parameters are EID, gem type,
 * damage and an optional attack type. Attack type 0 runs the damage through BattleFormula with
 * each monster's defend and type, while 1 deals a percentage of the monster's Hp. Run locks gem
 * touch and switches the level FSM to the battle UI right away. The completion callback applies
 * the damage, starts the HP animations and moves the battle system to the BSE state.
 */
using UnityEngine;
using GalriVo.Utility;
using GalriVo.Utility.Tools;
using GalriVo.CharacterFramework;
using GalriVo.MonsterFramework;
using GalriVo.BattleFramework;
using GalriVo.GemFramework;
using GalriVo.Effects;

namespace GalriVo.SkillFrameWork.Skills
{
	[Skill("AttackAllByType")]
	public class Skill_AttackAllByType:BaseCharacterSkill<Skill_AttackAllByType>
	{
		public Skill_AttackAllByType()
		{

		}
		
		#region implemented abstract members of Skill
		#pragma warning disable 414
		[GmMethod("AttackAllByType")]
		public override bool Run(string[] parameters)
		{
			if (parameters.Length < 3)
			{
				DebugUtils.LogWarning("Not enough parameters. usage AttackAllByType <EID><type><damage><AttackType>");
				return false;
			}
			
			// An EID of -1 resolves to the first character through GetEID, and the comet starts at
			// that character's position with y shifted by -30.
			uint eid = GetEID(parameters[0]);
			uint type = uint.Parse(parameters[1]);
			int damage = int.Parse(parameters[2]);
			int attacktype = 0; //0 atack no use defend, 1 true damage.
			
			DebugUtils.Log("Length : "+parameters.Length);
			if (parameters.Length >= 4)
			{
				attacktype = int.Parse(parameters[3]);
			}
			
			CharacterObject characterobj = DWCharacterManager.Instance.GetCharacterObjByEID(eid);
			PathParticleEffect pathEffect = (PathParticleEffect)EffectManager.Instance.CreateEffectByName("Comet");
			
			pathEffect.EffectPosition = new Vector2(characterobj.Position.x + SceneManager.instance.sceneOffsetX, characterobj.Position.y + SceneManager.instance.sceneOffsetY - 30);
			pathEffect.EffectColor = GemType.GetGemColorByType(type);
			
			foreach (MonsterObject monsterObj in DWMonsterManager.Instance.monsterObjects)
			{
				pathEffect.AddTargetPosition(new Vector2(monsterObj.Position.x + SceneManager.instance.sceneOffsetX, monsterObj.Position.y + SceneManager.instance.sceneOffsetY + monsterObj._sprite.y));
			}

			pathEffect.EffectDelay = 0.1f;
			
			pathEffect.PlayEffect();
			levelscene.LockTouchGem = true;
			// The callback counts its calls and proceeds only on the call whose count equals the
			// monster count. For example, with 3 monsters, calls 1 and 2 return early.
			int monsterindex = 0;
			pathEffect.OnComplete += (delegate() {
				monsterindex++;

				if(monsterindex != DWMonsterManager.Instance.monsterObjects.Count) return;
				
				foreach (MonsterObject monsterObj in DWMonsterManager.Instance.monsterObjects)
				{
					EffectManager.Instance.PlayEffect(GemType.GetEffectNameByType(type), new Vector2(monsterObj.Position.x + SceneManager.instance.sceneOffsetX, monsterObj.Position.y));
					Monster monsterbase = DWMonsterManager.Instance.GetEnitybyEID<Monster>(monsterObj.EID);
					
					if (monsterbase == null)
						continue;
					
					int damagebyskill = 0;
					int monstertype = DWMonsterManager.Instance.GetEnitybyEID<MonsterVulnerability>(monsterObj.EID).type;
					// An unknown attack type logs a warning and leaves damagebyskill at 0, and
					// StartHurt still runs with that value.
					switch(attacktype)
					{
					case 0:
						int monsterdefend = (int)DWMonsterManager.Instance.GetEnitybyEID<MonsterDefend>(monsterObj.EID).defend;
						damagebyskill = (int)BattleFormula.CalculateTotalDamage(damage, (int)type, monsterdefend, monstertype);
						break;
					case 1:
						// Integer arithmetic truncates: an Hp of 250 and a damage of 20 give
						// 250*20/100 = 50.
						damagebyskill = DWMonsterManager.Instance.GetEnitybyEID<MonsterHealth>(monsterObj.EID).Hp*damage/100;
						break;
					default:
						DebugUtils.LogWarning("no defined this attacktype :" + attacktype);
						break;
					}
					
					monsterObj.StartHurt(damagebyskill);
					// True only when the type restriction rate is above 1 and the damage is above
					// 1. It is passed as the last argument of RunHpRadianAni.
					bool greaterthanone = BattleFormula.CalculateRateByRestrictionRelation((int)type, monstertype) > 1.0f && damagebyskill > 1;
					string[] gmParameters = { damagebyskill.ToString(), 1.ToString(), ((int)type).ToString(), monsterObj.Position.x.ToString(), monsterObj.Position.y.ToString(), greaterthanone.ToString() };
					GMTool.HandleSingleCommand("RunHpRadianAni", gmParameters);
				}

				// Reached once per cast, after every monster in the list has been processed.
				levelscene.battleSys.JumpToState(BATTLE_STATE_DEF.BSE, new BSStateInput((int)BSEnterMode.ANGRYTODEF, 0));
			});
			
			// Runs immediately, before the comet finishes, so the damage arrives later in the
			// callback.
			levelscene.lsFiniteStatMachine.JumpToState(LevelScene.FSMStateID.kUIBattle, null);
			
			return true;
		}
		#pragma warning restore 414
		#endregion
	}
}
