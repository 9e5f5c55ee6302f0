/*
 * Shows one team member's portrait on the level's team bar and handles its part in a move and its
 * abilities, reading the member's data from its components in DWCharacterManager under m_EID.
 * After CreateCharacterObject, the level places its parts with DrawCharacterBackground,
 * DrawCharacterAttribute, SetComboLabelPosition and InitSetEffect; InitSetEffect also registers it
 * for touches, which Release undoes. In a character turn, StartShowDamage adds this member's hit
 * to the move's list, the isEnd checks time the label, and StartAttack sends the hit and clears
 * the label. A tap opens an AbilityUseBox for the first ready ability; prompt abilities set the
 * scene's IsGrabSelectedGem flag and run later through SetOnUse.
 */
using System.Collections.Generic;
using GalriVo.BattleFramework;
using GalriVo.Effects;
using GalriVo.GameStateFramework;
using GalriVo.GemFramework;
using GalriVo.GeneralComponents;
using GalriVo.MonsterFramework;
using GalriVo.UIFramework;
using GalriVo.Utility;
using GalriVo.Utility.GoKitTween;
using UnityEngine;

namespace GalriVo.CharacterFramework
{
	/// <summary>
	/// A member of the team on the level's team bar: its portrait, with its colour's background and gems, the
	/// damage its matches are worth this move, its stun, a glow while an ability is ready and how its colour fares
	/// against the picked monster. A tap shows its abilities: a ready one can be used (after picking a gem, for the
	/// skills that work on one); a press on one charging shows how far it is.
	/// </summary>
	public class CharacterObject : FContainer, FSingleTouchableInterface
	{
		/// <summary>
		/// LoadImage scales the portrait so that its source width comes out this wide: a 180-wide
		/// image gets scale 0.5.
		/// </summary>
		private const float PORTRAIT_WIDTH = 90f;
		/// <summary>
		/// Seconds the damage label stays after each new hit or perk value; the isEnd checks
		/// compare Time.time against this.
		/// </summary>
		private const float SHOW_DAMAGE_TIME = 0.5f;
		/// <summary>
		/// Seconds between comets of one move: the hit with count 2 leaves after 0.2 seconds.
		/// </summary>
		private const float ATTACK_DELAY = 0.1f;
		/// <summary>
		/// Indexed by colour number 0 to 6 to build sprite names; MainColor keeps its result inside
		/// this range.
		/// </summary>
		private static readonly string[] ColorNames = { "unknown", "orange", "blue", "yellow", "green", "black", "pink" };
		// The skills that work on the gem the player picks (LevelScene.grabGem).
		private static readonly string[] PromptCommands =
		{
			"GrabSelectedColor", "GrabSelectedRow", "GrabSelectedColumn", "GrabSelectedColumnRow", "ChangeSelectedColor", "RemoveSelectedSapLock",
		};

		private readonly uint m_EID;
		private readonly FSprite m_Sprite;
		private FSprite m_Background;
		private readonly List<FSprite> m_AttributeIcons = new List<FSprite>();
		private FLabel m_AttackLabel;
		private int m_ShownDamage;
		private FSprite m_ReadyEffect;
		private FSprite m_StunIcon;
		private FSprite m_RelationIcon;
		private float m_ShowDamageEndTime;
		private float m_ShowPerkDamageEndTime;
		/// <summary>
		/// Set by the box's prompt callback and cleared by EndPrompt; m_PromptAbilityIndex is -1
		/// whenever no ability waits.
		/// </summary>
		private bool m_IsSkillPrompt;
		private int m_PromptAbilityIndex = -1;
		/// <summary>
		/// The open box, cleared when it is used or cancelled, so SetOnUse only destroys one still
		/// open.
		/// </summary>
		private AbilityUseBox m_AbilityBox;
		/// <summary>
		/// True only for a touch that began on the portrait while abilities were usable;
		/// HandleSingleTouchEnded needs it to open a box.
		/// </summary>
		private bool m_IsTouched;

		private CharacterObject(uint eid, FSprite sprite)
		{
			m_EID = eid;
			m_Sprite = sprite;
			// Only the portrait is the container's child here; background, gems and label go on
			// the layers passed in, so Release removes them one by one.
			AddChild(m_Sprite);
		}

		public static CharacterObject CreateCharacterObject(uint eid, FSprite sprite)
		{
			return new CharacterObject(eid, sprite);
		}

		public uint EID
		{
			get { return m_EID; }
		}

		public FSprite Sprite
		{
			get { return m_Sprite; }
		}

		public Vector2 Position
		{
			get { return GetPosition(); }
		}

		// An ability waits for the player to pick its gem.
		public bool IsSkillPrompt
		{
			get { return m_IsSkillPrompt; }
		}

		public void LoadImage(string imageName)
		{
			ResourceManager.instance.LoadResource(imageName, resource =>
			{
				m_Sprite.element = Futile.atlasManager.GetElementWithName(resource.Name);
				// Skips scaling for a zero source width, which would divide by zero.
				if (m_Sprite.element.sourceSize.x > 0f)
				{
					m_Sprite.scale = PORTRAIT_WIDTH / m_Sprite.element.sourceSize.x;
				}
			});
		}

		public void DrawCharacterBackground(Vector2 position, FContainer layer)
		{
			// With no valid colour, MainColor is 0 and the "unknown" background is used.
			m_Background = new FSprite("portraitbg_" + ColorNames[MainColor] + ImageSuffix);
			m_Background.SetPosition(position);
			layer.AddChild(m_Background);
		}

		// The gems of its colours at the portrait's lower corners.
		public void DrawCharacterAttribute(Vector2 position, FContainer layer)
		{
			List<int> types = DWCharacterManager.Instance.GetEnitybyEID<CharacterAttribute>(m_EID).types;
			// At most two gems: the first 35 left, the second 35 right, both 35 below the
			// position.
			for (int i = 0; i < types.Count && i < 2; i++)
			{
				FSprite icon = new FSprite("portraitgem" + (i + 1) + "_" + ColorNames[types[i]] + ImageSuffix);
				icon.SetPosition(position + new Vector2(i == 0 ? -35f : 35f, -35f));
				layer.AddChild(icon);
				m_AttributeIcons.Add(icon);
			}
		}

		// Where the worth of its matches shows during a move.
		public void SetComboLabelPosition(Vector2 position, FContainer layer)
		{
			m_AttackLabel = new FLabel("FontDroid32", string.Empty);
			m_AttackLabel.SetPosition(position + new Vector2(0f, 50f));
			// White when the member has no colour (ColorOf on 0).
			m_AttackLabel.color = ColorOf(MainColor);
			m_AttackLabel.isVisible = false;
			layer.AddChild(m_AttackLabel);
		}

		// Its glow, stun and colour relation marks; from now on it takes taps.
		public void InitSetEffect()
		{
			m_ReadyEffect = new FSprite("portrait_eff");
			m_ReadyEffect.isVisible = false;
			AddChild(m_ReadyEffect);

			m_RelationIcon = new FSprite("arrow");
			m_RelationIcon.SetPosition(30f, 30f);
			m_RelationIcon.isVisible = false;
			AddChild(m_RelationIcon);

			// Shows the glow at once if an ability is already ready.
			RunTriggerAni();
			Futile.touchManager.AddSingleTouchTarget(this);
		}

		// The glow pulses while an ability is ready.
		public void RunTriggerAni()
		{
			if (m_ReadyEffect == null)
			{
				return;
			}

			bool isReady = DWCharacterManager.Instance.GetEnitybyEID<CharacterAbility>(m_EID).isHaveExpired();
			// Acts only on a change, so a pulse already running isn't restarted on every call.
			if (isReady == m_ReadyEffect.isVisible)
			{
				return;
			}

			Go.killAllTweensWithTarget(m_ReadyEffect);
			m_ReadyEffect.isVisible = isReady;
			if (isReady)
			{
				m_ReadyEffect.alpha = 1f;
				GoTweenConfig config = Factory.PopConfig();
				// Alpha runs from 1 to 0.3 and back without end (-1 iterations, ping-pong), 0.6
				// seconds each way; the config goes back to the Factory once the tween is made.
				Factory.CreateGoTo(m_ReadyEffect, 0.6f, config.floatProp("alpha", 0.3f, false).setIterations(-1, GoLoopType.PingPong));
				Factory.PushConfig(config);
			}
		}

		// The team is hit.
		public void StartHurt()
		{
			// Shakes for 0.3 seconds and turns red, fading back to white over the same time.
			ShakeUtil.Go(m_Sprite, 0.3f, new Vector2(5f, 0f));
			m_Sprite.color = Color.red;
			GoTweenConfig config = Factory.PopConfig();
			Factory.CreateGoTo(m_Sprite, 0.3f, config.colorProp("color", Color.white, false));
			Factory.PushConfig(config);
		}

		// The move matched gems of its colour: the hit it deals (its attack for the gems matched, times the combos)
		// goes to the picked monster or the first, and shows over the portrait. A stunned member deals none.
		public void StartShowDamage(ref List<BattleDamage> battleDamages, uint color)
		{
			LevelScene scene = SceneManager.instance.currentScene as LevelScene;
			// Leaves the list untouched outside a level, while stunned or with no monsters left.
			if (scene == null || StunnedState.IsStunned(m_EID) || DWMonsterManager.Instance.monsterObjects.Count == 0)
			{
				return;
			}

			BattleSys battleSys = scene.battleSys;
			int attack = (int)DWCharacterManager.Instance.GetEnitybyEID<CharacterAttack>(m_EID)._attackDamage;
			// The member's attack scaled by how many gems of this colour the move matched and by
			// the colour, then by the move's combo count.
			int value = (int)BattleFormula.CalculateMatchGemDamage(attack, battleSys.matchcolorcount[color], (int)color);
			value = BattleFormula.CalculateComboDamage(value, battleSys.totalCombo);

			// No pick, or a picked monster that is gone, falls back to the first monster; the
			// count check above makes index 0 exist.
			int target = DWMonsterManager.Instance.GetIndexByEID(battleSys.pickedMonsterEID);
			if (target < 0)
			{
				target = 0;
			}

			BattleDamage battleDamage = new BattleDamage();
			battleDamage.AttacterEID = m_EID;
			battleDamage.type = BattleDamage.BattleType.attack;
			battleDamage.attacktype = BattleDamage.AttackType.Normal;
			battleDamage.target = target;
			battleDamage.targetEID = DWMonsterManager.Instance.monsterObjects[target].EID;
			// Both types are the matched colour here; StartAttack colours the comet by colortype
			// and picks the impact effect by triggertype.
			battleDamage.triggertype = (int)color;
			battleDamage.colortype = (int)color;
			battleDamage.totalcombo = battleSys.totalCombo;
			battleDamage.Value = value;
			battleDamages.Add(battleDamage);

			// Adds up over the move's colours: hits of 120 and 80 show 120, then 200, until
			// StartAttack or CloseAttackMathLabel resets it.
			m_ShownDamage += value;
			ShowAttackLabel(m_ShownDamage);
			m_ShowDamageEndTime = Time.time + SHOW_DAMAGE_TIME;
		}

		public bool isEndShowDamage()
		{
			return Time.time >= m_ShowDamageEndTime;
		}

		// The perks changed its hit: the new worth shows.
		public void StartShowPerkDamage(BattleDamage battleDamage)
		{
			// Replaces the total, since the perk result is the hit's final value.
			m_ShownDamage = battleDamage.Value;
			ShowAttackLabel(m_ShownDamage);
			m_ShowPerkDamageEndTime = Time.time + SHOW_DAMAGE_TIME;
		}

		public bool isEndShowPerkDamage()
		{
			return Time.time >= m_ShowPerkDamageEndTime;
		}

		// Its hit flies to the monster at index target, the count-th of the move's hits.
		public void StartAttack(int target, int triggertype, int count, int value, int colortype)
		{
			// An index out of range plays nothing and leaves the label as it is.
			if (target < 0 || target >= DWMonsterManager.Instance.monsterObjects.Count)
			{
				return;
			}

			MonsterObject monster = DWMonsterManager.Instance.monsterObjects[target];
			Vector2 offset = new Vector2(SceneManager.instance.sceneOffsetX, SceneManager.instance.sceneOffsetY);
			// Aims at the monster's sprite inside it, both points moved by the scene offset the
			// effect uses.
			Vector2 targetPosition = new Vector2(monster.Position.x, monster.Position.y + monster._sprite.y) + offset;
			PathParticleEffect effect = EffectManager.Instance.CreateEffectByName("Comet") as PathParticleEffect;
			if (effect != null)
			{
				effect.EffectPosition = Position + offset;
				effect.EffectColor = GemType.GetGemColorByType(colortype);
				effect.EffectDelay = count * ATTACK_DELAY;
				effect.AddTargetPosition(targetPosition);
				// When the comet arrives, the impact effect of the trigger colour plays at the
				// target.
				effect.OnComplete += () => EffectManager.Instance.PlayEffect(GemType.GetEffectNameByType((uint)triggertype), targetPosition);
				effect.PlayEffect();
			}
			CloseAttackMathLabel();
		}

		public void CloseAttackMathLabel()
		{
			m_ShownDamage = 0;
			if (m_AttackLabel != null)
			{
				m_AttackLabel.isVisible = false;
			}
		}

		// Stunned for that many turns: it neither attacks nor uses abilities.
		public void RunStun(int turns, string imageName)
		{
			// StunnedState keeps the turn count; the icon is made only once, so a second stun
			// keeps the first image.
			StunnedState.Create(m_EID, turns, imageName);
			if (m_StunIcon == null)
			{
				m_StunIcon = new FSprite(imageName);
				m_StunIcon.scale = 0.5f;
				m_StunIcon.SetPosition(0f, 20f);
				AddChild(m_StunIcon);
			}
			// Greyed while stunned; DestoryStun sets it back to white.
			m_Sprite.color = new Color(0.5f, 0.5f, 0.5f);
		}

		public void DestoryStun()
		{
			if (m_StunIcon != null)
			{
				m_StunIcon.RemoveFromContainer();
				m_StunIcon = null;
			}
			m_Sprite.color = Color.white;
		}

		// An arrow up when its colour is strong against the picked monster, down when weak; none without a pick.
		public void RunTypeRelationAni()
		{
			if (m_RelationIcon == null)
			{
				return;
			}

			Go.killAllTweensWithTarget(m_RelationIcon);
			LevelScene scene = SceneManager.instance.currentScene as LevelScene;
			MonsterVulnerability vulnerability = scene != null ? DWMonsterManager.Instance.GetEnitybyEID<MonsterVulnerability>(scene.battleSys.pickedMonsterEID) : null;
			// 1 (no arrow) when there is no level or no vulnerability for the picked EID.
			float rate = vulnerability != null ? BattleFormula.CalculateRateByRestrictionRelation(MainColor, vulnerability.type) : 1f;
			m_RelationIcon.isVisible = rate != 1f;
			if (rate == 1f)
			{
				return;
			}

			// Above 1 points up in green; below 1 turns over and shows red.
			m_RelationIcon.rotation = rate > 1f ? 0f : 180f;
			m_RelationIcon.color = rate > 1f ? Color.green : Color.red;
			m_RelationIcon.y = 30f;
			GoTweenConfig config = Factory.PopConfig();
			// Bobs from y 30 to 40 and back without end.
			Factory.CreateGoTo(m_RelationIcon, 0.4f, config.floatProp("y", 40f, false).setIterations(-1, GoLoopType.PingPong));
			Factory.PushConfig(config);
		}

		// The player picked the gem of the waiting ability: it runs.
		public void SetOnUse()
		{
			// Read before EndPrompt sets it to -1.
			int index = m_PromptAbilityIndex;
			EndPrompt();
			if (m_AbilityBox != null)
			{
				m_AbilityBox.Destroy();
				m_AbilityBox = null;
			}
			if (index >= 0)
			{
				UseAbility(index);
			}
		}

		public void Release()
		{
			// Stops touches and every tween it started so none outlive it, then removes the parts
			// placed on other layers.
			Futile.touchManager.RemoveSingleTouchTarget(this);
			Go.killAllTweensWithTarget(m_Sprite);
			if (m_ReadyEffect != null)
			{
				Go.killAllTweensWithTarget(m_ReadyEffect);
			}
			if (m_RelationIcon != null)
			{
				Go.killAllTweensWithTarget(m_RelationIcon);
			}
			if (m_Background != null)
			{
				m_Background.RemoveFromContainer();
			}
			foreach (FSprite icon in m_AttributeIcons)
			{
				icon.RemoveFromContainer();
			}
			m_AttributeIcons.Clear();
			if (m_AttackLabel != null)
			{
				m_AttackLabel.RemoveFromContainer();
			}
			// Last, itself with the portrait, glow, arrow and stun icon.
			RemoveFromContainer();
		}

		public bool HandleSingleTouchBegan(FTouch touch)
		{
			m_IsTouched = CanUseAbilities() && IsTouchOnPortrait(touch);
			if (!m_IsTouched)
			{
				return false;
			}

			CharacterAbility ability = DWCharacterManager.Instance.GetEnitybyEID<CharacterAbility>(m_EID);
			// A press while abilities are still charging shows their state; the touch's end or
			// cancel closes it.
			if (ability.datas.Count > 0 && !ability.isHaveExpired())
			{
				SkillStateBox.Show(((LevelScene)SceneManager.instance.currentScene).topMostLayer, ability);
			}
			return true;
		}

		public void HandleSingleTouchMoved(FTouch touch)
		{
		}

		public void HandleSingleTouchEnded(FTouch touch)
		{
			SkillStateBox.Destory();
			// A tap needs the touch to start and end on the portrait with abilities still usable
			// at both moments.
			bool isTapped = m_IsTouched && CanUseAbilities() && IsTouchOnPortrait(touch);
			m_IsTouched = false;
			if (!isTapped)
			{
				return;
			}

			// Only the first ready ability is offered, even when more are ready.
			int index = DWCharacterManager.Instance.GetEnitybyEID<CharacterAbility>(m_EID).GetReadyIndex();
			if (index >= 0)
			{
				OpenAbilityBox(index);
			}
		}

		public void HandleSingleTouchCanceled(FTouch touch)
		{
			SkillStateBox.Destory();
			m_IsTouched = false;
		}

		private void OpenAbilityBox(int index)
		{
			LevelScene scene = (LevelScene)SceneManager.instance.currentScene;
			CharacterAbility.data data = DWCharacterManager.Instance.GetEnitybyEID<CharacterAbility>(m_EID).GetAbilityByID(index);
			// Abilities whose GM command picks a gem wait for the player's pick instead of running
			// at once.
			bool isPrompt = System.Array.IndexOf(PromptCommands, data.command) >= 0;

			AbilityUseBox box = new AbilityUseBox(data, isPrompt);
			box.TargetContainer = scene.topMostLayer;
			box.SetOnUse(receiver =>
			{
				m_AbilityBox = null;
				UseAbility(index);
			});
			box.SetOnPrompt(receiver =>
			{
				m_IsSkillPrompt = true;
				m_PromptAbilityIndex = index;
				// The scene now hands the next picked gem to this ability, and CanUseAbilities
				// refuses taps until EndPrompt.
				scene.IsGrabSelectedGem = true;
				box.ChangePromptBox();
			});
			box.SetOnCancel(receiver =>
			{
				m_AbilityBox = null;
				EndPrompt();
			});
			m_AbilityBox = box;
			box.Start(false, false);
		}

		private void UseAbility(int index)
		{
			// Use is false when the ability isn't ready or its command failed; the glow is
			// refreshed either way.
			if (DWCharacterManager.Instance.GetEnitybyEID<CharacterAbility>(m_EID).Use(index))
			{
				CharacterType characterType = DWCharacterManager.Instance.GetEnitybyEID<CharacterType>(m_EID);
				LevelScene scene = SceneManager.instance.currentScene as LevelScene;
				if (scene != null && characterType.type == CharacterType.Companion)
				{
					Dictionary<string, int> report = scene.reportachievementdata.ReportProperty;
					string key = LevelScene.ReportAchievementData.UseAllyAbilitise;
					// Counts companion ability uses for the level's report: the first sets 1, each
					// later one adds 1.
					report[key] = report.ContainsKey(key) ? report[key] + 1 : 1;
				}
			}
			RunTriggerAni();
		}

		private void EndPrompt()
		{
			m_IsSkillPrompt = false;
			m_PromptAbilityIndex = -1;
			LevelScene scene = SceneManager.instance.currentScene as LevelScene;
			if (scene != null)
			{
				scene.IsGrabSelectedGem = false;
			}
		}

		// Abilities are for the player's own move, with no box open and no gem waited for, when not stunned.
		private bool CanUseAbilities()
		{
			LevelScene scene = SceneManager.instance.currentScene as LevelScene;
			// Only in the WaveInMoveTouch state, with no dialog on the stack.
			return scene != null && IsVisibleOnStage() && !StunnedState.IsStunned(m_EID) && !scene.IsGrabSelectedGem
				&& UIDialog.DialogStack.Count == 0
				&& scene.lsFiniteStatMachine.CurrentStateID == LSGameStateMachine.StateID.WaveInMoveTouch;
		}

		private bool IsTouchOnPortrait(FTouch touch)
		{
			// Turns the stage point into the portrait's local space and tests it against the
			// portrait's rect.
			return m_Sprite.localRect.Contains(m_Sprite.StageToLocal(touch.position));
		}

		private void ShowAttackLabel(int value)
		{
			if (m_AttackLabel == null)
			{
				return;
			}
			m_AttackLabel.text = value.ToString();
			m_AttackLabel.isVisible = true;
			// Pops to 1.5 and shrinks back to 1 over 0.2 seconds on each update.
			m_AttackLabel.scale = 1.5f;
			GoTweenConfig config = Factory.PopConfig();
			Factory.CreateGoTo(m_AttackLabel, 0.2f, config.floatProp("scale", 1f, false));
			Factory.PushConfig(config);
		}

		private int MainColor
		{
			get
			{
				List<int> types = DWCharacterManager.Instance.GetEnitybyEID<CharacterAttribute>(m_EID).types;
				// 0 when there are no colours or the first is outside 1 to 6.
				return types.Count > 0 && types[0] > 0 && types[0] < ColorNames.Length ? types[0] : 0;
			}
		}

		// The small images, except on the tall screens.
		private static string ImageSuffix
		{
			// TYPE_0_56 screens use the names without the suffix.
			get { return SceneManager.instance.DeviceType == SceneManager.ScreenType.TYPE_0_56 ? string.Empty : "_s"; }
		}

		private static Color ColorOf(int type)
		{
			return type > 0 ? GemType.GetGemColorByType(type) : Color.white;
		}
	}
}
