/*
 * Debug console commands for the level scene. Each method tagged GmMethod takes the command's
 * arguments as a string array, checks how many there are, parses them with the int, float or bool
 * Parse methods, and then drives game systems directly: it adds or removes status states on
 * characters, monsters and gems, plays effects and number animations, locks the gem board into a
 * tutorial path, changes scene fields such as the mode type, touch time and wave display, and
 * shows UI layers. A command returns false when it gets too few arguments or a value it rejects. A
 * malformed number makes Parse throw rather than return false; only enablemonkey uses TryParse.
 * Two commands chain into others: PierceEnemy calls GMApplyEffect, and callmonsterattackbyindex
 * reissues MonsterAttack through GMTool.
 */
using UnityEngine;
using System.Collections.Generic;
using GalriVo;
using GalriVo.Packets;
using GalriVo.UIFramework;
using GalriVo.MonsterFramework;
using GalriVo.GemFramework;
using GalriVo.CharacterFramework;
using GalriVo.EverythingFramework;
using System.Linq;
using GalriVo.ItemFramework;
using GalriVo.BattleFramework;
using GalriVo.DialogStoryFramework;
using GalriVo.DialogStoryComponents;
using GalriVo.GeneralComponents;
using GalriVo.Utility.Animation;
using GalriVo.Effects;
using GalriVo.Utility.Tools;
using GalriVo.HintFramework;
using GalriVo.NoticeFramework;
using GalriVo.PopUIFramework;
using GalriVo.DropFramework;
using GalriVo.Utility;
using GalriVo.Utility.GoKitTween;
using GalriVo.DoctorWho;
using GalriVo.ComboFramework;
using GalriVo.DoctorWho.Config;
using GalriVo.ComboSys;


public partial class LevelScene : Scene, FSingleTouchableInterface, GemComboDestroyEventListen, BasicGemGameInterface
{

    #region CommandLine

    #region monster

    /// <summary>
    /// Puts a poison state on a character for parameters[1] turns at parameters[2] percent. Three
    /// arguments are required, but parameters[0] is not read, so the target is always
    /// characterObjects[0]. An empty team makes the indexer throw.
    /// </summary>
    [GmMethod("PoisonCharacter")]
    public bool GMPoisonCharacter(string[] parameters)
    {
        if (parameters.Length < 3)
        {
            DebugUtils.LogWarning("Not enough parameters. usage PoisonCharacter <EID><turn><percentage>");
            return false;
        }
        int characterIndex = 0;
        int turn = int.Parse(parameters[1]);
        CharacterObject co = DWCharacterManager.Instance.characterObjects[characterIndex];
        uint eid = co.EID;
        DebugUtils.Log("Poison EID: " + eid + " for " + turn + " turns.");
        float percentage = float.Parse(parameters[2]);
        // The same fixed origin name is passed to every character status these commands create.
        string originname = "skill_temp_attack";
        PoisonState.Create(eid, turn, percentage, originname);
        SeedSoundManager.PlaySound("34", 1.0f);
        return true;
    }

    /// <summary>
    /// Puts a time bomb on characterObjects[0] that lasts parameters[1] turns and deals
    /// parameters[2] damage. As with PoisonCharacter, parameters[0] is not read.
    /// </summary>
    [GmMethod("TimeBombToCharacter")]
    public bool GMTimeBombToCharacter(string[] parameters)
    {
        if (parameters.Length < 3)
        {
            DebugUtils.LogWarning("Not enough parameters. usage TimeBombToCharacter <EID><turn><damage>");
            return false;
        }
        int characterIndex = 0;
        int turn = int.Parse(parameters[1]);
        CharacterObject co = DWCharacterManager.Instance.characterObjects[characterIndex];
        uint eid = co.EID;
        int damage = int.Parse(parameters[2]);
        string originname = "skill_temp_attack";
        DebugUtils.Log("[TimeBombToCharacter] targeteid: " + eid + " Timeturn: " + turn + " Damage: " + damage);
        TimeBombState.Create(eid, turn, damage, originname);
        SeedSoundManager.PlaySound("34", 1.0f);
        return true;
    }

    /// <summary>
    /// Puts a life tap state on characterObjects[0] for parameters[1] turns with parameters[2]
    /// damage, using the same argument layout and target choice as TimeBombToCharacter.
    /// </summary>
    [GmMethod("LifeTapToCharacter")]
    public bool GMLifeTapToCharacter(string[] parameters)
    {
        if (parameters.Length < 3)
        {
            DebugUtils.LogWarning("Not enough parameters. usage LifeTapToCharacter <EID><turn><damage>");
            return false;
        }
        int characterIndex = 0;
        int turn = int.Parse(parameters[1]);
        CharacterObject co = DWCharacterManager.Instance.characterObjects[characterIndex];
        uint eid = co.EID;
        int damage = int.Parse(parameters[2]);
        string originname = "skill_temp_attack";
        DebugUtils.Log("[LifeTapToCharacter] targeteid: " + eid + " Timeturn: " + turn + " Damage: " + damage);
        LifeTapState.Create(eid, turn, damage,originname);
        SeedSoundManager.PlaySound("34", 1.0f);

        return true;
    }


    /// <summary>
    /// Unlike the other character commands, the seconds come before the turn count here. "x 2 3"
    /// reduces move time by 2 seconds for 3 turns. MoveTimeState.Create takes them in the order
    /// turn, seconds. No sound is played.
    /// </summary>
    [GmMethod("DecreaseMoveTimeCharacter")]
    public bool GMDecreaseMoveTimeCharacter(string[] parameters)
    {
       
        if (parameters.Length < 3)
        {
            DebugUtils.LogWarning("Not enough parameters. usage DecreaseMoveTimeCharacter <EID><seconds><turn>");
            return false;
        }
        int characterIndex = 0;
        int d_seconds = int.Parse(parameters[1]);

        int turn = int.Parse(parameters[2]);

        CharacterObject co = DWCharacterManager.Instance.characterObjects[characterIndex];

        uint eid = co.EID;
        string originname = "skill_temp_attack";
        DebugUtils.Log("[GMDecreaseMoveTimeCharacter] targeteid: " + eid + " timeturn: " + turn + " seconds: " + d_seconds);
        GalriVo.GeneralComponents.MoveTimeState.Create(eid, turn, d_seconds, originname);
      
        return true;
    }
    /// <summary>
    /// Sets the touch wait time to 5 minus parameters[0] for parameters[1] turns. For example, "1.5
    /// 3" gives a wait of 3.5 for 3 turns. Here parameters[0] is the time, not an EID, and a
    /// negative value makes the wait longer than 5.
    /// </summary>
    [GmMethod("DecreaseTouchTime")]
    public bool GMDecreaseTouchTime(string[] parameters)
    {
        if (parameters.Length < 2)
        {
            DebugUtils.LogWarning("Not enough parameters. usage DecreaseTouchTime <time><turn>");
            return false;
        }

        _TouchWaitTime = 5 - float.Parse(parameters[0]);
        _TouchTimeTurn = int.Parse(parameters[1]);

        SeedSoundManager.PlaySound("80", 1.0f);
        return true;
    }
    /// <summary>
    /// Pierces the monster the battle system has picked. If none is picked (EID 0), it pierces a
    /// random monster; the integer Random.Range excludes its upper bound, so the index runs from 0
    /// to Count-1. Only parameters[1], the turn count, is read.
    /// </summary>
    [GmMethod("PierceEnemy")]
    public bool GMPierceEnemy(string[] parameters)
    {
        if (parameters.Length < 2)
        {
            DebugUtils.LogWarning("Not enough parameters. usage PierceEnemy <EID><turn>");
            return false;
        }
        MonsterObject mo;
        if (battleSys.pickedMonsterEID == 0)
        {
            int index = Random.Range(0, DWMonsterManager.Instance.monsterObjects.Count);
            mo = DWMonsterManager.Instance.monsterObjects[index];
        }
        else
        {
            mo = DWMonsterManager.Instance.GetMonsterObjByEID(battleSys.pickedMonsterEID);
        }
        int turn = int.Parse(parameters[1]);
        uint eid = mo.EID;
        DebugUtils.Log("Pierce EID: " + eid + " for " + turn + " turns.");
        PierceState.Create(eid, turn);
        // GMApplyEffect takes a monster index as a string, not an EID, so the EID is converted
        // back to its index first.
        int inindex = DWMonsterManager.Instance.GetIndexByEID(eid);
        GMApplyEffect(new string[] { "PosionSmoke", inindex.ToString() });
        return true;
    }

    /// <summary>
    /// Takes an index into monsterObjects, not an EID. Any index outside 0..Count-1 returns false
    /// before any state is touched.
    /// </summary>
    [GmMethod("CurePoisonEnemy")]
    public bool GMCurePoisonEnemy(string[] parameters)
    {
        if (parameters.Length < 1)
        {
            DebugUtils.LogWarning("Not enough parameters. usage CurePoisonEnemy <index>");
            return false;
        }

        int monsterIndex = int.Parse(parameters[0]);
        if (monsterIndex < 0 || monsterIndex >= DWMonsterManager.Instance.monsterObjects.Count)
        {
            return false;
        }
        MonsterObject mo = DWMonsterManager.Instance.monsterObjects[monsterIndex];
        // The poison state's sprite index is read first so the matching debuff icon can be removed
        // from the monster. Only then is the state itself destroyed.
        int stateIndex = PoisonState.entities[mo.EID].spriteIndex;
        mo.RemoveDeBuffByIndex(stateIndex);
        PoisonState.Destroy(mo.EID);
        return true;
    }

    /// <summary>
    /// Same flow as CurePoisonEnemy, for the time bomb state, and it also plays a sound when the
    /// cure is applied.
    /// </summary>
    [GmMethod("CureTimeBombInEnemy")]
    public bool GMCureTimeBombInEnemy(string[] parameters)
    {
        if (parameters.Length < 1)
        {
            DebugUtils.LogWarning("Not enough parameters. usage CureTimeBombInEnemy <index>");
            return false;
        }

        int monsterIndex = int.Parse(parameters[0]);
        if (monsterIndex < 0 || monsterIndex >= DWMonsterManager.Instance.monsterObjects.Count)
        {
            return false;
        }
        MonsterObject mo = DWMonsterManager.Instance.monsterObjects[monsterIndex];
        int stateIndex = TimeBombState.entities[mo.EID].spriteIndex;
        mo.RemoveDeBuffByIndex(stateIndex);
        TimeBombState.Destroy(mo.EID);
        SeedSoundManager.PlaySound("50", 1.0f);
        return true;
    }

    #endregion

    #region Effecting
    /// <summary>
    /// Floats a number from (PosX, PosY) to a random end point 50 to 130 units away, at an angle
    /// between 25 and 155 degrees. Sine is positive across that range, so dy is always positive.
    /// For example, angle 90 and distance 100 give dx≈0 and dy=100.
    /// </summary>
    [GmMethod("RunHpRadianAni")]
    public bool GMRunHpRadianAni(string[] parameters)
    {
        if (parameters.Length < 6)
        {
            DebugUtils.LogWarning("Not enough parameters. usage RunHpRadianAni <Value><Type><ColorType><PosX><PosY><scale>");
            return false;
        }

        float randomAngle = Random.Range(25f, 155f);
        float randomDistance = Random.Range(50f, 130f);

        float dx = Mathf.Cos(Mathf.Deg2Rad * (randomAngle)) * randomDistance;
        float dy = Mathf.Sin(Mathf.Deg2Rad * (randomAngle)) * randomDistance;

        int value = int.Parse(parameters[0]);
        DamageNumberType type = (DamageNumberType)int.Parse(parameters[1]);
        GemColorType effectColor = (GemColorType)int.Parse(parameters[2]);
        float posX = float.Parse(parameters[3]);
        float posY = float.Parse(parameters[4]);
        bool isScale = bool.Parse(parameters[5]);

        // Starts from black and adds the color, so each listed case ends with exactly the given
        // RGB. STONE and any color not listed stay black.
        Color effectBaseColor = Color.black;
        switch (effectColor)
        {
            case GemColorType.BLACK:
                effectBaseColor = effectBaseColor + new Color(0.57f, 0.57f, 0.57f);
                break;
            case GemColorType.BLUE:
                effectBaseColor = effectBaseColor + new Color(0.0f, 0.66f, 1.0f);
                break;
            case GemColorType.GREEN:
                effectBaseColor = effectBaseColor + new Color(0.0f, 0.58f, 0.33f);
                break;
            case GemColorType.PINK:
                effectBaseColor = effectBaseColor + new Color(0.78f, 0.39f, 0.9f);
                break;
            case GemColorType.RED:
                effectBaseColor = effectBaseColor + new Color(0.58f, 0.19f, 0.0f);
                break;
            case GemColorType.STONE:
                break;
            case GemColorType.YELLOW:
                effectBaseColor = effectBaseColor + new Color(1.0f, 0.78f, 0.21f);
                break;
        }

        DamageNumberAnimation dnAni = new DamageNumberAnimation(0, 700, value, type, new Vector2(posX, posY), new Vector2(posX + dx, posY + dy), isScale);
        dnAni.SetDamageNumberInfo(effectBaseColor);
        dnAni.Play();

        return true;
    }

    /// <summary>
    /// Only parameters[1] is used, as the target value of the jump text. The duration in
    /// parameters[0] is not read. If texteffect is null nothing plays, but the command still
    /// returns true.
    /// </summary>
    [GmMethod("RunJumpText")]
    public bool GMRunJumpText(string[] parameters)
    {
        if (parameters.Length < 2)
        {
            DebugUtils.LogWarning("Not enough parameters. usage RunJumpText <Duration><TextValue>");
            return false;
        }

        int textValue = int.Parse(parameters[1]);

        if (texteffect != null)
        {
            texteffect.ToTextValue = textValue;
            texteffect.PlayEffect();
        }

        return true;
    }
    #endregion

    #region SpirteShield

    /// <summary>
    /// Gives the gem at (col, row) a double state for 99 turns. It then shows the net of double
    /// minus sub as a plus or minus marker. For example, double 30 and sub 10 give +20, so gem_plus
    /// fades in. Double 20 and sub 20 give 0, so both states are destroyed and the marker fades
    /// out.
    /// </summary>
    [GmMethod("DoubleToGemByColRow")]
    public bool GMDoubleToGemByColRow(string[] parameters)
    {
        if (parameters.Length < 3)
        {
            DebugUtils.LogWarning("Not enough parameters. usage DoubleToGemByColRow <col><row><percentage>");
            return false;
        }

        uint col = uint.Parse(parameters[0]);
        uint row = uint.Parse(parameters[1]);
        float percentage = float.Parse(parameters[2]);
        uint eid = DWGemManager.Instance.gemBoard.GetGemAtColRow(col, row);

        DoubleState.Create(eid, 99, percentage);

        // Checked after Create because the marker sprite and percentage are read from
        // DoubleState.entities, which must hold this gem.
        if (DoubleState.IsDouble(eid))
        {
            FSprite commandSprite = GemSprite.DoubleSprites[eid];
            float currentPercentage = DoubleState.entities[eid].percentage;
            if (SubState.IsSub(eid))
            {
                currentPercentage -= SubState.entities[eid].percentage;
            }

            // val stays empty only when the net is exactly zero, and that branch never assigns it
            // to the sprite.
            string val = string.Empty;
            if (currentPercentage < 0)
            {
                val = "gem_minus";
            }
            else if (currentPercentage > 0)
            {
                val = "gem_plus";
            }

            float alpha = 0.0f;

            if (currentPercentage != 0.0f)
            {
                commandSprite.element = Futile.atlasManager.GetElementWithName(val);
                commandSprite.Redraw(false, false);
                alpha = 1.0f;
            }
            else
            {
                DoubleState.Destroy(eid);
                SubState.Destroy(eid);
            }

            // The gem sprite can be missing for this EID, so the transform effect plays only when
            // it is found.
            GemSprite testgemsp = DWGemManager.Instance.FindGemWithEID(eid);
            if (testgemsp != null)
            {
                testgemsp.ApplyGemEffect("GemTransform", false);
            }

            // The tween config is taken from the factory pool, used to fade the marker alpha to 1
            // or 0 over 0.5 seconds, and then returned to the pool.
            GoTweenConfig config = Factory.PopConfig().floatProp("alpha",alpha,false);
            Factory.CreateGoTo(commandSprite, 0.5f, config);
            Factory.PushConfig(config);
        }

        return true;
    }


    /// <summary>
    /// For every gem whose type list contains parameters[2], adds a sub state for 99 turns and
    /// redraws the net marker. The net is the double percentage minus the sub percentage, so sub 15
    /// with double 5 gives -10 and gem_minus. parameters[0] is not read. Returns true only if at
    /// least one gem matched.
    /// </summary>
    [GmMethod("SubToGemByHealType")]
    public bool GMSubToGemByHealType(string[] parameters)
    {
        if (parameters.Length < 3)
        {
            DebugUtils.LogWarning("Not enough parameters. usage SubToGemByHealType <EID><percentage><color>");
            return false;
        }

        float percentage = float.Parse(parameters[1]);
        int color = int.Parse(parameters[2]);
        bool isSub = false;
        foreach (GemSprite gem in DWGemManager.Instance.gemSprites)
        {
            uint[] gemtypes = DWGemManager.Instance.gemtypes[gem.eID].types.ToArray();
            if (gemtypes.Contains((uint)color))
            {
                SubState.Create(gem.eID, 99, percentage);

                if (SubState.IsSub(gem.eID))
                {
                    FSprite commandSprite = GemSprite.DoubleSprites[gem.eID];
                    // Starts from the negated sub value and then adds any double, the mirror of
                    // the calculation in DoubleToGemByColRow.
                    float currentPercentage = -SubState.entities[gem.eID].percentage;
                    if (DoubleState.IsDouble(gem.eID))
                    {
                        currentPercentage += DoubleState.entities[gem.eID].percentage;
                    }
                    string val = string.Empty;
                    if (currentPercentage > 0)
                    {
                        val = "gem_plus";
                    }
                    else if (currentPercentage < 0)
                    {
                        val = "gem_minus";
                    }

                    float alpha = 0.0f;
                    if (currentPercentage != 0.0f)
                    {
                        commandSprite.element = Futile.atlasManager.GetElementWithName(val);
                        commandSprite.Redraw(false, false);
                        alpha = 1.0f;
                    }
                    else
                    {
                        DoubleState.Destroy(gem.eID);
                        SubState.Destroy(gem.eID);
                    }

                    // Plays the gem effect at the gem's board position for each gem whose sub
                    // state was applied.
                    EffectManager.Instance.PlayEffect("Gems", DWGemManager.Instance.FindGemWithEID(gem.eID).GetPosition());
                    GoTweenConfig config = Factory.PopConfig().floatProp("alpha",alpha,false);
                    Factory.CreateGoTo(commandSprite, 0.5f, config);
                    Factory.PushConfig(config);
                    isSub = true;
                }
            }
        }

        return isSub;
    }

    /// <summary>
    /// Removes the sub state from every gem of type parameters[1] and fades its marker to zero. A
    /// color of -1 matches every gem. Gems without a sub state are skipped, and the command always
    /// returns true.
    /// </summary>
    [GmMethod("CureSubGemByType")]
    public bool GMCureSubGemByType(string[] parameters)
    {
        if (parameters.Length < 2)
        {
            DebugUtils.LogWarning("Not enough parameters. usage CureSubGemByType <EID><gemtype>");
            return false;
        }

        int color = int.Parse(parameters[1]);
        foreach (GemSprite gem in DWGemManager.Instance.gemSprites)
        {
            uint[] gemtypes = DWGemManager.Instance.gemtypes[gem.eID].types.ToArray();
            bool sameType = false;
            if (gemtypes.Contains((uint)color))
            {
                sameType = true;
            }
            else if (color == -1)
            {
                sameType = true;
            }
            if (sameType)
            {
                if (SubState.IsSub(gem.eID))
                {
                    FSprite commandSprite = GemSprite.DoubleSprites[gem.eID];
                    SubState.Destroy(gem.eID);
                    EffectManager.Instance.PlayEffect("Gems", DWGemManager.Instance.FindGemWithEID(gem.eID).GetPosition());
                    Factory.CreateGoTo(commandSprite, 0.5f, Configs.Alpha2Zero);
                }
            }
        }

        return true;
    }
    #endregion

    #region GemState CMD

    /// <summary>
    /// Logs every monster EID and then every character EID. Each is prefixed with a counter that
    /// restarts at 0 for each group.
    /// </summary>
    [GmMethod("ShowAllEID")]
    public bool GMShowAllEID(string[] parameters)
    {
        int index = 0;
        foreach (uint type in DWMonsterManager.Instance.GetAllEID())
        {
            DebugUtils.Log("(" + index++ + ")Monster EID :" + type);
        }

        index = 0;
        foreach (uint type in DWCharacterManager.Instance.GetAllEID())
        {
            DebugUtils.Log("(" + index++ + ")Character EID :" + type);
        }

        return true;
    }

    /// <summary>
    /// Turns the gem at (column, row) into an obstacle through SetGemToObstacle with its last flag
    /// set to true. The sound plays only when that call reports success, but the command returns
    /// true either way.
    /// </summary>
    [GmMethod("SetCrackInTime")]
    public bool GMSetCrackInTime(string[] parameters)
    {
        if (parameters.Length < 2)
        {
            DebugUtils.LogWarning("Not enough parameters. usage SetCrackInTime <column><row>");
            return false;
        }

        int l = int.Parse(parameters[0]);
        int h = int.Parse(parameters[1]);
        uint heid = DWGemManager.Instance.gemBoard.GetGemAtColRow((uint)l, (uint)h);

        if (SetGemToObstacle(DWGemManager.Instance.FindGemWithEID(heid), l, h, true))
        {
            SeedSoundManager.PlaySound("79", 1.0f);
        }
        return true;
    }

    /// <summary>
    /// Locks the board to one drag path for a tutorial. The path runs along the start row to the
    /// end column, then along that column to the end row. For example, start (0,0) to end (2,1)
    /// marks (1,0), (2,0) and (2,1). The start gem stays Normal, so it is the only gem the player
    /// can pick up.
    /// </summary>
    [GmMethod("tutorialGem")]
    public bool GMTutorialGem(string[] parameters)
    {
        if (parameters.Length < 4)
        {
            DebugUtils.LogWarning("Not enough parameters. usage tutorialGem <startcol><startrow><endcol><endrow>");
            return false;
        }

        int startCol = int.Parse(parameters[0]);
        int startRow = int.Parse(parameters[1]);
        int endCol = int.Parse(parameters[2]);
        int endRow = int.Parse(parameters[3]);
        uint startPos = DWGemManager.Instance.gemBoard.GetGemAtColRow((uint)startCol, (uint)startRow);
        uint endPos = DWGemManager.Instance.gemBoard.GetGemAtColRow((uint)endCol, (uint)endRow);

        // Both cells resolve to gem EIDs, so equal EIDs mean the same cell, and a path needs two
        // distinct gems.
        if (startPos == endPos)
        {
            DebugUtils.LogWarning("At least two points");
            return false;
        }

        _tutorialData.OpenTutorialGem(new TutorialData.RowColData(startCol, startRow, startPos), new TutorialData.RowColData(endCol, endRow, endPos));

        // This loop moves startCol step by step until it reaches endCol, so the row loop after it
        // walks down the end column. Each path gem gets Round 1000 and DoNotPicked and is appended
        // to pathData in order.
        while (startCol != endCol)
        {
            startCol = startCol < endCol ? startCol + 1 : startCol - 1;
            uint gemeid = DWGemManager.Instance.gemBoard.GetGemAtColRow((uint)startCol, (uint)startRow);
            DWGemManager.Instance.gemStates[gemeid].Round = 1000;
            DWGemManager.Instance.gemStates[gemeid].stateType = GemState.StateType.DoNotPicked;
            _tutorialData.pathData.Add(new TutorialData.RowColData(startCol, startRow, gemeid));
        }
        while (startRow != endRow)
        {
            startRow = startRow < endRow ? startRow + 1 : startRow - 1;
            uint gemeid = DWGemManager.Instance.gemBoard.GetGemAtColRow((uint)startCol, (uint)startRow);
            DWGemManager.Instance.gemStates[gemeid].Round = 1000;
            DWGemManager.Instance.gemStates[gemeid].stateType = GemState.StateType.DoNotPicked;
            _tutorialData.pathData.Add(new TutorialData.RowColData(startCol, startRow, gemeid));
        }

        // Path gems are already DoNotPicked by now, so this pass changes only gems still Normal,
        // apart from the start gem. It makes them DoNotPickedAndSwap.
        foreach (GemSprite gem in DWGemManager.Instance.gemSprites)
        {
            if (DWGemManager.Instance.gemStates[gem.eID].stateType == GemState.StateType.Normal)
            {
                if (gem.eID != startPos)
                {
                    DWGemManager.Instance.gemStates[gem.eID].Round = 1000;
                    DWGemManager.Instance.gemStates[gem.eID].stateType = GemState.StateType.DoNotPickedAndSwap;
                }
            }
        }

        return true;
    }

    /// <summary>
    /// Resets every gem state to Normal except CrackInTime, which is left alone. Round values are
    /// not reset.
    /// </summary>
    [GmMethod("CureAllGemState")]
    public bool GMCureAllGemState(string[] parameters)
    {
        foreach (var state in DWGemManager.Instance.gemStates)
        {
            if (state.Value.stateType == GemState.StateType.CrackInTime)
                continue;
            else
                state.Value.stateType = GemState.StateType.Normal;
        }
        return true;
    }

    #endregion

    #region VictoryShine
    /// <summary>
    /// Logs the rectangle and then plays count yellow ShinyStar effects at random points inside it.
    /// A count below 1 is rejected, but only after the rectangle has been logged.
    /// </summary>
    [GmMethod("victoryShinStar")]
    public bool GMVictoryShinStar(string[] parameters)
    {
        if (parameters.Length < 5)
        {
            DebugUtils.LogWarning("Not enough parameters. usage victoryShinStar <left><top><width><height><count>");
            return false;
        }

        float left = float.Parse(parameters[0]);
        float top = float.Parse(parameters[1]);
        float width = float.Parse(parameters[2]);
        float height = float.Parse(parameters[3]);

        Rect rect = new Rect(left, top, width, height);

        DebugUtils.Log("rect : left[" + left + "]  top[" + top + "]  width[" + width + "]  height[" + height + "]");

        int count = int.Parse(parameters[4]);
        if (count < 1)
        {
            DebugUtils.LogWarning("count must be greater than one");
            return false;
        }
        for (int i = 0; i < count; i++)
        {
            EffectManager.Instance.PlayEffectRandomInRect("ShinyStar", rect, Color.yellow);
        }

        return true;
    }

    #endregion
    #region Combo相關

    /// <summary>
    /// Any value above 0 turns the wave display on. Zero or a negative value turns it off.
    /// </summary>
    [GmMethod("isshowdisplaywave")]
    public bool GMIsShowDisplayWave(string[] parameters)
    {
        if (parameters.Length < 1)
        {
            DebugUtils.LogWarning("Not enough parameters. usage isshowdisplaywave <value>");
            return false;
        }

        _isDisplayWave = int.Parse(parameters[0]) > 0 ? true:false;
        return true;
    }

    /// <summary>
    /// Passes the given combo count straight to onDisplayComboShield.
    /// </summary>
    [GmMethod("isshowdisplaycomboshield")]
    public bool GMIsShowDisolayComboShield(string[] parameters)
    {
        if (parameters.Length < 1)
        {
            DebugUtils.LogWarning("Not enough parameters. usage isshowdisplaycomboshield <combo>");
            return false;
        }
        int tempcombo = int.Parse(parameters[0]);
        this.onDisplayComboShield(tempcombo);
        return true;
    }
    #endregion

    #region CallMonsterAttack
    /// <summary>
    /// Converts a monsterObjects index to its EID and reissues the request as a MonsterAttack
    /// command with arguments EID, "1" and "YES". That command's result is returned.
    /// </summary>
    [GmMethod("callmonsterattackbyindex")]
    public bool GMCallMonsterAttackByIndex(string[] parameters)
    {
        if (parameters.Length < 1)
        {
            DebugUtils.LogWarning("Not enough parameters. usage callmonsterattackbyindex <index>");
            return false;
        }
        int index = int.Parse(parameters[0]);
        uint monstereid = DWMonsterManager.Instance.monsterObjects[index].EID;

        return GalriVo.Utility.Tools.GMTool.HandleSingleCommandAndReturnResult("MonsterAttack", new string[] { monstereid.ToString(), "1", "YES" });
    }
    #endregion

    #region TutorialMode
    /// <summary>
    /// Sets only the mode type back to Normal. Tutorial data and gem states are left as they are.
    /// </summary>
    [GmMethod("closetutorialmode")]
    public bool GMCloseTutorialMode(string[] parameters)
    {
        this._modeType = ModeType.Normal;
        return true;
    }
    #endregion

    #region CD閃爍
    /// <summary>
    /// Decrements skill cooldown by parameters[1] and runs the trigger animation. Any index at or
    /// beyond the team size applies this to every character. For example, "9 2" on a
    /// three-character team lowers all three cooldowns by 2.
    /// </summary>
    [GmMethod("assignskillcd")]
    public bool GMAssignSkillCD(string[] parameters)
    {
        if (parameters.Length < 2)
        {
            DebugUtils.LogWarning("Not enough parameters. usage assignskillcd <index><cd>");
            return false;
        }

        int charindex = int.Parse(parameters[0]);

        if (charindex >= DWCharacterManager.Instance.characterObjects.Count)
        {
            for (int i = 0; i < DWCharacterManager.Instance.characterObjects.Count; i++)
            {
                uint characteid = DWCharacterManager.Instance.characterObjects[i].EID;
                DWCharacterManager.Instance.GetEnitybyEID<CharacterAbility>(characteid).Decrement(int.Parse(parameters[1]));
                DWCharacterManager.Instance.characterObjects[i].RunTriggerAni();
            }
        }
        else
        {
            uint characteid = DWCharacterManager.Instance.characterObjects[charindex].EID;
            DWCharacterManager.Instance.GetEnitybyEID<CharacterAbility>(characteid).Decrement(int.Parse(parameters[1]));
            DWCharacterManager.Instance.characterObjects[charindex].RunTriggerAni();
        }
        return true;
    }
    #endregion

    #region Modify monster ability damage ui
    /// <summary>
    /// Calls ShowAbilityUI on every monster currently in monsterObjects.
    /// </summary>
    [GmMethod("showallmonsterabilityui")]
    public bool GMShowAllMonsterAbilityUI(string[] parameters)
    {
        foreach (var obj in DWMonsterManager.Instance.monsterObjects)
        {
            obj.ShowAbilityUI();
        }
        return true;
    }
    #endregion

    #region DialogStory

    /// <summary>
    /// Removes every child node from topMostLayer, whatever added it.
    /// </summary>
    [GmMethod("removeallintoplayer")]
    public bool GMRemoveAllInTopLayer(string[] parameters)
    {
        this.topMostLayer.RemoveAllChildren();
        return true;
    }

    /// <summary>
    /// Sets a property on a named sprite in the current dialog story layer by reflection. For
    /// example, "dssprite hero alpha 0.5" looks up alpha, converts "0.5" to the property's type and
    /// assigns it. The property name lookup is case-sensitive. A value that cannot convert to the
    /// property type makes ChangeType throw.
    /// </summary>
    [GmMethod("dssprite")]
    public bool GMDialogStorySprite(string[] parameters)
    {
        if (parameters.Length < 3)
        {
            DebugUtils.LogWarning("Not enough parameters. usage dialogstorysprite <name><Property><Value>");
            return false;
        }
        uint eid = DialogStorySys.Instance.EID;
        DSSpriteInLayer dssl = DialogStoryManager.Instance.GetEnitybyEID<DSSpriteInLayer>(eid);
        if (dssl.Sprites.ContainsKey(parameters[0]) == false)
        {
            return false;
        }

        FSprite sp = dssl.Sprites[parameters[0]];

        System.Reflection.PropertyInfo p = sp.GetType().GetProperty(parameters[1]);
        if (p == null)
        {
            DebugUtils.LogWarning("it does not has this property");
            return false;
        }
        System.Type t = p.PropertyType;

        p.SetValue(sp, System.Convert.ChangeType(parameters[2], t), null);

        return true;
    }

    /// <summary>
    /// Adds the named sprite to the layer of the current dialog story entity, which
    /// DialogStorySys.Instance.EID selects.
    /// </summary>
    [GmMethod("SetSpriteToLayer")]
    public bool GMSetSpriteToLayer(string[] parameters)
    {
        if (parameters.Length < 1)
        {
            DebugUtils.LogWarning("Not enough parameters. usage SetSpriteToLayer <name>");
            return false;
        }

        uint eid = DialogStorySys.Instance.EID;
        DSSpriteInLayer dssl = DialogStoryManager.Instance.GetEnitybyEID<DSSpriteInLayer>(eid);
        dssl.AddSprite(parameters[0]);
        return true;
    }

    /// <summary>
    /// Removes the named sprite from the current dialog story entity's layer.
    /// </summary>
    [GmMethod("RemoveSpriteFromLayer")]
    public bool GMRemoveSpriteFromLayer(string[] parameters)
    {
        if (parameters.Length < 1)
        {
            DebugUtils.LogWarning("Not enough parameters. usage RemoveSpriteFromeLayer <name>");
            return false;
        }
        uint eid = DialogStorySys.Instance.EID;
        DSSpriteInLayer dssl = DialogStoryManager.Instance.GetEnitybyEID<DSSpriteInLayer>(eid);
        dssl.DelSprite(parameters[0]);
        return true;
    }

    #endregion

    #region display victory
    /// <summary>
    /// Runs the scene's victory display directly, without any battle state checks in this method.
    /// </summary>
    [GmMethod("victory")]
    public bool GMVictory(string[] parameters)
    {
        this.onDisplayVictory();
        return true;
    }
    #endregion

    #region Show team Layer

    /// <summary>
    /// Makes the team layer, its background and foreground layers, and the gem board background
    /// visible. No command here hides them again.
    /// </summary>
    [GmMethod("ShowTeamLayer")]
    public bool GMShowTeamLayer(string[] parameters)
    {
        this.teamLayer.isVisible = true;
        this.teamLayerBG.isVisible = true;
        this.teamLayerFG.isVisible = true;
        this.gemBoardBg.visable = true;

        return true;
    }


    #endregion

    #region Add DropRate

    /// <summary>
    /// Assigns the drop rate bonus rather than adding to it, so repeated calls replace the earlier
    /// value.
    /// </summary>
    [GmMethod("AddDropRate")]
    public bool GMAddDropRate(string[] parameters)
    {
        if (parameters.Length < 1)
        {
            DebugUtils.LogWarning("Not enough parameters. usage AddDropRate <addrate>");
            return false;
        }
        DropSys.Instance.AddDropRate = float.Parse(parameters[0]);
        return true;
    }

    #endregion

    #region Trun Limit Mode

    /// <summary>
    /// Switches to turn limit mode with parameters[0] as the limit, resets the turn count to 0 and
    /// shows the turn window found through TurnUIEID.
    /// </summary>
    [GmMethod("OpenTurnLimit")]
    public bool GMOpenTrunLimit(string[] parameters)
    {
        if (parameters.Length < 1)
        {
            DebugUtils.LogWarning("Not enough parameters. usage OpenTurnLimit <turncount>");
            return false;
        }

        this._modeType = ModeType.TurnLimit;
        this._TurnCountLimit = int.Parse(parameters[0]);
        this._NowTurnCount = 0;

        Wnds turnlimit = (Wnds)DWUIManager.Instance.FindWndInstance(TurnUIEID);
        turnlimit.visable = true;
        return true;
    }

    /// <summary>
    /// Returns to Normal mode and hides the turn window. The limit and the current count keep their
    /// values until OpenTurnLimit resets them.
    /// </summary>
    [GmMethod("CloseTurnLimit")]
    public bool GMCloseTurnLimit(string[] parameters)
    {
        this._modeType = ModeType.Normal;
        Wnds turnlimit = (Wnds)DWUIManager.Instance.FindWndInstance(TurnUIEID);
        turnlimit.visable = false;
        return true;
    }

    #endregion

    #region Game Monkey
    /// <summary>
    /// Uses TryParse, so text that is not a number logs a warning and returns false instead of
    /// throwing. Only 0 and 1 are accepted; 0 disables the monkey controller and 1 enables it.
    /// </summary>
    [GmMethod("enablemonkey")]
    public bool GMEnableGameMonkey(string[] parameters)
    {
        if (parameters.Length < 1)
        {
            DebugUtils.LogWarning("enablemonkey [0|1]");
            return false;
        }

        int enabled;
        if (int.TryParse(parameters[0], out enabled))
        {
            switch (enabled)
            {
                case 0:
                    GalriVo.MonkeyFramework.MonkeyController.IsEnabled = false;
                    return true;

                case 1:
                    GalriVo.MonkeyFramework.MonkeyController.IsEnabled = true;
                    return true;

                default:
                    DebugUtils.LogWarning("Expecting 0 or 1 -- received " + enabled);
                    return false;
            }
        }
        DebugUtils.LogWarning("Could not parse to int --> " + parameters[0]);
        return false;
    }
    #endregion
    #endregion
}
