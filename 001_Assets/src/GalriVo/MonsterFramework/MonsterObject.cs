using System.Collections.Generic;
using GalriVo;
using GalriVo.CharacterFramework;
using GalriVo.Effects;
using GalriVo.GameStateFramework;
using GalriVo.GeneralComponents;
using GalriVo.MonsterFramework;
using GalriVo.UIFramework;
using GalriVo.Utility;
using GalriVo.Utility.Animation;
using GalriVo.Utility.GoKitTween;
using UnityEngine;

/// <summary>
/// A monster on the battle field (global: LevelBuilder names it without GalriVo.MonsterFramework): its sprite with
/// its feet at the view's position, its colour, the turns until it acts and that ability, its debuff icons, and
/// its hp bar (a UIdata window in the layer it is made in). A tap picks it as the team's target, or drops it.
/// </summary>
public class MonsterObject : FContainer, FSingleTouchableInterface
{
	// The UIdata windows of a monster's hp bar: a "wnds" whose Action is ActHpHUD, and its x-scaled bar.
	public const uint HP_WINDOW_ID = 20;
	public const uint HP_BAR_WINDOW_ID = 21;

	private const float HURT_TIME = 0.5f;
	private const float HP_BAR_SPACE = 20f;
	private const float DEBUFF_ICON_SPACE = 30f;
	private static readonly string[] ColorNames = { "unknown", "orange", "blue", "yellow", "green", "black", "pink" };

	private readonly uint m_EID;
	private readonly FSprite m_Sprite;
	private uint m_HpWndEID;
	private Vector2 m_WavePosition;
	private FSprite m_VulnerabilityIcon;
	private FContainer m_AbilityUI;
	private FSprite m_AbilityIcon;
	private FLabel m_RoundLabel;
	private FSprite m_TargetMark;
	private readonly Dictionary<int, LevelScene.DeBuffData> m_DeBuffIcons = new Dictionary<int, LevelScene.DeBuffData>();
	private int m_DeBuffIndex = -1;
	private float m_HurtEndTime;
	private bool m_IsTouched;

	private MonsterObject(uint eid, FSprite sprite)
	{
		m_EID = eid;
		m_Sprite = sprite;
		AddChild(m_Sprite);
		PlaceSprite();
	}

	public static MonsterObject CreateCMonsterObject(uint eid, FSprite sprite)
	{
		return new MonsterObject(eid, sprite);
	}

	public uint EID
	{
		get { return m_EID; }
	}

	public FSprite _sprite
	{
		get { return m_Sprite; }
	}

	public Vector2 Position
	{
		get { return GetPosition(); }
	}

	public uint HpWndEID
	{
		get { return m_HpWndEID; }
	}

	// What plays when the monster shows up at the start of its wave; none unless one is given.
	public SeedEffect MonsterEffect { get; set; }

	// Its place in its wave, relative to the battle scene's origin (the wave's pos_x, pos_y).
	public Vector2 WavePosition
	{
		get { return m_WavePosition; }
	}

	// The number of the wave it came in.
	public int WaveIndex { get; set; }

	// The look of the level's enemy: its Enemy content's image at the content's size.
	public void AssignImage(uint enemyContentID)
	{
		EnemyContent content = ContentManager.instance.findContent(enemyContentID, ContentType.Enemy) as EnemyContent;
		if (content == null)
		{
			DebugUtils.LogWarning("MonsterObject: no enemy content " + enemyContentID);
			return;
		}

		ResourceManager.instance.LoadResource(content.getImageName(), resource =>
		{
			m_Sprite.element = Futile.atlasManager.GetElementWithName(resource.Name);
			if (content.image_width > 0f && content.image_height > 0f)
			{
				m_Sprite.width = content.image_width;
				m_Sprite.height = content.image_height;
			}
			PlaceSprite();
		});
	}

	public void AssignWavePosition(float x, float y)
	{
		m_WavePosition = new Vector2(x, y);
	}

	// Shows what its components hold: hp bar (in the container), colour, next ability; then it takes taps.
	public void InitUI(bool isShowAbilityUI, FContainer container)
	{
		m_HpWndEID = UIBuilder.CreateUI(HP_WINDOW_ID, container);

		m_VulnerabilityIcon = new FSprite("portraitgem1_" + ColorNames[0] + "_s");
		AddChild(m_VulnerabilityIcon);
		AssignVulnerabilityImage(DWMonsterManager.Instance.GetEnitybyEID<MonsterVulnerability>(m_EID).type);

		m_AbilityUI = new FContainer();
		m_AbilityIcon = new FSprite("skill_temp_attack");
		m_AbilityIcon.scale = 0.5f;
		m_AbilityUI.AddChild(m_AbilityIcon);
		AddChild(m_AbilityUI);
		m_AbilityUI.isVisible = isShowAbilityUI;

		m_RoundLabel = new FLabel("FontNicotine40", string.Empty);
		AddChild(m_RoundLabel);

		m_TargetMark = new FSprite("monster_target");
		m_TargetMark.isVisible = false;
		AddChild(m_TargetMark);

		PlaceUI();

		MonsterAbility ability = DWMonsterManager.Instance.GetEnitybyEID<MonsterAbility>(m_EID);
		if (ability.nowRunability == null)
		{
			ability.ReRoll();
		}
		UpdateAbilityUI();
		HpUpdate();

		Futile.touchManager.AddSingleTouchTarget(this);
	}

	// At its wave's place.
	public void InitPostion()
	{
		InitPostion(m_WavePosition, true);
	}

	// At that place of the monster layer, or of the battle scene when it is a wave's place.
	public void InitPostion(Vector2 position, bool isWavePosition)
	{
		LevelScene scene = SceneManager.instance.currentScene as LevelScene;
		if (isWavePosition && scene != null)
		{
			position += scene.levelBuilder.getSceneOrigin();
		}
		SetPosition(position);

		BaseWnd hpWnd = FindHpWnd();
		if (hpWnd != null)
		{
			hpWnd.SetPosition(new Vector2(position.x - hpWnd.rect.width / 2f, position.y - HP_BAR_SPACE));
		}
	}

	public bool AssignVulnerabilityImage(int type)
	{
		if (m_VulnerabilityIcon == null || type <= 0 || type >= ColorNames.Length)
		{
			return false;
		}
		m_VulnerabilityIcon.element = Futile.atlasManager.GetElementWithName("portraitgem1_" + ColorNames[type] + "_s");
		return true;
	}

	// Takes that damage off its hp (a negative one heals it); at zero hp it dies.
	public void StartHurt(int damage)
	{
		MonsterHealth health = DWMonsterManager.Instance.GetEnitybyEID<MonsterHealth>(m_EID);
		if (health == null)
		{
			return;
		}

		health.Hp = System.Math.Min(System.Math.Max(health.Hp - damage, 0), health.MaxHp);
		m_HurtEndTime = Time.time + HURT_TIME;
		if (health.Hp <= 0)
		{
			DWMonsterManager.Instance.GetEnitybyEID<Monster>(m_EID).state = Monster.State.Die;
		}
		if (!IsInLevel)
		{
			return;
		}

		HpUpdate();
		Vector2 center = new Vector2(x, y + m_Sprite.y);
		DamageNumberAnimation number = new DamageNumberAnimation(0, 500, System.Math.Abs(damage),
			damage >= 0 ? DamageNumberType.Damage : DamageNumberType.Heal, center, center + new Vector2(0f, 60f), true);
		number.SetDamageNumberInfo(damage >= 0 ? Color.red : Color.green);
		number.Play();

		if (damage > 0)
		{
			ShakeUtil.Go(m_Sprite, HURT_TIME, new Vector2(10f, 0f));
			m_Sprite.color = Color.red;
			GoTweenConfig config = Factory.PopConfig();
			Factory.CreateGoTo(m_Sprite, HURT_TIME, config.colorProp("color", Color.white, false));
			Factory.PushConfig(config);
		}
	}

	public bool isEndHurt()
	{
		return Time.time >= m_HurtEndTime;
	}

	public void HpUpdate()
	{
		MonsterHealth health = DWMonsterManager.Instance.GetEnitybyEID<MonsterHealth>(m_EID);
		if (health != null && IsInLevel)
		{
			DWUIManager.Instance.TriggerAction(m_HpWndEID, health.Hp.ToString(), health.MaxHp.ToString(), HP_BAR_WINDOW_ID.ToString());
		}
	}

	// An icon of a state on the monster with its turns (none shown when negative); its index removes it.
	public int SetDeBuff(string imageName, int turns)
	{
		LevelScene.DeBuffData data = new LevelScene.DeBuffData();
		data.sprite = new FSprite(imageName);
		data.sprite.scale = 0.5f;
		data.label = new FLabel("FontNicotine40", turns.ToString());
		data.label.isVisible = turns >= 0;
		AddChild(data.sprite);
		AddChild(data.label);
		m_DeBuffIcons.Add(++m_DeBuffIndex, data);
		PlaceDeBuffIcons();
		return m_DeBuffIndex;
	}

	public void RemoveDeBuffByIndex(int index)
	{
		LevelScene.DeBuffData data;
		if (!m_DeBuffIcons.TryGetValue(index, out data))
		{
			return;
		}
		data.sprite.RemoveFromContainer();
		data.label.RemoveFromContainer();
		m_DeBuffIcons.Remove(index);
		PlaceDeBuffIcons();
	}

	public void UpdateDebBuffLabel(int index, int turns)
	{
		LevelScene.DeBuffData data;
		if (m_DeBuffIcons.TryGetValue(index, out data))
		{
			data.label.text = turns.ToString();
			data.label.isVisible = turns >= 0;
		}
	}

	// The turns until it acts, and the icon of what it will do.
	public void UpdateAbilityUI()
	{
		MonsterAbility ability = DWMonsterManager.Instance.GetEnitybyEID<MonsterAbility>(m_EID);
		if (m_RoundLabel == null || ability == null || ability.nowRunability == null)
		{
			return;
		}

		m_RoundLabel.text = ability.nowRunability.NowRound.ToString();
		m_RoundLabel.color = ability.nowRunability.NowRound <= 1 ? Color.red : Color.white;

		AbilityImageContent image = ContentManager.instance.findContent((uint)ability.nowRunability.image, ContentType.AbilityImage) as AbilityImageContent;
		string imageName = image != null ? image.getImageName() : "skill_temp_attack";
		ResourceManager.instance.LoadResource(imageName, resource =>
		{
			m_AbilityIcon.element = Futile.atlasManager.GetElementWithName(resource.Name);
		});
	}

	public void ShowAbilityUI()
	{
		if (m_AbilityUI != null)
		{
			m_AbilityUI.isVisible = true;
		}
	}

	// The player starts a move: what a tap showed goes away.
	public void OnGemTouched()
	{
		if (m_AbilityUI != null)
		{
			m_AbilityUI.isVisible = false;
		}
	}

	// Whether it is the team's target.
	public void UpdateTargetMark(bool isTarget)
	{
		if (m_TargetMark != null)
		{
			m_TargetMark.isVisible = isTarget;
		}
	}

	// The monster is gone (dead, or the level is over): its view, its hp bar, its states and components go. A
	// killed monster first drops its gift.
	public void Release()
	{
		DropGift();
		Futile.touchManager.RemoveSingleTouchTarget(this);
		if (IsInLevel && m_HpWndEID != 0)
		{
			DWUIManager.Instance.UnRegisterWnd(m_HpWndEID);
		}
		Go.killAllTweensWithTarget(m_Sprite);
		Go.killAllTweensWithTarget(this);
		RemoveFromContainer();

		StunnedState.Destroy(m_EID);
		ImmuneState.Destroy(m_EID);
		ComboShieldState.Destroy(m_EID);
		PoisonState.Destroy(m_EID);
		TimeBombState.Destroy(m_EID);
		LifeTapState.Destroy(m_EID);
		ShadowState.Destroy(m_EID);

		DWMonsterManager.Instance.DestroyComponent(m_EID);
	}

	// A killed monster rolls its drop ("dropItem"): the gift joins the level's gifts (UserData's giftdatalist, put
	// in the bag at the victory) and shows where the monster stood, to fly to the team when the wave is cleared.
	private void DropGift()
	{
		Monster monster = DWMonsterManager.Instance.GetEnitybyEID<Monster>(m_EID);
		MonsterDropItme dropItem = DWMonsterManager.Instance.GetEnitybyEID<MonsterDropItme>(m_EID);
		LevelScene scene = SceneManager.instance.currentScene as LevelScene;
		if (scene == null || !IsInLevel || monster == null || monster.state != Monster.State.Die || dropItem == null || dropItem.id < 0)
		{
			return;
		}

		GalriVo.DropFramework.Gift gift = GalriVo.DropFramework.DropSys.Instance.RollByID(dropItem.id);
		if (gift == null || gift.GiftInfo == null)
		{
			return;
		}
		UserData.Instance.data.giftdatalist.Add(gift);

		Vector2 from = scene.dropLayer.StageToLocal(m_Sprite.LocalToStage(Vector2.zero));
		Vector2 to = from;
		if (DWCharacterManager.Instance.characterObjects.Count > 0)
		{
			CharacterObject character = DWCharacterManager.Instance.characterObjects[0];
			to = scene.dropLayer.StageToLocal(character.LocalToStage(Vector2.zero));
		}
		LevelScene.VisualGift visualGift = new LevelScene.VisualGift();
		visualGift.Sprite = new FSprite("icon_gift");
		visualGift.Sprite.SetPosition(from);
		visualGift.Path = new BezierPath(from, new Vector2(from.x, from.y + 150f), to);
		scene.AddVisualGift(visualGift);
	}

	public bool HandleSingleTouchBegan(FTouch touch)
	{
		m_IsTouched = CanBeTapped() && IsTouchOnSprite(touch);
		return m_IsTouched;
	}

	public void HandleSingleTouchMoved(FTouch touch)
	{
	}

	public void HandleSingleTouchEnded(FTouch touch)
	{
		if (!m_IsTouched || !CanBeTapped() || !IsTouchOnSprite(touch))
		{
			m_IsTouched = false;
			return;
		}
		m_IsTouched = false;

		LevelScene scene = SceneManager.instance.currentScene as LevelScene;
		scene.battleSys.pickedMonsterEID = scene.battleSys.pickedMonsterEID == m_EID ? 0 : m_EID;
		foreach (MonsterObject monsterObject in DWMonsterManager.Instance.monsterObjects)
		{
			monsterObject.UpdateTargetMark(monsterObject.EID == scene.battleSys.pickedMonsterEID);
		}
		foreach (CharacterObject characterObject in DWCharacterManager.Instance.characterObjects)
		{
			characterObject.RunTypeRelationAni();
		}
		ShowAbilityUI();
	}

	public void HandleSingleTouchCanceled(FTouch touch)
	{
		m_IsTouched = false;
	}

	// Taps count while the player may move gems, on a monster that is alive.
	private bool CanBeTapped()
	{
		LevelScene scene = SceneManager.instance.currentScene as LevelScene;
		Monster monster = DWMonsterManager.Instance.GetEnitybyEID<Monster>(m_EID);
		return scene != null && monster != null && monster.state != Monster.State.Die && IsVisibleOnStage()
			&& scene.lsFiniteStatMachine.CurrentStateID == LSGameStateMachine.StateID.WaveInMoveTouch;
	}

	private bool IsTouchOnSprite(FTouch touch)
	{
		return m_Sprite.localRect.Contains(m_Sprite.StageToLocal(touch.position));
	}

	private BaseWnd FindHpWnd()
	{
		return (IsInLevel && m_HpWndEID != 0) ? DWUIManager.Instance.FindWndInstance(m_HpWndEID) : null;
	}

	// Its hp bar and numbers live in a level scene.
	private static bool IsInLevel
	{
		get { return SceneManager.instance != null && SceneManager.instance.currentScene is LevelScene; }
	}

	// The sprite stands on the view's position.
	private void PlaceSprite()
	{
		m_Sprite.SetAnchor(0.5f, 0.5f);
		m_Sprite.SetPosition(0f, m_Sprite.height / 2f);
		PlaceUI();
	}

	private void PlaceUI()
	{
		float top = m_Sprite.height;
		float left = -m_Sprite.width / 2f;
		if (m_VulnerabilityIcon != null)
		{
			m_VulnerabilityIcon.SetPosition(left, 0f);
		}
		if (m_RoundLabel != null)
		{
			m_RoundLabel.SetPosition(m_Sprite.width / 2f, top);
		}
		if (m_AbilityUI != null)
		{
			m_AbilityUI.SetPosition(0f, top + 20f);
		}
		if (m_TargetMark != null)
		{
			m_TargetMark.SetPosition(0f, top + 50f);
		}
		PlaceDeBuffIcons();
	}

	private void PlaceDeBuffIcons()
	{
		int i = 0;
		foreach (LevelScene.DeBuffData data in m_DeBuffIcons.Values)
		{
			Vector2 position = new Vector2(-m_Sprite.width / 2f - 20f, 30f + i++ * DEBUFF_ICON_SPACE);
			data.sprite.SetPosition(position);
			data.label.SetPosition(position + new Vector2(25f, 0f));
		}
	}
}
