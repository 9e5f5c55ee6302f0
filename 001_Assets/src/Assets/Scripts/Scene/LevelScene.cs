/*
 * Runs the gem board and the wave flow of a level scene, working through the board, gem data and
 * sprite lists held by DWGemManager.Instance. Marking by RemoveMatches and removal by
 * DestroyMarkedGems are separate steps linked only by the MarkedForDelete flag. The cells they
 * empty are refilled by FillEmptySpaces, and MoveGems then slides the sprites to their cells. Wave
 * flow shares _currWaveIndex: onWaveStart builds the wave and fades its monsters in, CallWaveEnd
 * advances the index and retires the scenery, and onWaveEnd and CheckIsEnd compare it with
 * _LevelCount. Background and foreground sprites live in BattleBgs and BattleFgs, which onUIUpdate
 * shifts on each call from device gravity.
 */
using UnityEngine;
using System.Collections.Generic;
using System;
using System.Linq;
using GalriVo;
using GalriVo.Utility;
using GalriVo.Utility.Tools;
using GalriVo.GemFramework;
using GalriVo.ComboSys;
using GalriVo.GameStateFramework;
using GalriVo.GeneralComponents;
using GalriVo.Utility.Math;
using GalriVo.MonsterFramework;
using GalriVo.MonsterFramework.AttackFramework;
using GalriVo.FeverFramework;
using GalriVo.UIFramework;
using GalriVo.Effects;
using GalriVo.Text;

using GalriVo.BattleFramework;
using GalriVo.SkillFrameWork;
using GalriVo.SkillFrameWork.Skills;
using GalriVo.MissionFramework;

using GalriVo.Interface;

using FutileParticle;
public partial class LevelScene : Scene, FSingleTouchableInterface, GemComboDestroyEventListen, BasicGemGameInterface
{
    #region GemBoard

    /// <summary>
    /// Sends every gem sprite toward the screen position of the cell the board holds for it, and
    /// plays the move sound once if at least one sprite had to move. isTouchMove also clears blind
    /// states that have expired on the gems it moves.
    /// </summary>
    public void MoveGems(bool isTouchMove = false)
    {
        bool gemMoving = false;
        for (int i = 0; i < DWGemManager.Instance.gemSprites.Count; i++)
        {
            GemSprite gemSprite = DWGemManager.Instance.gemSprites[i];

            if (gemSprite == null)
            {
                continue;
            }

            // The board, not the sprite, is the source of truth: the sprite's eID is looked up on
            // the board to find where it should be.
            uint gemIndex = DWGemManager.Instance.gemBoard.GetGemIndexWithEID(gemSprite.eID);
            uint col, row;
            bool valid = DWGemManager.Instance.gemBoard.ConvertToColRow(gemIndex, out col, out row);
            // An unconvertible index is only logged, and the sprite is still sent to whatever col
            // and row came back.
            if (!valid)
            {
                DebugUtils.LogWarning("[MoveGems.Assert Failed] Something happened, eID: " + gemSprite.eID + " index: " + gemIndex);
            }
            Vector2 newPos = this.PositionGem((int)col, (int)row);
            // Sprites within 3 units of their target count as settled and are skipped, so they get
            // no move, no blind cleanup and do not trigger the sound.
            if (PointMathUtils.ccpFuzzyEqual(newPos, gemSprite.Position, 3f))
            {
                continue;
            }

            // While a gem is held, the swap arc is chosen from the axis of motion: an exact x
            // match means a vertical move, so the held gem arcs right and the others arc left. An
            // exact y match means a horizontal move, with the held gem arcing up and the others
            // down. A move that changes both x and y keeps its previous moveDef.
            if (_pickedGemEID != 0)
            {
                if (newPos.x - gemSprite.Position.x == 0 && gemSprite.eID != _pickedGemEID)
                {
                    gemSprite.moveDef = GemSprite.MoveDef.ParabolaLEFT;
                }
                if (newPos.x - gemSprite.Position.x == 0 && gemSprite.eID == _pickedGemEID)
                {
                    gemSprite.moveDef = GemSprite.MoveDef.ParabolaRIGHT;
                }
                if (newPos.y - gemSprite.Position.y == 0 && gemSprite.eID != _pickedGemEID)
                {
                    gemSprite.moveDef = GemSprite.MoveDef.ParabolaDOWN;
                }
                if (newPos.y - gemSprite.Position.y == 0 && gemSprite.eID == _pickedGemEID)
                {
                    gemSprite.moveDef = GemSprite.MoveDef.ParabolaUP;
                }
            }

            if (isTouchMove && BlindState.isExpired(gemSprite.eID))
            {
                gemSprite.Sprite.color = Color.white;
                BlindState.Destroy(gemSprite.eID);
            }

            gemSprite.runToTargetPos( newPos, false );
            gemMoving = true;
        }

        if (gemMoving)
        {
            SeedSoundManager.PlaySound("14", 1f);
        }
    }

    /// <summary>
    /// Returns true while the board still needs work. When the board's own FillEmptyCells reports a
    /// change, columns are refilled with new gems. The result is true if that spawned gems or if
    /// any cell is still empty; otherwise it is simply whether an empty cell remains.
    /// </summary>
    public bool FillCrackInTimeEmptyCells()
    {
        if (DWGemManager.Instance.gemBoard.FillEmptyCells())
        {
            return FillEmptySpaces() || DWGemManager.Instance.gemBoard.ContainsEmptyCell();
        }

        return DWGemManager.Instance.gemBoard.ContainsEmptyCell();
    }

    public bool ContainsEmptyCells()
    {
        return DWGemManager.Instance.gemBoard.ContainsEmptyCell();
    }

    /// <summary>
    /// Tops up every column with newly spawned gems placed above the board, so MoveGems can drop
    /// them into place. baserow is how many rows above the top the first new gem appears. Returns
    /// true if any column needed gems.
    /// </summary>
    public bool FillEmptySpaces(int baserow = 3)
    {
        bool gemsMoving = false;

        // Work from left to right
        for (uint fillCol = 0; fillCol < DWGemManager.Instance.gemBoard.NumCols; ++fillCol)
        {
            // First we need to compact the column so any gaps (empty cells) are moved to the bottom
            DWGemManager.Instance.gemBoard.CompactColumn(fillCol);

            // Now look for an empty spot in the col
            uint firstEmptyRow = DWGemManager.Instance.gemBoard.GetFirstEmptyRow(fillCol);

            if (firstEmptyRow == GemBoard.COLUMN_FULL)
            {
                continue;
            }

            // Intialize temp storage for new indexes
            uint[] gemIndexStorage = new uint[DWGemManager.Instance.gemBoard.NumRows];
            for (uint storageRow = 0; storageRow < DWGemManager.Instance.gemBoard.NumRows; ++storageRow)
            {
                gemIndexStorage[storageRow] = GemBoard.EMPTY_CELL;
            }

            uint storageIndex = 0;
            for (uint row = firstEmptyRow; row < DWGemManager.Instance.gemBoard.NumRows; ++row)
            {
                // The random key is picked for the board index the gem will occupy, row * NumCols
                // + fillCol; in a 6-column board, row 4 of column 2 gives index 26.
                string randomgemkey = ChooseRandomGemKey((int)(row * DWGemManager.Instance.gemBoard.NumCols + fillCol));
                // Each new gem stacks one row higher than the last, starting NumRows + baserow
                // rows up. With 6 rows and baserow 3, the two new gems of the example start at
                // visual rows 9 and 10.
                GemSprite newgem = this.AddNewGemAtPosition(this.PositionGem((int)fillCol, (int)DWGemManager.Instance.gemBoard.NumRows + (int)storageIndex + baserow), randomgemkey, true);
                gemIndexStorage[storageIndex] = newgem.eID;

                ++storageIndex;
            }

            DWGemManager.Instance.gemBoard.FillColumn(fillCol, ref gemIndexStorage, DWGemManager.Instance.gemBoard.NumRows);
            gemsMoving = true;
        }

        // Once any column has been refilled, the extra-drop skill's drop-type flag is switched
        // off.
        Skill_ExtraDropGem skill = Singleton<SkillSys>.Instance.GetSkill<Skill_ExtraDropGem>();
        if (skill != null && gemsMoving)
        {
            skill.isDropGemType = false;
        }
        // Cleared on every call, whether or not any gem was spawned.
        isLoadtestData = false;
        return gemsMoving;
    }

    /// <summary>
    /// Scans every occupied, unmarked cell against every pattern in gemMatchBuilder.matches and
    /// feeds each full pattern hit into a combo. A pattern is a list of pairs, each giving a column
    /// and row offset from the scanned cell and a required colour.
    /// </summary>
    public void LookForMatchesData()
    {
        Dictionary<uint, uint> matches = new Dictionary<uint, uint>();

        for (uint i = 0; i < (DWGemManager.Instance.gemBoard.NumCols) * (DWGemManager.Instance.gemBoard.NumRows); ++i)
        {
            uint gemEID = DWGemManager.Instance.gemBoard.GetGemAtIndex(i);

            if (gemEID == GemBoard.EMPTY_CELL
                || DWGemManager.Instance.gems[gemEID].gemFlags == Gem.Flags.MarkedForDelete)
            {
                continue;
            }

            uint col, row;
            DWGemManager.Instance.gemBoard.ConvertToColRow(i, out col, out row);

            int comboID = GemComboManager.Instance.getComboIDAtIndex(i);
            uint comboColor = 0;
            bool IsCreateCombo = false;
            // Each pattern must pass on all of its pairs. The first pair that is off the board,
            // has no type entry, lacks the colour among its types or is not destroyable rejects
            // the whole pattern.
            foreach (GemMatchBuilder.MatchDef match in gemMatchBuilder.matches)
            {
                IsCreateCombo = true;
                foreach (GemMatchBuilder.MatchDef.Pair pair in match.pairs)
                {
                    // Offsets are added to the scanned cell, so a pattern with offsets (0,0),
                    // (1,0) and (2,0) scanned at col 2, row 1 checks cols 2, 3 and 4 of row 1.
                    uint nextCol = col + (uint)pair.Col;
                    uint nextRow = row + (uint)pair.Row;
                    uint color = (uint)pair.color;

                    uint nextEID = DWGemManager.Instance.gemBoard.GetGemAtColRow(nextCol, nextRow);
                    if (nextEID == GemBoard.OUT_OF_RANGE)
                    {
                        IsCreateCombo = false;
                        break;
                    }

                    if (!DWGemManager.Instance.gemtypes.ContainsKey(nextEID))
                    {
                        IsCreateCombo = false;
                        break;
                    }

                    List<uint> colors = DWGemManager.Instance.gemtypes[nextEID].types;

                    bool bfind = false;
                    // A gem can carry several colours, and it satisfies the pair if any of them
                    // equals the required one.
                    foreach (int c in colors)
                    {
                        if (c == color)
                        {
                            bfind = true;
                            break;
                        }
                    }
                    if (!bfind)
                    {
                        IsCreateCombo = false;
                        break;
                    }

                    if (!GemState.IsGemDestroyable(nextEID))
                    {
                        IsCreateCombo = false;
                        break;
                    }


                    uint nextIndex;
                    DWGemManager.Instance.gemBoard.ConvertToIndex(nextCol, nextRow, out nextIndex);

                    // Cells are keyed by board index, so one cell reached by two pairs of the same
                    // pattern is stored only once.
                    matches[nextIndex] = nextEID;
                    // The combo takes the colour of the last pair checked.
                    comboColor = color;
                }

                if (IsCreateCombo)
                {
                    // If the scanned cell belongs to no combo yet, the hit joins a combo already
                    // owning one of its cells. When several do, the last one met while walking the
                    // dictionary wins, which lets overlapping hits grow a single combo.
                    if (comboID == -1)
                    {
                        foreach( KeyValuePair<uint, uint> kv  in matches)
                        {
                            int comboid = GemComboManager.Instance.getComboIDAtIndex(kv.Key);

                            if (comboid != -1)
                            {
                                comboID = comboid;
                            }
                        }
                    }

                    GemCombo combo = GemComboManager.Instance.getGemCombo(comboID);
                    combo.addMatches(matches, GemComboManager.Instance, match.MatchEvent, comboColor, match.Name);
                }

                // Cleared after every pattern, including rejected ones, so cells collected before
                // a failing pair never leak into the next pattern's hit.
                if (matches.Count > 0)
                {
                    matches.Clear();
                }
            }

        }
    }

    /// <summary>
    /// Finishes a drag: puts the held gem's sprite back on its board cell at full opacity, stops
    /// its trail, and hides the drag sprites. The very first release of the level also decides
    /// whether play moves on to the battle state.
    /// </summary>
    private void HandleTouchGemEnded()
    {
        foreach (GemSprite gemSprite in DWGemManager.Instance.gemSprites)
        {
            if (gemSprite.eID == _pickedGemEID)
            {
                var index = DWGemManager.Instance.gemBoard.GetGemIndexWithEID(_pickedGemEID);
                uint col, row;
                DWGemManager.Instance.gemBoard.ConvertToColRow(index, out col, out row);
                gemSprite.Position = PositionGem((int)col, (int)row);
                gemSprite.alpha = 1.0f;

                if (_TailEffect != null)
                {
                    _TailEffect.StopEffect();
                }
                break;
            }
        }
        
        _TouchState = 2;
        _pickedGemEID = 0;
        _pickedGemSprite.isVisible = false;
        // The double and state overlays are keyed by the drag sprite's own eID, not by the gem
        // that was held.
        GemSprite.DoubleSprites[_pickedGemSprite.eID].isVisible = false;
        GemSprite.StateSprites[_pickedGemSprite.eID].isVisible = false;

        // Runs only once per level, because the flag is set at the end of the block.
        if (!this._isFirstSwapGem)
        {
            if (_tutorialData.isOpenTutorialGem)
            {
                // At the tutorial's end, all gem states are cured before entering battle.
                // Otherwise every gem listed in the tutorial path is put back on its recorded
                // cell, both on screen and on the board, undoing the player's move.
                if (_tutorialData.isGotoEnd())
                {
                    GMCureAllGemState(null);
                    lsFiniteStatMachine.JumpToState((int)GameState.ID.LSBattle);
                }
                else
                {
                    DebugUtils.Log("ReSet pathData");
                    foreach (TutorialData.RowColData data in _tutorialData.pathData)
                    {
                        GemSprite item = DWGemManager.Instance.FindGemWithEID(data.EID);
                        item.Position = PositionGem(data.Col, data.Row);
                        item.StopRunAction();
                        DWGemManager.Instance.gemBoard.SetGemAtColRow((uint)data.Col, (uint)data.Row, data.EID);
                    }
                }
            }
            else
            {
                lsFiniteStatMachine.JumpToState((int)GameState.ID.LSBattle);
            }
            this._isFirstSwapGem = true;
        }

        StopWaitGemTime();


    }

    /// <summary>
    /// Marks the gems of a match for deletion without removing anything. Keys are board indices and
    /// values are eIDs, as built by LookForMatchesData. Sets of fewer than 3 are ignored, and an
    /// eID with no sprite is left unmarked.
    /// </summary>
    public void RemoveMatches(Dictionary<uint, uint> matches)
    {
        if (matches.Count >= 3)
        {
            foreach (var kv in matches)
            {
                foreach (GemSprite gemSprite in DWGemManager.Instance.gemSprites)
                {
                    if (gemSprite.eID == kv.Value)
                    {
                        DWGemManager.Instance.gems[gemSprite.eID].gemFlags = Gem.Flags.MarkedForDelete;
                        break;
                    }
                }
            }
        }
    }

    /// <summary>
    /// Removes every gem flagged MarkedForDelete from the game object side, the board, the gem data
    /// and the sprite list and display, leaving its cell as EMPTY_CELL for a later refill.
    /// </summary>
    public void DestroyMarkedGems()
    {
        // Create new list first since we are going to be destroying things during enumeration
        var toDestroy = DWGemManager.Instance.gemSprites.Where(gem => DWGemManager.Instance.gems[gem.eID].gemFlags == Gem.Flags.MarkedForDelete).ToList();

        while (toDestroy.Count > 0)
        {
            GemSprite gem = toDestroy.Pop();

            GemSprite.DestroyGemObject(gem.eID);

            // The index is read while the board still holds this eID, before the cell is cleared
            // two lines below.
            uint index = DWGemManager.Instance.gemBoard.GetGemIndexWithEID(gem.eID);
            DebugUtils.LogWarning("DestroyMarkedGems eID: " + gem.eID + " index: " + index);
            DebugUtils.Assert((index != GemBoard.OUT_OF_RANGE), "Should not have been out of range.");

            DWGemManager.Instance.gemBoard.SetGemAtIndex(index, GemBoard.EMPTY_CELL);
            DWGemManager.Instance.DestroyGem(gem.eID);
            DWGemManager.Instance.gemSprites.Remove(gem);
            gem.RemoveFromContainer();
        }
    }

    /// <summary>
    /// Gives the gem at (col, row) the texture and colour list of gem type key. Note the parameter
    /// order is row then col. Returns false when the cell is off the board, the key is unknown or
    /// no sprite carries that eID.
    /// </summary>
    public bool ConvertGemType(int row, int col, string key)
    {
        uint gem = DWGemManager.Instance.gemBoard.GetGemAtColRow((uint)col, (uint)row);

        if (gem == GemBoard.OUT_OF_RANGE)
        {
            return false;
        }
        foreach (GemSprite gemSprite in DWGemManager.Instance.gemSprites)
        {
            if (gemSprite.eID == gem)
            {
                if (!GemLoader.DATA.ContainsKey(key))
                {
                    DebugUtils.Log("Could not find key: " + key);
                    return false;
                }

                // Sprite Set
                gemSprite.Sprite.element = Futile.atlasManager.GetElementWithName(GemLoader.DATA[key].textureName);
                // Type Set
                DWGemManager.Instance.gemtypes[gem].types = GemLoader.DATA[key].Values.ToList();

                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Turns every gem sharing at least one colour with type fromA into type toB. A gem with
    /// colours {2, 5} is converted when fromA lists 2. Returns false only when either key or toB's
    /// atlas element is missing, and true even if no gem matched.
    /// </summary>
    public bool ConvertGemsA2B(string fromA, string toB)
    {
        if (!GemLoader.DATA.ContainsKey(fromA))
        {
            return false;
        }

        if (!GemLoader.DATA.ContainsKey(toB))
        {
            return false;
        }

        uint[] fromAColor = GemLoader.DATA[fromA].Values.ToArray();
        List<uint> toBColor = GemLoader.DATA[toB].Values.ToList();
        FAtlasElement element = Futile.atlasManager.GetElementWithName(GemLoader.DATA[toB].textureName);

        if (element == null)
        {
            return false;
        }

        foreach (GemSprite gemSprite in DWGemManager.Instance.gemSprites)
        {
            uint[] types = DWGemManager.Instance.gemtypes[gemSprite.eID].types.ToArray();
            if (types.Intersect(fromAColor).Any())
            {
                // Every converted gem is given the same toBColor list instance.
                DWGemManager.Instance.gemtypes[gemSprite.eID].types = toBColor;
                gemSprite.Sprite.element = element;
                EffectManager.Instance.PlayEffect("Gems", gemSprite.GetPosition(), null);
            }
        }

        return true;
    }

    #endregion
    #region GM  Method
    /// <summary>
    /// Pushes current HP, max HP and a fixed third argument to the HP window.
    /// </summary>
    public void CallupdateHPUI()
    {
        DebugUtils.Log("***********************playerHp :" + playerHp);

        DWUIManager.Instance.TriggerAction(CharacterHpEID, new string[] { playerHp.ToString(), playMaxHp.ToString(),"11" });
    }


    #endregion
    public uint currWaveIndex
    {
        get
        {
            return _currWaveIndex;
        }
    }

    private void OnGemTouched()
    {
        foreach (MonsterObject monsterObj in DWMonsterManager.Instance.monsterObjects)
        {
            monsterObj.OnGemTouched();
        }
    }

    #region heal
    /// <summary>
    /// Raises HP by Value, capped at playMaxHp, refreshes the HP window and plays the heal sound
    /// only if HP actually rose. At 90 of 100, healing 20 gives 100 with sound. At 100 of 100, HP
    /// stays the same and no sound plays.
    /// </summary>
    public void HealPlayerHP(int Value)
    {
        int preTaticalHp = playerHp;

        playerHp += Value;
        if (playerHp > playMaxHp)
        {
            playerHp = playMaxHp;
        }
        CallupdateHPUI();

        if (preTaticalHp < playerHp)
        {
            SeedSoundManager.PlaySound("16", 1f);
        }
    }


    #endregion

    #region Level Handler
    /// <summary>
    /// Loads the current wave's resources first, and only in the callback builds its scenery. The
    /// wave is looked up by the indices current when the callback runs.
    /// </summary>
    public void SetupBackground()
    {
        preloadWaveResources(resourceList =>
        {
            LevelBuilder.Level.Wave wave = levelBuilder.Levels[(int)_currLevelIndex].Waves[_currWaveIndex];
            SetupScene(wave);
        });
    }

    /// <summary>
    /// With a null callback nothing is preloaded at all.
    /// </summary>
    public void preloadWaveResources(Action<List<string>> callbackAction)
    {
        if (callbackAction != null)
        {
            levelBuilder.PreloadWaveResources((int)_currLevelIndex, (int)_currWaveIndex, resourceList =>
            {
                callbackAction(resourceList);
            });
        }
    }

    /// <summary>
    /// Creates the current wave's monsters, switches on the timed or turn-limit mode the wave
    /// defines, builds scenery, shows the wave banner and fades monsters and their HP bars in.
    /// </summary>
    public void onWaveStart()
    {
        LevelBuilder.Level.Wave wave = levelBuilder.CreateWave((int)_currLevelIndex, (int)_currWaveIndex, monsterLayer);

        string timedmode;
        // Modes are switched on only for wave 1, and timed mode takes priority over turn mode when
        // a wave defines both.
        if (wave.Properties.TryGetValue("timedmode", out timedmode) && _currWaveIndex == 1)
        {
            GMOpenTimeMode(new string[] { wave.Properties["timedmode"] });
        }
        else
        {
            string turnlimit;
            if (wave.Properties.TryGetValue("turnmode", out turnlimit) && _currWaveIndex == 1)
            {
                GMOpenTrunLimit(new string[] { wave.Properties["turnmode"] });
            }
        }

        SetupBackground();

        if (_isDisplayWave)
            onDisplayWave(wave.IsBossFight(), (int)wave.id);

        battleSys.SetAllMonsterSeat();

        wave.isCreateObstacle = false;
        float aniDur = 0.2f;
        float aniDelay = 0.3f;
        // Monsters fade in from the reversed list, one after another, after a 1.3 s wait: each
        // takes 0.2 s and is followed by 0.3 s. With 3 monsters, the last begins fading at 1.3 + 2
        // × 0.5 = 2.3 s. HP bars follow the same timing on a separate chain.
        List<MonsterObject> mols = new List<MonsterObject>(DWMonsterManager.Instance.monsterObjects);
        mols.Reverse();
        GoTweenChain monsterscolorchain = GoKitTween.Factory.CreateTweenChain();
        GoTweenChain monstershpbarchain = GoKitTween.Factory.CreateTweenChain();

        monsterscolorchain.appendDelay(1.3f);
        monstershpbarchain.appendDelay(1.3f);

        for (int i = 0; i < mols.Count; ++i)
        {
            MonsterObject monsterobj = mols[i];

            Wnds hpbar = (Wnds)DWUIManager.Instance.FindWndInstance(monsterobj.HpWndEID);

            monsterobj.alpha = 0;
            hpbar.node.alpha = 0;

            monstershpbarchain.append( GoKitTween.Factory.CreateTween(hpbar.node, aniDur, GoKitTween.Configs.Alpha2One))
                .appendDelay(aniDelay);

            monsterscolorchain
                .append(GoKitTween.Factory.CreateTween(monsterobj, aniDur, GoKitTween.Configs.Alpha2One))
                .appendDelay(aniDelay)
                .setOnCompleteHandler((action) =>
                {
                    if (monsterobj.MonsterEffect != null)
                    {
                        monsterobj.MonsterEffect.PlayEffect();
                    }
                });
        }
        monstershpbarchain.play();
        monsterscolorchain.play();
    }

    /// <summary>
    /// Advances to the next wave and, unless the level is over, clears the current scenery. If the
    /// next wave uses a different scene, both layers play the move-on effect. If the scene is the
    /// same, backgrounds get no effect and foregrounds fade out over 0.5 s.
    /// </summary>
    public void CallWaveEnd()
    {

        _currWaveIndex++;
        if (CheckIsEnd() == false)
        {
            // Stamped here so onWaveEnd can wait one second after this call.
            _HandleMoveTime = Time.time;

            bool isCloseX = IsSameSceneInNextWave();
            
            List<FSprite> remove_list = new List<FSprite>();
            foreach (KeyValuePair<FSprite, LevelBuilder.Level.Wave.Scene.Property> pair in BattleBgs)
            {
                if (!isCloseX)
                {
                    EffectManager.Instance.PlayEffect( "MoveOn", new Vector2(pair.Key.x + SceneManager.instance.sceneOffsetX, pair.Key.y), pair.Key);
                }
                remove_list.Add(pair.Key);
            }

            // The dictionaries are emptied at once, which stops the tilt update for these sprites,
            // while the sprites themselves stay on screen until the chain below removes them 3 s
            // later.
            BattleBgs.Clear();

            foreach (KeyValuePair<FSprite, LevelBuilder.Level.Wave.Scene.Property> pair in BattleFgs)
            {
                if (isCloseX)
                {
                    GoKitTween.Factory.CreateGoTo( pair.Key, 0.5f, GoKitTween.Configs.Alpha2Zero );
                }
                else
                {
                    EffectManager.Instance.PlayEffect("MoveOn", new Vector2(pair.Key.x + SceneManager.instance.sceneOffsetX, pair.Key.y), pair.Key);
                }
                remove_list.Add(pair.Key);
            }

            BattleFgs.Clear();

            GoTweenChain chain = GoKitTween.Factory.CreateTweenChain();

            chain.appendDelay(3f);
            chain.setOnCompleteHandler((tween) =>
            {
                if (remove_list != null)
                {
                    foreach (FSprite item in remove_list )
                    {
                        item.RemoveFromContainer();
                    }
                }

            });

            chain.play();
        }
    }

    /// <summary>
    /// Compares the scene names of the wave just entered and the one before it. It must run after
    /// the index has been advanced: after wave 1 ends the index is 2, and waves 2 and 1 are
    /// compared. It returns false when either wave or scene is missing.
    /// </summary>
    protected bool IsSameSceneInNextWave()
    {
        if (levelBuilder != null && levelBuilder.Levels != null && _currLevelIndex < levelBuilder.Levels.Count)
        {
            LevelBuilder.Level level = levelBuilder.Levels[(int)_currLevelIndex];

            if (level != null && level.Waves != null && currWaveIndex-1 > 0 )
            {
                LevelBuilder.Level.Wave wnext;
                level.Waves.TryGetValue( _currWaveIndex, out wnext );

                LevelBuilder.Level.Wave wold;
                level.Waves.TryGetValue( _currWaveIndex - 1, out wold );

                if ( wnext != null && wold != null && wnext.GameScene != null && wold.GameScene != null && wnext.GameScene.Name == wold.GameScene.Name )
                {
                    return true;
                }
            }
        }

        return false;
    }

    /// <summary>
    /// Reports that the next wave may begin: the level is not over and more than 1 s has passed
    /// since CallWaveEnd.
    /// </summary>
    public bool onWaveEnd()
    {
        if (CheckIsEnd() == false && (Time.time - _HandleMoveTime) > 1)
        {
            return true;
        }

        return false;
    }

    /// <summary>
    /// Waves count from 1, so with _LevelCount 3 the level is over once the index reaches 4.
    /// </summary>
    public bool CheckIsEnd()
    {
        return _currWaveIndex > _LevelCount ? true : false;
    }

    public bool CheckFinalWave()
    {
        return _currWaveIndex == _LevelCount ? true : false;
    }

    #endregion
    #region Level Background
    /// <summary>
    /// Adds every background and then every foreground of the wave's scene; a wave without a scene
    /// adds nothing.
    /// </summary>
    public void SetupScene(LevelBuilder.Level.Wave wave)
    {
        if (wave.GameScene != null)
        {
            foreach (LevelBuilder.Level.Wave.Scene.Property item in wave.GameScene.BackGrounds)
            {
                AddBackGround(item);
            }

            foreach (LevelBuilder.Level.Wave.Scene.Property item in wave.GameScene.ForeGrounds)
            {
                AddForeGround(item);
            }
        }
    }

    /// <summary>
    /// A null gift is rejected with false; otherwise it is tracked and its sprite shown on the drop
    /// layer.
    /// </summary>
    public bool AddVisualGift(VisualGift gift)
    {
        if (gift != null)
        {
            giftList.Add(gift);

            dropLayer.AddChild(gift.Sprite);
            return true;
        }

        return false;
    }

    public void RemoveAllVisualGift()
    {
        foreach ( VisualGift gift in giftList )
        {
            gift.Sprite.RemoveFromContainer();
        }

        giftList.Clear();
    }

    public int GetVisualGiftCount()
    {
        return giftList.Count;
    }

    /// <summary>
    /// Returns null for any index outside the list instead of throwing.
    /// </summary>
    public VisualGift GetVisualGiftAt( int index )
    {
        if (index >= 0 && index < giftList.Count)
        {
            return giftList[index];
        }

        return null;
    }


    #endregion

    #region UI Operation

    public void onUILoadXMl()
    {
        AssetHelper.ParseFile("UIdata", UIBuilder.ParseUIXmlDoc);
    }

    /// <summary>
    /// Creates the scene's fixed UI: a hidden combo label that drives the jumping text effect, a
    /// hidden gem board background, the HP window, and the combo, time and turn windows pinned near
    /// the top of the screen. The time and turn windows stay hidden until their modes are used.
    /// </summary>
    public void SetupUI()
    {
        JumpLable = new FLabel("FontDroid32", string.Empty);
        JumpLable.x = 320;
        JumpLable.y = 520;
        JumpLable.alpha = 0;
        JumpLable.color = new Color(0.19215687f, 1, 0.03137555f);
        topMostLayer.AddChild(JumpLable);
        texteffect = (AnimationEffect)EffectManager.Instance.CreateEffectByName("TextComboJumping");
        texteffect.SetNode(JumpLable);

        gemBoardBgEID = UIBuilder.CreateUI(12, gemBGLayer);

        gemBoardBg = DWUIManager.Instance.FindWndInstance(gemBoardBgEID);
        gemBoardBg.visable = false;

        CharacterHpEID = UIBuilder.CreateUI((uint)Define.UIID.HPUI, teamLayer);

        uint comboEID = UIBuilder.CreateUI(13, this);

        Wnds combownds = (Wnds)DWUIManager.Instance.FindWndInstance(comboEID);
        combownds.node.y = SceneManager.instance.deviceScreenHeight - 60;
        // The rect is rebuilt from the moved node so the window's area follows its new position.
        combownds.rect = new GalriVo.Utility.Math.Rect(combownds.node.x, combownds.node.y, combownds.rect.UnityRect.width, combownds.rect.UnityRect.height);

        TimeUIEID = UIBuilder.CreateUI(37, this);

        Wnds timewnds = (Wnds)DWUIManager.Instance.FindWndInstance(TimeUIEID);
        timewnds.node.y = SceneManager.instance.deviceScreenHeight - 50;
        timewnds.visable = false;

        TurnUIEID = UIBuilder.CreateUI(38, this);
        Wnds turnwnds   = (Wnds)DWUIManager.Instance.FindWndInstance(TurnUIEID);
        turnwnds.node.y = SceneManager.instance.deviceScreenHeight - 50;
        turnwnds.visable = false;
    }

    /// <summary>
    /// Refreshes the timer and turn counters for whichever mode is active, then shifts scenery
    /// sideways with the device tilt.
    /// </summary>
    public void onUIUpdate()
    {
        if (isOpenTimeMode && DWUIManager.Instance != null)
        {
            DWUIManager.Instance.TriggerAction(TimeUIEID, new string[] { _NowWaveTime.ToString(), _WaveTime.ToString() });
        }


        if (_modeType == ModeType.TurnLimit && DWUIManager.Instance != null)
        {
            DWUIManager.Instance.TriggerAction(TurnUIEID, new string[] { _NowTurnCount.ToString(), _TurnCountLimit.ToString() });
        }

        // Background Tilt Effect
        float x = Vector3.Dot(Input.gyro.gravity, Vector3.right);
        foreach (KeyValuePair<FSprite, LevelBuilder.Level.Wave.Scene.Property> pair in BattleBgs)
        {
            Vector2 lpos = pair.Value.InitPosition;
            lpos.x += x * pair.Value.Tilt.x;
            pair.Key.SetPosition(lpos);
        }

        foreach (KeyValuePair<FSprite, LevelBuilder.Level.Wave.Scene.Property> pair in BattleFgs)
        {
            Vector2 lpos = pair.Value.InitPosition;
            lpos.x += x * pair.Value.Tilt.x;
            pair.Key.SetPosition(lpos);
        }
    }


    #endregion

    #region WaveIndicator

    /// <summary>
    /// Shows the wave banner, first removing any banner still on screen, so only one exists at a
    /// time.
    /// </summary>
    public void onDisplayWave(bool isbossfight, int currwaveID)
    {
        if (wave_container != null)
        {
            wave_container.RemoveAllChildren();
            wave_container.RemoveFromContainer();
            wave_container = null;
        }

        wave_container = new FContainer();
        wave_container.alpha = 0;

        wave_container.SetPosition(new Vector2(320, 780));

        FSprite word_back = new FSprite("word_red");
        word_back.SetAnchor(new Vector2(0.5f, 0.5f));
        wave_container.AddChild(word_back);

        string displaywordkey;
        // Boss waves show the warning text. Wave 1 shows the first-wave text when the level info
        // is missing or marked origin, and otherwise shows the alternate text with a sound. Later
        // waves show the next-wave text.
        if (isbossfight)
        {
            displaywordkey = Localization.GetString("id_game_play_warning");
        }
        else if (currwaveID == 1)
        {
            InGameContentInfo ifc = ContentManager.instance.getLevelInfo(UserData.Instance.data.currentLevel);
            if (ifc == null || ifc.origin == true)
            {
                displaywordkey = Localization.GetString("id_game_play_first_wave");
            }
            else
            {
                displaywordkey = Localization.GetString("id_game_play_time_distortion");

                SeedSoundManager.PlaySound("73", 1f);
            }
        }
        else
        {
            displaywordkey = Localization.GetString("id_game_play_next_wave");
        }

        FLabel txt = new FLabel("FontNicotine120", displaywordkey);
        txt.SetPosition(new Vector2(0, -40));
        txt.SetAnchor(new Vector2(0.5f, 0.0f));
        txt.alignment = FLabelAlignment.Center;

        wave_container.AddChild(txt);

        // Only non-boss banners show the wave count, as "current / total".
        if (!isbossfight)
        {
            FLabel atxt = new FLabel("FontNicotine40", ( currwaveID.ToString() + " / " + _LevelCount.ToString()));
            atxt.SetPosition(new Vector2(0, -50));
            atxt.SetAnchor(new Vector2(0.5f, 0.5f));

            wave_container.AddChild(atxt);
        }

        topMostLayer.AddChild(wave_container);

        // A normal banner fades in over 0.1 s, holds 1.5 s, then fades out while stretching to
        // scaleY 1.1. The config is taken from the factory and handed back after the tween is
        // built.
        if (!isbossfight)
        {
            GoTween twa = GoKitTween.Factory.CreateTween(wave_container, 0.1f, GoKitTween.Configs.Alpha2One);

            GoTweenConfig config = GoKitTween.Factory.PopConfig();
            GoTween twb = GoKitTween.Factory.CreateTween(wave_container, 0.1f, config.floatProp("alpha", 0f, false).floatProp("scaleY", 1.1f, false));
            GoKitTween.Factory.PushConfig(config);

            GoTweenChain chain = GoKitTween.Factory.CreateTweenChain();
            chain.append(twa)
                .appendDelay(1.5f)
                .append(twb);
            chain.play();
        }
        else
        {
            txt.SetPosition(new Vector2(0, -55));

            GoTween twa = GoKitTween.Factory.CreateTween(wave_container , 0.3f, GoKitTween.Configs.Alpha2One);
            GoTween twb = GoKitTween.Factory.CreateTween(wave_container, 0.3f, GoKitTween.Configs.Alpha2Zero);

            // A boss banner flashes 4 times, each cycle being 0.3 s in, 0.3 s hold and 0.3 s out,
            // so it lasts 3.6 s.
            GoTweenChain chain = GoKitTween.Factory.CreateTweenChain(GoKitTween.Factory.CreateTweenCollectionConfig().setIterations(4));
            chain.append(twa)
                 .appendDelay(0.3f)
                 .append(twb);
            chain.play();

            SeedSoundManager.PlaySound("29", 1f);
        }
    }
    #endregion
}
