/*
 * Monster skill commands, each reached by name with a string array whose first entry names the
 * acting monster's EID. Every Run checks the parameter count and the monster, marks it busy and
 * fires a "Comet" path particle from the monster toward its targets. The gameplay result mostly
 * happens in the effect's OnComplete callback, which looks the monster up again and puts it back
 * in ReRoll only if it still exists. MonsterAttack differs: it works out and records perk damage
 * at once, without waiting for the comet. The commands share state through the monster and
 * character managers and levelscene.
 */
using UnityEngine;
using Holoville.HOTween;
using Holoville.HOTween.Core;
using GalriVo.Utility;
using GalriVo.Utility.Tools;
using GalriVo.BattleFramework;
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
using GalriVo.PerkSkillFrameWork;

namespace GalriVo.SkillFrameWork.Skills
{
	[SkillAttribute("MonsterAllStun")]
	public class Skill_MonsterAllStun : BaseMonsterSkill<Skill_MonsterAllStun>
	{
		[GmMethod("MonsterAllStun")]
		public override bool   Run( string[] parameters )
		{
			// Needs the monster EID, the stun turn count and an ability ID; the ability ID is
			// passed straight on to each StunCharacter command.
			if ( parameters.Length < 3 )
			{
				DebugUtils.LogWarning( "Not enough parameters. usage MonsterAllStun <MonsterEID><turntime><abilityID>" );
				return false;
			}
			uint TriggerEID = GetEID( parameters[0] );
			int turntime = int.Parse(parameters[1]);
			PathParticleEffect mEffect = (PathParticleEffect)EffectManager.Instance.CreateEffectByName( "Comet", null );
			MonsterObject monster = DWMonsterManager.Instance.GetMonsterObjByEID(TriggerEID);

			if(monster == null){
				DebugUtils.LogWarning("Invalid EID");
				return false;
			}

			// UseAbility holds the monster while the comet flies; the completion callback switches
			// it to ReRoll.
			DWMonsterManager.Instance.GetEnitybyEID<Monster>(TriggerEID).state = Monster.State.UseAbility;
			mEffect.EffectPosition = monster.Position;
			mEffect.EffectColor = GemType.GetGemColorByType(1);
			// One target position per character, so the comet splits toward the whole party.
			foreach(CharacterObject co in DWCharacterManager.Instance.characterObjects)
			{
				mEffect.AddTargetPosition((Vector3)co.GetPosition());
			}

			// The callback runs after the flight, so the monster is looked up again rather than
			// kept, since it may be gone by then.
			mEffect.OnComplete += delegate
									{
										if( DWMonsterManager.Instance.GetEnitybyEID<Monster>(TriggerEID) != null ){
											DWMonsterManager.Instance.GetEnitybyEID<Monster>(TriggerEID).state = Monster.State.ReRoll;
										}

										// Counts list positions, not character EIDs: with three
										// characters, StunCharacter receives "0", "1" and "2" in
										// characterObjects order.
										int charactereid = 0;
										foreach(CharacterObject co in DWCharacterManager.Instance.characterObjects)
										{
											// Only the x coordinate gets the scene offset here; y
											// is used unchanged.
											EffectManager.Instance.PlayEffect("SmallDazeSmoke", new Vector2(co.Position.x + SceneManager.instance.sceneOffsetX, co.Position.y), co.Sprite);
											
											GMTool.HandleSingleCommand("StunCharacter",new string[]{TriggerEID.ToString(),charactereid.ToString(),turntime.ToString(),parameters[2]});
											charactereid++;
										}
										
									};

			mEffect.PlayEffect();
			return true;
		}
	}


	[SkillAttribute("MonsterAttack")]
	public class Skill_MonsterAttack : BaseMonsterSkill<Skill_MonsterAttack>
	{
		[GmMethod("MonsterAttack")]
		public override bool   Run( string[] parameters )
		{
			// Only the monster EID is required; when a third entry is present, whatever its value,
			// the battle jumps on to the next monster-round step at the end.
			if ( parameters.Length < 1 )
			{
				DebugUtils.LogWarning( "Not enough parameters. usage MonsterAttack <MonsterEID><forTest>" );
				return false;
			}

			uint TriggerEID = GetEID( parameters[0] );
			PathParticleEffect mEffect = (PathParticleEffect)EffectManager.Instance.CreateEffectByName( "Comet", null );
			MonsterObject monster = DWMonsterManager.Instance.GetMonsterObjByEID(TriggerEID);

			if(monster == null){
				DebugUtils.LogWarning("Invalid EId");
				return false;
			}
			
			// Attack is used here instead of UseAbility; the callback still restores ReRoll.
			DWMonsterManager.Instance.GetEnitybyEID<Monster>(TriggerEID).state = Monster.State.Attack;

			SeedSoundManager.PlaySound( "19", 1 );
			// The comet starts 30 units below the monster's offset position and ends at the centre
			// of the character HP bar window.
			mEffect.EffectPosition = new Vector2( monster.Position.x + SceneManager.instance.sceneOffsetX, monster.Position.y + SceneManager.instance.sceneOffsetY - 30 );
			mEffect.EffectColor = Color.white;

			uint hpBarEID = levelscene.CharacterHpEID;
			BaseWnd wnd = DWUIManager.Instance.FindWndInstance( hpBarEID );
			UnityEngine.Rect bigRect = wnd.rect.UnityRect;
			Vector2 centerPos = wnd.node.GetPosition();
			// Centre is the node position plus half the rect size plus the scene offsets; a node
			// at (100,20) with a 200x40 rect and zero offsets gives (200,40).
			mEffect.AddTargetPosition( (Vector3)new Vector2( centerPos.x + SceneManager.instance.sceneOffsetX + bigRect.width / 2, centerPos.y + SceneManager.instance.sceneOffsetY + bigRect.height / 2 ) );
			mEffect.EffectDelay = 0;
			mEffect.PlayEffect();

			// Camera shake and the hurt animation for every character run only if the monster
			// still exists when the comet lands.
			mEffect.OnComplete += delegate
									{
										if( DWMonsterManager.Instance.GetEnitybyEID<Monster>(TriggerEID) != null ){
											DWMonsterManager.Instance.GetEnitybyEID<Monster>(TriggerEID).state = Monster.State.ReRoll;
											levelscene.GMShakeCamera(new string[] { "0.5", "12", "3" });
									
											foreach(CharacterObject co in DWCharacterManager.Instance.characterObjects)
												co.StartHurt();
										}
									};

			// Damage bookkeeping happens only for monsters with a MonsterAttack component; others
			// just play the visuals.
			if(DWMonsterManager.Instance.GetEnitybyEID<MonsterAttack>(TriggerEID) != null)
			{
				int totaldamage = DWMonsterManager.Instance.GetEnitybyEID<MonsterAttack>(TriggerEID).damage;

				// Collects the extra damage that the three perk outputs return, added on top of
				// the base damage.
				int enemyhurtapplydamage = 0;
				PerkSkillFrameWork.Input.COLOR_HURT_DAMAGE_IPT colorhurt = new PerkSkillFrameWork.Input.COLOR_HURT_DAMAGE_IPT(PerkSkillFrameWork.PERKSKILLENUM.COLOR_HURT_DAMAGE);
				// The colour perk receives the monster's vulnerability type together with the base
				// damage.
				colorhurt.color = DWMonsterManager.Instance.GetEnitybyEID<MonsterVulnerability>(TriggerEID).type;
				colorhurt.damage = totaldamage;
				PerkSkillFrameWork.Output.COLOR_HURT_DAMAGE_OPT optcolorhurt = (PerkSkillFrameWork.Output.COLOR_HURT_DAMAGE_OPT)Singleton<GalriVo.PerkSkillFrameWork.PerkSkillSys>.Instance.TriggetCommand(colorhurt);
				enemyhurtapplydamage += optcolorhurt.hutrdamage;

				//STORE_SKILL_TO_STRONG_COMMAND perk
				int[] charhurtcountfornext = new int[(int)COLOR_TYPE.COLOR_MAX];
				// Counts, per colour, the characters whose ability reports isHaveExpired, using
				// each character's first type; two expired characters of the same type put 2 in
				// that colour's slot.
				foreach(CharacterObject co in DWCharacterManager.Instance.characterObjects)
				{
					if(DWCharacterManager.Instance.GetEnitybyEID<CharacterAbility>(co.EID).isHaveExpired())
					{										
						int ctype = DWCharacterManager.Instance.GetEnitybyEID<CharacterAttribute>(co.EID).types[0];
						charhurtcountfornext[ctype]++;
					}
				}
				
				PerkSkillFrameWork.Input.STORE_SKILL_TO_STRONG_COMMAND_IPT storehurtforafterturn = new PerkSkillFrameWork.Input.STORE_SKILL_TO_STRONG_COMMAND_IPT(PerkSkillFrameWork.PERKSKILLENUM.STORE_SKILL_TO_STRONG_COMMAND);
				storehurtforafterturn.color = charhurtcountfornext;
				storehurtforafterturn.value = totaldamage;
				PerkSkillFrameWork.Output.STORE_SKILL_TO_STRONG_COMMAND_OPT optstorehurtv = (PerkSkillFrameWork.Output.STORE_SKILL_TO_STRONG_COMMAND_OPT)Singleton<GalriVo.PerkSkillFrameWork.PerkSkillSys>.Instance.TriggetCommand(storehurtforafterturn);
				enemyhurtapplydamage += optstorehurtv.value;									
			
				//HURT_HP_OR_LESS perk
				PerkSkillFrameWork.Input.HURT_HP_OR_LESS_IPT hplesshurtipt = new PerkSkillFrameWork.Input.HURT_HP_OR_LESS_IPT(PerkSkillFrameWork.PERKSKILLENUM.HURT_HP_OR_LESS);
				// Current HP as a fraction of max, e.g. 30 of 120 gives 0.25.
				hplesshurtipt.HpPercentage = (float)levelscene.playerHp/(float)levelscene.playMaxHp;
				hplesshurtipt.hurtValue = totaldamage;
				PerkSkillFrameWork.Output.HURT_HP_OR_LESS_OPT hplesshurtopt = (PerkSkillFrameWork.Output.HURT_HP_OR_LESS_OPT)Singleton<GalriVo.PerkSkillFrameWork.PerkSkillSys>.Instance.TriggetCommand(hplesshurtipt);
				enemyhurtapplydamage += hplesshurtopt.hurtValue;
				
				//calculate total damage for summary
				levelscene.battleSys.totalDamage += totaldamage + enemyhurtapplydamage;

				//HURT_TO_ADD_DOCTOR_CD perk
				PerkSkillFrameWork.Input.HURT_TO_ADD_DOCTOR_CD_IPT addcdipt = new PerkSkillFrameWork.Input.HURT_TO_ADD_DOCTOR_CD_IPT(PerkSkillFrameWork.PERKSKILLENUM.HURT_TO_ADD_DOCTOR_CD);
				// The input carries no fields; only the perk's addCombo result is used.
				PerkSkillFrameWork.Output.HURT_TO_ADD_DOCTOR_CD_OPT radcdopt = (PerkSkillFrameWork.Output.HURT_TO_ADD_DOCTOR_CD_OPT)Singleton<GalriVo.PerkSkillFrameWork.PerkSkillSys>.Instance.TriggetCommand(addcdipt);
				
				// The first entry in characterObjects is treated as the player, whose ability
				// counter is lowered by addCombo.
				uint playereid = DWCharacterManager.Instance.characterObjects[0].EID;
				DWCharacterManager.Instance.GetEnitybyEID<CharacterAbility>(playereid).Decrement( radcdopt.addCombo );
				
				if(parameters.Length >= 3)
				{
					levelscene.battleSys.JumpToState((int)BattleStateEnum.BS_MONSTERROUND, new BSStateInput((int)BSStateInputEnum.EXECUNEXT, 1));
				}
			}
			
			return true;
		}
	}

	[SkillAttribute("MonsterBlindGem")]
	public class Skill_MonsterBlindGem : BaseMonsterSkill<Skill_MonsterBlindGem>
	{
		[GmMethod("MonsterBlindGem")]
		public override bool   Run( string[] parameters )
		{
			// Needs the monster EID and the number of turns the gems stay blinded.
			if ( parameters.Length < 2 )
			{
				DebugUtils.LogWarning( "Not enough parameters. usage MonsterBlindGem <MonsterEID><turn>" );
				return false;
			}

			uint TriggerEID = GetEID( parameters[0] );
			int turn = int.Parse(parameters[1]);

			// Checks the Monster entity rather than the MonsterObject, unlike the stun and attack
			// skills.
			Monster monster = DWMonsterManager.Instance.GetEnitybyEID<Monster>(TriggerEID);
			if(monster == null)
			{
				DebugUtils.LogWarning("Invalid EID");
				return false;
			}

			monster.state = Monster.State.UseAbility;

			PathParticleEffect mEffect = (PathParticleEffect)EffectManager.Instance.CreateEffectByName( "Comet", null );
			mEffect.EffectPosition = DWMonsterManager.Instance.GetMonsterObjByEID(TriggerEID).Position;
			mEffect.EffectColor = GemType.GetGemColorByType(1);
			// The comet aims at a fixed screen point rather than at any gem.
			Vector2 pos = new Vector2(350, 300);
			mEffect.AddTargetPosition((Vector3)pos);
		
			mEffect.OnComplete += delegate
			{
				// Crack-in-time gems are skipped; every other gem gets BlindState for the given
				// turns and fades to black over 0.5 seconds.
				foreach(GemSprite gs in DWGemManager.Instance.gemSprites)
				{
					if(GemState.IsCrackInTimeGem(gs.eID))
					{
						continue;
					}

					BlindState.Create(gs.eID,turn);
					GoTween tween = Factory.CreateGoTo(gs.Sprite,0.5f,Configs.Color2Black);
				}
				// ReRoll follows straight after the blinding, with no extra delay.
				if( DWMonsterManager.Instance.GetEnitybyEID<Monster>(TriggerEID) != null ){
					DWMonsterManager.Instance.GetEnitybyEID<Monster>(TriggerEID).state = Monster.State.ReRoll;
				}
			};
			mEffect.PlayEffect();

			return true;
		}
	}

	[SkillAttribute("MonsterChangeGem")]
	public class Skill_MonsterChangeGem : BaseMonsterSkill<Skill_MonsterChangeGem>
	{
		[GmMethod("MonsterChangeGem")]
		public override bool   Run( string[] parameters )
		{
			// Needs the EID plus one A-to-B pair; the second pair is used only with five or more
			// entries, so a lone fourth entry is ignored.
			if ( parameters.Length < 3 )
			{
				DebugUtils.LogWarning( "Not enough parameters. usage MonsterChangeGem <MonsterEID><typeA><typeB><typeC><typeD>" );
				return false;
			}

			uint TriggerEID = GetEID( parameters[0] );

			Monster monster = DWMonsterManager.Instance.GetEnitybyEID<Monster>(TriggerEID);
			if(monster == null)
			{
				DebugUtils.LogWarning("Invalid EID");
				return false;
			}

			monster.state = Monster.State.UseAbility;
			
			PathParticleEffect mEffect = (PathParticleEffect)EffectManager.Instance.CreateEffectByName( "Comet", null );
			mEffect.EffectPosition = DWMonsterManager.Instance.GetMonsterObjByEID(TriggerEID).Position;
			mEffect.EffectColor = GemType.GetGemColorByType(1);
			Vector2 pos;
			pos = new Vector2();
			pos.x = 350;
			pos.y = 300;
			mEffect.AddTargetPosition((Vector3)pos);
		
			mEffect.OnComplete += delegate
			{
				SeedSoundManager.PlaySound( "62", 1 );
				
				// The conversion runs at once, but ReRoll waits for this 0.5 second chain to
				// finish.
				GoTweenChain chain = Factory.CreateTweenChain();
				chain.appendDelay( 0.5f );
				chain.setOnCompleteHandler( delegate(AbstractGoTween tween) {
					if( DWMonsterManager.Instance.GetEnitybyEID<Monster>(TriggerEID) != null ){
							DWMonsterManager.Instance.GetEnitybyEID<Monster>(TriggerEID).state = Monster.State.ReRoll;
					}
				} );
				chain.play();
				
				// Pairs run in order: typeA to typeB first, then typeC to typeD.
				levelscene.ConvertGemsA2B( parameters[1],parameters[2] );
				if(parameters.Length > 4)
				{
					levelscene.ConvertGemsA2B( parameters[3],parameters[4] );
				}
			};

			mEffect.PlayEffect();

			return true;
		}
	}
	[SkillAttribute("MonsterColorSyphon")]
	public class Skill_MonsterColorSyphon : BaseMonsterSkill<Skill_MonsterColorSyphon>
	{
		[GmMethod("MonsterColorSyphon")]
		public override bool   Run( string[] parameters )
		{
			// Needs the monster EID, a percentage and a colour, forwarded in that order on
			// landing.
			if ( parameters.Length < 3 )
			{
				DebugUtils.LogWarning( "Not enough parameters. usage MonsterColorSyphon <MonsterEID><percentage><color>" );
				return false;
			}

			uint TriggerEID = GetEID( parameters[0] );
			MonsterObject mo = DWMonsterManager.Instance.GetMonsterObjByEID(TriggerEID);

			if(mo == null){
				DebugUtils.LogWarning("Invalid EID");
				return false;
			}

			PathParticleEffect mEffect = (PathParticleEffect)EffectManager.Instance.CreateEffectByName( "Comet", null );
			mEffect.EffectPosition = mo.Position;
			mEffect.EffectColor = GemType.GetGemColorByType(1);
			// This target is (320,300), not the (350,300) used by the gem skills.
			mEffect.AddTargetPosition((Vector3)new Vector2(320, 300));
			DWMonsterManager.Instance.GetEnitybyEID<Monster>(TriggerEID).state = Monster.State.UseAbility;
			
			mEffect.OnComplete += delegate
			{
				// Passes the original entries unchanged, the EID included, to the syphon routine.
				levelscene.GMSubToGemByHealType( new string[] { parameters[0], parameters[1], parameters[2] } );
				if( DWMonsterManager.Instance.GetEnitybyEID<Monster>(TriggerEID) != null ){
							DWMonsterManager.Instance.GetEnitybyEID<Monster>(TriggerEID).state = Monster.State.ReRoll;
				}
			};
			
			mEffect.PlayEffect();

			return true;
		}
	}
	
	[SkillAttribute("MonsterColorSyphonGabChange")]
	public class Skill_MonsterColorSyphonGabChange : BaseMonsterSkill<Skill_MonsterColorSyphonGabChange>
	{
		[GmMethod("MonsterColorSyphonGabChange")]
		public override bool   Run( string[] parameters )
		{
			// All six entries are required; nothing here is optional.
			if ( parameters.Length < 6 )
			{
				DebugUtils.LogWarning( "Not enough parameters. usage MonsterColorSyphonGabChange <MonsterEID><Color><Percentage><GabColor><ChangeColor1><ChangeColor2>" );
				return false;
			}

			uint TriggerEID = GetEID( parameters[0] );
			MonsterObject mo = DWMonsterManager.Instance.GetMonsterObjByEID(TriggerEID);

			if(mo == null){
				DebugUtils.LogWarning("Invalid EID");
				return false;
			}

			PathParticleEffect mEffect = (PathParticleEffect)EffectManager.Instance.CreateEffectByName( "Comet", null );
			mEffect.EffectPosition = mo.Position;
			mEffect.EffectColor = GemType.GetGemColorByType(1);
			mEffect.AddTargetPosition((Vector3)new Vector2(320, 300));
			DWMonsterManager.Instance.GetEnitybyEID<Monster>(TriggerEID).state = Monster.State.UseAbility;

			mEffect.OnComplete += delegate
			{
				// Entries 2 and 1 are swapped so the syphon routine gets EID, percentage, colour,
				// the same order MonsterColorSyphon sends.
				levelscene.GMSubToGemByHealType( new string[] { parameters[0], parameters[2], parameters[1] } );
				
				// Converts ChangeColor1 to ChangeColor2, then steals gems of GabColor through a GM
				// command.
				levelscene.ConvertGemsA2B( parameters[4],parameters[5] );
				GMTool.HandleSingleCommand("stealgemsoftype",new string[]{parameters[3]});
				
				GoTweenChain chain = Factory.CreateTweenChain();
				// ReRoll waits 1.9 seconds after landing, longer than the 0.5 second wait in
				// MonsterChangeGem.
				chain.appendDelay( 1.9f );
				chain.setOnCompleteHandler( delegate(AbstractGoTween tween) {
					if( DWMonsterManager.Instance.GetEnitybyEID<Monster>(TriggerEID) != null ){
							DWMonsterManager.Instance.GetEnitybyEID<Monster>(TriggerEID).state = Monster.State.ReRoll;
					}
				} );
				chain.play();
			};
			mEffect.PlayEffect();

			return true;
		}
	}
}
