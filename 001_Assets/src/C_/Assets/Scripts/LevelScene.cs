/*
 * Developer console commands for the level scene, each tagged with GmMethod and given its
 * arguments as raw strings, plus the Pause helper they use. Most commands parse arguments with
 * int.Parse or float.Parse, then act on shared singletons: DWGemManager for the board,
 * DWMonsterManager and DWCharacterManager for combatants, and Factory for tweens and pooled
 * GoTweenConfig objects, which are taken with PopConfig and handed back with PushConfig. The three
 * steal commands share the IsStealing flag, which is set once their tween flow starts and is
 * cleared only by the flow's completion handler. CreateMonAndAbility and DelayCallCommand run
 * other commands by name through GMTool.HandleSingleCommandAndReturnResult, so renaming a GmMethod
 * tag breaks those calls.
 */
using UnityEngine;
using System.Linq;
using System.Collections.Generic;
using GalriVo;
using GalriVo.GemFramework;
using GalriVo.ComboSys;
using GalriVo.BattleFramework;
using GalriVo.CharacterFramework;
using GalriVo.MonsterFramework;
using GalriVo.UIFramework;
using GalriVo.Utility;
using GalriVo.Utility.Tools;
using GalriVo.Utility.Animation;
using GalriVo.Utility.GoKitTween;
using GalriVo.Effects;

public partial class LevelScene : Scene, FSingleTouchableInterface, GemComboDestroyEventListen, BasicGemGameInterface
{
    [GmMethod("stealgems")]
    public bool GMStealGems(string[] parameters)
    {
        // Only one steal may run at a time; the flag is cleared only when the running flow
        // completes.
        if (IsStealing)
        {
            return false;
        }

        if (parameters.Length <= 0)
        {
            DebugUtils.LogWarning("Not enough parameters. usage stealgems <numgemstosteal>");
            return false;
        }

        uint numToSteal = 0;
        // The first argument is the gem count; a negative or non-numeric value fails to parse into
        // uint and is rejected.
        if (!uint.TryParse(parameters[0], out numToSteal))
        {
            DebugUtils.LogWarning("Problems parsing: " + parameters[0]);
            return false;
        }

        var board = DWGemManager.Instance.gemBoard;
        var total = board.NumCols * board.NumRows;
        // Valid counts run from 1 to the number of cells; on a 7x6 board that is 1..42.
        if (numToSteal == 0 || numToSteal > total)
        {
            DebugUtils.LogWarning("0 or too many gems to steal");
            return false;
        }

        var gems = new List<uint>();
        // The array is sized for the requested count, but only the first gems.Count entries are
        // filled when fewer gems are found.
        GoTweenConfig[] configs = new GoTweenConfig[numToSteal];
        // A retry budget of 100 shared by all iterations, not reset per gem. Once 100 empty,
        // out-of-range or crack-in-time picks have been used, every remaining iteration skips its
        // loop, so fewer gems than requested may be stolen.
        var rand = 100;
        for (int i = 0; i < numToSteal ; i++)
        {
            while (rand > 0)
            {
                // Random.Range with int bounds excludes the upper bound, so the index falls in
                // 0..total-1.
                var findGem = DWGemManager.Instance.gemBoard.GetGemAtIndex((uint)(UnityEngine.Random.Range(0, total)));
                if (findGem == GemBoard.EMPTY_CELL || findGem == GemBoard.OUT_OF_RANGE || GemState.IsCrackInTimeGem(findGem))
                {
                    rand--;
                    continue;
                }
                // A duplicate pick does not spend the retry budget; the loop just draws again.
                if (!gems.Contains(findGem))
                {
                    gems.Add(findGem);
                    break;
                }
            }
        }

        if (gems.Count <= 0)
        {
            DebugUtils.LogWarning("No valid gems to steal!");
            return false;
        }

        var soundPlayed = 0;
        for (int i = 0; i < gems.Count ; i++)
        {
            // Marking the gem is what lets DestroyMarkedGems remove it when the flow finishes.
            DWGemManager.Instance.gems[gems[i]].gemFlags = Gem.Flags.MarkedForDelete;
            configs[i] = Factory.PopConfig();
            // The sprite flies to 200 units above the top of the screen. Float Random.Range
            // includes both ends, so the scale lands between 0.5 and 2.
            configs[i].floatProp("y", Futile.screen.height+200, false).floatProp("scale", 1f + UnityEngine.Random.Range(-0.5f, 1), false);
            // Even positions use BackIn and odd positions use BackInOut, so neighbouring gems move
            // differently.
            configs[i].setEaseType(i % 2 == 0 ? GoEaseType.BackIn : GoEaseType.BackInOut);
            // Sound is attached at positions 0, 3, 6, 9 and 12 only. With five as the cap, a steal
            // of any size plays the sound at most five times.
            if ( soundPlayed < 5  &&  (i % 3 == 0) )
            {
                // play sound here..
                configs[i].onBegin((t) =>
                {
                    SeedSoundManager.PlaySound("20", 1);
                });
                soundPlayed++;
            }
            
        }

        var flow = Factory.CreateTweenFlow();
        for (int i = 0; i < gems.Count ; i++)
        {
            // Each stolen gem is brought to the front so it is drawn over the board while it flies
            // away.
            var gem = DWGemManager.Instance.FindGemWithEID(gems[i]);
            gem.MoveToFront();
            // This value goes in the same argument slot that GMTweenTime fills with a duration,
            // giving each tween 1.1 to 1.5.
            var scale = 1f + UnityEngine.Random.Range(0.1f, 0.5f);
            // Every tween is inserted at its own random start between 0.6 and 0.8 into the flow,
            // so the gems leave slightly out of step.
            flow.insert(0.3f + UnityEngine.Random.Range(0.3f, 0.5f), Factory.CreateGoTo(gem.Sprite, scale, configs[i]));
        }

        flow.setOnCompleteHandler(tween => 
        {
            // The handler looks up the scene that is current when the flow ends instead of using
            // this. If the level was left in the meantime, the cast gives null and nothing is
            // destroyed.
            var currentScene = SceneManager.instance.currentScene as LevelScene;
            if (currentScene != null)
            {
                currentScene.DestroyMarkedGems();
                currentScene.IsStealing = false;
            }
        });

        flow.play();

        // Set after play, so any steal command issued before the flow completes returns false.
        IsStealing = true;

        for (int i = 0; i < gems.Count; i++)
        {
            // Configs go back to the pool right after the tweens are built from them, matching
            // each PopConfig above.
            Factory.PushConfig(configs[i]);
        }

        return true;
    }

    [GmMethod("stealgemsoftype")]
    public bool GMStealGemsOftype(string[] parameters)
    {
        if (IsStealing)
        {
            return false;
        }
        if (parameters.Length <= 0)
        {
            DebugUtils.LogWarning("Not enough parameters. usage stealgemsoftype <type>");
            return false;
        }
        uint gemtype = 0;
        if (!uint.TryParse(parameters[0], out gemtype))
        {
            DebugUtils.LogWarning("Problems parsing: " + parameters[0]);
            return false;
        }

        var gems = new List<uint>();
        // Collects the EID of each gem whose types list contains the requested type at least once.
        // A gem listing the type twice is still added only once.
        foreach (var keyvalue in DWGemManager.Instance.gemtypes)
        {
            var sameGemTypes = keyvalue.Value.types.Where(targettype => 
            {
                return targettype == gemtype;
            }).ToList();
            if (sameGemTypes.Count > 0)
            {
                gems.Add(keyvalue.Value.EID);
            }
        }

        // Allocated before the empty check; for an empty list this is a zero-length array and the
        // method returns below.
        GoTweenConfig[] configs = new GoTweenConfig[gems.Count];

        if (gems.Count <= 0)
        {
            DebugUtils.LogWarning("No valid gems to steal!");
            return false;
        }

        var soundPlayed = 0;
        for (int i = 0; i < gems.Count; i++)
        {
            DWGemManager.Instance.gems[gems[i]].gemFlags = Gem.Flags.MarkedForDelete;
            configs[i] = Factory.PopConfig();
            // Unlike stealgems, each gem also gets a delay of 0.3 times its position, so the fifth
            // gem (i=4) waits 1.2 on top of its 0.6 to 0.8 insert time.
            configs[i].setDelay(0.3f * i);
            configs[i].floatProp("y", Futile.screen.height+200, false).floatProp("scale", 1f + UnityEngine.Random.Range(-0.5f, 1), false);
            configs[i].setEaseType(i % 2 == 0 ? GoEaseType.BackIn : GoEaseType.BackInOut);
            if ( soundPlayed < 5  &&  (i % 3 == 0) )
            {
                // play sound here..
                configs[i].onBegin((t) =>
                    {
                        SeedSoundManager.PlaySound("20", 1);
                    });
                soundPlayed++;
            }
        }  
        
        
        var flow = Factory.CreateTweenFlow();
        for (int i = 0; i < gems.Count; i++)
        {
            var gem = DWGemManager.Instance.FindGemWithEID(gems[i]);
            gem.MoveToFront();
            var scale = 1f + UnityEngine.Random.Range(0.1f, 0.5f);
            flow.insert(0.3f + UnityEngine.Random.Range(0.3f, 0.5f), Factory.CreateGoTo(gem.Sprite, scale, configs[i]));
        }

        flow.setOnCompleteHandler(tween => 
        {
            var currentScene = SceneManager.instance.currentScene as LevelScene;
            if (currentScene != null)
            {
                currentScene.DestroyMarkedGems();
                currentScene.IsStealing = false;
            }
        });

        flow.play();
        IsStealing = true;

        // Here the loop runs to configs.Length, which equals gems.Count because the array was
        // sized from the list.
        for (int i = 0; i < configs.Length; i++)
        {
            Factory.PushConfig(configs[i]);
        }

        return true;
    }

    [GmMethod("stealgemsofselectcolor")]
    public bool GMStealGemsOfSelectColor(string[] parameters)
    {
        if (IsStealing)
        {
            return false;
        }
        if (parameters.Length <= 0)
        {
            DebugUtils.LogWarning("Not enough parameters. usage stealgemsofselectcolor <type>");
            return false;
        }
        uint gemtype = 0;
        if (!uint.TryParse(parameters[0], out gemtype))
        {
            DebugUtils.LogWarning("Problems parsing: " + parameters[0]);
            return false;
        }

        var gems = new List<uint>();
        // Selection matches stealgemsoftype exactly: a gem qualifies when any entry of its types
        // equals the parsed value.
        foreach (var keyvalue in DWGemManager.Instance.gemtypes)
        {
            var sameGemTypes = keyvalue.Value.types.Where(targettype => 
                {
                    return targettype == gemtype;
                }).ToList();
            if (sameGemTypes.Count > 0)
            {
                gems.Add(keyvalue.Value.EID);
            }
        }

        // This body repeats stealgemsoftype step for step; only the warning text differs, and it
        // adds the requested type.
        GoTweenConfig[] configs = new GoTweenConfig[gems.Count];

        if (gems.Count <= 0)
        {
            DebugUtils.LogWarning("No valid gems to steal! gemtype: " + gemtype);
            return false;
        }

        var soundPlayed = 0;
        for (int i = 0; i < gems.Count; i++)
        {
            DWGemManager.Instance.gems[gems[i]].gemFlags = Gem.Flags.MarkedForDelete;
            configs[i] = Factory.PopConfig();
            // A staggered 0.3 delay per position, as in stealgemsoftype.
            configs[i].setDelay(0.3f * i);
            configs[i].floatProp("y", Futile.screen.height+200, false).floatProp("scale", 1f + UnityEngine.Random.Range(-0.5f, 1), false);
            configs[i].setEaseType(i % 2 == 0 ? GoEaseType.BackIn : GoEaseType.BackInOut);
            if ( soundPlayed < 5  &&  (i % 3 == 0) )
                {
                    // play sound here..
                    configs[i].onBegin((t) =>
                        {
                            SeedSoundManager.PlaySound("20", 1);
                        });
                    soundPlayed++;
                }
        }
        
        
        var flow = Factory.CreateTweenFlow();
        for (int i = 0; i < gems.Count; i++)
        {
            var gem = DWGemManager.Instance.FindGemWithEID(gems[i]);
            gem.MoveToFront();
            var scale = 1f + UnityEngine.Random.Range(0.1f, 0.5f);
            flow.insert(0.3f + UnityEngine.Random.Range(0.3f, 0.5f), Factory.CreateGoTo(gem.Sprite, scale, configs[i]));
        }

        flow.setOnCompleteHandler(tween => 
        {
            var currentScene = SceneManager.instance.currentScene as LevelScene;
            if (currentScene != null)
            {
                currentScene.DestroyMarkedGems();
                currentScene.IsStealing = false;
            }
        });

        flow.play();

        IsStealing = true;

        // Returns every popped config to the pool once the flow has been built and started.
        for (int i = 0; i < configs.Length; i++)
        {
            Factory.PushConfig(configs[i]);
        }

        return true;
    }

    [GmMethod("pause")]
    public bool GMPause(string[] parameters)
    {
        // Any value above zero pauses and zero or below resumes; a missing or non-numeric argument
        // throws here.
        var paused = int.Parse(parameters[0]);
        return Pause(paused > 0);
    }

    public bool Pause(bool paused)
    {
        // The particle camera is looked up by name only on the first call. The flag is cleared
        // even when nothing is found, so a camera created later is never picked up.
        if (findParticleCamera)
        {
            particleCamera = GameObject.Find("Particle Camera");            
            findParticleCamera = false;
        }

        if (paused)
        {
            // A time scale of zero stops time-scaled updates game-wide; resuming always sets it
            // back to exactly 1, not to any earlier value.
            Time.timeScale = 0f;
            // Tweens on the main camera's transform are paused and resumed by hand, in addition to
            // the time scale change.
            foreach (var tween in Go.tweensWithTarget(Camera.main.gameObject.transform, false))
            {
                tween.pause();
            }

            // Turning the particle camera's object off hides particles while paused; resuming
            // turns it back on.
            if (particleCamera != null)
                particleCamera.SetActive(false);
        }
        else
        {
            Time.timeScale = 1f;
            foreach (var tween in Go.tweensWithTarget(Camera.main.gameObject.transform, false))
            {
                tween.play();
            }

            if (particleCamera != null)
                particleCamera.SetActive(true);
        }
        return true;
    }

    [GmMethod("tweentime")]
    public bool GMTweenTime(string[] parameters)
    {
        // Expects a duration followed by a target time scale, both as floats.
        var duration = float.Parse(parameters[0]);
        var timeScale = float.Parse(parameters[1]);

        // Only negative targets are rejected; zero is allowed and eases into a full stop.
        if (timeScale < 0)
        {
            DebugUtils.Log("Target timescale cannot be negative: " + timeScale);
            return false;
        }

        // Kills any earlier TimeScale tween on this scene first, so two tweens never drive the
        // same property.
        Go.killAllTweensWithTarget(this);
        var c = Factory.PopConfig();
        // Tweens this scene's TimeScale property from its current value to the target over the
        // given duration.
        var config = c.floatProp("TimeScale", timeScale, false);
        Factory.CreateGoTo(this, duration, config);
        // The config goes back to the pool right after the tween is created from it.
        Factory.PushConfig(c);
        DebugUtils.Log("Tweening to: " + timeScale + ", duration: " + duration);
        return true;
    }

    [GmMethod("snow_animation")]
    public bool GMSnowAnimation(string[] parameters)
    {
        // Convert.ToInt32 throws on text that is not a number, and a missing argument throws as
        // well.
        var aniId = System.Convert.ToInt32(parameters[0]);
        var anim = new SpritAnimation(aniId, SpriteAnimationType.SNOW_ANIMATION);
        anim.Play();
        return true;
    }

    [GmMethod("CreateMonster")]
    public bool GMCreateMonster(string[] parameters)
    {
        // Needs at least three arguments: enemy id, x and y.
        if (parameters.Length <= 2)
        {
            DebugUtils.LogWarning("Not enough parameters. usage CreateMonster <enemyid><Posx><Posy>");
            return false;
        }       
        MonsterObject obj = null;
        int id = int.Parse(parameters[0]);

        var posx = float.Parse(parameters[1]);
        var posy = float.Parse(parameters[2]);

        var bFindEnemy = false;
        // Only enemies defined for the current level are searched, and the loop stops at the first
        // one whose id matches.
        foreach (var enemy in levelBuilder.Levels[(int)_currLevelIndex].Enemys)
        {
            DebugUtils.Log("enemy ID:" + enemy.id);

            if (enemy.id != id)
            {
                continue;
            }
            // Works on a clone, so components added below do not change the level definition.
            var clone = enemy.Clone();
            obj = LevelBuilder.CreateMonsterObj(clone.id, monsterLayer);
            var eid = obj.EID;

            // Takes posX, posY and index from the first wave entry with the same enemy id and
            // stores them as components on the clone.
            foreach(var wave in levelBuilder.Levels[(int)_currLevelIndex].Waves)
            {
                foreach(var wavedata in wave.Value.EnemyDatas)
                {
                    if (wavedata.id == id)
                    {
                        levelBuilder.addComponentToEnemy(clone, "posX", wavedata.posX.ToString());
                        levelBuilder.addComponentToEnemy(clone, "posY", wavedata.posY.ToString());
                        levelBuilder.addComponentToEnemy(clone, "index", wavedata.index.ToString());
                        bFindEnemy = true;
                        break;
                    }
                }
                if (bFindEnemy)
                {
                    break;
                }
            }


            // Each component is routed to the entity registered under its name for the new EID and
            // given its value as a one-element array.
            foreach (var comp in clone.Components)
            {
                var entity = DWMonsterManager.Instance.GetEnitybyKeyAndEID(comp.Name, eid);
                entity.AssignData(obj, new string[] { comp.Value });
            }       
            
            obj.InitUI(false, monsterLayer);
            break;
        }
        // If no enemy in the level has this id, obj stays null, nothing is created, and the method
        // still returns true.
        DebugUtils.Log("id :" + id +"PosX : " + posx + " PosY : " + posy);
        if (obj != null)
        {
            var position = new Vector2(posx, posy);
            // The command's own x and y are applied after the wave data has been assigned.
            obj.InitPostion(position, false);
            var baseMonsterentity = DWMonsterManager.Instance.GetEnitybyEID<MonsterDropItme>(obj.EID);

            // 產生的怪物不掉道具
            baseMonsterentity.id = -1;
        }
        return true;
    }

    [GmMethod("AssignAbility")]
    public bool GMAssignAbility(string[] parameters)
    {
        // Needs at least six arguments: index, ability, nowround, maxround, rate and usecount; the
        // seventh, parameter, is optional.
        if (parameters.Length <= 5)
        {
            DebugUtils.LogWarning("Not enough parameters. usage AssignAbility <index><ability><nowround><maxround><rate><usecount><parameter>");
            return false;
        }
        int index = int.Parse(parameters[0]);
        // The index addresses DWMonsterManager.Instance.monsterObjects directly, so 0 is the first
        // monster in that list.
        if (index < 0 || index >= DWMonsterManager.Instance.monsterObjects.Count)
        {
            return false;
        }

        MonsterObject obj = DWMonsterManager.Instance.monsterObjects[index];
        if (obj == null)
        {
            DebugUtils.Log("MonsterObj was null @ index " + index);
            return false;
        }
        var ability = DWMonsterManager.Instance.GetEnitybyEID<MonsterAbility>(obj.EID);

        // Everything after the index is forwarded: five values, or six when the optional seventh
        // argument is present. Any arguments past the seventh are ignored.
        if (parameters.Length >= 7)
            ability.AssignData(obj, new string[] { parameters[1], parameters[2], parameters[3], parameters[4], parameters[5], parameters[6] });
        else
            ability.AssignData(obj, new string[] { parameters[1], parameters[2], parameters[3], parameters[4], parameters[5] });

        return true;
    }

    [GmMethod("AssignVulnerability")]
    public bool GMAssignVulnerability(string[] parameters)
    {
        // Needs a monster index and a vulnerability type.
        if (parameters.Length <= 1)
        {
            DebugUtils.LogWarning("Not enough parameters. usage AssignVulnerability <index><type>");
            return false;
        }
        int index = int.Parse(parameters[0]);
        if (index < 0 || index >= DWMonsterManager.Instance.monsterObjects.Count)
        {
            return false;
        }
        
        MonsterObject obj = DWMonsterManager.Instance.monsterObjects[index];
        if (obj == null)
        {
            DebugUtils.Log("MonsterObj was null @ index " + index);
            return false;
        }
        var monsterVulnerability = DWMonsterManager.Instance.GetEnitybyEID<MonsterVulnerability>(obj.EID);
        if (monsterVulnerability == null)
        {
            DebugUtils.LogWarning("no found Vulnerability of monster");
            return false;
        }   

        // The same type string sets the vulnerability data and, parsed as an int, the matching
        // image; the image result is only logged.
        monsterVulnerability.AssignData(obj, new string[] { parameters[1] });
        var bDone = obj.AssignVulnerabilityImage(int.Parse(parameters[1]));
        DebugUtils.Log(parameters[1] + "AssignVulnerability succress :" + bDone.ToString());
        return true;
    }

    [GmMethod("AssignDropItem")]
    public bool GMAssignDropItemToEnemy(string[] parameters)
    {
        if (parameters.Length <= 1)
        {
            DebugUtils.LogWarning("Not enough parameters. usage AssignDropItemToEnemy <index><id>");
            return false;
        }
        int index = int.Parse(parameters[0]);
        if (index < 0 || index >= DWMonsterManager.Instance.monsterObjects.Count)
        {
            return false;
        }
        
        MonsterObject obj = DWMonsterManager.Instance.monsterObjects[index];
        if (obj == null)
        {
            DebugUtils.Log("MonsterObj was null @ index " + index);
            return false;
        }

        // The drop id is parsed before the drop component is looked up, so a non-numeric id throws
        // even when the monster has no drop data.
        var bonusId = int.Parse(parameters[1]);
        var dropItem = DWMonsterManager.Instance.GetEnitybyEID<MonsterDropItme>(obj.EID);
        if (dropItem == null)
        {
            DebugUtils.LogWarning(" no found dropData of monster");
            return false;
        }

        // The new drop id replaces the old one without any check that it exists.
        dropItem.id = bonusId;

        return true;
    }

    [GmMethod("CreateMonAndAbility")]
    public bool GMCreateMonsterAndAssignAbility(string[] parameters)
    {
        // Needs all ten arguments. Only the enemy id, x and y (positions 2 to 4) and the five
        // ability values (5 to 9) are passed on.
        if (parameters.Length < 10)
        {
            DebugUtils.LogWarning("Not enough parameters. usage CreateMonAndAbility <levelindex><waveindex><enemyid><Posx><Posy><ability><nowround><maxround><rate><usecount>");
            return false;
        }
    
        // Runs CreateMonster through the command dispatcher by its registered name.
        var bDone = GMTool.HandleSingleCommandAndReturnResult("CreateMonster", new string[] {parameters[2], parameters[3], parameters[4]});
        
        if (!bDone)
        {
            DebugUtils.Log("To Create Monster fails");
            return false;
        }
        
        // Takes the newly created monster to be the last entry in monsterObjects. If it is added
        // anywhere else, the ability goes to the wrong monster.
        int index = DWMonsterManager.Instance.monsterObjects.Count - 1;
        
        
        // Only five ability values are forwarded, so the optional parameter argument of
        // AssignAbility is never set from here.
        bDone = GMTool.HandleSingleCommandAndReturnResult("AssignAbility", new string[] { index.ToString(), parameters[5], parameters[6], parameters[7], parameters[8], parameters[9] });
        if (!bDone)
        {
            //debug message
            DebugUtils.Log("To assign ability fails");
            return false;
        }
        return true;
    }

    [GmMethod("FadeEnemy")]
    public bool GMFadeEnemy(string[] parameters)
    {
        if (parameters.Length < 4)
        {
            DebugUtils.LogWarning("Not enough parameters. usage FadeEnemy <StartIndex><EndIndex><fadetime><fadebetweendelay>");
            return false;
        }
        // Start and end are each range-checked. If start is greater than end, the loop does not
        // run and an empty chain is played.
        int startindex = int.Parse(parameters[0]);
        if (startindex < 0 || startindex >= DWMonsterManager.Instance.monsterObjects.Count)
        {
            return false;
        }
        int endindex = int.Parse(parameters[1]);
        if (endindex < 0 || endindex >= DWMonsterManager.Instance.monsterObjects.Count)
        {
            return false;
        }

        float fadeTime = float.Parse(parameters[2]);
        float delayTime = float.Parse(parameters[3]);
        GoTweenChain chain = Factory.CreateTweenChain();
        chain.appendDelay(delayTime);
        // Both ends are inclusive. Each monster is made invisible at once and then fades in one
        // after another, with 0.2 between fades. For three monsters, a fade time of 0.5 and a
        // delay of 1, the last one is fully shown at 1 + 3 × (0.5 + 0.2) = 3.1.
        for (int i = startindex; i <= endindex; i++)
        {
            var monsterObject = DWMonsterManager.Instance.monsterObjects[i];
            monsterObject.alpha = 0.0f;
            chain.append(Factory.CreateTween(monsterObject, fadeTime, Configs.Alpha2One)).appendDelay(0.2f);
        }
        chain.play();
        return true;
    }

    [GmMethod("DelayCallCommand")]
    public bool GMDelayCallCommand(string[] parameters) // 延遲執行
    {
        // Expects a command name and a delay; any further arguments are forwarded to that command.
        if (parameters.Length < 2)
        {
            DebugUtils.LogWarning("Not enough parameters. usage FadeEnemy <CommandName><delay><parameter>.....etc");
            return false;
        }

        float delayTime = float.Parse(parameters[1]);
        GoTweenChain chain = Factory.CreateTweenChain();
        chain.appendDelay(delayTime);
        // The forwarded arguments are built when the delay ends. For DelayCallCommand
        // AttackByIndex 2 0 50, AttackByIndex gets ["0","50"] two seconds later.
        chain.setOnCompleteHandler(tween => {
            string[] strUse = new string[parameters.Length - 2];
            // With only a name and a delay the array has zero length and nothing needs copying.
            if (strUse.Length > 0)
            {
                System.Array.Copy(parameters, 2, strUse, 0, strUse.Length);
            }
            // The result of the delayed command is only logged. This method has already returned
            // true when it was scheduled.
            if (!GMTool.HandleSingleCommandAndReturnResult(parameters[0], strUse))
            {
                DebugUtils.Log("to run GMCommand fail");
            }                
        });
        chain.play();
        return true;
    }

    [GmMethod("SpriteAndRunFade")]
    public bool GMSpriteAndRunMonent(string[] parameters)
    {
        if (parameters.Length < 6)
        {
            DebugUtils.Log("Not enough parameters. usage FadeEnemy <SpriteAndRunFade><x><y><delayTime1><delayTime2><duration>");
            return false;
        }

        // The first argument is an enemy content id; a failed lookup returns false before anything
        // is drawn.
        EnemyContent content = (EnemyContent)ContentManager.instance.findContent(uint.Parse(parameters[0]), ContentType.Enemy);
        if (content == null)
        {
            return false;
        }

        FSprite spr = new FSprite(content.getImageName());
        if (spr != null)
        {
            // The x and y arguments are parsed as ints, so fractional coordinates throw here.
            spr.x = int.Parse(parameters[1]);
            spr.y = int.Parse(parameters[2]);
            // The sprite starts invisible on the top-most layer.
            spr.alpha = 0;
            topMostLayer.AddChild(spr);
            GoTweenChain chain = Factory.CreateTweenChain();
            float delayTime = float.Parse(parameters[3]);
            float delayTime2 = float.Parse(parameters[4]);
            float fDuration = float.Parse(parameters[5]);
            GoTweenConfig config = Factory.PopConfig();
            // The timeline is delay1, a fade in over duration, delay2, and a fade out over
            // duration. With 1, 2 and 0.5 the sprite is gone at 1 + 0.5 + 2 + 0.5 = 4.
            chain.appendDelay(delayTime).append(Factory.CreateTween(spr, fDuration, config.floatProp("alpha", 1f, false))).appendDelay(delayTime2).append(Factory.CreateTween(spr, fDuration, Configs.Alpha2Zero));
            // The sprite is removed from its container only after the fade out, so it never stays
            // on screen.
            chain.setOnCompleteHandler(tween =>
            {
                if (spr != null)
                {
                    spr.RemoveFromContainer();
                }
            });
            chain.play();
            // The config goes back to the pool after the chain has been started with it.
            Factory.PushConfig(config);
           
        }

        return true;
    }

    [GmMethod("ApplyEffect")]
    public bool GMApplyEffect(string[] parameters)
    {
        // Needs an effect name and a monster index; a character index is optional.
        if (parameters.Length < 2)
        {
            DebugUtils.LogWarning("Not enough parameters. Usage ApplyEffect <GMApplyEffect><Effect Name><Monster Index><Character Index>"); ;
            return false;
        }

        string effectToApply = parameters[0];
        // An empty effect name skips everything and still returns true.
        if (effectToApply.Length > 0)
        {
            // Any name containing SelfDetonation also plays BGSelfDetonation on every monster and
            // on every child of the battle background and foreground layers, before the named
            // effect itself is played.
            if (effectToApply.Contains("SelfDetonation"))
            {
                foreach(var monster in DWMonsterManager.Instance.monsterObjects)
                {
                    // Effect positions shift only x by the scene offset; y is used as is.
                    EffectManager.Instance.PlayEffect("BGSelfDetonation", new Vector2(monster.Position.x + SceneManager.instance.sceneOffsetX, monster.Position.y), monster._sprite);
                }
                var scene = SceneManager.instance.currentScene as LevelScene;
                if (scene != null)
                {
                    for (int i = 0; i < scene.battleBgLayer.GetChildCount(); i++ )
                    {
                        // The cast gives null for any layer child that is not an FSprite, and that
                        // child is then read without a check.
                        FSprite child = scene.battleBgLayer.GetChildAt(i) as FSprite;
                        EffectManager.Instance.PlayEffect("BGSelfDetonation", new Vector2(child.x + SceneManager.instance.sceneOffsetX, child.y), child);

                    }
                    for (int i = 0; i < scene.battleFgLayer.GetChildCount(); i++)
                    {
                        FSprite child = scene.battleFgLayer.GetChildAt(i) as FSprite;
                        EffectManager.Instance.PlayEffect("BGSelfDetonation", new Vector2(child.x + SceneManager.instance.sceneOffsetX, child.y), child);
                    }
                }
            }

            // An out-of-range monster index is skipped quietly rather than failing the command.
            var index = int.Parse(parameters[1]);
            if (index >= 0 && index < DWMonsterManager.Instance.monsterObjects.Count)
            {
                var monster = DWMonsterManager.Instance.monsterObjects[index];
                if (monster != null)
                {
                    EffectManager.Instance.PlayEffect(effectToApply, new Vector2(monster.Position.x + SceneManager.instance.sceneOffsetX, monster.Position.y), monster._sprite);
                }
            }

            // A third argument applies the same effect to the character at that index in
            // DWCharacterManager.
            if (parameters.Length >= 3)
            {
                index = int.Parse(parameters[2]);
                if (index >= 0 && index < DWCharacterManager.Instance.characterObjects.Count)
                {
                    var character = DWCharacterManager.Instance.characterObjects[index];
                    if (character != null)
                    {
                        EffectManager.Instance.PlayEffect(effectToApply, new Vector2(character.Position.x + SceneManager.instance.sceneOffsetX, character.Position.y), character.Sprite);
                    }
                }
            }
        }
        return true;
    }

    [GmMethod("AttackByIndex")]
    public bool GMAttackByIndex(string[] parameters)
    {
        if (parameters.Length < 2)
        {
            DebugUtils.LogWarning("Not enough parameters. usage Attack <index> <damage>");
            return false;
        }
        // Expects a monster index and a damage amount.
        int monsterindex = int.Parse(parameters[0]);
        if (monsterindex < 0 || monsterindex >= DWMonsterManager.Instance.monsterObjects.Count)
        {
            return false;
        }
        int damage = int.Parse(parameters[1]);
        MonsterObject obj = DWMonsterManager.Instance.monsterObjects[monsterindex];
        // Damage is applied first; the battle system then jumps straight to MONSTER_ATTACK with a
        // COST_HP input whose value is 0.
        obj.StartHurt(damage);
        battleSys.JumpToState((uint)BattleSys.BATTLE_STATE.MONSTER_ATTACK, new BSStateInput((uint)BattleSys.BATTLE_INPUT.COST_HP, 0));
        return true;
    }

    /// <summary>
    /// Plain wrapper over _LockTouchGem with no extra logic.
    /// </summary>
    public bool LockTouchGem { get { return _LockTouchGem; } set { _LockTouchGem = value; } }

    [GmMethod("HealEnemyByIndex")]
    public bool GMHealEnemyByIndex(string[] parameters)
    {
        if (parameters.Length < 2)
        {
            DebugUtils.LogWarning("Not enough parameters. usage Attack <index> <Value>");
            return false;
        }
        int monsterindex = int.Parse(parameters[0]);
        if (monsterindex < 0 || monsterindex >= DWMonsterManager.Instance.monsterObjects.Count)
        {
            return false;
        }
        // The value is added to Hp with no upper or lower bound, so a negative value lowers the
        // monster's Hp.
        int healvalue = int.Parse(parameters[1]);
        MonsterObject obj = DWMonsterManager.Instance.monsterObjects[monsterindex];
        if (obj == null)
        {
            DebugUtils.LogWarning("no found monster");
            return false;
        }

        DebugUtils.Log("heal :" + healvalue);

        var baseMonsterentity = DWMonsterManager.Instance.GetEnitybyEID<MonsterHealth>(obj.EID);

        if (baseMonsterentity == null)
        {
            DebugUtils.LogWarning("no found monsterData");
            return false;
        }   
        baseMonsterentity.Hp += healvalue;

        // HpUpdate is called after the change so the monster's displayed health matches the new
        // Hp.
        obj.HpUpdate();

        return true;
    }

    [GmMethod("RunPlayerHpAni")]
    public bool GMRunPlayerHpAni(string[] parameters)
    {
        if (parameters.Length < 2)
        {
            DebugUtils.LogWarning("Not enough parameters. usage RunPlayerHpAni <damage> <Type>");
            return false;
        }

        // The player HP window is found through CharacterHpEID, and the cast result is used
        // without a null check.
        var wnd = DWUIManager.Instance.FindWndInstance(CharacterHpEID) as Wnds;
        var playerhp = wnd.Position;
        // The animation starts at the horizontal centre of the HP window and ends 120 units above
        // that point.
        playerhp.x += wnd.rect.UnityRect.width / 2;

        var pos = playerhp;
        pos.y += 120;
        // The first argument is the number shown; the second is cast to DamageNumberType.
        var value = int.Parse(parameters[0]);
        // 動畫效果的顏色設定
        var type = (DamageNumberType)(int.Parse(parameters[1]));
        DamageNumberAnimation DamageNumberAni = new DamageNumberAnimation(0, 700, value, type, playerhp, pos, true);
        if (type == DamageNumberType.Damage)
        {
            // Damage is drawn in pure red; every other type uses the green colour below.
            DamageNumberAni.SetDamageNumberInfo(new Color(1f, 0, 0));
        }
        else
        {
            DamageNumberAni.SetDamageNumberInfo(new Color(49f / 255f, 1, 0.03137555f));
        }
        DamageNumberAni.Play();
        return true;
    }
}
