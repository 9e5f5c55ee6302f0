/*
 * Builds the level's team strip and holds the level's GM commands. LoadData loads atlases and
 * places portrait frames, then fills six slots. Each slot gets either a placeholder sprite or a
 * new character. A character's stats are read from unit content at its level, adjusted by assist
 * bonuses and the one-turn attack buff, and written into the character manager's components keyed
 * by the character's EID. The summed HP and heal then pass through one-turn buffs and the
 * perk-skill base-attribute command, which also scales attack on every managed character. The
 * GmMethod-tagged commands take string parameters and return true or false. They change shared
 * scene state: gem board and gem states, monster and character lists, the battle and level state
 * machines, and the time-mode fields.
 */
using System;
using System.Collections.Generic;

using UnityEngine;
using GalriVo;
using GalriVo.BattleFramework;
using GalriVo.UIFramework;
using GalriVo.CharacterFramework;
using GalriVo.UtilityFramework;
using GalriVo.GemFramework;
using GalriVo.Utility;
using GalriVo.Utility.Tools;
using GalriVo.MonsterFramework;
using GalriVo.DoctorWho.Config;
using GalriVo.ContentsManager;
using GalriVo.DialogStoryFramework;
using GalriVo.DropFramework;
using GalriVo.Utility.GoKitTween;
using PRODUCTION;
using GalriVo.PerkSkillFrameWork;
using GalriVo.PerkSkillFrameWork.Input;
using GalriVo.PerkSkillFrameWork.Output;
using GalriVoGameState;
using System.Linq;
using GalriVo.GeneralComponents;
using GalriVo.GameStateFramework;
using GalriVo.GameStateFramework.LevelStateInputs;
using GalriVo.ComboSys;

public partial class LevelScene : Scene,FSingleTouchableInterface,GemComboDestroyEventListen,BasicGemGameInterface
{
    #region  ~========== LoadData ==========~
    /// <summary>
    /// Adds each created character's HP and heal onto the existing playMaxHp and baseHeal with +=.
    /// Calling it again without resetting those fields would add a second team's totals. It relies
    /// on the team layers and nowUseTeam being ready before it runs.
    /// </summary>
    protected void LoadData()
    {
        // Both atlases are loaded before any sprite below is built from an element name.
        Futile.atlasManager.LoadAtlas("DanResources/ui");
        Futile.atlasManager.LoadAtlas("UI/Resources/CharacterAtlas");
        
        onLoadGamePlayData();


        // TYPE_0_56 screens get the full frames at y 611. Other screens get the "_s" frames at y
        // 586, which is 25 lower and matches the -25 slot offset used in the loop.
        if (SceneManager.instance.DeviceType == SceneManager.ScreenType.TYPE_0_56)
        {
            FSprite portrait_left = new FSprite("portrait_frame");
            portrait_left.anchorX = 0;
            portrait_left.SetPosition(new Vector2(0f, 611f));
            teamLayerBG.AddChild(portrait_left);
        
            FSprite portrait_right = new FSprite("portrait_frame");
            portrait_right.anchorX = 0;
            portrait_right.SetPosition(new Vector2(620f, 611f));
            teamLayerBG.AddChild(portrait_right);
        }
        else
        {
            FSprite portrait_left = new FSprite("portrait_frame_s");
            portrait_left.anchorX = 0;
            portrait_left.SetPosition(new Vector2(0f, 586f));
            teamLayerBG.AddChild(portrait_left);
            
            FSprite portrait_right = new FSprite("portrait_frame_s");
            portrait_right.anchorX = 0;
            portrait_right.SetPosition(new Vector2(620f, 586f));
            teamLayerBG.AddChild(portrait_right);
        }

        int doctorlevel = 0;
        doctorlevel = UnitPropertyComposor.ComputeDoctorLevel();
        DebugUtils.Log("!!!! doctorlevel :"+doctorlevel);
        // Slot 0 is handled specially: it takes the computed doctor level, and it gets no assist
        // bonus.
        for (int i = 0; i < 6; i++)
        {
            bool isHaveFormation = false;

            // A team ID of 0 marks an empty slot. isHaveFormation becomes true there, and that
            // branch only draws a placeholder frame.
            if (nowUseTeam[i] == 0)
            {
                isHaveFormation = true;
            }
            Vector2 pos = new Vector2();

            float offsetvalue = -25f;
            if(SceneManager.instance.DeviceType == SceneManager.ScreenType.TYPE_0_56)
            {
                offsetvalue = 0;
            }
            
            // Slot x is 70 + 100·i, so slot 0 sits at 70 and slot 5 at 570. Slot y is 611 on
            // TYPE_0_56 and 586 otherwise.
            pos.x = 70f + i * 100 * 1f;
            pos.y = 611f + offsetvalue;
            
            if (isHaveFormation)
            {
                FSprite formatContainer = new FSprite("item02_temp");
                FSprite formatContainer_s = new FSprite("item02_s_temp");
                formatContainer.SetPosition(pos);
                formatContainer_s.SetPosition(pos);
                
                if (SceneManager.instance.DeviceType != SceneManager.ScreenType.TYPE_0_56)
                {
                    teamLayerBG.AddChild(formatContainer_s);
                }
                else
                {
                    teamLayerBG.AddChild(formatContainer);
                }
            }
            else
            {
                // The character is created first because its EID is the key for every component
                // lookup and assignment that follows.
                CharacterObject testcharacter = AddNewCharacter(pos, teamLayer);
                
                UnitContent testcontent = (UnitContent)ContentManager.instance.findContent(
                                                                                        nowUseTeam[i], ContentType.Unit);
                int testlevel = 1;
                
                // Unit data comes from the restraint bag or the normal bag, depending on the
                // active team type. If it is null, the level stays 1, no suit is looked up and no
                // assist bonus is added.
                UnitData nowUnitData;
                if(UserData.Instance.data.team_data.UseWhichTeam == TeamData.TeamType.RestraintTeam)
                {
                    nowUnitData = UserData.Instance.data.bag_data.GetRestraintUnitByID(nowUseTeam[i]);
                }
                else
                {
                    nowUnitData = UserData.Instance.data.bag_data.GetUnitByID(nowUseTeam[i]);
                }
                
                if(nowUnitData != null)
                {
                    testlevel = nowUnitData.level;
                }
				// For slot 0 the level read from unit data is replaced by doctorlevel, which is
				// computed once before the loop.
				if(i == 0)
				{
				    DebugUtils.Log(" doctor rank id :"+nowUseTeam[i]);
                    testlevel = doctorlevel;
				    DebugUtils.Log("characterlevel :"+testlevel);
				}
                UnitContent.UnitLevel testLevelContent = testcontent.getLevelProperty(testlevel);

                SuitContent testsuitcontent = null;
                if(nowUnitData != null)
                {
                    testsuitcontent = (SuitContent)ContentManager.instance.findContent(nowUnitData.wear_suit, ContentType.Suit);
                }
                
                // The square icon is the default, and a worn suit's icon wins over the unit's. On
                // TYPE_0_56 the non-square icon names replace both, with the suit still taking
                // priority.
                string imagename = testcontent.getSquareIconName();

                if(testsuitcontent != null)
                {
                    imagename = testsuitcontent.getSquareIconName();
                }
                
                if (SceneManager.instance.DeviceType == SceneManager.ScreenType.TYPE_0_56)
                {
                    imagename = testcontent.getIconName();
                    if(testsuitcontent != null)
                    {
                        imagename = testsuitcontent.getIconName();
                    }
                }
                
                // Attack is the midpoint of the level's range. For example, min 100 and max 151
                // give 125.5, which the uint cast below turns into "125".
                float attack = (testLevelContent.min_atk + testLevelContent.max_atk)/2f;
                float hp = testLevelContent.hp;

                float heal = testLevelContent.heal;

                // Assist bonuses from add_atk, add_hp and add_heal are scaled by
                // UnitAttributeFactor and apply only to slots 1 to 5.
                if(i != 0)
                {
                    //协助部分计算
                    UnitData assistnUnitData = nowUnitData;

                    if(assistnUnitData != null)
                    {
                        attack += UnitAttributeFactor.MultFactor(UnitAttributeFactor.AttributeType.ATK, assistnUnitData.add_atk);
                        hp += UnitAttributeFactor.MultFactor(UnitAttributeFactor.AttributeType.HP, assistnUnitData.add_hp);
                        heal += UnitAttributeFactor.MultFactor(UnitAttributeFactor.AttributeType.HEAL, assistnUnitData.add_heal);
                    }
                }
                
                // The one-turn ATK buff parameter is a percentage. For example, "20" turns an
                // attack of 125 into 150. It is applied per character, before the value is stored.
                string parm = OneTurnBuff.GetParmByIDAndBuffID(UserData.Instance.OTB.OTBIndex, (int)OneTurnBuffID.ATK);
                if (!string.IsNullOrEmpty(parm))
                {
                    attack *= (1f + float.Parse(parm) / 100f);
                }
                
                DebugUtils.Log("Name: " + testcontent.name + ", type: " + testcontent.unit_type);
                
                // Every component gets its data as an array. Attack, heal and HP are written as
                // text after truncation to uint, so fractions are dropped.
                DWCharacterManager.Instance.GetEnitybyEID<Character>(testcharacter.EID)
                    .AssignData(testcharacter, new int[] { (int)testcontent.id });
                DWCharacterManager.Instance.GetEnitybyEID<CharacterType>(testcharacter.EID)
                    .AssignData(testcharacter, new string[] { ((int)testcontent.unit_type).ToString() });
                DWCharacterManager.Instance.GetEnitybyEID<CharacterImage>(testcharacter.EID)
                    .AssignData(testcharacter, new string[] { imagename });
                DWCharacterManager.Instance.GetEnitybyEID<CharacterAttack>(testcharacter.EID)
                    .AssignData(testcharacter, new string[] { ((uint)attack).ToString() });
                DWCharacterManager.Instance.GetEnitybyEID<CharacterHeal>(testcharacter.EID)
                    .AssignData(testcharacter, new string[] { ((uint)heal).ToString() });
                DWCharacterManager.Instance.GetEnitybyEID<CharacterHp>(testcharacter.EID)
                    .AssignData(testcharacter, new string[] { ((uint)hp).ToString() });
                DWCharacterManager.Instance.GetEnitybyEID<CharacterAttribute>(testcharacter.EID)
                    .AssignData(testcharacter, testcontent.unit_attribute.ToArray());
                
                // Units with unit_type 1 register up to two abilities and all others one. Each
                // ability's array holds, in order: localized name, description, cooldown, image
                // name, GM name, then the ability's own parameters.
                if (testcontent.abilities != null)
                {
                    int len = 0;
                    if (testcontent.unit_type == 1)
                    {
                        len = 2;
                    }
                    else
                    {
                        len = 1;
                    }
                    for (int j = 0; j < testcontent.abilities.abilities.Count; j++)
                    {
                        if (j >= len)
                            break;

                        var ability = testcontent.abilities.abilities[j];

                        List<string> parms = new List<string>();
                        parms.Add(testcontent.getLocAbilityNameByIndex(j));
                        parms.Add(testcontent.getLocAbilityDescByIndex(j));
                        parms.Add(ability.cd.ToString());
                        parms.Add(ability.getImageName());
                        parms.Add(ability.getAbilityGMName());
                        foreach (var item in ability.parameters)
                        {
                            parms.Add(item);
                        }

                        DWCharacterManager.Instance.GetEnitybyEID<CharacterAbility>(testcharacter.EID)
                                    .AssignData(testcharacter, parms.ToArray());

                    }
                }

                // Attribute labels, background and combo label are drawn on separate layers at the
                // same slot position. After that, the character's effects are initialised.
                testcharacter.DrawCharacterAttribute(pos, teamLayerFG);
                testcharacter.DrawCharacterBackground(pos, teamLayerBG);
                testcharacter.SetComboLabelPosition(pos, teamLayerComboMath);
                testcharacter.InitSetEffect();
            
                // Max HP adds the truncated HP. Heal is read back from the component after
                // assignment, so it sums the stored heal values.
                playMaxHp += (int)hp;
                baseHeal += (int)DWCharacterManager.Instance.GetEnitybyEID<CharacterHeal>(testcharacter.EID).HealPoints;
            }
        }
        

        // All three team layers are hidden once they are built.
        teamLayerFG.isVisible = false;
        teamLayerBG.isVisible = false;
        teamLayer.isVisible = false;
        
        // The one-turn HEAL and HP buffs scale the team totals after the loop. For example, 5000
        // HP with "10" becomes 5500. playerHp is set equal to the buffed max.
        string parm_hp = OneTurnBuff.GetParmByIDAndBuffID(UserData.Instance.OTB.OTBIndex, (int)OneTurnBuffID.HEAL);
        if (!string.IsNullOrEmpty(parm_hp))
        {
            baseHeal *= (1f + float.Parse(parm_hp) / 100f);
        }
        parm_hp = OneTurnBuff.GetParmByIDAndBuffID(UserData.Instance.OTB.OTBIndex, (int)OneTurnBuffID.HP);
        if (!string.IsNullOrEmpty(parm_hp))
        {
            playMaxHp = (int)(playMaxHp * (1f + float.Parse(parm_hp) / 100f));
        }
        playerHp = playMaxHp;

        onUILoadXMl();

        // The perk command gets the buffed totals. Its output adds a flat amount to max HP,
        // current HP and heal.
        ADD_BASE_ATTR_IPT baseattr_gmIptdata = new ADD_BASE_ATTR_IPT((int)PerkSkillSys.PERKSKILL_INDEX.ADD_BASE_ATTR);
        baseattr_gmIptdata.playerMaxheal = (int)baseHeal;
		baseattr_gmIptdata.playerMaxhp = playMaxHp;

        ADD_BASE_ATTR_OPT baseattr_gmOptdata = (ADD_BASE_ATTR_OPT)Singleton<PerkSkillSys>.Instance.TriggetCommand(baseattr_gmIptdata);

        playMaxHp += baseattr_gmOptdata.playeraddhp;
        playerHp += baseattr_gmOptdata.playeraddhp;
        baseHeal += baseattr_gmOptdata.playeraddheal;

        // atkpercentage scales the stored attack of every character object the manager holds. For
        // example, 0.15 turns 200 into 230, truncated to uint.
        foreach (var item in DWCharacterManager.Instance.characterObjects)
        {
            uint tmpatkdamge = DWCharacterManager.Instance.GetEnitybyEID<CharacterAttack>(item.EID)._attackDamage;
            tmpatkdamge = (uint)((float)tmpatkdamge * (1f + baseattr_gmOptdata.atkpercentage));
            DWCharacterManager.Instance.GetEnitybyEID<CharacterAttack>(item.EID)._attackDamage = tmpatkdamge;
        }
	}

    /// <summary>
    /// Rejects negative times. It then switches to TimeLimit, records Time.time as the wave start
    /// with the parsed limit, shows the time window if it exists and sets isOpenTimeMode.
    /// </summary>
    [GmMethod("OpenTimeMode")]
    public bool GMOpenTimeMode(string[] parameters)
    {
        if (parameters.Length < 1)
        {
            DebugUtils.LogWarning("Expecting 1 parameter, Usage: OpenTimeMode <time in seconds>");
            return false;
        }

        var time = float.Parse(parameters[0]);

        if (time < 0)
        {
            DebugUtils.LogWarning("Expected positive, non-zero time value, got " + time);
            return false;
        }

        DebugUtils.LogWarning("Time mode set for: " + time);
        _modeType = ModeType.TimeLimit;
        _NowWaveTime = Time.time;
        _WaveTime = time;
        
        Wnds timeWnds = (Wnds)DWUIManager.Instance.FindWndInstance(TimeUIEID);

        if (timeWnds != null)
        {
            timeWnds.visable = true;
        }
        
        isOpenTimeMode = true;
        return true;
    }

    /// <summary>
    /// Needs both values: a float wait time and an int turn count. Both are stored directly in the
    /// touch-timer fields.
    /// </summary>
    [GmMethod("ChangeTouchTime")]
    public bool GMChangeTouchTime(params string[] parameters)
    {
        if (parameters.Length < 2)
        {
            DebugUtils.LogWarning("Not enough parameters. usage ChangeTouchTime <time><turn>");
            return false;
        }

        _TouchWaitTime = float.Parse(parameters[0]);
        _TouchTimeTurn = int.Parse(parameters[1]);

        return true;
    }
    
    /// <summary>
    /// Moves the scene's x by -7 and then +7, repeats that pair twice and returns to the starting
    /// x. There are five 0.3 s tweens in all, about 1.5 s. The popped config is recycled between
    /// tweens and pushed back once the chain starts.
    /// </summary>
    [GmMethod("shakescreen")]
    [Obsolete("Please use GMShakeCamera")]
    public bool GMShakeScreen(string[] parameters)
    {
        float oldX = this.x;
        float timeValue = 0.3f;
        GoTweenConfig globalConfig;

        globalConfig = Factory.PopConfig();
        GoTween firstOffset = Factory.CreateTween(this, timeValue,
            globalConfig.floatProp("x", oldX - 7, false).setEaseType(GoEaseType.BackInOut));
        globalConfig = Factory.Recycle(globalConfig);

        GoTween secondOffset = Factory.CreateTween(this, timeValue,
            globalConfig.floatProp("x", oldX + 7, false).setEaseType(GoEaseType.BackInOut));
        globalConfig = Factory.Recycle(globalConfig);

        GoTween Return = Factory.CreateTween(this, timeValue,
            globalConfig.floatProp("x", oldX, false).setEaseType(GoEaseType.BackInOut));
        GoTweenChain shake_2_times = Factory.CreateTweenChain(Factory.CreateTweenCollectionConfig().setIterations(2));
        shake_2_times.append(firstOffset)
               .append(secondOffset);

        GoTweenChain shakeCompleted = Factory.CreateTweenChain();
        shakeCompleted.append(shake_2_times)
              .append(Return);

        shakeCompleted.play();
        
        Factory.PushConfig(globalConfig);

        return true;
    }

    

    #region Gem effect

    /// <summary>
    /// Needs exactly four values: column, row, state type as an int, and round count. It returns
    /// false when the board reports the cell as OUT_OF_RANGE.
    /// </summary>
    [GmMethod("ChangeGemState")]
    public bool GMChangeGemState(string[] parameters)
    {
        if (parameters.Length != 4) return false;

        uint eid = DWGemManager.Instance.gemBoard.GetGemAtColRow(
            uint.Parse(parameters[0]),
            uint.Parse(parameters[1]));
        if (eid == GemBoard.OUT_OF_RANGE) return false;

        DWGemManager.Instance.gemStates[eid].stateType = (GemState.StateType) int.Parse(parameters[2]);
        DWGemManager.Instance.gemStates[eid].Round = int.Parse(parameters[3]);

        return true;
    }

    /// <summary>
    /// Sets the same state type and round count on the state of every gem that has a sprite.
    /// </summary>
    [GmMethod("changeAllgemState")]
    public bool GMChangeAllGemState(string[] parameters)
    {
        if (parameters.Length < 2)
        {
            DebugUtils.LogWarning("Not enough parameters. usage changeAllgemState <Type><Round>");
            return false;
        }


        foreach (GemSprite tmp in DWGemManager.Instance.gemSprites)
        {
            DWGemManager.Instance.gemStates[tmp.eID].stateType = (GemState.StateType)int.Parse(parameters[0]);
            DWGemManager.Instance.gemStates[tmp.eID].Round = int.Parse(parameters[1]);
        }

        return true;
    }
    #endregion

    /// <summary>
    /// Any tween already running on the camera transform is completed and then killed first, so an
    /// earlier shake ends at its final position before the new one starts.
    /// </summary>
    [GmMethod("shakecamera")]
    public bool GMShakeCamera(string[] parameters)
    {
        if (parameters.Length < 3)
        {
            DebugUtils.Log("Usage: shakecamera [duration] [xshakeamount] [yshakeamount]");
            return false;
        }

        float duration, xshakeamount, yshakeamount;

        duration = float.Parse(parameters[0]);
        xshakeamount = float.Parse(parameters[1]);
        yshakeamount = float.Parse(parameters[2]);

        List<GoTween> tmptween = Go.tweensWithTarget(Camera.main.transform);
        foreach (var item in tmptween)
        {
            item.complete();
        }

        Go.killAllTweensWithTarget(Camera.main.transform);

        GoTweenConfig globalConfig;

        globalConfig = Factory.PopConfig();

        //In the tweenkit version, the target value is the delta value
        Factory.CreateGoTo(Camera.main.gameObject.transform, duration,
            globalConfig.shake(new Vector3(xshakeamount, yshakeamount, 0f), GoShakeType.Position));
        // The config is returned to its pool once the shake tween has been created from it.
        globalConfig.returnToPool();

        return true;
    }

    /// <summary>
    /// Starts the story with the given story and scene IDs. It reports success from isReadyRunStory
    /// as read right after initialisation.
    /// </summary>
    [GmMethod("RunStory")]
    public bool GMRunStory(string[] parameters)
    {
        if (parameters.Length < 2)
        {
            DebugUtils.Log("Not enough parameters, usage: RunStory <storyid> <sceneid>");
            return false;
        }

        DebugUtils.Log("GMRunStory");

        Singleton<DialogStorySys>.Instance.InitDialogStoryAndRun(
                                                                uint.Parse(parameters[0]), uint.Parse(parameters[1]));

        return Singleton<DialogStorySys>.Instance.isReadyRunStory == true;
    }

    [GmMethod("killAllGems")]
    public bool GMKillAllGems(string[] parameters)
    {
        //In this situation we don't want to call remove, as it changes the loop variables
        //But we would like to clean up memory after done

        List<uint> tmpList = DWGemManager.Instance.gemBoard.Gems().ToList();

        // Only IDs still present in the gem dictionary are flagged, and crack-in-time gems are
        // skipped. DestroyMarkedGems then removes the flagged gems outside the loop.
        foreach (uint item in tmpList)
        {
            if (DWGemManager.Instance.gems.ContainsKey(item))
            {
                if (GemState.IsCrackInTimeGem(item)) continue;
                DWGemManager.Instance.gems[item].gemFlags = Gem.Flags.MarkedForDelete;
            }
        }

        DestroyMarkedGems();

        return true;
    }

    /// <summary>
    /// Hurts every monster with 99999999 and then sends the battle system to its cleanup state with
    /// input (3, 0).
    /// </summary>
    [GmMethod("KillAllEnemy")]
    public bool GMKillAllEnemy(String[] parameters)
    {
        foreach (MonsterObject item in DWMonsterManager.Instance.monsterObjects)
        {
            item.StartHurt(99999999);
        }

        battleSys.JumpToState((int) BattleSys.BATTLESYSTYPE.BS_CLEANUP, new BSStateInput(3, 0));

        return true;
    }

    /// <summary>
    /// Uses TryParse, so non-numeric text returns false. Indices outside the monster list also
    /// return false.
    /// </summary>
    [GmMethod("KillEnemyByIndex")]
    public bool GMKillEnemyByIndex(string[] parameters)
    {
        if (parameters.Length < 1)
        {
            DebugUtils.Log("Not enough parameters, usage KillEnemyByIndex <index>");
            return false;
        }

        int i;
        if (!int.TryParse(parameters[0], out i))
        {
            DebugUtils.Log("Expecting to parse int --> " + parameters[0]);
            return false;
        }

        if (i < 0 || i >= DWMonsterManager.Instance.monsterObjects.Count)
        {
            return false;
        }

        MonsterObject enemy = DWMonsterManager.Instance.monsterObjects[i];
        enemy.StartHurt(99999); //kill off

        battleSys.JumpToState((int) BattleSys.BATTLESYSTYPE.BS_CLEANUP, new BSStateInput(3, 0));

        return true;
    }

    /// <summary>
    /// Gathers the column's gems, leaving out crack-in-time gems, into the front of shuffledEIDs.
    /// index ends as the count of gems that can move. The check for more than one gem is needed
    /// because the do-while must find a different index, and with one gem it never would. With five
    /// movable gems, each of the five positions swaps once with a random other position.
    /// MoveGems(false) then moves the gems to their new cells.
    /// </summary>
    [GmMethod("ShuffleCol")]
    public bool GMShuffleCol(string[] parameters)
    {
        if (parameters.Length < 1)
        {
            DebugUtils.Log("Not enough parameters, usage shufflecol <colindex>");
            return false;
        }

        uint[] eids = DWGemManager.Instance.gemBoard.GemsInCol(uint.Parse(parameters[0]));
        if (eids == null) return false;

        uint[] shuffledEIDs = new uint[(uint) eids.Length];

        uint index = 0;

        for (uint i = 0; i < eids.Length; i++)
        {
            if (GemState.IsCrackInTimeGem(eids[i])) continue;

            shuffledEIDs[index] = eids[i];
            index++;
        }
        
        if (index > 1)
        {
            for (uint i = 0; i < index; i++)
            {
                uint otherindex;
                do
                {
                    otherindex = (uint) UnityEngine.Random.Range(0, (int) index);

                } while (otherindex == i);
                
                DWGemManager.Instance.gemBoard.SwapEID(shuffledEIDs[i], shuffledEIDs[otherindex]);
            }

            SeedSoundManager.PlaySound("51");
            MoveGems(false);
        }

        return true;
    }

    /// <summary>
    /// Works like ShuffleCol on a row: it compacts the movable gems, swaps each with a random
    /// different one when at least two exist, then plays the sound and moves the gems.
    /// </summary>
    [GmMethod("ShuffleRow")]
    public bool GMShuffleRow(string[] parameters)
    {
        if (parameters.Length < 1)
        {
            DebugUtils.Log("Not enough parameters, usage shufflerow <rowindex>");
            return false;
        }

        uint[] eids = DWGemManager.Instance.gemBoard.GemsInRow(uint.Parse(parameters[0]));
        if (eids == null) return false;

        uint[] shuffledEIDs = new uint[(uint) eids.Length];
        uint index = 0;

        for (uint i = 0; i < eids.Length; i++)
        {
            if (GemState.IsCrackInTimeGem(eids[i])) continue;

            shuffledEIDs[index] = eids[i];
            index++;
        }

        if (index > 1)
        {
            for (uint i = 0; i < index; i++)
            {
                uint otherindex;
                do
                {
                    otherindex = (uint) UnityEngine.Random.Range(0, (int) index);
                } while (otherindex == i);

                DWGemManager.Instance.gemBoard.SwapEID(shuffledEIDs[i], shuffledEIDs[otherindex]);
            }

            SeedSoundManager.PlaySound("51");
            MoveGems(false);
        }

        return true;
    }

    /// <summary>
    /// Flags every non-crack-in-time gem sprite's gem for deletion, destroys them and sets
    /// isLoadtestData for later board filling to read.
    /// </summary>
    [GmMethod("ChangeGemBoard")]
    public bool GMChangeGemBoard(string[] parameters)
    {
        foreach (GemSprite tmp in DWGemManager.Instance.gemSprites)
        {
            if (GemState.IsCrackInTimeGem(tmp.eID)) continue;

            DWGemManager.Instance.gems[tmp.eID].gemFlags = Gem.Flags.MarkedForDelete;
        }

        DestroyMarkedGems();

        isLoadtestData = true;

        return true;
    }

	/// <summary>
	/// Needs a name, which is passed to the match builder. The builder's result is returned.
	/// </summary>
	[GmMethod("TurnOnLoadGemData")]
	public bool GMTurnOnLoadGemData(string[] parameters)
	{
		if(parameters.Length < 1)
		{
			DebugUtils.LogWarning("Not enough parameters. usage TurnOnLoadGemData <Name>");
			return false ;
		}

		return gemMatchBuilder.ReStartGemBoardData(parameters[0]);
	}

	[GmMethod("TurnOffLoadGemData")]
	public bool GMTurnOffLoadGemData(string[] parameters)
	{
		gemMatchBuilder.isRunGemBoardData = false;
		return true;
	}

	/// <summary>
	/// Needs exactly three values. Row and column go through TryParse, and the third value is
	/// passed on as the target type text.
	/// </summary>
	[GmMethod("ConvertGemType")]
	public bool GMConvertGemType(string[] parameters)
	{
		if (parameters.Length != 3) return false;

		int row, col;
		if (!int.TryParse(parameters[0], out row))
		{
			DebugUtils.Log("Expecting to parse int --> " + parameters[0]);
			return false;
		}
		if (!int.TryParse(parameters[1], out col))
		{
			DebugUtils.Log("Expecting to parse int --> " + parameters[1]);
			return false;
		}
		return ConvertGemType(row, col, parameters[2]);
	}


    /// <summary>
    /// Swaps the gems at two board indices, then moves the gems on screen.
    /// </summary>
    [GmMethod("GemSwap")]
    public bool GMGemSwap(string[] parameters)
    {
        DWGemManager.Instance.gemBoard.SwapIndex(uint.Parse(parameters[0]), uint.Parse(parameters[1]));

        MoveGems(false);

        return true;
    }

    /// <summary>
    /// Goes back to Normal mode, zeroes the wave start time and clears isOpenTimeMode.
    /// </summary>
    [GmMethod("CloseTimeMode")]
    public bool GMCloseTimeMode(string[] parameters)
    {
        _modeType = ModeType.Normal;
        _NowWaveTime = 0.0f;
        Wnds timeWnds = (Wnds)DWUIManager.Instance.FindWndInstance(TimeUIEID);

        if (timeWnds != null)
        {
            timeWnds.visable = true;
        }
        isOpenTimeMode = false;
        return true;
    }

    /// <summary>
    /// Sets HP to 0 and refreshes the HP UI. It jumps to ON_LOSE only when the machine is not
    /// already in that state, so repeated calls do not re-enter it.
    /// </summary>
    [GmMethod("KillMe")]
    public bool GMKillMe(string[] parameters)
    {
        playerHp = 0;
        CallupdateHPUI();

        if (lsFiniteStatMachine.CurrentStateID != (int)LSFiniteStatMachine.LEVEL_STATE.ON_LOSE)
        {
            lsFiniteStatMachine.JumpToState((int)LSFiniteStatMachine.LEVEL_STATE.ON_LOSE, null);
        }

        return true;
    }

    /// <summary>
    /// Needs exactly two values, both passed as text to ConvertGemsA2B.
    /// </summary>
    [GmMethod("ConvertGemsA2B")]
    public bool GMConvertGemsA2B(string[] parameters)
    {
        if (parameters.Length != 2) return false;
        return ConvertGemsA2B(parameters[0], parameters[1]);
    }

    /// <summary>
    /// Always reloads the board test data named "testGemdata".
    /// </summary>
    [GmMethod("ReLoadGemBoardTestData")]
    public bool GMReLoadGemBoardTestData(string[] parameters)
    {
        gemMatchBuilder.ReLoadBoardTestXml("testGemdata");
        return true;
    }

    #region ~========== Stun ==========~

    /// <summary>
    /// Parameters are used as follows: [0] is the EID of the monster whose ability supplies the
    /// image, [1] is the character index, [2] is the turn count and [3] is the ability ID. The
    /// index is checked against the character list.
    /// </summary>
    [GmMethod("StunCharacter")]
    public bool GMStunCharacter(string[] parameters)
    {
        if (parameters.Length < 4) return false;
        int charIndex = int.Parse(parameters[1]);
        if (charIndex < 0 || charIndex >= DWCharacterManager.Instance.characterObjects.Count)
        {
            return false;
        }
        int turns = int.Parse(parameters[2]);

        #region ~ Stunned Resistance ~
        // The stunned-resistance perk may change the turn count. It also decides whether the
        // Resist label is shown.
        STUNNED_RESISTANCE_IPT stunned_gmIptdata = new STUNNED_RESISTANCE_IPT((int)PerkSkillSys.PERKSKILL_INDEX.STUNNED_RESISTANCE);
        stunned_gmIptdata.stunnedturn = turns;

        STUNNED_RESISTANCE_OPT stunned_gmOptdata = (STUNNED_RESISTANCE_OPT)Singleton<PerkSkillSys>.Instance.TriggetCommand(stunned_gmIptdata);

        turns = stunned_gmOptdata.stunnedturn;
        #endregion

        CharacterObject character = DWCharacterManager.Instance.characterObjects[charIndex];
        uint charEID = character.EID;

        DebugUtils.Log("Stunning EID: " + charEID + " for " + turns + " turns.");

        //获取技能Id
        int abilityId = DWMonsterManager.Instance.GetEnitybyEID<MonsterAbility>(uint.Parse(parameters[0])).GetImageByID(Int32.Parse(parameters[3]));
        AbilityImageContent _content = (AbilityImageContent)ContentManager.instance.findContent((uint)abilityId,ContentType.AbilityImage);
        // "skill_temp_attack" is used when no ability image content is found for the ID.
        String _imgName = "skill_temp_attack";
        if (_content != null)
        {
            _imgName = _content.getImageName();
        }
        
        character.RunStun(turns, _imgName);

        // The label fades in over 0.3 s, rises 20 units over 0.7 s and fades out over 0.6 s, about
        // 1.6 s in all. The completion handler then removes it from topMostLayer.
        if (stunned_gmOptdata.isShowResist)
        {
            FLabel Resist = new FLabel("FontDroid32", "Resist");
            Resist.alpha = 0.0f;
            Resist.x = character.x;
            Resist.y = character.y;
            Resist.scale = 1.5f;
            Resist.color = new Color(0.97865f, 0.86544f, 0.0f);
            topMostLayer.AddChild(Resist);


            //create alpha tween
            GoTween alphaTween = GalriVo.Utility.GoKitTween.Factory.CreateTween(Resist, 0.3f,
                                                                Configs.Alpha2One);

            //create move tween
            GoTweenConfig positionConfig = GalriVo.Utility.GoKitTween.Factory.PopConfig();
            GoTween positionTween = GalriVo.Utility.GoKitTween.Factory.CreateTween(Resist, 0.7f, 
                                                                positionConfig.floatProp("y", Resist.y + 20.0f, false));
            GalriVo.Utility.GoKitTween.Factory.PushConfig(positionConfig);

            //create fade out tween
            GoTween fadeoutTween = GalriVo.Utility.GoKitTween.Factory.CreateTween(Resist, 0.6f,
                                                                Configs.Alpha2Zero);

            //create tweenchain with alpha in, move, alpha out
            GoTweenChain tween = GalriVo.Utility.GoKitTween.Factory.CreateTweenChain().append(alphaTween).append(positionTween).append(fadeoutTween);

            //remove resist container when complete
            tween.setOnCompleteHandler((AbstractGoTween GoTweenChain) => 
                        { topMostLayer.RemoveChild(Resist); }
                        );

            tween.play();
        }

        return true;
    }

    /// <summary>
    /// Removes the stunned state for the character's EID, then its stun visuals, and plays a sound.
    /// </summary>
    [GmMethod("CureStunCharacter")]
    public bool GMCureStunCharacter(string[] parameters)
    {
        if (parameters.Length < 1) return false;
        int charIndex = int.Parse(parameters[0]);
        if (charIndex < 0 || charIndex >= DWCharacterManager.Instance.characterObjects.Count)
        {
            return false;
        }

        CharacterObject character = DWCharacterManager.Instance.characterObjects[charIndex];

        StunnedState.Destroy(character.EID);

        character.DestoryStun();


        SeedSoundManager.PlaySound("50");
        return true;
    }

    /// <summary>
    /// The debuff sprite index is read from the monster's StunnedState entry before Destroy is
    /// called. Tweens on the monster's sprite are then killed.
    /// </summary>
    [GmMethod("CureStunEnemy")]
    public bool GMCureStunEnemy(string[] parameters)
    {
        if (parameters == null || parameters.Length < 1)
        {
            DebugUtils.Log("Null or not enough parameters, usage RemoveStunEnemy <index>");
            return false;
        }
        int monsterIndex = int.Parse(parameters[0]);
        if (monsterIndex < 0 || monsterIndex >= DWMonsterManager.Instance.monsterObjects.Count)
        {
            return false;
        }

        MonsterObject monster = DWMonsterManager.Instance.monsterObjects[monsterIndex];
        if (monster == null)
        {
            DebugUtils.Log("MonsterObj was null @ index " + monsterIndex);
            return false;
        }
        int tmpindex = StunnedState.entities[monster.EID].spriteIndex;
        monster.RemoveDeBuffByIndex(tmpindex);
        StunnedState.Destroy(monster.EID);

        Go.killAllTweensWithTarget(monster._sprite);

        return true;
    }
    #endregion

    [GmMethod("JumpGameState")]
    public bool GMJumpGameState(string[] parameters)
    {

        if (parameters.Length < 1)
        {
            DebugUtils.Log("Not enough parameters, usage JumpGameState <stateindex>");
            return false;
        }

        // Input 2 maps to ON_CLEANUP1 and 14 maps to ON_CLEANUP. Any other number is used directly
        // as a level state ID.
        int tmpindex = int.Parse(parameters[0]);
        if (tmpindex == 2) 
        {
            tmpindex = (int)LSFiniteStatMachine.LEVEL_STATE.ON_CLEANUP1;
        } 
        else if (tmpindex == 14)
        {
            tmpindex = (int)LSFiniteStatMachine.LEVEL_STATE.ON_CLEANUP;
        }

        lsFiniteStatMachine.JumpToState(tmpindex, null);
        return true;
    }

    /// <summary>
    /// Rolls a gift by ID and returns false if there is no gift or it has no parameters. Otherwise
    /// it logs each parameter as "(n) [key] :value", numbered from 0, and adds the gift to the
    /// user's gift list.
    /// </summary>
    [GmMethod("rollgift")]
    public bool GMRollGift(string[] parameters)
    {
        if (parameters.Length < 1)
        {
            DebugUtils.Log("Not enough parameters, usage rollgift <id>");
            return false;
        }
        int id = Int32.Parse(parameters[0]);
        Gift k = DropSys.Instance.RollByID(id);

        if (k == null)
        {
            return false;
        }

        string retstr = "I get the Gift :";

        int sstmp_index = 0;
        if (k.GiftParameters.Count <= 0)
        {
            return false;
        }

        foreach (KeyValuePair<string, string> sstmp in k.GiftParameters)
        {
            retstr = retstr + "  (" + sstmp_index++ + ")  [" + sstmp.Key + "] :" + sstmp.Value;
        }

        DebugUtils.Log(retstr);

        UserData.Instance.data.giftdatalist.Add(k);
        return true;
    }
    #endregion
}
