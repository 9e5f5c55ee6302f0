/*
 * Runs the player's attack phase of a battle as a fixed chain of flow steps that all work on one
 * shared list of BattleDamage entries. CountCharacterDamage fills the list from each character's
 * matched colors and can add one combo heal entry. HandleShowDamage adds perk bonuses once the
 * damage popups finish. HandleShowPerkDamage applies defense and shields, spreads the hits over
 * monsters and starts the attack animations. HandleCharacterAttack then applies heals and monster
 * hurt after a short delay, and PerkHeal grants end-of-turn perk healing. Waiting steps return
 * false until their animation or timer is done, and _BeginTime carries the start time from one
 * timed step to the next.
 */
using System;
using System.Collections.Generic;
using GalriVo.Utility;
using GalriVo.Utility.Tools;
using GalriVo.CharacterFramework;
using GalriVo.MonsterFramework;
using GalriVo.GemFramework;
using GalriVo.ColorGemFramework;
using GalriVo.GeneralComponents;
using GalriVo.PerkSkillFrameWork;

namespace GalriVo.BattleFramework.BattleState
{
    [BattleTurn(0)]
    public class CharacterTurn : BattleTurn
    {
        /// <summary>
        /// Seconds, on UnityEngine.Time.time, after HandleShowPerkDamage starts the attacks before
        /// HandleCharacterAttack applies their results.
        /// </summary>
        public const float attacktime = 0.5f;
        /// <summary>
        /// Seconds after HandleCharacterAttack finishes before PerkHeal may heal; it is measured on
        /// the same _BeginTime as the attack delay.
        /// </summary>
        public const float perkhealtime = 0.6f;

        public CharacterTurn(BattleSys battleSys) : base(battleSys)
        {
            // Registers the six flow states that onEnterState later puts in order, passing this
            // turn to the creator; the step methods below carry the same names as these states.
            BattleTurnEventCreator TurnEventCreator = new BattleTurnEventCreator(
                "GalriVo.BattleFramework.TurnEvent",
                "ID",
                0,
                BattleTurnEventManager.Instance,
                this
                );
            //create Inline Turn Events
            TurnEventCreator.RegisterEventID(new TurnEventFlowState[]
            {
                TurnEventFlowState.CountCharacterDamage,
                TurnEventFlowState.HandleShowDamage,
                TurnEventFlowState.HandleShowPerkDamage,
                TurnEventFlowState.HandleCharacterAttack,
                TurnEventFlowState.PerkHeal,
                TurnEventFlowState.CharacterTurnEnd
            });
            TurnEventCreator.CreateObjects();
        }

        /// <summary>
        /// Time stamp written by HandleShowPerkDamage and HandleCharacterAttack and read by the
        /// step that follows each, so every delay counts from the end of the previous step.
        /// </summary>
        private float _BeginTime;
        /// <summary>
        /// Damage and heal entries for the current turn: filled by CountCharacterDamage, changed in
        /// place by the perk and defense steps, and cleared both on entering the turn and after
        /// HandleCharacterAttack applies them.
        /// </summary>
        private List<BattleDamage> _BattleDamages = new List<BattleDamage>();
        /// <summary>
        /// Maps a monster index in monsterObjects to the total damage assigned to it this turn;
        /// rebuilt in HandleShowPerkDamage and applied in HandleCharacterAttack.
        /// </summary>
        private Dictionary<int, int> monsterobjs = new Dictionary<int, int>();


        /// <summary>
        /// Does nothing; the turn starts its flow only through the overload that takes a start
        /// value.
        /// </summary>
        public override bool onEnterState()
        {
            return true;
        }
        /// <summary>
        /// Clears leftover entries from an earlier turn, then sets the step order and starts the
        /// flow with the given start value.
        /// </summary>
        public override bool onEnterState(int start)
        {
            _BattleDamages.Clear();

            DebugUtils.Log("CharacterTurn onEnterState");
            BattleTurnEventManager.Instance.SetupFlowStateMachine(new TurnEventFlowState[]
            {
                //__CountCharacterDamage__
                TurnEventFlowState.CountCharacterDamage,
                //__HandleShowDamage__
                TurnEventFlowState.HandleShowDamage,
                //__HandleShowPerkDamage__
                TurnEventFlowState.HandleShowPerkDamage,

                //__HandleCharacterAttack__
                TurnEventFlowState.HandleCharacterAttack,
                //__PerkHeal__
                TurnEventFlowState.PerkHeal, 
                //__CharacterTurnEnd__
                TurnEventFlowState.CharacterTurnEnd
            });
            BattleTurnEventManager.Instance.StartFlowState(start);
            return true;
        }
        public override bool onLeaveState()
        {
            _NextState = -1;
            return true;
        }

        public override void RunNextTurn()
        {
            base.RunNextTurn();
            _BattleSys.FlushData();
            GMTool.HandleSingleCommand("assignskillcd", DWCharacterManager.Instance.characterObjects.Count.ToString(), "1");
        }

        /// <summary>
        /// Turns each attack entry's value into final damage against its monster.
        /// HandleShowPerkDamage calls it after perk bonuses are added, so defense and shields apply
        /// to the boosted value. Entries whose monster or attacker no longer exists keep their
        /// value unchanged.
        /// </summary>
        public void CalculateDamage()
        {
            for (int j = 0; j < _BattleDamages.Count;j++ )
            {
                BattleDamage battledamage = _BattleDamages[j];
                // A picked monster overrides the target of every Normal attack; other attack types
                // keep the target their character chose.
                if(_BattleSys.pickedMonsterEID !=0 && battledamage.attacktype == BattleDamage.AttackType.Normal)
                {
                    battledamage.target = DWMonsterManager.Instance.GetIndexByEID(_BattleSys.pickedMonsterEID);
                    battledamage.targetEID = _BattleSys.pickedMonsterEID;
                    
                }
                // Heal entries have no monster target and pass through unchanged.
                if (battledamage.type == BattleDamage.BattleType.Heal)     
                {
                    continue;
                }
                

                Monster entity = DWMonsterManager.Instance.GetEnitybyEID<Monster>(battledamage.targetEID);
                Character character = DWCharacterManager.Instance.GetEnitybyEID<Character>(battledamage.AttacterEID);
                if (entity == null|| character ==null)
                {
                    DebugUtils.LogWarning("Something happens");
                    continue;
                }

                // In FullCombo mode the entry is zeroed only while gem sprites remain, and in
                // every mode other than Normal the value is left as it is, without defense or
                // shield math.
                LevelScene scene = SceneManager.instance.currentScene as LevelScene;

                //游戏模式如果为FullCombo所有的伤害都为0
                if (scene.InGameConditionMode == LevelScene.ConditionMode.FullCombo)
                {
                    if (DWGemManager.Instance.gemSprites.Count > 0)
                        battledamage.Value = 0;
                    continue;
                }
                if (scene.InGameConditionMode != LevelScene.ConditionMode.Normal)
                    continue;



                int damage = battledamage.Value;
                int monstertype = DWMonsterManager.Instance.GetEnitybyEID<MonsterVulnerability>(battledamage.targetEID).type;

                int triggertype = battledamage.triggertype;
                int monsterdefend = (int)(DWMonsterManager.Instance.GetEnitybyEID<MonsterDefend>(battledamage.targetEID).defend);
                // Pierce ignores the monster's defense for this hit.
                if (PierceState.IsPierce(battledamage.targetEID))
                {

                    monsterdefend = 0;
                }


                // Against a combo shield, a hit whose totalcombo exceeds the shield's combo goes
                // through the normal formula. Otherwise its value is replaced by a negative share:
                // Value 100 with percentage 0.25 becomes -25.
                if (ComboShieldState.IsComboShield(battledamage.targetEID))
                {
                    if(battledamage.totalcombo>ComboShieldState.entities[battledamage.targetEID].combo)
                    {
                        battledamage.Value = (int)BattleFormula.CalculateTotalDamage(damage, triggertype, monsterdefend, monstertype);
                        BattleFormula.CalulateReflectTotalDamage(battledamage);
                    }
                    else
                    {
                        battledamage.Value = -(int)(battledamage.Value*ComboShieldState.entities[battledamage.targetEID].percentage);
                    }
                }
                else
                {
                    battledamage.Value = (int)BattleFormula.CalculateTotalDamage(damage, triggertype, monsterdefend, monstertype);
                    BattleFormula.CalulateReflectTotalDamage(battledamage);
                }
            }
        }
        /// <summary>
        /// Builds the turn's damage list. For each character it walks the attribute color list and
        /// stops at the first entry equal to the one before it. It asks the character to add damage
        /// for each color marked in matchcolor; types [2, 4, 4] handle 2 and 4 and stop at the
        /// second 4. A color of 0 in the first position ends the walk at once, because last starts
        /// at 0. Always returns true.
        /// </summary>
        public bool CountCharacterDamage()
        {
            for (int j = 0; j < DWCharacterManager.Instance.characterObjects.Count; j++)
            {
                CharacterObject characterdata = DWCharacterManager.Instance.characterObjects[j];
                int attrubuteCount = DWCharacterManager.Instance.GetEnitybyEID<CharacterAttribute>(characterdata.EID).types.Count;
                if (attrubuteCount > 0)
                {
                    int last = 0;
                    for (int i = 0; i < attrubuteCount; i++)
                    {
                        if (last == DWCharacterManager.Instance.GetEnitybyEID<CharacterAttribute>(characterdata.EID).types[i])
                            break;
                        last = DWCharacterManager.Instance.GetEnitybyEID<CharacterAttribute>(characterdata.EID).types[i];
                        if (_BattleSys.matchcolor[last])
                        {
                            characterdata.StartShowDamage(ref _BattleDamages, (uint)last);
                        }

                    }
                }
            }

            // Index 6 of matchcolor adds one heal entry with attacker EID 0 and the combo-scaled
            // heal value; its target is never used.
            if (_BattleSys.matchcolor[6])
            {
                DebugUtils.Log("add heal battledamage");
                LevelScene scene = SceneManager.instance.currentScene as LevelScene;
                BattleDamage battledamage = new BattleDamage();
                battledamage.AttacterEID = 0;
                battledamage.type = BattleDamage.BattleType.Heal;
                battledamage.target = -1;//no useful
                battledamage.Value = BattleFormula.CalculateComboDamage(scene.nowHeal, _BattleSys.totalCombo);
                _BattleDamages.Add(battledamage);
                // Queues one delayed RunJumpText per combo step from 2 up to totalCombo, each
                // carrying the heal for that combo count and spaced half a second apart from 0.5
                // s; totalCombo 4 gives three at 0.5, 1.0 and 1.5 s.
                float times = 0.5f;
                for (int i = 2; i <= _BattleSys.totalCombo; i++)
                {
                    int heal = BattleFormula.CalculateComboDamage(scene.nowHeal, i);
                    DebugUtils.Log("BattleSys heal :" + heal);
                    float time = 0.41f;
                    GMTool.HandleSingleCommand("DelayCallCommand", new string[]{"RunJumpText",times.ToString(),time .ToString(),heal.ToString()  });
                    times += 0.5f;
                }
            }

            return true;
        }
        /// <summary>
        /// Waits until every attacking character has finished its damage display, then adds perk
        /// bonuses to each attack entry and starts the perk damage display for the entries that
        /// changed. Returns false while waiting.
        /// </summary>
        public bool HandleShowDamage()
        {
            bool isEndShow = true;
            // Uses &= rather than an early exit, so every attacker is checked on each call.
            for (int j = 0; j < _BattleDamages.Count; j++)
            {
                BattleDamage battledamage = _BattleDamages[j];
                if (battledamage.type != BattleDamage.BattleType.attack)
                    continue;
                CharacterObject character = DWCharacterManager.Instance.GetCharacterObjByEID(battledamage.AttacterEID);
                isEndShow &= character.isEndShowDamage();
            }
            if (isEndShow)
            {
                // Counts, by first attribute color, the characters whose ability has expired; the
                // array has slots 0 to 5 and is handed to the story skill perk.
                int[] characterDieCount = new int[6];
                for (int j = 0; j < DWCharacterManager.Instance.characterObjects.Count; j++)
                {
                    CharacterObject characterdata = DWCharacterManager.Instance.characterObjects[j];
                    if (DWCharacterManager.Instance.GetEnitybyEID<CharacterAbility>(characterdata.EID).isHaveExpired())
                    {
                        int color = DWCharacterManager.Instance.GetEnitybyEID<CharacterAttribute>(characterdata.EID).types[0];
                        characterDieCount[color]++;
                    }
                }


                for (int j = 0; j < _BattleDamages.Count; j++)
                {
                    BattleDamage battledamage = _BattleDamages[j];
                    if (battledamage.type != BattleDamage.BattleType.attack)
                        continue;

                    // Each perk below reads the entry's original Value, not the running total, so
                    // the bonuses add up independently: Value 100 with +20 from a color perk and
                    // +10 from a combo perk gives 130.
                    int perkValue = 0;

                    ///Get additional damage from perk--triggertype
                    int color = battledamage.triggertype;


                    //change damage by color perks.
                    PerkSkillFrameWork.Input.COLOR_DAMAGE_IPT colorddamageipt = new PerkSkillFrameWork.Input.COLOR_DAMAGE_IPT((int)PerkSkillCommandType.Color_Normal_Damage);
                    colorddamageipt.color = color;
                    colorddamageipt.damage = battledamage.Value;
                    var colorDamageopt = Singleton<PerkSkillSys>.Instance.TriggetCommand(colorddamageipt) as GalriVo.PerkSkillFrameWork.Output.COLOR_DAMAGE_OPT;
                    perkValue += colorDamageopt.damage;

                  //change story skill
                    PerkSkillFrameWork.Input.STORE_SKILL_TO_STRONG_COMMAND_IPT storeSkillToStrongCmdIpt = new PerkSkillFrameWork.Input.STORE_SKILL_TO_STRONG_COMMAND_IPT((int)PerkSkillCommandType.Story_Skill_To_Strong);
                    storeSkillToStrongCmdIpt.color = characterDieCount;
                    storeSkillToStrongCmdIpt.value = battledamage.Value;
                    var storeSkillToStrongCmdOpt = Singleton<PerkSkillSys>.Instance.TriggetCommand(storeSkillToStrongCmdIpt) as GalriVo.PerkSkillFrameWork.Output.STORE_SKILL_TO_STRONG_COMMAND_OPT;
                    perkValue += storeSkillToStrongCmdOpt.value;

                 //add hp or less command.
                    LevelScene levelScene = SceneManager.instance.currentScene as LevelScene;
                    PerkSkillFrameWork.Input.ADD_DAMAGE_HP_OR_LESS_IPT addDamageIpt = new PerkSkillFrameWork.Input.ADD_DAMAGE_HP_OR_LESS_IPT((int)PerkSkillCommandType.Add_Damager_Hp_Or_Less);
                    // HP as a fraction of the maximum, computed in float to avoid integer
                    // division.
                    addDamageIpt.HpPercentage = ((float)levelScene.playerHp) / (float)levelScene.playMaxHp;
                    addDamageIpt.Dmage = battledamage.Value;
                    var adddamageopt = Singleton<PerkSkillSys>.Instance.TriggetCommand(addDamageIpt) as GalriVo.PerkSkillFrameWork.Output.ADD_DAMAGE_HP_OR_LESS_OPT;
                    perkValue += adddamageopt.addDAmage;

                 //add new combo damage strong .
                    PerkSkillFrameWork.Input.COMBO_STRONG_IPT comboStrongIpt = new PerkSkillFrameWork.Input.COMBO_STRONG_IPT((int)PerkSkillCommandType.combo_strong);
                    comboStrongIpt.totalcombo = _BattleSys.totalCombo;
                    comboStrongIpt.damage = battledamage.Value;
                    var ComboStrongOpt = Singleton<PerkSkillSys>.Instance.TriggetCommand(comboStrongIpt) as GalriVo.PerkSkillFrameWork.Output.COMBO_STRONG_OPT;
                    perkValue += ComboStrongOpt.damage;

               //match gem strong
                    PerkSkillFrameWork.Input.MATCH_GEM_STRONG_IPT matchGemStrongIpt = new PerkSkillFrameWork.Input.MATCH_GEM_STRONG_IPT((int)PerkSkillCommandType.match_gem_strong);
                    matchGemStrongIpt.damage = battledamage.Value;
                    matchGemStrongIpt.color=color;
                    matchGemStrongIpt.matchgemcount = _BattleSys.matchcolorcount[matchGemStrongIpt.color];
                    var MatchGemStrongOpt = Singleton<PerkSkillSys>.Instance.TriggetCommand(matchGemStrongIpt) as GalriVo.PerkSkillFrameWork.Output.MATCH_GEM_STRONG_OPT;
                    perkValue += MatchGemStrongOpt.damage;

                //shape strong
                   if(_BattleSys.inThisBattleShpaName!=null)
                   {
                       // Shape perks run only when shapes were recorded this battle, and the perk
                       // receives its own copy of the shape dictionary.
                       PerkSkillFrameWork.Input.SHAPE_DAMAGE_IPT shapeDamageStrongIpt = new PerkSkillFrameWork.Input.SHAPE_DAMAGE_IPT((int)PerkSkillCommandType.Shape_Damage);
                       shapeDamageStrongIpt.shapename = new Dictionary<string, int>(_BattleSys.inThisBattleShpaName);
                       shapeDamageStrongIpt.damage = battledamage.Value;
                       var shapeDamageStrongOpt = Singleton<PerkSkillSys>.Instance.TriggetCommand(shapeDamageStrongIpt) as GalriVo.PerkSkillFrameWork.Output.SHAPE_DAMAGE_OPT;
                       perkValue += shapeDamageStrongOpt.damage;
                   }

              //leech attack
                  PerkSkillFrameWork.Input.LEECH_COMMAND_ID_IPT leechCmdIpt = new PerkSkillFrameWork.Input.LEECH_COMMAND_ID_IPT((int)PerkSkillCommandType.LEECH);
                  leechCmdIpt.commandtype = PerkSkillFrameWork.Input.LEECH_COMMAND_ID_IPT.CommandType.ATTACK;
                  var leechCmdOpt = Singleton<PerkSkillSys>.Instance.TriggetCommand(leechCmdIpt) as GalriVo.PerkSkillFrameWork.Output.LEECH_COMMAND_ID_OPT;
                  // Leech adds a truncated fraction of the base value: Value 90 with rate 0.1 adds
                  // 9.
                  perkValue += (int)(battledamage.Value * leechCmdOpt.totoalrate);
                   
                    // Entries with no bonus keep their value and start no perk display.
                    if (perkValue == 0)
                        continue;
                    battledamage.Value += perkValue;
                  

                    CharacterObject characterdata = DWCharacterManager.Instance.GetCharacterObjByEID(battledamage.AttacterEID);

                    characterdata.StartShowPerkDamage(battledamage);
                }
                return true;
            }
            return false;
        }
        /// <summary>
        /// Waits for every attacker's perk display to end, then finalizes damage with
        /// CalculateDamage. It assigns each hit to a monster index in monsterobjs and starts the
        /// attack animations. Returns false while waiting; on success it stamps _BeginTime for
        /// HandleCharacterAttack.
        /// </summary>
        public bool HandleShowPerkDamage()
        {
            bool isEndShow = true;
            for (int j = 0; j < _BattleDamages.Count; j++)
            {
                BattleDamage battledamage = _BattleDamages[j];
                if (battledamage.type != BattleDamage.BattleType.attack)
                    continue;
                CharacterObject character = DWCharacterManager.Instance.GetCharacterObjByEID(battledamage.AttacterEID);
                isEndShow &= character.isEndShowPerkDamage();
            }
            if (isEndShow)
            {
                CalculateDamage();
                monsterobjs.Clear();

                int count = 0;
                for (int j = 0; j < _BattleDamages.Count; j++)
                {
                    BattleDamage battledamage = _BattleDamages[j];
                    if (battledamage.type != BattleDamage.BattleType.attack)
                        continue;
                    // Attack entries with attacker EID 0 are skipped, so they are neither assigned
                    // to a monster nor animated.
                    if (battledamage.AttacterEID == 0)
                        continue;

                    bool b = false;
                    int monsterCount = DWMonsterManager.Instance.monsterObjects.Count;
                    // A monster not yet in the map takes the hit directly. Once a target's
                    // assigned damage reaches its HP, the hit moves to the previous index,
                    // wrapping from 0 to the last, unless the attack is AOE. monsterCount drops by
                    // one per move, so after the other monsters are tried the hit lands anyway.
                    // With 3 monsters and Hp 80 on index 0 holding 90, a hit aimed at 0 moves to
                    // 2.
                    do
                    {
                        if (monsterobjs.ContainsKey(battledamage.target))
                        {
                            uint key = DWMonsterManager.Instance.monsterObjects[battledamage.target].EID;
                            int monsterHealth = DWMonsterManager.Instance.GetEnitybyEID<MonsterHealth>(key).Hp;

                            //如果是AOE的攻击 那么直接显示木有负担
                            if (monsterobjs[battledamage.target] < monsterHealth || monsterCount <= 1 || battledamage.attacktype == BattleDamage.AttackType.all)
                            {
                                monsterobjs[battledamage.target] += battledamage.Value;

                                DebugUtils.Log("monsterobjs[b.target] += b.Value");
                                b = true;
                            }
                            else
                            {
                                battledamage.target--;
                                if (battledamage.target < 0)
                                    battledamage.target = DWMonsterManager.Instance.monsterObjects.Count - 1;

                                monsterCount--;
                            }
                        }
                        else
                        {
                            monsterobjs.Add(battledamage.target, battledamage.Value);

                            DebugUtils.Log("monsterobjs.Add(b.target,b.Value)");
                            b = true;
                        }
                    } while (!b);

                    // count gives each attack its position in this turn's attack order.
                    DWCharacterManager.Instance.GetCharacterObjByEID(battledamage.AttacterEID).StartAttack(battledamage.target, battledamage.triggertype, count, battledamage.Value, battledamage.colortype);
                    count++;
                }
                _BeginTime = UnityEngine.Time.time;
                return true;
            }
            return false;
        }
        /// <summary>
        /// Once attacktime has passed since the attacks started, heal entries heal the player and
        /// each monster in monsterobjs takes its summed damage. The vampire perk is asked once with
        /// the number of attack entries. The step then clears the damage list and restamps
        /// _BeginTime for PerkHeal. Returns false until the delay has passed.
        /// </summary>
        public bool HandleCharacterAttack()
        {
            bool isOk = false;
            if (UnityEngine.Time.time - _BeginTime > attacktime)
            {
                isOk = true;
            }
            if (isOk)
            {
                int count = 0;
                for (int j = 0; j < _BattleDamages.Count; j++)
                {
                    BattleDamage battledamage = _BattleDamages[j];
                    if (battledamage.type != BattleDamage.BattleType.attack)
                    {
                        DebugUtils.Log("Handle BattleDamage Heal :" + battledamage.type + " count :" + _BattleDamages.Count);
                       

                        LevelScene scene = SceneManager.instance.currentScene as LevelScene;
                        scene.HealPlayerHP(battledamage.Value);
                        scene.JumpLable.alpha = 0;
                        scene.texteffect.ToTextValue = 0;
                        int index = 0;
                        GMTool.HandleSingleCommand("RunPlayerHpAni", new string[] { battledamage.Value.ToString(), index.ToString() });
                    }
                    else
                    {
                        count++;
                    }
                }
                foreach (var kvp in monsterobjs)
                {
                    DebugUtils.Log("CharacterTurn#HandleCharacterAttack EID : " + kvp.Key);
                    // Keys are indexes into monsterObjects, set in HandleShowPerkDamage.
                    MonsterObject mo = DWMonsterManager.Instance.monsterObjects[kvp.Key];
                    mo.StartHurt(kvp.Value);
                }

                // Vampire healing is resolved only when at least one attack entry exists. It is
                // applied one second later by a tween chain, with tmp holding the amount for the
                // completion handler.
                if (count != 0)
                {
                    PerkSkillFrameWork.Input.VAMPIRE_IPT vampireipt = new PerkSkillFrameWork.Input.VAMPIRE_IPT((int)PerkSkillCommandType.VAMPIRE);
                    vampireipt.HitCount = count;
                    PerkSkillFrameWork.Output.VAMPIRE_OPT opt = Singleton<PerkSkillSys>.Instance.TriggetCommand(vampireipt) as GalriVo.PerkSkillFrameWork.Output.VAMPIRE_OPT;

                    LevelScene scene = SceneManager.instance.currentScene as LevelScene;
                    if (scene != null && opt.addHeal>0)
                    {
                        int tmp = opt.addHeal;
                        GoTweenChain lableTweenChain = GoKitTween.Factory.CreateTweenChain();
                        lableTweenChain.appendDelay(1.0f);
                        lableTweenChain.setOnCompleteHandler((tween) =>
                        {
                            scene.JumpLable.alpha = 0;
                            scene.texteffect.ToTextValue = 0;
                            scene.HealPlayerHP(tmp);
                            int index = 0;
                            GMTool.HandleSingleCommand("RunPlayerHpAni", new string[] { tmp.ToString(), index.ToString() });
                           
                        });
                        lableTweenChain.play();

                    }
                   

                }
               _BattleDamages.Clear();
                _BeginTime = UnityEngine.Time.time;
                return true;
            }
            return false;

        }
        /// <summary>
        /// Grants end-of-turn perk healing once perkhealtime has passed since
        /// HandleCharacterAttack. At full HP it returns true at once, without waiting or calling
        /// any perk.
        /// </summary>
        public bool PerkHeal()
        {
            LevelScene scene = SceneManager.instance.currentScene as LevelScene;
            DebugUtils.Assert(scene != null, "Something happened : ceurrentScene dosen't equal levelscene");

            //满血不触发治疗被动技

            if (scene.playerHp == scene.playMaxHp)
                return true;

            bool isOk = false;
            if (UnityEngine.Time.time - _BeginTime > CharacterTurn.perkhealtime)
            {
                isOk = true;
            }
            if (isOk)
            {
                // Sums four heal sources: the low-HP auto heal, the per-turn auto heal, the shape
                // cure when shapes were recorded, and leech. Leech adds maxHp times its rate,
                // truncated, so 1000 with 0.05 gives 50.
                int addhp = 0;

                //恢复血量技能
                PerkSkillFrameWork.Input.AUTO_HEAL_HP_OR_LESS_IPT autohealipt = new PerkSkillFrameWork.Input.AUTO_HEAL_HP_OR_LESS_IPT((int)PerkSkillCommandType.Auto_Heal_Hp_Or_Less);
                autohealipt.MaxHp = scene.playMaxHp;
                autohealipt.HpPercentage = ((float)scene.playerHp) / (float)scene.playMaxHp;
                var autohealopt = Singleton<PerkSkillSys>.Instance.TriggetCommand(autohealipt) as GalriVo.PerkSkillFrameWork.Output.AUTO_HEAL_HP_OR_LESS_OPT;
                addhp += autohealopt.addHP;


                //结束回合恢复
                PerkSkillFrameWork.Input.AUTO_HEAL_IPT autoTurnHealIpt = new PerkSkillFrameWork.Input.AUTO_HEAL_IPT((int)PerkSkillCommandType.Auto_Heal);

                autoTurnHealIpt.playerMaxHp = scene.playMaxHp;
                autoTurnHealIpt.totalcombo = _BattleSys.totalCombo;
                var optauto = Singleton<PerkSkillSys>.Instance.TriggetCommand(autoTurnHealIpt) as GalriVo.PerkSkillFrameWork.Output.AUTO_HEAL_OPT;
                addhp += optauto.addhp;


                if (_BattleSys.inThisBattleShpaName != null)
                {
                    PerkSkillFrameWork.Input.SHAPE_CURE_RATE_IPT shapecureipt = new PerkSkillFrameWork.Input.SHAPE_CURE_RATE_IPT((int)PerkSkillCommandType.Shape_Cure);
                    shapecureipt.shapename = new Dictionary<string, int>(_BattleSys.inThisBattleShpaName);
                    shapecureipt.PlayerMaxHp = scene.playMaxHp;
                    var storeskillopt = Singleton<PerkSkillSys>.Instance.TriggetCommand(shapecureipt) as GalriVo.PerkSkillFrameWork.Output.SHAPE_CURE_RATE_OPT;
                    addhp += storeskillopt.addhp;
                }

                PerkSkillFrameWork.Input.LEECH_COMMAND_ID_IPT leechCmdIpt = new PerkSkillFrameWork.Input.LEECH_COMMAND_ID_IPT((int)PerkSkillCommandType.LEECH);
                leechCmdIpt.commandtype = PerkSkillFrameWork.Input.LEECH_COMMAND_ID_IPT.CommandType.HP;
                var leechCmdOpt = Singleton<PerkSkillSys>.Instance.TriggetCommand(leechCmdIpt) as GalriVo.PerkSkillFrameWork.Output.LEECH_COMMAND_ID_OPT;
                if (leechCmdOpt.totoalrate > 0)
                 addhp += (int)(scene.playMaxHp * leechCmdOpt.totoalrate);

                // A zero or negative total ends the step without touching HP or running the
                // animation.
                if (addhp <= 0)
                    return true;

                scene.HealPlayerHP(addhp);
                 scene.JumpLable.alpha = 0;
               scene.texteffect.ToTextValue = 0;
                int index = 0;
                GMTool.HandleSingleCommand("RunPlayerHpAni", new string[] { addhp.ToString(), index.ToString() });
                return true;
            }
            return false;
        }
    }
}
