/*
 * Runs a battle level scene: it picks the active team, builds z-sorted display layers, loads
 * content and images behind a spinning loading sprite, then starts the gameplay state machine and
 * per-frame updates. Start shows the loader; once its first spin ends, loadResource queues team,
 * suit, level and gem-config content. loadResourceWait waits for the queue to empty, then
 * loadSceneResources loads gem images and team icons and counts the callbacks. After the last one
 * it runs LoadData, SetupUI and CreateGamePlaySys, enters GAMEOVER_STATE and hooks Update to
 * Futile's SignalUpdate. Touches are forwarded to lsFiniteStatMachine, and
 * HandleRemovedFromContainer releases the managers and systems the scene used.
 */
#region Using Declarations
using System;
using System.Collections.Generic;

using UnityEngine;

using Futile3DExt;
using GalriVo.Utility;
using GalriVo.Utility.Animation;
using GalriVo.Utility.Display;
using GalriVo.Utility.Tools;
using GalriVo.Utility.Support;
using GalriVo.Utility.GoKitTween;
using GalriVo.Utility.Polygon;
using GalriVo.Utility.Math;
using GalriVo.Utility.NumeralHandler.IntHandler;

using GalriVo.UIFramework;
using GalriVo.BattleFramework;
using GalriVo.GemFramework;
using GalriVo.PerkSkillFrameWork;
using GalriVo.SkillFrameWork;
using GalriVo.DropFramework;
using GalriVo.ComboSys;
using GalriVo.GameStateFramework;
using GalriVo.CharacterFramework;
using GalriVo.MonsterFramework;
using GalriVo.NodeChallengeFramework;
using GalriVo.MonkeyFramework;
using GalriVo.Effects;
using GalriVo.DrawNumbersFramework;

using GalriVo.DialogStoryFramework;
using GalriVo.DialogStoryComponents;

using GalriVo.FutileExt;

using Rect = GalriVo.Utility.Math.Rect;
#endregion

public partial class LevelScene : Scene,FSingleTouchableInterface,GemComboDestroyEventListen,BasicGemGameInterface
{
    public const int totorialLevelID = 18;

    private const float MOVETIME = 1.0f;
    private const uint HORIZONTAL_PADDING = 0;
    private const uint VERTICAL_PADDING = 0;
    private float _timeScale;
    /// <summary>
    /// Setting this also writes Unity's global Time.timeScale, so it slows or speeds every
    /// time-scaled update in the game, not just this scene.
    /// </summary>
    public float TimeScale 
    { 
        get { return this._timeScale; }
        set { this._timeScale = value; Time.timeScale = this._timeScale; }
    }

    /// <summary>
    /// Start creates each container with a sort value, from 9999 for topMostLayer down to -9999 for
    /// battleBgLayer; see there for the full order.
    /// </summary>
    public FContainer topMostLayer;		// 所有层的顶层
    public FContainer DialogSpriteLayer; // Dialog sprite layer
    public FContainer DialogLayer; //Dialog root layer
    public FContainer gemPickedStateLayer; //抓取到的寶石狀態光效
    public FContainer gemPickedLayer;
    public FContainer gemLabelLayer; //盤面寶石數字層級
    public FContainer doubleSpriteLayer; // two sprite holder
    public FContainer gemStateSpriteLayer;//寶石狀態層
    public FContainer gemBombIconLayer; //寶石炸彈層
    public FContainer DeBuffUILayer;
    public FContainer monsterUILayer;
    public FContainer monsterArrowLayer;
    public FContainer monsterLayer;
    public FContainer dropLayer;
    public FContainer teamLayerBG;
    public FContainer teamLayer;
    public FContainer teamLayerFG;
    public FContainer teamLayerComboMath;
    public FContainer battleBgLayer;
    public FContainer gemLayer;
    public FContainer gemBGLayer;
    public FContainer battleFgLayer;

    private FSprite loading_sprite;

    /// <summary>
    /// Chosen in Start from the team type in saved data; loadSceneResources indexes slots 0 to 5,
    /// so it needs at least six entries.
    /// </summary>
    private uint[] nowUseTeam;

    private GemDestroyEffectHandler m_GemDestroyEffectHandler;
    public CharacterHeadAnimation CutInAnimation { get; private set; } 

    private UIFrame m_GamePlayUIFrame;

    public MonkeyController monkey;


    private bool isLoadtestData;
    private bool isOpenTimeMode;
    public bool isGeameOverStateToWaveInMoveTouchState;

    private bool findParticleCamera = true;
    private GameObject particleCamera;

    public bool isFirstInGame = true;
    
    private bool IsStealing;
    private bool _LockTouchGem;

    private ModeType _modeType;
    private ConditionMode _conditionMode;
    private bool _IsFlushGem = true;
    private GrabGemMode _grabGemMode;
    private bool _isGrabSelectedGem;
    public GemSprite grabGem;

    private float _WaveTime = 100f;
    private float _NowWaveTime;

    private float _TurnCountLimit = 10f;
    private float _NowTurnCount;

    public BattleSys battleSys;
	public int AddMaxHpTurn = -1;
	public float AddMaxHPPercetage;
	public int AddMaxHPIconIndex;
    public int playerHp;
    public int playMaxHp;
    public float baseHeal;

    public GemMatchBuilder gemMatchBuilder = new GemMatchBuilder();
    public LevelBuilder levelBuilder = new LevelBuilder();
    public LSFiniteStatMachine lsFiniteStatMachine;

    private uint _currWaveIndex = 1;
    private uint _currLevelIndex;
    private uint _LevelCount;
    private uint _pickedGemEID;
    private uint _currentCellIndex;

    private float _TouchTime = 0;
    private float _TouchWaitTime = 5.0f;
    private int _TouchTimeTurn = -1;
    private int _TouchState = 0;

    private GalriVo.Utility.Animation.WaitTimeAnimation wait_ani = null;

    private Rect gemBoardRect = new Rect(20, 0, 600, 500);

    private Vector2 _BeforeTouchPosition = new Vector2();

    public int inLevelTotalCombo = 0;

    public ReportAchievementData reportachievementdata = new ReportAchievementData();
    #region Dialog Data Struct
    private TutorialData _tutorialData = new TutorialData();
    #endregion
    // 危險血量
    private static readonly float CriticalHealthSoundCheckTime = 6;
    private float _nextHealthCriticalSoundCheck = CriticalHealthSoundCheckTime;

    private bool _isFirstSwapGem = true;

    private ParticleEffect _TailEffect;
    private GemSprite _pickedGemSprite;

    private bool _isDisplayWave = true;
    private float _HandleMoveTime;

    public uint TimeUIEID;
    public uint TurnUIEID;

    #region combo shield

    FContainer wave_vicory;
    FContainer wave_container;
    FContainer wave_gameover;
    FContainer combo_shield_container;

    #endregion
    private uint gemBoardBgEID;
    public BaseWnd gemBoardBg;

    public uint CharacterHpEID;

    public UIBuilder UIBuilder = new UIBuilder();

    List<VisualGift> giftList = new List<VisualGift>();

    Dictionary<FSprite, LevelBuilder.Level.Wave.Scene.Property> BattleBgs = new Dictionary<FSprite, LevelBuilder.Level.Wave.Scene.Property>();

    Dictionary<FSprite, LevelBuilder.Level.Wave.Scene.Property> BattleFgs = new Dictionary<FSprite, LevelBuilder.Level.Wave.Scene.Property>();
    public int pickedLeaveSceneIndex;

    public FLabel JumpLable;

    public GalriVo.Effects.AnimationEffect texteffect;

    //電力警示
    Dictionary<int, DeBuffData> _DeBuffIcon = new Dictionary<int, DeBuffData>();
    private float _DeBuffPosX = 570f;
    private float _DeBuffPosY = 835f;
    private int DeBuffIndex = -1;

    public bool isShowJumpLabel;

    public int nowHeal;
    public Dictionary<int, bool> showDamagePercentageDirty = new Dictionary<int, bool>();
    public int[] AccumulationCombo;

    /// <summary>
    /// Seeds the backing field from the current global time scale, so TimeScale reads correctly
    /// before anything sets it.
    /// </summary>
    public LevelScene()
    {
        _timeScale = Time.timeScale;
        monkey = new MonkeyController();
    }

    #region Function
    public UIFrame GetGamePlayUIFrame()
    {
        return this.m_GamePlayUIFrame;
    }
    #endregion

    #region Override base Event Handler
    /// <summary>
    /// Registers this scene with GMTool and as a single-touch target; HandleRemovedFromStage
    /// removes the touch target and HandleRemovedFromContainer unregisters from GMTool.
    /// </summary>
    public override void HandleAddedToStage()
    {
        GMTool.RegisterClass(typeof(LevelScene), this);
        Futile.touchManager.AddSingleTouchTarget(this);

        base.HandleAddedToStage();
    }

    /// <summary>
    /// Undoes what Start set up: unloads the gemboard_bg image and the sprite animation effects,
    /// and switches manual extra-cache clearing back off after Start turned it on.
    /// </summary>
    public override void End()
    {
        #region 必須放這
        Futile.atlasManager.UnloadImage("gemboard_bg");
        EffectManager.Instance.ReleaseSpriteAnimationEffects();

        ResourceManager.instance.EnableManuallyClearExtraCache(false);
        //謹放在這
        #endregion
        base.End();
    }

    public override void Start()
    {
        // The team to load comes from UseWhichTeam: the special or restraint team arrays,
        // otherwise the player's normal teamUnitIds.
        if (UserData.Instance.data.team_data.UseWhichTeam == TeamData.TeamType.SpecialTeam)
            nowUseTeam = UserData.Instance.data.team_data.SpecialTeam;
        else if (UserData.Instance.data.team_data.UseWhichTeam == TeamData.TeamType.RestraintTeam)
            nowUseTeam = UserData.Instance.data.team_data.RestraintTeam;
        else
            nowUseTeam = UserData.Instance.data.teamUnitIds;

        // Releases everything cached before this scene loads its own effects, board image and
        // atlas.
        ResourceManager.instance.ReleaseAll();

        EffectManager.Instance.LoadSpirteAnimationEffects();
        Futile.atlasManager.LoadImage("gemboard_bg");
        ResourceManager.instance.EnableManuallyClearExtraCache(true);
        SceneManager.instance.setSceneAlign(SceneManager.SceneHorizonalAlign.Center, SceneManager.SceneVerticalAlign.Bottom);

        // 開啟寶石Combo Effect
        GemComboManager.Instance.RegisterDestoryEvent(this);

        //大型動畫層
        this.topMostLayer       = ZSortContainers.Create("topmostlayer",9999, this);
        this.DialogLayer        = ZSortContainers.Create("DialogLayer", 9998, this);
        this.DialogSpriteLayer  = ZSortContainers.Create("DialogSpriteLayer", 9996, this);
        //按著寶石的輪光層
        this.gemPickedStateLayer   = ZSortContainers.Create("gemPickedStateLayer", 9990, this);
        this.gemPickedLayer     = ZSortContainers.Create("gemPickedLayer", 9989, this);
        //新增combo label層
        this.doubleSpriteLayer  = ZSortContainers.Create("doublespritelayer", 9981, this);
        this.gemLabelLayer      = ZSortContainers.Create("gemlabellayer", 9980, this);
        this.gemStateSpriteLayer = ZSortContainers.Create("gemStateSpriteLayer", 9979, this);
        this.gemBombIconLayer = ZSortContainers.Create("gemBombIconLayer", 9978, this);
        //放置寶石層
        this.gemLayer           = ZSortContainers.Create("gemlayer",3000, this);
        this.gemBGLayer          = ZSortContainers.Create("gembglayer",50, this);
        //新增fg battle Background
        this.teamLayerFG        = ZSortContainers.Create("teamlayerFG",110, this);
        this.teamLayerComboMath = ZSortContainers.Create("teamLayerComboMath", 120, this);
        this.teamLayer          = ZSortContainers.Create("teamlayer",100, this);
        this.teamLayerBG        = ZSortContainers.Create("teamlayerBG",80, this);
        this.DeBuffUILayer      = ZSortContainers.Create("DeBuffUILayer", 70, this);
        this.battleFgLayer      = ZSortContainers.Create("battlefglayer", 30, this);
        this.monsterUILayer     = ZSortContainers.Create("monsterUIlayer",40, this);
        this.monsterArrowLayer  = ZSortContainers.Create("monsterArrowLayer",5, this);
        this.monsterLayer       = ZSortContainers.Create("monsterlayer",0, this);
        this.dropLayer          = ZSortContainers.Create("dropLayer", -10, this);
        this.battleBgLayer      = ZSortContainers.Create("battlebglayer", -9999, this);

        // Z-sorting is switched on for both this scene and the stage, so draw order follows the
        // sort values above rather than creation order; teamLayerFG (110) is created before
        // teamLayer (100) yet still sorts above it.
        this.shouldSortByZ = true;

        Input.gyro.enabled = true;
        Futile.stage.shouldSortByZ = true;

        // 清除掉落到掉落関卡數量
        UserData.Instance.data.bag_data.monster_drop_gift_crystal_count = 0;
        // The monster-drop crystal counter is cleared at every level start and saved straight
        // away.
        UserData.Instance.Save(false);

        Futile.atlasManager.LoadAtlas("UI/Resources/Others02Atlas");
        loading_sprite = new FSprite("loading_6ball");
        topMostLayer.AddChild(loading_sprite);
        // Centres the loader vertically with a 20-unit lift; on a 960-high screen it sits at (310,
        // 500).
        loading_sprite.SetPosition(310, SceneManager.instance.deviceScreenHeight / 2.0f + 20);
        // Each PopConfig here is paired with a PushConfig once the tween has been created from it.
        GoTweenConfig cfg = Factory.PopConfig();
        // The first spin lasts DefaultFadeOutTime seconds and turns 360 degrees per second of it,
        // so with 2 seconds it turns 720 degrees. Loading only begins in onComplete, after this
        // spin ends.
        Factory.CreateGoTo(loading_sprite, GalriVo.SeedSoundManager.DefaultFadeOutTime, cfg.floatProp("rotation", 360 * GalriVo.SeedSoundManager.DefaultFadeOutTime, false).onComplete(new System.Action<AbstractGoTween>((twn) => 
            {
                if (loading_sprite != null)
                {
                    GoTweenConfig cfgn = Factory.PopConfig();
                    // Keeps the loader turning one full turn per second with endless restarts;
                    // loadResourceWait kills tweens on this sprite when loading is done.
                    Factory.CreateGoTo(loading_sprite, 1.0f, cfgn.floatProp("rotation", loading_sprite.rotation + 360, false).setIterations(-1, GoLoopType.RestartFromBeginning));
                    Factory.PushConfig(cfgn);
                }

                // Starts the content queue before the gameplay UIFrame is created and its layout
                // loaded just below.
                loadResource();

                this.m_GamePlayUIFrame = new UIFrame();
                // Setup UI from File
                if (this.m_GamePlayUIFrame == null || this.m_GamePlayUIFrame.LoadFromFile("UI/GamePlay/GamePlayLayout", false) == false)
                {
                    DebugUtils.LogError("Failed to load GamePlay Layout");
                }
        })));
        Factory.PushConfig(cfg);

        
    }

    public override void Resume()
    {
        // Logs in again on resume; the completion callback clears IsGetBonusData. base.Resume runs
        // right after the request is issued, without waiting for it.
        LoginManager.Instance.PerformLogin(null, () =>
        {
            LoginManager.Instance.IsGetBonusData = false;
        });
        base.Resume();
    }

    public override void Update()
    {
        // Gameplay updates first, then the dialog story system, then UI. The region comment asks
        // that the dialog update stay between the other two. This method only runs once loading
        // has finished and it is attached to SignalUpdate.
        onGamePlayUpdate();

        //謹放在這
        Singleton<DialogStorySys>.Instance.Update();
        
        onUIUpdate();
    }

    public override void HandleRemovedFromStage()
    {
        // Mirrors the registrations made in Start and HandleAddedToStage. It also detaches Update
        // from SignalUpdate, which was attached when loading finished.
        GemComboManager.Instance.UnRegisterDestoryEvent(this);
        Futile.touchManager.RemoveSingleTouchTarget(this);

        #region LevelScene不使用原生Alpha反差模擬
        Futile.instance.SignalUpdate -= Update;
        #endregion
        
        base.HandleRemovedFromStage();
    }


    public override void HandleRemovedFromContainer()
    {
        if (_TailEffect != null)
            _TailEffect.StopEffect();
        if(m_GemDestroyEffectHandler != null)
            m_GemDestroyEffectHandler.Release();

		// A gem still being held is destroyed in the gem manager and as a gem object before
		// DWGemManager itself is released below.
		if(_pickedGemSprite != null)
		{
			DWGemManager.Instance.DestroyGem(_pickedGemSprite.eID);
			GemSprite.DestroyGemObject(_pickedGemSprite.eID);
		}

		DWCharacterManager.Instance.Release();
        DWGemManager.Instance.Release();
        DWMonsterManager.Instance.Release();

        _TailEffect = null;

        battleSys.Release();

		UIBuilder.Release();

        GemComboManager.Instance.Release();

        LevelBuilder.Release();

        DialogStoryManager.Instance.Release();
        DialogStoryBuilder.Instance.Release();
        Singleton<DialogStorySys>.Instance.Release();
        DropSys.Instance.Release();
        DropBuilder.Instance.Release();
		ZSortContainers.RemoveAll();
        DWUIManager.Instance.Release();

        TypeRelationTable.Instance.Release();

        SeedWatchTime.Release();

        GMTool.UnregisterClass(typeof(LevelScene), this);

        Singleton<PerkSkillSys>.Instance.Release();
        PerkSkillBuilder.Instance.Release();

        Singleton<SkillSys>.Instance.Release();

        ClearBackGround();
        ClearForeGround();
        
        // Stops any tween still driving the main camera's transform, so none keeps running after
        // the scene is gone.
        Go.killAllTweensWithTarget(Camera.main.gameObject.transform);
        RemoveAllChildren();
        onUIRemove();
        this.m_GamePlayUIFrame = null;

        // The gem sprite pool is released last, after all children and UI have been removed.
        FSpriteGemPool.Release();
        base.HandleRemovedFromContainer();
    }
    #endregion

    #region Touch
    /// <summary>
    /// Returns false, leaving the touch unclaimed, before the state machine exists or while a
    /// cut-in head animation is active. The moved, ended and cancelled handlers below forward to
    /// the state machine without these checks.
    /// </summary>
    public bool HandleSingleTouchBegan(FTouch touch)
    {
        if (this.lsFiniteStatMachine == null)
            return false;

        if (CutInAnimation != null && CharacterHeadAnimation.IsActive)
            return false;

        return this.lsFiniteStatMachine.TouchEvent(touch,LSFiniteStatMachine.TouchEventType.TOUCH_BEGAIN);
    }

    public void HandleSingleTouchMoved(FTouch touch)
    {
        this.lsFiniteStatMachine.TouchEvent(touch,LSFiniteStatMachine.TouchEventType.TOUCH_MOVED);
    }

    public void HandleSingleTouchEnded(FTouch touch)
    {
        this.lsFiniteStatMachine.TouchEvent(touch,LSFiniteStatMachine.TouchEventType.TOUCH_ENDED);
    }

    public void HandleSingleTouchCanceled(FTouch touch)
    {
        DebugUtils.Log("HandleSingleTouchCanceled");
        this.lsFiniteStatMachine.TouchEvent(touch,LSFiniteStatMachine.TouchEventType.TOUCH_CANCELED);
    }
    #endregion

    #region CutInAnimation
    /// <summary>
    /// Builds the cut-in on topMostLayer so it draws above every other layer; func is run on
    /// completion. ReleaseCutInAnimation only drops the reference, which also lets touches through
    /// again in HandleSingleTouchBegan.
    /// </summary>
    public void SetUpCutInAnimation(uint id, CharacterHeadAnimation.Active func)
    {
        CutInAnimation = new CharacterHeadAnimation(topMostLayer, id);
        CutInAnimation.SetOnCompleteActive(func);
    }

    public void ReleaseCutInAnimation()
    {
        CutInAnimation = null;
    }
    #endregion

    #region Load resource
    protected void loadResource()
    {
        // Subscribes before queuing, so progress reports from this load reach loadResourceWait.
        ContentManager.notifyProgress += loadResourceWait;

        // Queues each team unit's content and, when the unit is in the bag, its worn suit.
        // Restraint-team units are looked up among restraint units, others among normal units.
        foreach (uint id in nowUseTeam)
        {
            ContentManager.instance.addLoadFile(id, ContentType.Unit);
            UnitData unitData;
			if (UserData.Instance.data.team_data.UseWhichTeam == TeamData.TeamType.RestraintTeam) //收服隊伍
				unitData = UserData.Instance.data.bag_data.GetRestraintUnitByID(id);
			else
				unitData = UserData.Instance.data.bag_data.GetUnitByID(id);
            if (unitData != null)
            {
                ContentManager.instance.addLoadFile(unitData.wear_suit, ContentType.Suit);
            }
        }

        #region 預加載關卡數據
        // The current level's data and gem config 1 are queued along with the team, so all of it
        // is counted in the same remaining total.
        ContentManager.instance.addLoadFile(UserData.Instance.data.currentLevel, ContentType.Level);
        #endregion

        ContentManager.instance.addLoadFile(1, ContentType.GemsConfig);

        ContentManager.instance.load(false, true);
    }

    protected void loadResourceWait(int remainCount,string file)
    {
        DebugUtils.Log("Load remain count : " + remainCount + ", file : " + file);
        // Reacts only when the remaining count reaches zero. It unsubscribes first, so later loads
        // elsewhere don't run this scene's setup again.
        if (remainCount == 0)
        {
            ContentManager.notifyProgress -= loadResourceWait;

			// The setup continues only after the gem images and team icons have finished loading.
			// It removes the loader and kills its tweens, loads data, builds UI and gameplay
			// systems, then sets the initial state.
			loadSceneResources(()=>{
				loading_sprite.RemoveFromContainer();
				Go.killAllTweensWithTarget(loading_sprite);

				LoadData();

				SetupUI();
				CreateGamePlaySys();

				
				// The state machine starts in GAMEOVER_STATE. Until it is set,
				// HandleSingleTouchBegan ignores touches.
				lsFiniteStatMachine.SetInitialState((uint)TurnBaseState_Enum.GAMEOVER_STATE);
				
				#region LevelScene不使用原生Alpha反差模擬
				// Per-frame updates are attached only now, so Update never runs before the data,
				// UI and systems above exist.
				Futile.instance.SignalUpdate += Update;
				#endregion
			});
        }
    }

	/// <summary>
	/// Nothing is loaded and action never runs when action is null or no gem config content is
	/// found.
	/// </summary>
	protected void loadSceneResources(System.Action action)
	{
		if(action != null)
		{
			GemsConfigContent config = (GemsConfigContent)ContentManager.instance.findContent(ContentType.GemsConfig);
			if(config != null)
			{
				// The trigger gets gems.Count + 6 and is incremented once per gem image and once
				// per team slot. With 5 gem kinds that is 11 increments, after which action is
				// expected to run.
				AutoIncrementTrigger trigger = new AutoIncrementTrigger(config.gems.Count + 6, action);
				foreach(GemsConfigContent.Gem gem in config.gems)
				{
					// Each gem image name is built as "gem" + id + ".png" and resolved through the
					// config before loading.
					ResourceManager.instance.LoadResource(config.getResourceName("gem" + gem.id + ".png"), (BaseResource resource)=>{
						trigger.Increment();
					});
				}

				// Exactly six team slots are visited. A slot with no unit content still increments
				// the trigger, so the count stays balanced.
				for(int i = 0; i < 6; i++){
					UnitContent unit = (UnitContent)ContentManager.instance.findContent(nowUseTeam[i], ContentType.Unit);
					if(unit != null)
					{
						SuitContent suit = null;
                        UnitData unitData;
						if (UserData.Instance.data.team_data.UseWhichTeam == TeamData.TeamType.RestraintTeam) //收服隊伍
							unitData = UserData.Instance.data.bag_data.GetRestraintUnitByID(nowUseTeam[i]);
						else
							unitData = UserData.Instance.data.bag_data.GetUnitByID(nowUseTeam[i]);
						if (unitData != null)
							suit = (SuitContent)ContentManager.instance.findContent(unitData.wear_suit, ContentType.Suit);

						// Screens of type TYPE_0_56 use the regular icon and all others the square
						// one. A worn suit found in content overrides the unit's icon, for example
						// a unit wearing a suit shows the suit's square icon on a non-TYPE_0_56
						// device.
						string iconName;
						if(SceneManager.instance.DeviceType == SceneManager.ScreenType.TYPE_0_56)
						{
							iconName = unit.getIconName();
							if(suit != null)
								iconName = suit.getIconName();
						}
						else
						{
							iconName = unit.getSquareIconName();
							if(suit != null)
								iconName = suit.getSquareIconName();
						}

						ResourceManager.instance.LoadResource(iconName, (BaseResource resource)=>{
							trigger.Increment();
						});
					}
					else
						trigger.Increment();
				}
			}
		}
	}
	#endregion
}
