using System.Runtime.CompilerServices;
using System.Collections.Generic;
using GalriVo;
using GalriVo.ComboSys;
using GalriVo.Utility.Math;
using GalriVo.GameStateFramework;
using GalriVo.AchievementFramework;
using System;
using GalriVo.Utility.Tools;
using GalriVo.Effects;
using GalriVo.CharacterFramework;
using GalriVo.EventHandle;
using GalriVo.BattleFramework;
using GalriVo.MonsterFramework;
using GalriVo.AssetBundlesFramework;
using GalriVo.Utility;
using GalriVo.Utility.Animation;
using GalriVo.PerkSkillFrameWork;
using GalriVo.DropFramework;
using GalriVo.SkillFrameWork;
using GalriVo.SkillFrameWork.Skills;
using GalriVo.MapStoryFrameWork;
using P31RestKit;
using GalriVo.PowerUpFramework;
using GalriVo.GeneralComponents;
using System.Linq;
using GalriVo.MonkeyFramework;
using UnityEngine;
using GalriVo.Gem;
using GalriVo.GemFramework;
using GalriVo.HintFramework;
using GalriVo.DialogStoryFramework;

public partial class LevelScene:Scene ,FSingleTouchableInterface ,GemComboDestroyEventListen,BasicGemGameInterface{

    #region GM Method

    [GmMethod("GetPath")]
    public bool GMGetPath(string[] parameters)
    {
        GemPathUtility path = new GemPathUtility();
        List<GemPathUtility.Solution> solutions = path.Solve_Board(DWGemManager.Instance.gemBoard.Gems());
        foreach(GemPathUtility.Solution s in solutions)
        {
            DebugUtils.Log("w :" + s.weight + " , L:" + s.path.Count);
            DebugUtils.Log("row :" + s.init_cursor.row + " ,col:" + s.init_cursor.col);
            for(int i=0;i<s.path.Count;i++)
            {
                DebugUtils.Log("dir :" + s.path[i]);
            }
            break;
        }
        return true;
    }

    [GmMethod("SetMonkeyData")]
    public bool GMSetMonkeyData(string[] parameters)
    {
        if (parameters.Length < 1) { DebugUtils.LogWarning("SetMonkeyData [0|1]"); return false; }
        int val;
        if(int.TryParse(parameters[0],out val))
        {
            switch(val)
            {
                case 0:
                    MonkeyBuilder.openGUI(false, MonkeyController.monkeydata);
                    break;
                case 1:
                    MonkeyBuilder.openGUI(true, MonkeyController.monkeydata);
                    break;
                default:
                    DebugUtils.LogWarning("Expecting 0 or 1 -- received " + val);
                    return false;
            }
            return true;
        }

        DebugUtils.LogWarning("Could not parse to int --> " + parameters[0]);
        return false;
    }

    [GmMethod("CheckEnemyAttack")]
    public bool GMCheckEnemyAttack(string[] parameters)
    {
        if (parameters.Length < 1) { DebugUtils.LogWarning("CheckEnemyAttack [0|1]"); return false; }

        if ( lsFiniteStatMachine.CurrentStateID == totorialLevelID && !Singleton<DialogStorySys>.Instance.isWaitEnemyAttack){ return false; }

        int val;
        if (int.TryParse(parameters[0], out val))
        {
            switch (val)
            {
                case 0:
                    if (lsFiniteStatMachine.CurrentStateID == (uint)LevelScene.GameState.Enemy_Turn 
                        || lsFiniteStatMachine.CurrentStateID == (uint)GS_TutorialFinish.GameState.Enemy_Turn) { return false; }
                    Singleton<DialogStorySys>.Instance.isWaitEnemyAttack = false;
                    lsFiniteStatMachine.JumpToState(totorialLevelID);
                    break;
                case 1:
                    Singleton<DialogStorySys>.Instance.isWaitEnemyAttack = true;
                    break;
                default:
                    return false;
            }
            return true;
        }

        return false;
    }

    [GmMethod("CheckDialogStoryClosed")]
    public bool GMCheckDialogStoryClosed(string[] parameters)
    {
        if (lsFiniteStatMachine.CurrentStateID == (uint)WaveInfoState.GameState.WaveInfo || 
            lsFiniteStatMachine.CurrentStateID == (uint)GS_TutorialFinish.GameState.WaveInfo || 
            lsFiniteStatMachine.CurrentStateID == (uint)LevelInforState.GameState.LevelInfor)
        {
            bool isCarMonsterFirstRound = false;
            for(int i = 0 ; i < DWMonsterManager.Instance.monsterObjects.Count; ++i)
            {
                var monster = DWMonsterManager.Instance.monsterObjects[i];
                if(DWMonsterManager.Instance.GetEnitybyEID<MonsterAbility>(monster.EID) != null)
                {
                    if (DWMonsterManager.Instance.GetEnitybyEID<MonsterAbility>(monster.EID).nowRunability.NowRound == 0)
                    {
                        isCarMonsterFirstRound = true;
                        break;
                    }
                }
            }

            if (isCarMonsterFirstRound)
            {
                Singleton<DialogStorySys>.Instance.isWaitEnemyAttack = false;
                lsFiniteStatMachine.JumpToState(totorialLevelID);
            }
        }

        return true;
    }

    [GmMethod("grabselectedgem")]
    public bool GMGrabSelectedGem(string[] parameters)
    {
        if (IsStealing) { return false; }
        if (parameters.Length < 2) { DebugUtils.LogWarning("Not enough parameters. usage grabselectedgem <eID><type>"); return false; }
        uint gemeid;
        if (!uint.TryParse(parameters[0], out gemeid)) { DebugUtils.LogWarning("Expecting to parse uint --> " + parameters[0]); return false; }
        uint gemtype;
        if (!uint.TryParse(parameters[1], out gemtype)) { DebugUtils.LogWarning("Expecting to parse uint --> " + parameters[1]); return false; }
        LockTouchGem = true;
        GoTweenChain chain = GoKitTween.Factory.CreateTweenChain();
        chain.appendDelay(2.5f);
        chain.setOnCompleteHandler((tween) =>
        {
            LockTouchGem = false;
        });
        chain.play();
        var scene = SceneManager.instance.currentScene as LevelScene;
        if (scene == null) { return false; }
        switch (scene.InGameGrabGemMode)
        {
            case GrabGemMode.Normal:
                break;
            case GrabGemMode.GrabSelectedColor:
                GMStealGemsOftype(new[] { gemtype.ToString() });
                break;
            case GrabGemMode.GrabSelectedRow:
                GMGrabGemsOfRowColumn(new[] { gemeid.ToString() });
                break;
            case GrabGemMode.GrabSelectedColumn:
                GMGrabGemsOfRowColumn(new[] { gemeid.ToString() });
                break;
            case GrabGemMode.GrabSelectedColumnRow:
                GMGrabGemsOfRowColumn(new[] { gemeid.ToString() });
                break;
            case GrabGemMode.ChangeSelectedColor:
                GMChangeGemsOfType(new[] { parameters[0], parameters[1] });
                break;
            case GrabGemMode.RemoveSelectedSapLock:
                if (parameters.Length < 4) { DebugUtils.LogWarning("Not enough parameters for RemoveSelectedSapLock mode, expecting 4"); break; }
                GMRemoveGemsOfSapLocke(new[] { parameters[0], parameters[1], parameters[2], parameters[3] });
                break;
            default:
                break;
        }
        return true;

    }

    [GmMethod("GrabGemsOfRowColumn")]
    public bool GMGrabGemsOfRowColumn(string[] parameters)
    {
        if (IsStealing) { return false; }
        if (parameters.Length < 1) { DebugUtils.LogWarning("Not enough parameters. usage GrabGemsOfRowColumn <eID>"); return false; }
        uint eID = DWGemManager.Instance.gemBoard.GetGemIndexWithEID(uint.Parse(parameters[0]));
        uint ncol, nrow;
        bool result = DWGemManager.Instance.gemBoard.ConvertToColRow(eID, out ncol, out nrow);
        DebugUtils.Assert(result, "Something happended, eID: " + uint.Parse(parameters[0]) + " index: " + eID);
        var scene = SceneManager.instance.currentScene as LevelScene;
        if (scene == null) { return false; }
        uint[] gems = new uint[0];
        if (scene.InGameGrabGemMode == GrabGemMode.GrabSelectedRow)
        {
            gems = DWGemManager.Instance.gemBoard.GemsInRow(nrow);
        }
        else if (scene.InGameGrabGemMode == GrabGemMode.GrabSelectedColumn)
        {
            gems = DWGemManager.Instance.gemBoard.GemsInCol(ncol);
        }
        else if (scene.InGameGrabGemMode == GrabGemMode.GrabSelectedColumnRow)
        {
            uint[] row_gems = DWGemManager.Instance.gemBoard.GemsInRow(nrow);
            uint[] col_gems = DWGemManager.Instance.gemBoard.GemsInCol(ncol);
            gems = new uint[(row_gems.Length + col_gems.Length - 1)];
            int result_count = 0;
            for (uint i = 0; i < row_gems.Length; i++)
            {
                gems[result_count] = row_gems[i];
                result_count++;
            }
            for (uint i = 0; i < col_gems.Length; i++)
            {
                if (uint.Parse(parameters[0]) == col_gems[i])
                {
                    continue;
                }
                gems[result_count] = col_gems[i];
                result_count++;
            }

        }
        if (gems == null) { return false; }
        List<uint> candidates = new List<uint>();

        for (uint i = 0; i < gems.Length; i++)
        {
            if (!GemState.IsCrackInTimeGem(gems[i]))
            {
                candidates.Add(gems[i]);
            }
        }

        if (candidates.Count <= 0)
        {
            DebugUtils.LogWarning("No valid gems to grab!");
            return false;
        }

        GoTweenConfig[] configs = new GoTweenConfig[candidates.Count];
        int swoosh_sounds = 0;
        for (int i = 0; i < candidates.Count; i++)
        {
            DWGemManager.Instance.gems[candidates[i]].gemFlags = Gem.Flags.MarkedForDelete;
            configs[i] = GoKitTween.Factory.PopConfig();
            configs[i].setDelay(0.3f * i);
            configs[i].floatProp("y", Futile.screen.height + 200f, false).floatProp("scale", 1.0f + UnityEngine.Random.Range(-0.5f, 1f), false);
            configs[i].setEaseType(i % 2 == 0 ? GoEaseType.BackOut : GoEaseType.BounceIn);
            if (swoosh_sounds < 5 && i % 3 == 0)
            {
                configs[i].onBegin((t) =>
                {
                    SeedSoundManager.PlaySound("20", 1.0f);
                });
                swoosh_sounds += 1;
            }
        }
        GoTweenFlow flowChain = GoKitTween.Factory.CreateTweenFlow();
        for (int i = 0; i < candidates.Count; i++)
        {
            GemSprite gemSprite = DWGemManager.Instance.FindGemWithEID(candidates[i]);
            gemSprite.MoveToFront();
            float scale = (1.0f + UnityEngine.Random.Range(0.1f, 0.5f));
            flowChain.insert((0.3f + UnityEngine.Random.Range(0.3f, 0.5f)), GoKitTween.Factory.CreateGoTo(gemSprite.Sprite, scale, configs[i]));
        }
        flowChain.setOnCompleteHandler((tween) =>
        {
            if (scene != null)
            {
                scene.DestroyMarkedGems();
                scene.IsStealing = false;
            }
        });
        flowChain.play();
        IsStealing = true;
        for (int i = 0; i < configs.Length; i++)
        {
            GoKitTween.Factory.PushConfig(configs[i]);
        }
        return true;
    }

    [GmMethod("ChangeGemsOfType")]
    public bool GMChangeGemsOfType(string[] parameters)
    {
        if (IsStealing) { return false; }
        if (parameters.Length < 2) { DebugUtils.LogWarning("Not enough parameters. usage ChangeGemsOfType <type><color>"); return false; }
        string gemColor = parameters[1];
        if (uint.Parse(gemColor) == 0)
        {
            uint[] gemColors = { 1, 2, 3, 4, 5, 6 };
            int randIndex = UnityEngine.Random.Range(0, gemColors.Count());
            gemColor = gemColors[randIndex].ToString();
        }
        SeedSoundManager.PlaySound("63", 1.0f);
        ConvertGemsA2B(parameters[0], gemColor);
        return true;
    }

    [GmMethod("RemoveGemsOfSapLocke")]
    public bool GMRemoveGemsOfSapLocke(string[] parameters)
    {
        if (IsStealing) { return false; }
        if (parameters.Length < 4) { DebugUtils.LogWarning("Not enough parameters. usage RemoveGemsOfSapLocke <type><sap><lockcanmove><lockcannotmove>"); return false; }
        uint gemtype;
        if (!uint.TryParse(parameters[0], out gemtype)) { DebugUtils.LogWarning("Problems parsing: " + parameters[0]); return false; }
        List<uint> candidates = new List<uint>();
        bool RemoveSap = parameters[1] == "1" ? true : false;
        bool RemoveDoNotDestroyLock = parameters[2] == "1" ? true : false;
        bool RemoveDoNotMoveLock = parameters[3] == "1" ? true : false;
        foreach (var item in DWGemManager.Instance.gemtypes)
        {
            var result = item.Value.types.Where(targettype => targettype == gemtype).ToList();
            if (result.Count > 0)
            {
                candidates.Add(item.Value.EID);
            }
        }
        if (candidates.Count <= 0)
        {
            DebugUtils.LogWarning("No valid gems to remove!");
            return false;
        }
        if (RemoveDoNotDestroyLock)
        {
            for (int i = 0; i < candidates.Count; i++)
            {
                GemState gemstate;
                if (DWGemManager.Instance.gemStates.TryGetValue(candidates[i], out gemstate))
                {
                    if (gemstate.stateType == GemState.StateType.DoNotDestroyed)
                    {
                        gemstate.stateType = GemState.StateType.Normal;
                        var gemsprite = DWGemManager.Instance.FindGemWithEID(candidates[i]);
                        if (gemsprite != null)
                        {
                            EffectManager.Instance.PlayEffect("Gems", gemsprite.GetPosition());
                        }
                    }
                }

            }
        }
        if (RemoveDoNotMoveLock)
        {
            for (int i = 0; i < candidates.Count; i++)
            {
                GemState gemstate;
                if (DWGemManager.Instance.gemStates.TryGetValue(candidates[i], out gemstate))
                {
                    if (gemstate.stateType == GemState.StateType.DoNotMove)
                    {
                        gemstate.stateType = GemState.StateType.Normal;
                        var gemsprite = DWGemManager.Instance.FindGemWithEID(candidates[i]);
                        if (gemsprite != null)
                        {
                            EffectManager.Instance.PlayEffect("Gems", gemsprite.GetPosition());
                        }
                    }
                }

            }
        }
        if (RemoveSap)
        {
            for (int i = 0; i < candidates.Count; i++)
            {

                if (SubState.IsSub(candidates[i]))
                {
                    SubState.Destroy(candidates[i]);
                    var gemsprite = DWGemManager.Instance.FindGemWithEID(candidates[i]);
                    if (gemsprite != null)
                    {
                        EffectManager.Instance.PlayEffect("Gems", gemsprite.GetPosition());
                    }
                }
            }
        }
        return true;
    }

    #endregion


    #region Mode Define

    /// <summary>
    /// Get mode type and condition type
    /// </summary>
    public ModeType InGameModeType { get { return _modeType; } }
    public ConditionMode InGameConditionMode { get { return _conditionMode; } }

    /// <summary>
    /// 刷寶石Effect
    /// </summary>
    public bool IsFlushGem { get { return _IsFlushGem; } set { _IsFlushGem = value; } }

    /// <summary>
    /// 刷寶石模型式
    /// </summary>
    public GrabGemMode InGameGrabGemMode { get { return _grabGemMode; } set { _grabGemMode = value; } }

    /// <summary>
    /// 是否可以指定刷寶石模式
    /// </summary>
    public bool IsGrabSelectedGem { get { return _isGrabSelectedGem; } set { _isGrabSelectedGem = value; } }

    #endregion

    #region Timer and Turn Define

    /// <summary>
    /// 計時模式
    /// </summary>
    public void ResetTime() { _NowWaveTime = Time.time; }
    public float WaveTime
    {
        get { return _WaveTime; }
        set { _WaveTime = value; }
    }

    /// <summary>
    /// 次數計算器模式
    /// </summary>
    public void RestTurnCount() { _NowTurnCount = 0; }

    #endregion

    #region Battle Define

    public uint CurrWaveIndex { get { return _currWaveIndex; } }


    public uint CurrLevelIndex { get { return _currLevelIndex; } }


    public uint LevelCount { get { return _LevelCount; } }

    #endregion

    #region Touch State & Touch Handle

    /// <summary>
    /// True if we are currently posing a gem.
    /// </summary>
    public int TouchState {get {return _TouchState; } }

    #endregion



    #region Tutorial Related

    public TutorialData tutorialData { get { return _tutorialData; } }

    #endregion

    public void CreateGamePlaySys ()
    {
        int inGameLevelID = (int)levelBuilder.Levels[(int)_currLevelIndex].id;

        if(inGameLevelID == totorialLevelID)
            _modeType = ModeType.Tutorial;
#if !UNITY_IPHONE
		//戰鬥系統
		battleSys = BattleSys.CreateBattleSys();
		
		//寶石遊戲狀態控管系統
        lsFiniteStatMachine = LSFiniteStatMachine.Create();


        Singleton<SkillSys>.Instance.CreateAllSkill();
#endif
    }

    public void onLoadGamePlayData ()
    {
#if !UNITY_IPHONE

        PerkSkillBuilder.Instance.ParsePerkContent();

        // Parse the match rule data so we can parse the level data.
        gemMatchBuilder.buildMatchRule();

        AssetHelper.ParseFile("matcheventdata",gemMatchBuilder.ParseMatchEventXmlDoc);

        // Parse the level data. Right now this only parses the "waves" to know how many levels there are in the game.
        levelBuilder.buildLevel(UserData.Instance.data.currentLevel);

        AssetHelper.ParseFile("testGemdata", gemMatchBuilder.ParseGemBoardTestXmlDoc);

        TypeRelationTable.Instance.buildDamageTable();
    
        // Parse the drop list.  This is used to get rewards upon winning.
		AssetHelper.ParseFile("DropData", DropBuilder.Instance.ParseDropDataXmlDoc);

        GemLoader.CreateGemLoader();

        m_GemDestroyEffectHandler = new GemDestroyEffectHandler();
        if (m_GemDestroyEffectHandler != null)
        {
            GemComboManager.Instance.RegisterDestoryEvent(m_GemDestroyEffectHandler);
        }


        _LevelCount = (uint)levelBuilder.Levels[0].count;


        _pickedGemSprite = GemSprite.CreateGemObject(DWGemManager.Instance.CreateGem().EID,
                                new FSprite(Futile.whiteElement), false, true);
        _pickedGemSprite.isVisible = false;

        gemPickedLayer.AddChild(_pickedGemSprite);
        _pickedGemSprite.MoveToFront();
#endif

    }

    /// <summary>
    /// Checks the wave and player time limit.
    /// </summary>
    /// <returns><c>true</c>, if wave end. <c>false</c> otherwise.</returns>
    public bool checkTime()
    {
        if (_modeType == ModeType.TimeLimit && (Time.time - _NowWaveTime) > _WaveTime)
        {
            if (_TouchState == 1) { HandleTouchGemEnded(); }
            return true;
        }
            
        return false;
    }

    public bool checkturn()
    {
        if (_modeType == ModeType.TurnLimit && (_NowTurnCount == _TurnCountLimit))
            return true;

        return false;

    }

    public void onGamePlayUpdate()
    {


        if (!MonkeyController.IsEnabled && checkTime())
        {
            if (lsFiniteStatMachine.CurrentStateID == (uint)GS_Gameplay.GameState.Gameplay)
            {
                lsFiniteStatMachine.JumpToState((uint)GS_GameOver.GameState.GameOver);
            }
        }

        DWGemManager.Instance.gemSprites.ForEach(gem =>
        {
            gem.update();
        });

        if ((float)playerHp / (float)playMaxHp <= .35f)
        {
            _nextHealthCriticalSoundCheck -= Time.deltaTime;

            if (_nextHealthCriticalSoundCheck <= 0)
            {
                SeedSoundManager.PlaySound("33", 1.0f);
                _nextHealthCriticalSoundCheck = CriticalHealthSoundCheckTime;
            }
        } else {
            _nextHealthCriticalSoundCheck = 0;
        }

        #region GameLogic
        lsFiniteStatMachine.Update();
        #endregion


    }

    #region Touch Handle

    private void BeginWaitGemTime() {
        if (wait_ani == null) {
            wait_ani = new WaitTimeAnimation(_TouchWaitTime);
            _pickedGemSprite.AddChild(wait_ani.Container);
        }
    }

    private void PlayWaitGemTime() {
        if (wait_ani != null) {
            wait_ani.Play();
        }
    }

    private void StopWaitGemTime() {
        if (wait_ani != null) {
            wait_ani.Stop();
            wait_ani = null;
        }
    }

    public bool onTouchBegan(FTouch touch) {

        if (_pickedGemEID != 0)
        {
            return false;
        }

        if (Singleton<DialogStorySys>.Instance.isLockGamePlayTouch)
        {
            return false;
        }

        if(_LockTouchGem)
        {
            return false;
        }
        
        // Make sure we are touching inside the game board.
        if (!gemBoardRect.Contains(touch))
        {
            return false;
        }

        GoTweenConfig config = GoKitTween.Factory.PopConfig().floatProp("scale", 1.2f, false);
        GoTweenConfig  alpha_con = GoKitTween.Factory.PopConfig().floatProp("alpha", .8f, false);


        foreach (GemSprite gemSprite in DWGemManager.Instance.gemSprites) {
            if (gemSprite.Contains(touch.position)) {

                if (!GemState.IsGemTouchable(gemSprite.eID))
                {
                    if(IsGrabSelectedGem)
                    {
                        GemState state = DWGemManager.Instance.gemStates[gemSprite.eID];

                        if (state != null)
                        {
                            if (state.stateType != GemState.StateType.DoNotMove)
                            {
                                return false;
                            }
                        }
                        else
                        {
                            return false;
                        }

                    }
                    else
                    {
                        return false;
                    }
                }

                if(IsGrabSelectedGem)
                {
                    grabGem = gemSprite;
                    EffectManager.Instance.PlayEffect("Gems", gemSprite.GetPosition());
                    SeedSoundManager.PlaySound("78", 1.0f);
                    foreach (CharacterObject co in DWCharacterManager.Instance.characterObjects)
                    {
                        if (co.IsSkillPrompt)
                        {
                            co.SetOnUse();
                        }
                    }
                    return true;
                }
                else
                {
                    _pickedGemEID = gemSprite.eID;
                    _pickedGemSprite.isVisible = true;
                    _pickedGemSprite.CopySprite(gemSprite);
                    GoKitTween.Factory.CreateGoTo(_pickedGemSprite,0.3f,config);
                    GoKitTween.Factory.CreateGoTo(_pickedGemSprite, 0.3f, alpha_con);

                    gemSprite.alpha = 0.3f; ;

                    UpdatePickGemSprite();

                    _currentCellIndex = DWGemManager.Instance.gemBoard.GetGemIndexWithEID(gemSprite.eID);

                    OnGemTouched();
                    if(_TailEffect == null)
                        _TailEffect = (ParticleEffect)EffectManager.Instance.CreateEffectByName("Gems_Tail");
                    if(_TailEffect  != null)
                    {
                        _TailEffect.EffectPosition = _pickedGemSprite.GetPosition();
                        // 紀錄目前的gemsprite的顏色
                        GemType gemtype = new GemType(0); DWGemManager.Instance.gemtypes.TryGetValue(gemSprite.eID, out gemtype);
                        if (gemtype.types.Count > 0)
                        {
                            _TailEffect.EffectColor = GemType.GetGemColorByType(gemtype.types[0]);
                        }
                        
                        _TailEffect.PlayEffect();
                    }
                    SeedSoundManager.PlaySound("32", 1.0f);
                }
                break;
            }
        }

        GoKitTween.Factory.PushConfig(config);
        GoKitTween.Factory.PushConfig(alpha_con);

        ClipPosition(ref touch.position);
        _BeforeTouchPosition = touch.position;
        _TouchState = 1;//this Flags Value Must On 'OnGemTouched'
        BeginWaitGemTime();
        return true;
    }


    public void onTouchMoved(FTouch touch) {
        if (_TouchState != 1)
            return;
        
        GemSprite pickedGemSprite = DWGemManager.Instance.FindGemWithEID(_pickedGemEID);
        if (pickedGemSprite == null)
            return;

        bool hasSwapped = false;
        bool isSwapInvalid = false;

        // Look at all gems trying to find one we are intersecting with.
        foreach (GemSprite gemSprite in DWGemManager.Instance.gemSprites) {

            ClipPosition(ref touch.position);

            // The selected gem is the last one to move, so don't move it.
            if (gemSprite.eID == _pickedGemEID) {

                if (_TailEffect != null)
                {
                    _TailEffect.EffectPosition = _pickedGemSprite.GetPosition();
                }
            } else {

                if (Vector2.Distance(touch.position, gemSprite.Position) <= 100
                    && GemState.IsGemSwapable(gemSprite.eID) == false)
                {
                    continue;
                }

                if (gemSprite.Contains(touch.position)) {

                    // Cannot move gems that are locked.
                    if (!GemState.IsGemMoveable(gemSprite.eID))
                    {
                        isSwapInvalid = true;
                        break;
                    }

                    // We hit one.  Swap it.
                    uint cellIndex = DWGemManager.Instance.gemBoard.GetGemIndexWithEID(gemSprite.eID);

                    if (cellIndex != _currentCellIndex
                        && (int)gemSprite.State == 0)
                    {
                        DWGemManager.Instance.gemBoard.SwapIndex(cellIndex, _currentCellIndex);
                        _currentCellIndex = cellIndex;
                        hasSwapped = true;
                        
                        if (_isFirstSwapGem) {
                            PlayWaitGemTime();
                            _TouchTime = Time.time;
                            _isFirstSwapGem = false;
                        }
                    }
                    break;
                }
            }
        }

        //if is swaped invalid.
        if (isSwapInvalid)
        {
            _pickedGemSprite.SetPosition(_BeforeTouchPosition);
        }
        else //if is swaped valid.
        {
            var temp = touch.position;
            temp.y += 48;
            _BeforeTouchPosition = temp;
            _pickedGemSprite.SetPosition(temp);
            UpdatePickGemSprite();
            _pickedGemSprite.MoveToFront();
        }

        if (Vector2.Distance(touch.position, _pickedGemSprite.GetPosition()) > 50F)
        {
            DebugUtils.Log("Run End : Distance > Config.Width/2");
            HandleTouchGemEnded();
        }


        if(hasSwapped) {
            MoveGems();
        }
    }

    public void onTouchEnded(FTouch touch)//to Call Logic
    {
        DebugUtils.Log("Enter Touch Ended");
        if (_TouchState == 1)
        {
            HandleTouchGemEnded();
        }
    }

    public string ChooseRandomGemKey(int index)
    {
        var s = Singleton<SkillSys>.Instance.GetSkill<Skill_ExtraDropGem>();

        if (s != null && s.isDropGemType)
        {
            if (s.DropGemCount >= s.DropGemMaxCount)
            {
                s.isDropGemType = false;
            }
        }

        if (s != null && s.isDropGemType)
        {
            s.DropGemCount += 1;
            return s.DropGemType.ToString();
        }
        else
        {
            if (isLoadtestData)
            {
                return gemMatchBuilder.GetGemType(index);
            }
            else
            {
                if (gemMatchBuilder.isRunGemBoardData)
                {
                    return gemMatchBuilder.GetGemTypeEX(index);
                }
                else
                {
                    return levelBuilder.GenerateRandomGemID(_currLevelIndex);
                }
            }
        }
    }

    #endregion

    #region Picked Gem

    public void UpdatePickGemSprite() {
        FSprite _payloadSprite;
        if (GemSprite.DoubleSprites.TryGetValue(_pickedGemSprite.eID, out _payloadSprite)) {
            _payloadSprite.x = GemSprite.DoubleSpriteX + _pickedGemSprite.x;
            _payloadSprite.y = GemSprite.DoubleSpriteY + _pickedGemSprite.y;
            _payloadSprite.isVisible = true;
            _payloadSprite.MoveToFront();
        }

        FSprite _gemStateSprite;
        if (GemSprite.StateSprites.TryGetValue(_pickedGemSprite.eID, out _gemStateSprite))
        {
            _gemStateSprite.scale = _pickedGemSprite.scale;
            _gemStateSprite.x = GemSprite.StateSpriteX + _pickedGemSprite.x;
            _gemStateSprite.y = GemSprite.StateSpriteY + _pickedGemSprite.y;
            _gemStateSprite.isVisible = true;
            _gemStateSprite.MoveToFront();
        }
    }
    #endregion

    public void HandleTouchTime()
    {
        if (!_isFirstSwapGem && Time.time - _TouchTime > _TouchWaitTime)
        {
            HandleTouchGemEnded();
            _TouchTime = 0;
            SeedSoundManager.PlaySound("15", 1.0f);
        }
    }

    #region Gem Rand Fall Into Board
    public float RandFallingGems(bool isIntoGemBoard = true)
    {
        float max_delay = 0;
        float _delay = 0;
        UnityEngine.Random.seed = (int)Time.time;
        for (int i = 0; i < DWGemManager.Instance.gemBoard.NumCols; i++)
        {
            uint[] col_Gems = DWGemManager.Instance.gemBoard.GemsInCol((uint)i);
            _delay = isIntoGemBoard ? 0 : 0 + (float)i / 10f;
            for (int j = 0; j < col_Gems.Length; j++)
            {
                GemSprite sprite = DWGemManager.Instance.FindGemWithEID(col_Gems[j]);
                if (sprite == null)
                {
                    continue;
                }

                sprite.Sprite.alpha = isIntoGemBoard ? 0.5f : 1.0f;
                Vector2 targetpos;

                if (isIntoGemBoard)
                {
                    targetpos = PositionGem(i, j);
                }
                else
                {
                    // 定義移動出畫面
                    targetpos = PositionGem(i, -2);
                }

                GoTweenChain c = GoKitTween.Factory.CreateTweenChain();

                var min = isIntoGemBoard ? UnityEngine.Random.Range(0.25f, 0.35f) : 0.2f;
                var max = isIntoGemBoard ? UnityEngine.Random.Range(0f, 0.24f) : 0f;
                _delay += UnityEngine.Random.Range(max, min);

                c.appendDelay(_delay);
                c.setOnCompleteHandler((tween) =>
                {
                    if(sprite!=null)
                    {
                        sprite.runToTargetPos(targetpos,true);
                    }
                    
                });
                c.play();
            }
            if (max_delay < _delay)
            {
                max_delay = _delay;
            }
        }
        return max_delay;
    }
    #endregion


}
