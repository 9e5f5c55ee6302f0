/*
 * Builds the battle scene's full-screen overlays, background and foreground layers, debuff icon
 * column and gem-board helpers, and turns combo-destroy events into bonus labels and turn
 * counters. Victory, game-over and combo-shield overlays are FContainers placed on topMostLayer
 * and animated by GoKit tween chains. The victory and game-over chains hand control back through
 * lsFiniteStatMachine.onComplete when they end. processEvent goes through BEGIN, INPROCESS and END
 * phases: BEGIN resets nowHeal, AccumulationCombo and showDamagePercentageDirty, INPROCESS adds to
 * them per match, and END advances the turn counters. Gem creation and obstacle toggling read the
 * current wave from levelBuilder and the gem tables in GemLoader.
 */
using UnityEngine;
using System;
using System.Xml.Serialization;
using System.Collections.Generic;
using System.Linq;
using Json;
using GalriVo;
using GalriVo.ComboSys;
using GalriVo.Effects;
using GalriVo.BattleFramework;
using GalriVo.CharacterFramework;
using GalriVo.GeneralComponents;
using GalriVo.GemFramework;
using GalriVo.GameStateFramework;
using GalriVo.Utility.GoKitTween;
using GalriVo.Utility;
using GalriVo.Utility.Tools;
using GalriVo.Text;
using GalriVo.PerkSkillFrameWork;
using GalriVo.PerkSkillFrameWork.Input;
using GalriVo.PerkSkillFrameWork.Output;
using PerkSkillFrameWork = GalriVo.PerkSkillFrameWork;

public partial class LevelScene : Scene, FSingleTouchableInterface, GemComboDestroyEventListen, BasicGemGameInterface
{
    //表演 显示胜利
    public void onDisplayVictory()
    {
        // Any earlier victory overlay is torn down first, so repeated calls never stack containers
        // and wave_vicory always refers to the single live overlay.
        if (wave_vicory != null)
        {
            wave_vicory.RemoveAllChildren();
            wave_vicory.RemoveFromContainer();
            wave_vicory = null;
        }
        wave_vicory = new FContainer();

        // The overlay starts fully transparent so that tween1 can fade it in.
        wave_vicory.alpha = 0.0f;
        // The container is centred at x 320 and at half the device screen height, and its children
        // are placed relative to that point.
        float y = SceneManager.instance.deviceScreenHeight / 2.0f;
        wave_vicory.SetPosition(new Vector2(320.0f, y));

        FSprite shining_star = new FSprite("word_glow");
        shining_star.SetAnchor(new Vector2(0.5f, 0.5f));
        wave_vicory.AddChild(shining_star);
        #region 关闭其他操作全屏的控件
        // The dimming rectangle is added straight to topMostLayer, not to wave_vicory, so tearing
        // down the victory container does not remove it.
        FSprite fullScreentLayer = new FSprite(Futile.whiteElement);
        // With a zero anchor the rectangle's bottom-left corner sits at (-30, 0), so a width of
        // 700 covers x from -30 to 670.
        fullScreentLayer.x = -30;//为特殊情况调整
        fullScreentLayer.SetAnchor(Vector2.zero);
        fullScreentLayer.width = 700;//为特殊情况调整
        fullScreentLayer.height = 1160;
        fullScreentLayer.color = Color.black;
        fullScreentLayer.alpha = 0.75f;
        topMostLayer.AddChild(fullScreentLayer);
        #endregion
        // The label is anchored bottom-centre and set 55 below the container origin, so its text
        // starts at y -55 and rises over the glow sprite centred at the origin.
        FLabel text_vicory = new FLabel("FontNicotine120", "VICTORY");
        text_vicory.SetPosition(new Vector2(0, -55));
        text_vicory.SetAnchor(new Vector2(0.5f, 0.0f));
        text_vicory.alignment = FLabelAlignment.Center;
        wave_vicory.AddChild(text_vicory);
        topMostLayer.AddChild(wave_vicory);

        // Timing: a 0.1 s fade-in, a 3.5 s hold, a 0.1 s fade-out and then a 3 s pause, so the
        // chain ends 6.7 s after play.
        GoTween tween1 = GoKitTween.Factory.CreateTween(wave_vicory, 0.1f, Configs.Alpha2One);
        GoTween tween2 = GoKitTween.Factory.CreateTween(wave_vicory, 0.1f, Configs.Alpha2Zero);

        GoTweenChain chain = GoKitTween.Factory.CreateTweenChain();
        chain.append(tween1).appendDelay(3.5f).append(tween2).appendDelay(3f);

        // x and y give the glow sprite's bottom-left corner in screen space, which only holds
        // because the container is centred at (320, y). For example, a 400×200 sprite at y 568
        // gives x 120 and y 468.
        float x = 320 - shining_star.textureRect.width / 2;
        y = y - shining_star.textureRect.height / 2;
        // Five delayed commands go out with start delays of 0.1, 0.3, 0.5, 0.7 and 0.9. All of
        // them pass the same rectangle as strings, because HandleSingleCommand takes a string
        // array. Only the delay argument changes between the calls.
        GMTool.HandleSingleCommand("DelayCallCommand", new string[] {"victoryShinStar", "0.1", x.ToString(), y.ToString(), shining_star.textureRect.width.ToString(), shining_star.textureRect.height.ToString(), "10"});
        GMTool.HandleSingleCommand("DelayCallCommand", new string[] {"victoryShinStar", "0.3", x.ToString(), y.ToString(), shining_star.textureRect.width.ToString(), shining_star.textureRect.height.ToString(), "10"});
        GMTool.HandleSingleCommand("DelayCallCommand", new string[] {"victoryShinStar", "0.5", x.ToString(), y.ToString(), shining_star.textureRect.width.ToString(), shining_star.textureRect.height.ToString(), "10"});
        GMTool.HandleSingleCommand("DelayCallCommand", new string[] {"victoryShinStar", "0.7", x.ToString(), y.ToString(), shining_star.textureRect.width.ToString(), shining_star.textureRect.height.ToString(), "10"});
        GMTool.HandleSingleCommand("DelayCallCommand", new string[] {"victoryShinStar", "0.9", x.ToString(), y.ToString(), shining_star.textureRect.width.ToString(), shining_star.textureRect.height.ToString(), "10"});


        // The state machine moves on only after the whole chain has run, including the trailing 3
        // s pause.
        chain.setOnCompleteHandler( lsFiniteStatMachine.onComplete );

        chain.play();

        // play music
        GalriVo.SeedSoundManager.PauseMusic(true);
        // Background music is paused here, whereas CallGameOver stops it.
        GalriVo.SeedSoundManager.PlaySound("28", 1.0f);
    }

    //连击护盾
    public void onDisplayComboShield(int combo)
    {
        // Same teardown pattern as RemoveComboShieldAnimation, so only one combo-shield banner
        // exists at a time.
        if (combo_shield_container != null)
        {
            combo_shield_container.RemoveAllChildren();
            combo_shield_container.RemoveFromContainer();
            combo_shield_container = null;
        }
        combo_shield_container = new FContainer();

        combo_shield_container.alpha = 0.0f;
        float y = SceneManager.instance.deviceScreenHeight / 2.0f;
        combo_shield_container.SetPosition(new Vector2(320.0f, y));

        FSprite combo_shield_bg = new FSprite("combo_shield_bg");
        combo_shield_bg.SetAnchor(new Vector2(0.5f, 0.5f));
        // Children are offset from a container that already sits at half the screen height, so the
        // banner's screen y is the full height minus 150. For example, a height of 1136 gives 986.
        combo_shield_bg.y = y - 150;
        combo_shield_bg.width = 400;
        combo_shield_bg.height = 60;
        combo_shield_bg.alpha = 0.9f;
        combo_shield_container.AddChild(combo_shield_bg);
        // The displayed number is one more than the argument: a combo of 2 shows 3.
        string tip = string.Format(Localization.GetString("id_game_play_comboshield"), combo + 1);
        FLabel text_vicory = new FLabel("FontNicotine40", tip);
        text_vicory.y = y - 150;
        text_vicory.SetAnchor(new Vector2(0.5f, 0.5f));
        text_vicory.alignment = FLabelAlignment.Center;
        combo_shield_container.AddChild(text_vicory);
        topMostLayer.AddChild(combo_shield_container);

        GoTween tween1 = GoKitTween.Factory.CreateTween(combo_shield_container, 0.1f, Configs.Alpha2One);

        // A pooled config is borrowed to build a tween that fades alpha to 0 while setting scaleY
        // to 1, and it is returned to the pool right after the tween is created.
        GoTweenConfig go_config = GoKitTween.Factory.PopConfig();
        GoTween tween2 = GoKitTween.Factory.CreateTween(combo_shield_container, 0.1f, go_config.floatProp("alpha", 0.0f).floatProp("scaleY", 1.0f));
        GoKitTween.Factory.PushConfig(go_config);

        GoTweenChain chain = GoKitTween.Factory.CreateTweenChain();
        // The chain has no completion handler. The banner stays on topMostLayer at zero alpha
        // until the next call or RemoveComboShieldAnimation removes it.
        chain.append(tween1).appendDelay(1.5f).append(tween2);

        chain.play();
    }

    //CLEAR UI
    public void onUIRemove()
    {
        // Only drops the reference; nothing is removed from the display here.
        texteffect = null;
    }

    //表演 游戏失败
    public void CallGameOver()
    {
        // The earlier game-over overlay is replaced rather than duplicated.
        if (wave_gameover != null)
        {
            wave_gameover.RemoveAllChildren();
            wave_gameover.RemoveFromContainer();
            wave_gameover = null;
        }
        wave_gameover = new FContainer();

        wave_gameover.alpha = 0.0f;
        // Unlike the victory overlay, this position is fixed at (320, 780) and does not depend on
        // the device screen height.
        wave_gameover.SetPosition(new Vector2(320.0f, 780.0f));

        FSprite word_red = new FSprite("word_red");
        word_red.SetAnchor(new Vector2(0.5f, 0.5f));
        wave_gameover.AddChild(word_red);

        FLabel text_gameover = new FLabel("FontNicotine120", Localization.GetString("id_game_play_game_over"));
        text_gameover.SetPosition(new Vector2(0, -55));
        text_gameover.SetAnchor(new Vector2(0.5f, 0.0f));
        text_gameover.alignment = FLabelAlignment.Center;
        wave_gameover.AddChild(text_gameover);
        topMostLayer.AddChild(wave_gameover);

        // A 2 s fade-in and a 1 s pause, so onComplete fires about 3 s after play. There is no
        // fade-out, so the overlay stays visible afterward.
        GoTweenChain chain = GoKitTween.Factory.CreateTweenChain();
        chain
        .append(GoKitTween.Factory.CreateGoTo(wave_gameover, 2.0f, Configs.Alpha2One)).
        appendDelay(1.0f);

        chain.setOnCompleteHandler( lsFiniteStatMachine.onComplete );

        chain.play();

        // play music
        GalriVo.SeedSoundManager.StopMusic();
        GalriVo.SeedSoundManager.PlaySound("17", 1.0f);
        DebugUtils.Log("Calling gameover!");
    }

    //清除所有动画在做表演时
    public void RemoveAllWaveAnimation()
    {
        // Clears the wave, victory and game-over containers. The combo-shield banner has its own
        // removal method, and the victory dimming layer on topMostLayer is left in place.
        if (wave_container != null)
        {
            wave_container.RemoveAllChildren();
            wave_container.RemoveFromContainer();
            wave_container = null;
        }
        if (wave_vicory != null)
        {
            wave_vicory.RemoveAllChildren();
            wave_vicory.RemoveFromContainer();
            wave_vicory = null;
        }
        if (wave_gameover != null)
        {
            wave_gameover.RemoveAllChildren();
            wave_gameover.RemoveFromContainer();
            wave_gameover = null;
        }
    }

    public void RemoveComboShieldAnimation()
    {
        if (combo_shield_container != null)
        {
            combo_shield_container.RemoveAllChildren();
            combo_shield_container.RemoveFromContainer();
            combo_shield_container = null;
        }
    }


    #region Background
    public void ClearBackGround()
    {
        // The dictionary keys are the sprites themselves. Each one is detached without a fade,
        // then the map is emptied.
        foreach (KeyValuePair<FSprite, LevelBuilder.Level.Wave.Scene.Property> kvp in BattleBgs)
        {
            kvp.Key.RemoveFromContainer();
        }
        BattleBgs.Clear();
    }

    public void AddBackGround(LevelBuilder.Level.Wave.Scene.Property property)
    {
        FSprite tmp = CreateFGBGSprite(property);
        // CreateFGBGSprite returns null for a null property or an empty name, and in that case
        // nothing is added or tracked.
        if (tmp != null)
        {
            BattleBgs.Add(tmp, property);
            battleBgLayer.AddChild(tmp);

            // Every new layer sprite fades in from zero alpha over 0.5 s.
            tmp.alpha = 0.0f;
            GoTweenChain chain = GoKitTween.Factory.CreateTweenChain().append(
            GoKitTween.Factory.CreateTween(tmp, 0.5f, Configs.Alpha2One));
            chain.play();
        }
    }

    public void ClearForeGround()
    {
        // Mirrors ClearBackGround for the foreground map and layer.
        foreach (KeyValuePair<FSprite, LevelBuilder.Level.Wave.Scene.Property> kvp in BattleFgs)
        {
            kvp.Key.RemoveFromContainer();
        }
        BattleFgs.Clear();
    }

    public void AddForeGround(LevelBuilder.Level.Wave.Scene.Property property)
    {
        FSprite tmp = CreateFGBGSprite(property);
        if (tmp != null)
        {
            // Tracked in BattleFgs so that ClearForeGround can detach it later.
            BattleFgs.Add(tmp, property);
            battleFgLayer.AddChild(tmp);

            tmp.alpha = 0.0f;
            GoTweenChain chain = GoKitTween.Factory.CreateTweenChain().append(
            GoKitTween.Factory.CreateTween(tmp, 0.5f, Configs.Alpha2One));
            chain.play();
        }
    }

    /// <summary>
    /// Builds a sprite from a property's name, position, size and anchor, which are copied over as
    /// they are.
    /// </summary>
    protected FSprite CreateFGBGSprite(LevelBuilder.Level.Wave.Scene.Property property)
    {
        if (property != null && !string.IsNullOrEmpty(property.Name))
        {
            // The image is loaded into the atlas manager first, because the FSprite constructor
            // looks its element up by that name.
            Futile.atlasManager.LoadImage(property.Name);
            return new FSprite(property.Name) {
                x = property.Position.x,
                y = property.Position.y,
                width = property.Size.x,
                height = property.Size.y,
                anchorX = property.Anchor.x,
                anchorY = property.Anchor.y,
            };
        }

        return null;
    }
    #endregion

    #region DeBuff
    /// <summary>
    /// Exposes the live dictionary itself, so callers such as processEvent can update an icon's
    /// label text through it.
    /// </summary>
    public Dictionary<int, DeBuffData> DeBuffIcon { get { return _DeBuffIcon; } }

    /// <summary>
    /// Adds an icon plus a turn-count label and returns the key to use later with
    /// RemoveDeBuffByIndex.
    /// </summary>
    public int SetDeBuff(string ImageName, int turn)
    {
        DeBuffData iData = new DeBuffData();
        // Pre-incrementing DeBuffIndex gives each call a fresh key. The row is taken from Count
        // after the add, so the first icon sits at _DeBuffPosY, the second 30 higher, and so on.
        _DeBuffIcon.Add(++DeBuffIndex, iData);

        iData.sprite = new FSprite(ImageName);
        iData.sprite.x = _DeBuffPosX;
        iData.sprite.y = _DeBuffPosY + (_DeBuffIcon.Count - 1) * 30;
        DeBuffUILayer.AddChild(iData.sprite);

        iData.label = new FLabel("FontNicotine40", turn.ToString());
        iData.label.x = _DeBuffPosX + 40;
        iData.label.y = _DeBuffPosY + (_DeBuffIcon.Count - 1) * 30;
        // A negative turn count hides the counter, leaving only the icon.
        iData.label.isVisible = turn >= 0;
        DeBuffUILayer.AddChild(iData.label);

        return DeBuffIndex;
    }

    public void RemoveDeBuffByIndex(int index)
    {
        // An unknown or already removed key is ignored.
        if (!_DeBuffIcon.ContainsKey(index))
        {
            return;
        }

        _DeBuffIcon[index].sprite.RemoveFromContainer();
        _DeBuffIcon[index].label.RemoveFromContainer();
        _DeBuffIcon.Remove(index);

        //重排队列
        int i = 0;
        // The remaining entries are restacked 30 apart in the dictionary's enumeration order. i is
        // incremented only on the label line, so each sprite and its label share a row. For
        // example, removing the middle of three icons moves the third one from +60 to +30.
        foreach (KeyValuePair<int, DeBuffData> kvp in _DeBuffIcon)
        {
            kvp.Value.sprite.y = _DeBuffPosY + i * 30;
            kvp.Value.label.y = _DeBuffPosY + i++ * 30;
        }
    }
    #endregion

    #region 宝石系统控制

    public void CheckAndTransformTouchState()
    {
        // Acts only while _TouchState equals 1.
        if (_TouchState != 1)
        {
            return;
        }

        // If no first swap has happened, _TouchTime is reset before the touch is ended.
        if (_isFirstSwapGem == false)
        {
            _TouchTime = 0;
        }

        HandleTouchGemEnded();
    }

    /// <summary>
    /// Creates a character component, wraps it with a placeholder sprite, and registers the object
    /// with the character manager before adding it to the given container.
    /// </summary>
    private CharacterObject AddNewCharacter(Vector2 p, FContainer addTo)
    {
        Character character = DWCharacterManager.Instance.CreateComponent();
        FSprite sprite = new FSprite("GameDefault");

        CharacterObject obj = CharacterObject.CreateCharacterObject(character.EID, sprite);
        obj.x = p.x;
        obj.y = p.y;
        DWCharacterManager.Instance.characterObjects.Add(obj);

        addTo.AddChild(obj);
        
        return obj;
    }
    

    /// <summary>
    /// Columns are 100 apart starting at x 70, and rows are 100 apart starting at y 50. For
    /// example, column 2, row 3 maps to (270, 350).
    /// </summary>
    public Vector2 PositionGem(int col, int row)
    {
        Vector2 point;
        point.x = 70.0f + col * 100.0f;
        point.y = row * 100.0f + 50.0f;
        return point;
    }

    /// <summary>
    /// Creates a gem entity and a pooled sprite for the given key, places the sprite at p, and
    /// registers both with DWGemManager and gemLayer.
    /// </summary>
    private GemSprite AddNewGemAtPosition(Vector2 p, string gemkey, bool isFalling)
    {
        Gem gem = DWGemManager.Instance.CreateGem();

        FAtlas m_myAtlas = Futile.atlasManager.GetAtlasWithName("GemAtlasTexture");
        FAtlasElement texturePacked = null;

        // The key is parsed as an integer and mapped to a colour id, which is used as a string key
        // into GemLoader.DATA. int.Parse throws if the key is not numeric.
        int gemcolor = GemLoader.ConvertKeyToCokor(int.Parse(gemkey));
        if (!GemLoader.DATA.ContainsKey(gemcolor.ToString()))
        {
            DebugUtils.LogWarning("*** AddNewGemAtPosition GemLoader.DATA == null color : " + gemcolor.ToString() + " ***");

            // If that colour has no table entry, the first of the ids 1 to 6 that does have one is
            // used instead.
            uint[] _gemCounts = new uint[] { (uint)1, (uint)2, (uint)3, (uint)4, (uint)5, (uint)6 };
            for (int i = 0; i < _gemCounts.Length; i++)
            {
                if (GemLoader.DATA.ContainsKey(_gemCounts[i].ToString()))
                {
                    DebugUtils.LogWarning("*** AddNewGemAtPosition GemLoader.DATA set new color : " + gemcolor.ToString() + " ***");
                    gemcolor = (int)_gemCounts[i];
                    break;
                }
            }
        }
        // Looks for the atlas element named after the colour's texture plus "_packed".
        foreach (FAtlasElement element in m_myAtlas.elements)
        {
            string textureName12 = string.Empty;
            if (GemLoader.DATA.ContainsKey(gemcolor.ToString()))
            {
                textureName12 = GemLoader.DATA[gemcolor.ToString()].textureName;
            }
            if (element.name == textureName12 + "_packed")
            {
                texturePacked = element;
                break;
            }
        }
        // Only a warning is logged here; the method carries on whether or not an element was
        // found.
        if (texturePacked == null)
        {
            DebugUtils.LogWarning("*** AddNewGemAtPosition element == null color : " + gemcolor.ToString() + " ***");
        }

        FSprite gemImage = FSpriteGemPool.Claim(texturePacked);
        
        GemSprite gemSprite = GemSprite.CreateGemObject(gem.EID, gemImage, isFalling, false);
        gemImage.alpha = 1.0f;

        gemSprite.x = p.x;
        gemSprite.y = p.y;

        // The gem's type list becomes a new list built from the colour entry's Values.
        DWGemManager.Instance.gemtypes[gem.EID].types = GemLoader.DATA[gemcolor.ToString()].Values.ToList();
        DWGemManager.Instance.gemSprites.Add(gemSprite);

        gemLayer.AddChild(gemSprite);
        return gemSprite;
    }
    #endregion

    #region GM Command Support
    public void AddNewObstacle()
    {
        // Obstacles are placed at most once per wave. The flag is set before the scan, so later
        // calls for the same wave return at once.
        LevelBuilder.Level.Wave curWave = levelBuilder.Levels[(int)_currLevelIndex].Waves[_currWaveIndex];
        if (curWave == null) { return; }
        if (curWave.isCreateObstacle == true) { return; }
        curWave.isCreateObstacle = true;

        bool PlayCrackSound = false;
        // Every cell is visited column by column. A single crack sound plays if any gem changed,
        // whether it became an obstacle or was restored from one.
        for (uint col = 0; col < DWGemManager.Instance.gemBoard.NumCols; ++col)
        {
            for (uint row = 0; row < DWGemManager.Instance.gemBoard.NumRows; ++row)
            {
                uint gemEid = DWGemManager.Instance.gemBoard.GetGemAtColRow(col, row);
                if (SetGemToObstacle(DWGemManager.Instance.FindGemWithEID(gemEid), (int)col, (int)row) == true)
                {
                    PlayCrackSound = true;
                }
            }
        }

        if (PlayCrackSound == true)
        {
            SeedSoundManager.PlaySound("79", 1.0f);
        }
    }

    /// <summary>
    /// Turns a gem into an obstacle when its MatchGrid cell is positive. If the cell is zero or
    /// negative and the gem is currently CrackInTime, it is restored to a random normal gem.
    /// Returns true only when one of these changes happens.
    /// </summary>
    public bool SetGemToObstacle(GemSprite gemSprite, int col, int row, bool isGMCommand = false)
    {
        if (gemSprite == null)
        {
            return false;
        }

        int gridValue = 0;
        LevelBuilder.Level.Wave curWave = levelBuilder.Levels[(int)_currLevelIndex].Waves[_currWaveIndex];
        if (curWave == null) { return false; }
        if (curWave.MatchGrid == null) return false;

        // A GM call skips the bounds check and always uses grid value 4. Otherwise a cell outside
        // MatchGrid leaves the gem as it is.
        if (isGMCommand || (col < curWave.MatchGrid.Count && row < curWave.MatchGrid[col].Count))
        {
            if (isGMCommand)
            {
                gridValue = 4;
            }
            else
            {
                gridValue = curWave.MatchGrid[col][row];
            }
            if (gridValue > 0)
            {
                // The grid value is the key into the obstacle table for the texture. If no atlas
                // element matches, the gem is left unchanged.
                FAtlasElement element = Futile.atlasManager.GetElementWithName(GemLoader.OBSTACLE_DATA[gridValue.ToString()].textureName);
                if (element == null)
                {
                    return false;
                }
                gemSprite.Sprite.element = element;
                if (gemSprite.alpha != 1.0f)
                {
                    gemSprite.alpha = 1.0f;
                }

                // Any bomb icon is released and dropped, so it does not stay drawn on the
                // obstacle.
                GemBombIcon gemBoombIcon = null;
                if (GemSprite.GemBombIcons.TryGetValue(gemSprite.eID, out gemBoombIcon))
                {
                    gemBoombIcon.Release();
                    GemSprite.GemBombIcons.Remove(gemSprite.eID);
                }

                GemState gemState = null;
                if (DWGemManager.Instance.gemStates.TryGetValue(gemSprite.eID, out gemState))
                {
                    // Round is set to 1000 alongside the CrackInTime state.
                    gemState.stateType = GemState.StateType.CrackInTime;
                    gemState.Round = 1000;
                }

                GemType gemType = null;
                if (DWGemManager.Instance.gemtypes.TryGetValue(gemSprite.eID, out gemType))
                {
                    // The gem's type list is replaced with the single value 999.
                    List<uint> crackGemType = new List<uint>();
                    crackGemType.Add(999);
                    gemType.types = crackGemType;
                }

                // Blind, double, sub and time-bomb states are all removed. A blind gem also has
                // its tint reset to white.
                if (BlindState.entities.ContainsKey(gemSprite.eID))
                {
                    gemSprite.Sprite.color = Color.white;
                    BlindState.Destroy(gemSprite.eID);
                }
                if (DoubleState.entities.ContainsKey(gemSprite.eID))
                {
                    DoubleState.Destroy(gemSprite.eID);
                }
                if (SubState.entities.ContainsKey(gemSprite.eID))
                {
                    SubState.Destroy(gemSprite.eID);
                }
                if (GemTimeBomb.entities.ContainsKey(gemSprite.eID))
                {
                    GemTimeBomb.Destroy(gemSprite.eID);
                }
                EffectManager.Instance.PlayEffect("StartCrack", gemSprite.GetPosition());
                return true;
            }
            else
            {
                uint[] _gemCounts = new uint[] { (uint)1, (uint)2, (uint)3, (uint)4, (uint)5, (uint)6 };
                // Random.Range with integer bounds excludes the maximum, so the index runs from 0
                // to 5.
                int index = UnityEngine.Random.Range(0, _gemCounts.Count());
                string gKey = _gemCounts[index].ToString();
                if (!GemLoader.DATA.ContainsKey(gKey))
                {
                    return false;
                }
                List<uint> gemType = GemLoader.DATA[gKey].Values.ToList();
                FAtlasElement element = Futile.atlasManager.GetElementWithName(GemLoader.DATA[gKey].textureName);

                if (element == null)
                {
                    return false;
                }

                GemState gemState = null;
                // Only gems currently in the CrackInTime state are restored. An ordinary gem on a
                // zero cell is left alone and the method returns false.
                if (DWGemManager.Instance.gemStates.TryGetValue(gemSprite.eID, out gemState) && gemState.stateType == GemState.StateType.CrackInTime)
                {
                    gemState.stateType = GemState.StateType.Normal;
                    gemState.Round = 0;
                    DWGemManager.Instance.gemtypes[gemSprite.eID].types = gemType;
                    gemSprite.Sprite.element = element;

                    EffectManager.Instance.PlayEffect("EndCrack", gemSprite.GetPosition());
                    return true;
                }
            }
        }
        return false;
    }

    /// <summary>
    /// Clamps the position in place to x from 70 to 570 and y from 10 to 450. For example, (20,
    /// 500) becomes (70, 450).
    /// </summary>
    public void ClipPosition(ref Vector2 position)
    {
        if (position.x < 70)
        {
            position.x = 70;
        }
        uint width = 570;  //更新1场景改
        if (position.x > width)
        {
            position.x = width;
        }
        if (position.y < 10)
        {
            position.y = 10;
        }
        uint highet = 450;
        if (position.y > highet)
        {
            position.y = highet;
        }
    }
    #endregion

    #region ComboSys

    /// <summary>
    /// Receives combo-destroy events in three phases. BEGIN resets the per-combo accumulators,
    /// INPROCESS adds each match's heal and bonuses to them, and END closes the turn.
    /// </summary>
    public void processEvent(EventData eventData)
    {
        switch (eventData.destoryComboState)
        {
            case DESTORY_COMBO_STATE_TYPE.BEGIN:
                // AccumulationCombo gets one slot per match colour and is indexed by the colour
                // number during INPROCESS.
                nowHeal = 0;//战斗刚开
                JumpLable.text = "0";//战斗刚开
                showDamagePercentageDirty.Clear();
                AccumulationCombo = new int[battleSys.matchcolorcount.Length];
                break;
            case DESTORY_COMBO_STATE_TYPE.INPROCESS:
                if (eventData.comboMatch != null)
                {
                    //治疗特效
                    if (eventData.comboMatch[0].matchColor == 6)
                    {
                        // The heal multiplier starts at 1. Each matched gem adds its double
                        // percentage and subtracts its sub percentage, and the result is floored
                        // at 0. For example, one double of 0.5 and one sub of 0.2 give 1.3.
                        float Gemks = 1f;
                        foreach (KeyValuePair<uint, uint> kvp in eventData.comboMatch[0].matches)
                        {
                            if (DoubleState.IsDouble(kvp.Value))
                            {
                                Gemks += DoubleState.entities[kvp.Value].percentage;
                            }
                            if (SubState.IsSub(kvp.Value))
                            {
                                Gemks -= SubState.entities[kvp.Value].percentage;
                            }
                        }
                        DebugUtils.Log("Heal heal :" + Gemks);
                        if (Gemks < 0)
                        {
                            Gemks = 0;
                        }
                        // Heal accumulates across every colour-6 match since BEGIN, and each
                        // addition is truncated to an integer.
                        nowHeal += (int)BattleFormula.CalculateMatchGemDamage(baseHeal * Gemks, eventData.GemTotal, 6);
                        DebugUtils.Log("nowHeal **** :" + nowHeal);
                        GoTweenChain textChain = GoKitTween.Factory.CreateTweenChain();
                        textChain.appendDelay(0.3f).append(GoKitTween.Factory.CreateTween(JumpLable, 0.1f, Configs.Alpha2One));
                        // The lambda reads nowHeal when it runs, 0.3 s later, so heal added by
                        // matches in the meantime is included.
                        textChain.setOnCompleteHandler((AbstractGoTween Action) =>
                        {
                            float delayTime = 0.2f;
                            GMTool.HandleSingleCommand("RunJumpText", new string[] { delayTime.ToString(), nowHeal.ToString() });
                        });
                        textChain.play();
                    }
                    // combo
                    PerkSkillFrameWork.Input.COMBO_STRONG_IPT _CIPT = new COMBO_STRONG_IPT((int)SkillEffectType.COMBO_STRONG);
                    _CIPT.damage = 0;
                    _CIPT.totalcombo = (int)eventData.totalCombo;
                    // The skill system reports the bonus as a fraction: 0.25 is shown as "Combo
                    // +25%".
                    PerkSkillFrameWork.Output.COMBO_STRONG_OPT _COPT = (PerkSkillFrameWork.Output.COMBO_STRONG_OPT)Singleton<PerkSkillFrameWork.PerkSkillSys>.Instance.TriggetCommand(_CIPT);
                    if (_COPT.totalpercentage > 0 && _COPT.isShowFlabel)
                    {
                        // The label fades in at (480, 154), rises to y 184, fades out, and is
                        // removed when its chain completes.
                        FLabel combo = new FLabel("FontDroid32", "Combo +" + _COPT.totalpercentage * 100f + "%");
                        combo.alpha = 0f;
                        combo.x = 480f;
                        combo.y = 154f;
                        combo.scale = 1.5f;
                        combo.color = new Color(0f, 1f, 0f);
                        topMostLayer.AddChild(combo);
                        GoTween comboTween2 = GoKitTween.Factory.CreateTween(combo, 0.3f, Configs.Alpha2One);
                        GoTweenConfig _empGoTweenConfig = GoKitTween.Factory.PopConfig().floatProp("y", 184f + 0f);
                        GoTween comboTween3 = GoKitTween.Factory.CreateTween(combo, 0.7f, _empGoTweenConfig);

                        GoTween comboTween4 = GoKitTween.Factory.CreateTween(combo, 0.6f, Configs.Alpha2Zero);
                        GoKitTween.Factory.PushConfig(_empGoTweenConfig);

                        GoTweenChain comboTween = GoKitTween.Factory.CreateTweenChain().append(comboTween2)
                                .append(comboTween3).append(comboTween4);

                        comboTween.setOnCompleteHandler((AbstractGoTween GoTweenChain) =>
                        {
                            topMostLayer.RemoveChild(combo);
                        });
                        comboTween.play();
                    }
                    PerkSkillFrameWork.Input.MATCH_GEM_STRONG_IPT _MGIPT = new MATCH_GEM_STRONG_IPT((int)SkillEffectType.MATCH_GEM_STRONG);
                    // Gem counts build up per colour over the whole combo. For example, matches of
                    // 3 and then 4 gems of the same colour pass a count of 7 on the second query.
                    AccumulationCombo[(int)eventData.comboMatch[0].matchColor] += (int)eventData.GemTotal;
                    _MGIPT.color = (int)eventData.comboMatch[0].matchColor;
                    _MGIPT.matchgemcount = AccumulationCombo[(int)eventData.comboMatch[0].matchColor];
                    PerkSkillFrameWork.Output.MATCH_GEM_STRONG_OPT _MGOPT = (PerkSkillFrameWork.Output.MATCH_GEM_STRONG_OPT)Singleton<PerkSkillFrameWork.PerkSkillSys>.Instance.TriggetCommand(_MGIPT);
                    // Each AccomplishNumber shows its label at most once per combo, because the
                    // dictionary is cleared only at BEGIN.
                    if (_MGOPT.totalpercentage > 0 && !showDamagePercentageDirty.ContainsKey(_MGOPT.AccomplishNumber))
                    {
                        showDamagePercentageDirty.Add(_MGOPT.AccomplishNumber, true);//表示该魔物已经执行过输出
                        FLabel damagePercentage = new FLabel("FontDroid32", "+" + _MGOPT.totalpercentage * 100f + "%");
                        topMostLayer.AddChild(damagePercentage);
                        // The label is placed at the integer average position of every matched gem
                        // still found across all matches. For example, gems at (70, 50), (170, 50)
                        // and (270, 50) put it at (170, 50).
                        int x = 0, y = 0, gemnum = 0;
                        for (int i = 0; i < eventData.comboMatch.Count; i++)
                        {
                            foreach (KeyValuePair<uint, uint> kvp in eventData.comboMatch[i].matches)
                            {
                                GemSprite _gmsprite = DWGemManager.Instance.FindGemWithEID(kvp.Value);
                                if (_gmsprite != null)
                                {
                                    x += (int)_gmsprite.x;
                                    y += (int)_gmsprite.y;
                                    ++gemnum;
                                }
                            }
                        }
                        damagePercentage.x = x / gemnum;
                        damagePercentage.y = y / gemnum;
                        damagePercentage.alpha = 0f;
                        GoTween damagePercentageTween2 = GoKitTween.Factory.CreateTween(damagePercentage, 0.3f, Configs.Alpha2One);
                        GoTween damagePercentageTween4 = GoKitTween.Factory.CreateTween(damagePercentage, 0.6f, Configs.Alpha2Zero);

                        GoTweenChain damagePercentageTween = GoKitTween.Factory.CreateTweenChain().append(damagePercentageTween2)
                                .append(damagePercentageTween4);

                        damagePercentageTween.setOnCompleteHandler((AbstractGoTween GoTweenChain) =>
                        {
                            topMostLayer.RemoveChild(damagePercentage);
                        });
                        damagePercentageTween.play();
                    }
                }
                break;
            case DESTORY_COMBO_STATE_TYPE.END:
                {
                    // Adds this turn's combo to the level total. A turn with no combo plays its
                    // own sound.
                    inLevelTotalCombo += (int)eventData.totalCombo;
                    if (eventData.totalCombo == 0)
                    {
                        SeedSoundManager.PlaySound("52", 1.0f);
                    }
                    //回合数计算
                    _NowTurnCount += 1;

                    // _TouchTimeTurn counts down to zero, and once it reaches zero _TouchWaitTime
                    // is set back to 5.
                    if (_TouchTimeTurn > 0)
                    {
                        _TouchTimeTurn -= 1;
                    }
                    if (_TouchWaitTime != 5 && _TouchTimeTurn == 0)
                    {
                        _TouchWaitTime = 5;
                    }


                    string comboContent = string.Empty;
                    bool comboShowLabel = false;
                    //技术 Technical 效果
                    PerkSkillFrameWork.Input.SHAPE_DAMAGE_IPT _MGIPT = new SHAPE_DAMAGE_IPT((int)SkillEffectType.SHAPE_DAMAGE);
                    _MGIPT.shapename = new Dictionary<string, int>(eventData.shapename);//顺便创建对象拷贝
                    PerkSkillFrameWork.Output.SHAPE_DAMAGE_OPT _MGOPT = (PerkSkillFrameWork.Output.SHAPE_DAMAGE_OPT)Singleton<PerkSkillFrameWork.PerkSkillSys>.Instance.TriggetCommand(_MGIPT);
                    if (_MGOPT.isShowLabel)
                    {
                        // The percentage is truncated to an integer: 0.157 shows as 15%.
                        comboContent = "Technical +" + (int)(_MGOPT.totalpercentage * 100f) + "%";
                        comboShowLabel = true;
                    }
                    //治疗 值 DeBuff 
                    PerkSkillFrameWork.Input.SHAPE_CURE_RATE_IPT _HCIPT = new SHAPE_CURE_RATE_IPT((int)SkillEffectType.SHAPE_CURE_RATE);
                    _HCIPT.shapename = new Dictionary<string, int>(eventData.shapename);//顺便创建对象拷贝
                    _HCIPT.PlayerMaxHp = playMaxHp;
                    PerkSkillFrameWork.Output.SHAPE_CURE_RATE_OPT _HCOPT = (PerkSkillFrameWork.Output.SHAPE_CURE_RATE_OPT)Singleton<PerkSkillFrameWork.PerkSkillSys>.Instance.TriggetCommand(_HCIPT);
                    if (_HCOPT.addhp > 0)
                    {
                        // The cure line is appended after a newline, so when no Technical line
                        // exists the label text begins with a blank line.
                        comboContent += "\n";
                        comboContent += "HP Cure +" + (int)(_HCOPT.totalpercentage * 100f) + "%";
                        comboShowLabel = true;
                    }
                    // Uses the same rise-and-fade pattern as the combo label, but starts at x 475.
                    if (comboShowLabel)
                    {
                        FLabel shape = new FLabel("FontDroid32", comboContent);
                        shape.alpha = 0f;
                        shape.x = 475f;
                        shape.y = 154f;
                        shape.scale = 1.5f;
                        shape.color = new Color(224f / 255f, 191f / 255f, 7f / 255f);
                        topMostLayer.AddChild(shape);
                        GoTween TexTween2 = GoKitTween.Factory.CreateTween(shape, 0.3f, Configs.Alpha2One);
                        GoTweenConfig _empGoTweenConfig = GoKitTween.Factory.PopConfig().floatProp("y", 184f + 0f);
                        GoTween TexTween3 = GoKitTween.Factory.CreateTween(shape, 0.7f, _empGoTweenConfig);

                        GoTween TexTween4 = GoKitTween.Factory.CreateTween(shape, 0.6f, Configs.Alpha2Zero);
                        GoKitTween.Factory.PushConfig(_empGoTweenConfig);

                        GoTweenChain TexTween = GoKitTween.Factory.CreateTweenChain().append(TexTween2)
                                .append(TexTween3).append(TexTween4);

                        TexTween.setOnCompleteHandler((AbstractGoTween GoTweenChain) =>
                        {
                            topMostLayer.RemoveChild(shape);
                        });
                        TexTween.play();
                    }
                    // Counts down AddMaxHpTurn and writes the remaining turns onto the debuff icon
                    // at AddMaxHPIconIndex, which must still be present in DeBuffIcon while the
                    // count is above zero.
                    if (AddMaxHpTurn > 0)
                    {
                        AddMaxHpTurn--;
                        DeBuffIcon[AddMaxHPIconIndex].label.text = AddMaxHpTurn.ToString();
                    }
                }
                break;
        }
    }

    #endregion
}
