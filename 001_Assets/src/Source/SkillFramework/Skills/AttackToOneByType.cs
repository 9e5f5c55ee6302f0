/*
 * Skill that sends one comet from the character to a single monster and damages that monster when
 * the effect completes. Parameters are EID, gem type and damage. The target is the monster picked
 * in the battle system, or a random monster when none is picked. Damage always goes through
 * BattleFormula with the target's defend and type. Run returns true right after starting the
 * effect and switching the level FSM to the battle UI.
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
	[Skill("AttackToOneByType")]
	public class Skill_AttackToOneByType:BaseCharacterSkill<Skill_AttackToOneByType>
	{
		public Skill_AttackToOneByType()
		{
			
		}
		
		#region implemented abstract members of Skill
		#pragma warning disable 414
		[GmMethod("AttackToOneByType")]
		public override bool Run(string[] parameters)
		{
			if (parameters.Length < 3)
			{
				DebugUtils.LogWarning("Not enough parameters. usage AttackToOneByType <EID><type><damage>");
				return false;
			}
			
			uint eid = GetEID(parameters[0]);
			uint type = uint.Parse(parameters[1]);
			int damage = int.Parse(parameters[2]);
			// With no monsters, Run returns false before any effect starts. This also keeps
			// Random.Range below from indexing an empty list.
			if(DWMonsterManager.Instance.monsterObjects.Count == 0)
				return false;

			MonsterObject targetobj;
			// A picked EID of 0 means nothing is picked. The int overload of Random.Range excludes
			// its upper bound, so the index falls in 0..Count-1.
			if(levelscene.battleSys.pickedMonsterEID == 0)
			{
				int index = Random.Range(0, DWMonsterManager.Instance.monsterObjects.Count);
				targetobj = DWMonsterManager.Instance.monsterObjects[index];
			}
			else
			{
				targetobj = DWMonsterManager.Instance.GetMonsterObjByEID(levelscene.battleSys.pickedMonsterEID);
			}
			
			CharacterObject characterobj = DWCharacterManager.Instance.GetCharacterObjByEID(eid);
			PathParticleEffect pathEffect = (PathParticleEffect)EffectManager.Instance.CreateEffectByName("Comet");
			
			pathEffect.EffectPosition = new Vector2(characterobj.Position.x + SceneManager.instance.sceneOffsetX, characterobj.Position.y + SceneManager.instance.sceneOffsetY - 30);
			pathEffect.EffectColor = GemType.GetGemColorByType(type);
			pathEffect.AddTargetPosition(new Vector2(targetobj.Position.x + SceneManager.instance.sceneOffsetX, targetobj.Position.y + SceneManager.instance.sceneOffsetY + targetobj._sprite.y));
			
			pathEffect.EffectDelay = 0.1f;
			
			pathEffect.PlayEffect();
			levelscene.LockTouchGem = true;
			
			pathEffect.OnComplete += (delegate() {
				EffectManager.Instance.PlayEffect(GemType.GetEffectNameByType(type), new Vector2(targetobj.Position.x + SceneManager.instance.sceneOffsetX, targetobj.Position.y));
				Monster monsterbase = DWMonsterManager.Instance.GetEnitybyEID<Monster>(targetobj.EID);
				
				// If the monster entity is missing, the callback returns here, so the battle state
				// is not advanced and no HP animation runs.
				if (monsterbase == null)
				{
					DebugUtils.LogWarning("no found monster");
					return;
				}

				int monsterdefend = (int)DWMonsterManager.Instance.GetEnitybyEID<MonsterDefend>(targetobj.EID).defend;
				int monstertype = DWMonsterManager.Instance.GetEnitybyEID<MonsterVulnerability>(targetobj.EID).type;
				// Reassigns the captured damage, so the hurt amount and the animation parameters
				// below use the post-formula value.
				damage = (int)BattleFormula.CalculateTotalDamage(damage, (int)type, monsterdefend, monstertype);
				
				targetobj.StartHurt(damage);

				// The battle state changes before the HP animation command is issued, which is the
				// reverse of the order in AttackAllByType.
				levelscene.battleSys.JumpToState(BATTLE_STATE_DEF.BSE, new BSStateInput((int)BSEnterMode.ANGRYTODEF, 0));

				bool greaterthanone = BattleFormula.CalculateRateByRestrictionRelation((int)type, monstertype) > 1.0f && damage > 1;
				string[] gmParameters = { damage.ToString(), 1.ToString(), ((int)type).ToString(), targetobj.Position.x.ToString(), targetobj.Position.y.ToString(), greaterthanone.ToString() };
				GMTool.HandleSingleCommand("RunHpRadianAni", gmParameters);
			});
			
			levelscene.lsFiniteStatMachine.JumpToState(LevelScene.FSMStateID.kUIBattle, null);
			
			return true;
		}
		
		#pragma warning restore 414
		#endregion
	}
}
