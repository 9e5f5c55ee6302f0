/*
 * Character skill commands, each reached by name with a string array that mostly begins with the
 * acting character's EID. They switch the gem-grab mode, put stun or time-bomb states on monsters,
 * or convert gem types through levelscene. Single-target skills use battleSys.pickedMonsterEID, or
 * a random monster when it is 0. A status keeps its debuff icon in spriteIndex, where -1 means no
 * icon yet, so SetDeBuff runs only once per state.
 */
using System;
using UnityEngine;
using Holoville.HOTween;
using Holoville.HOTween.Core;
using GalriVo.Utility;
using GalriVo.Utility.Tools;
using GalriVo.CharacterFramework;
using GalriVo.Effects;
using GalriVo.EntityFramework;
using GalriVo.GameState;
using GalriVo.GemFramework;
using GalriVo.GeneralComponents;
using GalriVo.MonsterFramework;
using GalriVo.Utility.Config;
using GalriVo.Utility.GoKitTween;
using GalriVo.UIFramework;

namespace GalriVo.SkillFrameWork.Skills
{
	[SkillAttribute("RemoveSelectedSapLock")]
	public class Skill_RemoveSelectedSapLock : BaseCharacterSkill<Skill_RemoveSelectedSapLock>
	{
		[GmMethod("RemoveSelectedSapLock")]
		public override bool Run( string[] parameters )
		{
			// Four entries are required, but the first is never read; the other three are
			// forwarded.
			if ( parameters.Length < 4 )
			{
				DebugUtils.LogWarning( "Not enough parameters. usage RemoveSelectedSapLock <EID><Sap><LockCanMove><LockCannotMove>" );
				return false;
			}

			// Works only while a gem is grabbed.
			if ( levelscene == null || levelscene.grabGem == null )
			{
				return false;
			}

			// The grab mode is set before forwarding so the grab routine acts in sap-lock removal
			// mode.
			levelscene.InGameGrabGemMode = LevelScene.GrabGemMode.RemoveSelectedSapLock;

			var eID = levelscene.grabGem.eID;
			// The grabbed gem's first type replaces the EID as the first argument passed on.
			uint type = DWGemManager.Instance.gemtypes[eID].types[0];

			levelscene.GMGrabSelectedGem( new string[] { type.ToString(), parameters[1], parameters[2], parameters[3] } );

			return true;
		}
	}


	[SkillAttribute("StunAllEnemy")]
	public class Skill_StunAllEnemy : BaseCharacterSkill<Skill_StunAllEnemy>
	{
		[GmMethod("StunAllEnemy")]
		public override bool   Run( string[] parameters )
		{
			if ( parameters.Length < 3 )
			{
				DebugUtils.LogWarning( "Not enough parameters. usage StunAllEnemy <EID><stuntime><abilityID>" );
				return false;
			}

			// A stun of zero or fewer turns is rejected before anything else is checked.
			int stunTime = int.Parse( parameters[1] );
			if ( stunTime <= 0 )
			{
				return false;
			}

			uint eid = GetEID( parameters[0] );

			if ( DWCharacterManager.Instance.GetCharacterObjByEID( eid ) == null )
			{
				DebugUtils.LogWarning( "no found EID of character" );
				return false;
			}

			// The debuff icon is the imagename of the ability whose ID is the third entry.
			string abilitySpriteName = DWCharacterManager.Instance.GetEnitybyEID<CharacterAbility>( eid ).GetAbilityByID( int.Parse( parameters[2] ) ).imagename;

			foreach(MonsterObject monster in DWMonsterManager.Instance.monsterObjects)
			{
				// Shadow monsters are skipped entirely; immune monsters still shake but get no
				// stun.
				if(ShadowState.IsShadow(monster.EID) == false)
				{
					if(!ImmuneState.IsImmune(monster.EID))
						StunnedState.Create(monster.EID,stunTime,abilitySpriteName);

					ShakeUtil.Go(monster._sprite,0.5f,new Vector2(10,0));

					// The icon is added only while a stun exists and none is shown, so a repeated
					// stun does not stack a second icon.
					if(StunnedState.IsStunned(monster.EID))
					{
						int index = StunnedState.entities[monster.EID].spriteIndex;
						if(index == -1)
						StunnedState.entities[monster.EID].spriteIndex = monster.SetDeBuff(abilitySpriteName,stunTime);
					}
				}
			}
			return true;
		}
	}
	[SkillAttribute("StunEnemy")]
	public class Skill_StunEnemy : BaseCharacterSkill<Skill_StunEnemy>
	{
		/// <summary>
		/// Shake offset reused on every call.
		/// </summary>
		Vector2 ShakeVector = new Vector2( 10, 0 );

		[GmMethod("StunEnemy")]
		public override bool   Run( string[] parameters )
		{
			if ( parameters.Length < 3 )
			{
				DebugUtils.LogWarning( "Not enough parameters. usage StunEnemy <EID><stuntime><abilityID>" );
				return false;
			}

			if ( DWMonsterManager.Instance.monsterObjects.Count == 0 )
			{
				return false;
			}

			MonsterObject monster;
			// Zero means no monster is picked; Range with int bounds excludes the upper one, so 3
			// monsters give an index from 0 to 2.
			if ( levelscene.battleSys.pickedMonsterEID == 0 )
			{
				var randomMonsterIndex = UnityEngine.Random.Range( 0, DWMonsterManager.Instance.monsterObjects.Count );
				monster = DWMonsterManager.Instance.monsterObjects[randomMonsterIndex];
			}
			else
			{
				monster = DWMonsterManager.Instance.GetMonsterObjByEID( levelscene.battleSys.pickedMonsterEID );
			}

			int stunTime = int.Parse( parameters[1] );
			if ( stunTime <= 0 )
			{
				return false;
			}

			// A picked EID may not resolve to a monster.
			if ( monster == null )
			{
				return false;
			}

			uint eid = GetEID( parameters[0] );

			if ( DWCharacterManager.Instance.GetCharacterObjByEID( eid ) == null )
			{
				DebugUtils.LogWarning( "no found EID of character" );
				return false;
			}

			if ( ShadowState.IsShadow( monster.EID ) )
			{
				return false;
			}

			string abilitySpriteName = DWCharacterManager.Instance.GetEnitybyEID<CharacterAbility>( eid ).GetAbilityByID( int.Parse( parameters[2] ) ).imagename;

			if(!ImmuneState.IsImmune(monster.EID))
				StunnedState.Create(monster.EID, stunTime, abilitySpriteName);

			ShakeUtil.Go(monster._sprite, 0.5f, ShakeVector);

			// Returns false when no stun state exists, such as on an immune monster, even though
			// the shake has already played.
			if(!StunnedState.IsStunned(monster.EID))
			{
				return false;
			}

			int index = StunnedState.entities[monster.EID].spriteIndex;
			if(index == -1)
				StunnedState.entities[monster.EID].spriteIndex = monster.SetDeBuff(abilitySpriteName, stunTime);

			return true;
		}
	}
	[SkillAttribute("TimeBombToEnemy")]
	public class Skill_TimeBombToEnemy : BaseCharacterSkill<Skill_TimeBombToEnemy>
	{
		[GmMethod("TimeBombToEnemy")]
		public override bool   Run( string[] parameters )
		{
			if ( parameters.Length < 4 )
			{
				DebugUtils.LogWarning( "Not enough parameters. usage TimeBombToEnemy <EID><turn><damage><abilityID>" );
				return false;
			}

			if ( DWMonsterManager.Instance.monsterObjects.Count == 0 )
			{
				return false;
			}

			MonsterObject monster;

			if ( levelscene.battleSys.pickedMonsterEID == 0 )
			{
				var randomMonsterIndex = UnityEngine.Random.Range( 0, DWMonsterManager.Instance.monsterObjects.Count );
				monster = DWMonsterManager.Instance.monsterObjects[randomMonsterIndex];
			}
			else
			{
				monster = DWMonsterManager.Instance.GetMonsterObjByEID( levelscene.battleSys.pickedMonsterEID );
			}

			if ( monster == null )
			{
				return false;
			}

			// Turn count and damage are parsed as integers and handed to TimeBombState.
			int turn = int.Parse( parameters[1] );
			uint monsterEID = monster.EID;
			DebugUtils.Log( "TimeBomb EID: " + monsterEID + " for " + turn + " turns." );

			int damage = int.Parse( parameters[2] );
			uint eid = GetEID( parameters[0] );

			if ( DWCharacterManager.Instance.GetCharacterObjByEID( eid ) == null )
			{
				DebugUtils.LogWarning( "no found EID of Character" );
				return false;
			}

			if ( ShadowState.IsShadow( monster.EID ) )
			{
				return false;
			}

			string abilitySpriteName = DWCharacterManager.Instance.GetEnitybyEID<CharacterAbility>( eid ).GetAbilityByID( int.Parse( parameters[3] ) ).imagename;

			if(!ImmuneState.IsImmune(monster.EID))
				TimeBombState.Create(monsterEID,turn,damage,abilitySpriteName);

			int index = DWMonsterManager.Instance.GetIndexByEID(monsterEID);
			// The Clock effect plays on the monster's list index even when immunity blocked the
			// bomb.
			levelscene.GMApplyEffect(new string[] { "Clock", index.ToString() });

			if(!TimeBombState.IsTimeBomb(monster.EID))
			{
				return false;
			}

			int i = TimeBombState.entities[monsterEID].spriteIndex;
			// The icon is set once, shown for the bomb's turn count.
			if(i == -1)
			TimeBombState.entities[monsterEID].spriteIndex = monster.SetDeBuff(abilitySpriteName,turn);

			return true;
		}
	}
	[SkillAttribute("UseConvertGemsA2B")]
	public class Skill_UseConvertGemsA2B : BaseCharacterSkill<Skill_UseConvertGemsA2B>
	{
		[GmMethod("UseConvertGemsA2B")]
		public override bool   Run( string[] parameters )
		{
			// The first entry is not read; the optional pair needs five or more entries.
			if ( parameters.Length < 3 )
			{
				DebugUtils.LogWarning( "Not enough parameters. usage UseConvertGemsA2B <EID><typeA><typeB><typeC><typeD>" );
				return false;
			}

			SeedSoundManager.PlaySound( "63", 1 );

			// Here the second pair converts before the first, the reverse of MonsterChangeGem.
			if ( parameters.Length > 4 )
			{
				levelscene.ConvertGemsA2B( parameters[3], parameters[4] );
			}

			// Only the first pair's conversion result becomes the return value.
			return levelscene.ConvertGemsA2B( parameters[1], parameters[2] );
		}
	}
}
