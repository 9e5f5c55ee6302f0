/*
 * Turns perk and skill settings into effect values for one game event. Each public method takes a
 * base CommandInput and downcasts it with as to its own input subclass. It checks the cast and the
 * length of the string parameter list, parses those strings with int.Parse or float.Parse, and
 * combines them with the runtime fields the caller set on the input. Every method builds and
 * returns a new output subclass as CommandOutput; when a condition fails (a color match, an HP or
 * combo threshold, a shape key), the affected fields keep whatever the new object starts with. The
 * methods keep no state between calls and never call one another, so call order does not matter.
 * Scaled values are computed in float and cast to int, which truncates toward zero.
 */
using System;
using System.Collections.Generic;
using GalriVo.PerkSkillFrameWork.Input;
using GalriVo.PerkSkillFrameWork.Output;
using GalriVo.Utility;

namespace GalriVo.PerkSkillFrameWork
{
    public class PerkSkillCommand
    {
        //屬性宣告區 start===========================================================================================
        private static Dictionary<string, int> m_databasenamemap;

        public PerkSkillCommand ()
        {
        }
        //屬性宣告區 end=============================================================================================

        [PerkSkillCommandMethod(1)]
        public CommandOutput AddBaseAttr (CommandInput input)
        {   
            // Parameter 0 names the attribute and parameter 1 is a multiplier. The count check
            // reads through cmd_input, so it must come after the type check.
            ADD_BASE_ATTR_IPT cmd_input = input as ADD_BASE_ATTR_IPT;
            DebugUtils.Assert(cmd_input != null, "input type should equal ADD_BASE_ATTR_IPT type");
            DebugUtils.Assert(cmd_input.parameters.Count >= 2 , "Not enough parameters");

            // The multiplier is parsed before the switch, so a non-numeric value makes float.Parse
            // throw even when the attribute name is unknown.
            float inputvalue = float.Parse(cmd_input.parameters[1]);
            
            
            //return output
            ADD_BASE_ATTR_OPT cmd_output = new ADD_BASE_ATTR_OPT();
            // Names match exactly and are case-sensitive. "hp" and "heal" scale the player's
            // maximum and truncate: playerMaxhp 1000 with "0.25" gives value 250. "atk" passes the
            // raw multiplier through percentage and leaves value unset.
            switch (cmd_input.parameters[0])
            {
            case "hp":
                cmd_output.type = ADD_BASE_ATTR_OPT.AttrType.hp;
                cmd_output.value = (int)((float)cmd_input.playerMaxhp * inputvalue);
                break;
            case "heal":
                cmd_output.type = ADD_BASE_ATTR_OPT.AttrType.heal;
                cmd_output.value = (int)((float)cmd_input.playerMaxheal * inputvalue);
                break;
            case "atk":
                cmd_output.type = ADD_BASE_ATTR_OPT.AttrType.atk;
                cmd_output.percentage = inputvalue;
                break;
            default:
                // An unknown name only logs a warning. The returned output keeps the type and
                // value it was created with.
                DebugUtils.LogWarning("it is no defined bass attr");
                break;
            }
            
            return cmd_output;
        }

        [PerkSkillCommandMethod(2)]
        public CommandOutput ColorDamage (CommandInput input)
        {
            // Parameter 0 is a color code, compared for equality with the input's color; parameter
            // 1 is the damage multiplier.
            COLOR_DAMAGE_IPT cmd_input = input as COLOR_DAMAGE_IPT;
            DebugUtils.Assert(cmd_input != null, "input type should equal COLOR_DAMAGE_IPT type");
            DebugUtils.Assert(cmd_input.parameters.Count >= 2 , "Not enough parameters");

            int inputcolor = int.Parse(cmd_input.parameters[0]);
            
            float inputvalue = float.Parse(cmd_input.parameters[1]);
            
            COLOR_DAMAGE_OPT cmd_output = new COLOR_DAMAGE_OPT();
            // On a color mismatch the output comes back with damage untouched. On a match, damage
            // 80 with "1.5" gives 120, and truncation turns 33 × 0.5 into 16.
            if (inputcolor == cmd_input.color)
            {
                cmd_output.damage = (int)((float)cmd_input.damage * inputvalue);
            }
            
            return cmd_output;
        }
        
        [PerkSkillCommandMethod(3)]
        public CommandOutput ColorHurtDamage (CommandInput input)
        {
            // Uses the same color-gated multiply as ColorDamage, but writes the result to the
            // hutrdamage field of its own output type.
            COLOR_HURT_DAMAGE_IPT cmd_input = input as COLOR_HURT_DAMAGE_IPT;
            DebugUtils.Assert(cmd_input != null, "input type should equal COLOR_HURT_DAMAGE_IPT type");
            DebugUtils.Assert(cmd_input.parameters.Count >= 2 , "Not enough parameters");

            int inputcolor = int.Parse(cmd_input.parameters[0]);
            
            float inputvalue = float.Parse(cmd_input.parameters[1]);
            
            COLOR_HURT_DAMAGE_OPT cmd_output = new COLOR_HURT_DAMAGE_OPT();
            if (inputcolor == cmd_input.color)
            {
                cmd_output.hutrdamage = (int)((float)cmd_input.damage * inputvalue);
            }
            
            return cmd_output;
        }

        [PerkSkillCommandMethod(5)]
        public CommandOutput PoisonResistancce (CommandInput input)
        {
            POISON_RESISTANCE_IPT cmd_input = input as POISON_RESISTANCE_IPT;
            DebugUtils.Assert(cmd_input != null, "input type should equal POISON_RESISTANCE_IPT type");
            DebugUtils.Assert(cmd_input.parameters.Count >= 1 , "Not enough parameters");

            // The single parameter is copied unchanged into percentage. None of the input's
            // runtime fields enter the result.
            float inputvalue = float.Parse(cmd_input.parameters[0]);
            
            //return output
            POISON_RESISTANCE_OPT cmd_output = new POISON_RESISTANCE_OPT();
            cmd_output.percentage =  inputvalue;
            return cmd_output;
        }

        [PerkSkillCommandMethod(6)]
        public CommandOutput TimeBombResistancce (CommandInput input)
        {
            TIME_BOMB_RESISTANCE_IPT cmd_input = input as TIME_BOMB_RESISTANCE_IPT;
            DebugUtils.Assert(cmd_input != null, "input type should equal TIME_BOMB_RESISTANCE_IPT type");
            DebugUtils.Assert(cmd_input.parameters.Count >= 1 , "Not enough parameters");

            // Parsed as float, so fractional values such as "0.5" are accepted here.
            float inputvalue = float.Parse(cmd_input.parameters[0]);
            //return output
            TIME_BOMB_RESISTANCE_OPT cmd_output = new TIME_BOMB_RESISTANCE_OPT();
            // The multiplier is returned raw as totalpercentage and is also applied to
            // TimeBombDamage with truncation: damage 90 with "0.5" gives 45.
            cmd_output.totalpercentage = inputvalue;
            cmd_output.TimeBombDamage = (int)((float)cmd_input.TimeBombDamage * inputvalue);
            return cmd_output;
        }

        [PerkSkillCommandMethod(7)]
        public CommandOutput StunnedResistancce (CommandInput input)
        {
            STUNNED_RESISTANCE_IPT cmd_input = input as STUNNED_RESISTANCE_IPT;
            DebugUtils.Assert(cmd_input != null, "input type should equal STUNNED_RESISTANCE_IPT type");
            DebugUtils.Assert(cmd_input.parameters.Count >= 1 , "Not enough parameters");

            // Parsed as an int, so a value such as "1.5" makes int.Parse throw.
            int inputvalue = int.Parse(cmd_input.parameters[0]);
            //return output   
            STUNNED_RESISTANCE_OPT cmd_output = new STUNNED_RESISTANCE_OPT();
            // The incoming turn count and the configured one are returned side by side; nothing
            // here combines them.
            cmd_output.originallyStunnedturn = cmd_input.stunnedturn;
            cmd_output.stunnedturn = inputvalue;
            return cmd_output;
        }

        [PerkSkillCommandMethod(8)]
        public CommandOutput TurnLockGemResistancce (CommandInput input)
        {
            TURN_LOCK_GEM_RESISTANCE_IPT cmd_input = input as TURN_LOCK_GEM_RESISTANCE_IPT;
            DebugUtils.Assert(cmd_input != null, "input type should equal TURN_LOCK_GEM_RESISTANCE_IPT type");
            DebugUtils.Assert(cmd_input.parameters.Count >= 1 , "Not enough parameters");

            // Integer lock-turn value; fractional text makes int.Parse throw.
            int inputvalue = int.Parse(cmd_input.parameters[0]);
            
            //return output
            TURN_LOCK_GEM_RESISTANCE_OPT cmd_output = new TURN_LOCK_GEM_RESISTANCE_OPT();
            // Like the stun case, this returns both the original and the configured lock turns.
            // The (int) casts are applied to values that are already int, so they change nothing.
            cmd_output.originallyLockTurn = (int)cmd_input.LockTurn;
            cmd_output.LockTurn = (int)inputvalue;
            return cmd_output;
        }

        [PerkSkillCommandMethod(9)]
        public CommandOutput CountLockGemResistancce (CommandInput input)
        {
        COUNT_LOCK_GEM_RESISTANCE_IPT cmd_input = input as COUNT_LOCK_GEM_RESISTANCE_IPT;
        DebugUtils.Assert(cmd_input != null, "input type should equal COUNT_LOCK_GEM_RESISTANCE_IPT type");
        DebugUtils.Assert(cmd_input.parameters.Count >= 1 , "Not enough parameters");

        // Integer lock count taken from configuration.
        int inputvalue = int.Parse(cmd_input.parameters[0]);
            
        //return output
        COUNT_LOCK_GEM_RESISTANCE_OPT cmd_output = new COUNT_LOCK_GEM_RESISTANCE_OPT();
        // LockCount and TotalGemCount are echoed from the input next to the configured lock count,
        // with no comparison or arithmetic between them.
        cmd_output.originallyLockCount = (int)cmd_input.LockCount;
        cmd_output.LockCount = inputvalue;
        cmd_output.TotalGemCount = (int)cmd_input.TotalGemCount;
        return cmd_output;
        }

        [PerkSkillCommandMethod(10)]
        public CommandOutput Color2ColorDamage (CommandInput input)
        {
            COLOR_2_COLOR_DAMAGE_IPT cmd_input = input as COLOR_2_COLOR_DAMAGE_IPT;
            DebugUtils.Assert(cmd_input != null, "input type should equal COLOR_2_COLOR_DAMAGE_IPT type");
            DebugUtils.Assert(cmd_input.parameters.Count >= 3 , "Not enough parameters");

            // The parameters are attack color, defense color and multiplier, in that order, so at
            // least three are needed.
            int incolor1 = int.Parse(cmd_input.parameters[0]);
            int incolor2 = int.Parse(cmd_input.parameters[1]);
            float inputvalue = float.Parse(cmd_input.parameters[2]);
            // A mismatch in either color sets the multiplier to 0, so a nonzero magnification
            // needs both colors to match. Example: attack 1 and defense 3 configured, actual
            // attack 1 and defense 2, gives 0.
            if (incolor1 != cmd_input.AttackColor)
            {
                inputvalue = 0;
            }
            if (incolor2 != cmd_input.DefenseColor)
            {
                inputvalue = 0;
            }
            
            COLOR_2_COLOR_DAMAGE_OPT cmd_output = new COLOR_2_COLOR_DAMAGE_OPT();
            cmd_output.magnification = inputvalue; 
            return cmd_output;
        }


        [PerkSkillCommandMethod(11)]
        public CommandOutput AddDoctorSkillCD (CommandInput input)
        {
            ADD_DOCTOR_SKILL_CD_IPT cmd_input = input as ADD_DOCTOR_SKILL_CD_IPT;
            DebugUtils.Assert(cmd_input != null, "input type should equal ADD_DOCTOR_SKILL_CD_IPT type");
            DebugUtils.Assert(cmd_input.parameters.Count >= 1 , "Not enough parameters");

            // Single float multiplier applied to SkillCD.
            float inputvalue = float.Parse(cmd_input.parameters[0]);

            ADD_DOCTOR_SKILL_CD_OPT cmd_output = new ADD_DOCTOR_SKILL_CD_OPT();
            // Truncated product: SkillCD 10 with "0.5" gives ADD_SkillCD 5, and SkillCD 3 with
            // "0.5" gives 1.
            cmd_output.ADD_SkillCD = (int)((float)cmd_input.SkillCD * inputvalue);
            return cmd_output;
        }

        [PerkSkillCommandMethod(12)]
        public CommandOutput ComboToAddDoctorCD (CommandInput input)
        {
            COMBO_TO_ADD_DOCTOR_CD_IPT cmd_input = input as COMBO_TO_ADD_DOCTOR_CD_IPT;
            DebugUtils.Assert(cmd_input != null, "input type should equal COMBO_TO_ADD_DOCTOR_CD_IPT type");
            DebugUtils.Assert(cmd_input.parameters.Count >= 1 , "Not enough parameters");


            // The integer parameter goes straight into addCombo; no input field is read.
            int inputvalue = int.Parse(cmd_input.parameters[0]);
            

            COMBO_TO_ADD_DOCTOR_CD_OPT cmd_output = new COMBO_TO_ADD_DOCTOR_CD_OPT();
            cmd_output.addCombo = inputvalue;
            return cmd_output;
        }

        [PerkSkillCommandMethod(13)]
        public CommandOutput EnemyDieToAddDoctorCD (CommandInput input)
        {
            ENMEY_DIE_TO_ADD_DOCTOR_CD_IPT cmd_input = input as ENMEY_DIE_TO_ADD_DOCTOR_CD_IPT;
            DebugUtils.Assert(cmd_input != null, "input type should equal ENMEY_DIE_TO_ADD_DOCTOR_CD_IPT type");
            DebugUtils.Assert(cmd_input.parameters.Count >= 1 , "Not enough parameters");


            // Writes the same-named addCombo field as ComboToAddDoctorCD, with its own output
            // type.
            int inputvalue = int.Parse(cmd_input.parameters[0]);
            
            ENMEY_DIE_TO_ADD_DOCTOR_CD_OPT cmd_output = new ENMEY_DIE_TO_ADD_DOCTOR_CD_OPT ();
            cmd_output.addCombo = inputvalue;           
            return cmd_output;
        }

        [PerkSkillCommandMethod(14)]
        public CommandOutput HurtToAddDoctorCD (CommandInput input)
        {
            HURT_TO_ADD_DOCTOR_CD_IPT cmd_input = input as HURT_TO_ADD_DOCTOR_CD_IPT;
            DebugUtils.Assert(cmd_input != null, "input type should equal HURT_TO_ADD_DOCTOR_CD_IPT type");
            DebugUtils.Assert(cmd_input.parameters.Count >= 1 , "Not enough parameters");


            // Same pass-through into addCombo as the two methods above, on yet another output
            // type.
            int inputvalue = int.Parse(cmd_input.parameters[0]);

            HURT_TO_ADD_DOCTOR_CD_OPT cmd_output = new HURT_TO_ADD_DOCTOR_CD_OPT ();
            cmd_output.addCombo = inputvalue;           
            return cmd_output;
        }

        [PerkSkillCommandMethod(15)]
        public CommandOutput DefencePenetration (CommandInput input)
        {
            DEFENCE_PENETRATION_IPT cmd_input = input as DEFENCE_PENETRATION_IPT;
            DebugUtils.Assert(cmd_input != null, "input type should equal DEFENCE_PENETRATION_IPT type");
            DebugUtils.Assert(cmd_input.parameters.Count >= 2 , "Not enough parameters");


            // Parameter 0 is a color compared with EnemyColor; parameter 1 is the multiplier on
            // the enemy's defence.
            int incolor = int.Parse(cmd_input.parameters[0]);
            float inputvalue = float.Parse(cmd_input.parameters[1]);

                 
            DEFENCE_PENETRATION_OPT cmd_output = new DEFENCE_PENETRATION_OPT();
            // Color-gated like ColorDamage. On a match, EnemyDefence 50 with "0.5" gives
            // addDefence 25; on a mismatch addDefence is left untouched.
            if (incolor == cmd_input.EnemyColor)
            {
                cmd_output.addDefence = (int)((float)cmd_input.EnemyDefence * inputvalue);
            }
            
            return cmd_output;
        }



        [PerkSkillCommandMethod(16)]
        public CommandOutput StoreSkillToStrong (CommandInput input)
        {
            STORE_SKILL_TO_STRONG_COMMAND_IPT cmd_input = input as STORE_SKILL_TO_STRONG_COMMAND_IPT;
            DebugUtils.Assert(cmd_input != null, "input type should equal STORE_SKILL_TO_STRONG_COMMAND_IPT type");
            DebugUtils.Assert(cmd_input.parameters.Count >= 3 , "Not enough parameters");

            // Parameter 0 is used as an index into cmd_input.color, not compared with a single
            // color. Parameters 1 and 2 are separate multipliers for the ATTACK and HURT command
            // types.
            int incolor = int.Parse(cmd_input.parameters[0]);
            float inputvalueforAtk =  float.Parse(cmd_input.parameters[1]);
            float inputvalueforHurt = float.Parse(cmd_input.parameters[2]); 
            
            STORE_SKILL_TO_STRONG_COMMAND_OPT cmd_output = new STORE_SKILL_TO_STRONG_COMMAND_OPT();
            // Stays 0 for any commandtype other than ATTACK or HURT. In that case value below
            // becomes 0 even when the color entry is positive.
            float percentage = 0;
            switch (cmd_input.commandtype)
            {
            case STORE_SKILL_TO_STRONG_COMMAND_IPT.CommandType.ATTACK:
                percentage = inputvalueforAtk;
                    
                break;
            case STORE_SKILL_TO_STRONG_COMMAND_IPT.CommandType.HURT:
                percentage = inputvalueforHurt;
                break;
            } 

            // The parsed color must be a valid index into color. With an entry above 0, value is
            // value × percentage × entry, truncated: value 100, percentage 0.5 and entry 3 give
            // 150. An entry of 0 or less leaves value untouched.
            if (cmd_input.color[incolor]> 0)
            {
                cmd_output.value = (int)((float)cmd_input.value * percentage * cmd_input.color[incolor]); 
            }
            return cmd_output;
        }

        [PerkSkillCommandMethod(17)]
        public CommandOutput AutoHealHpOrLess (CommandInput input)
        {
            AUTO_HEAL_HP_OR_LESS_IPT cmd_input = input as AUTO_HEAL_HP_OR_LESS_IPT;
            DebugUtils.Assert(cmd_input != null, "input type should equal AUTO_HEAL_HP_OR_LESS_IPT type");
            DebugUtils.Assert(cmd_input.parameters.Count >= 2 , "Not enough parameters");

            // Parameter 0 is an HP threshold compared directly with HpPercentage, so both must use
            // the same scale. Parameter 1 is the heal fraction of MaxHp.
            float inputvalueForHpPercentage = float.Parse(cmd_input.parameters[0]);
            float inputvalueForHealPercentage = float.Parse(cmd_input.parameters[1]);
                        
            
            AUTO_HEAL_HP_OR_LESS_OPT cmd_output = new AUTO_HEAL_HP_OR_LESS_OPT();
            // The check is inclusive: the heal applies when HpPercentage is at or below the
            // threshold. For instance, HpPercentage 0.25 against "0.3" passes, and then MaxHp 2000
            // with "0.1" gives addHP 200.
            if (inputvalueForHpPercentage >= cmd_input.HpPercentage)
            {
                cmd_output.addHP = (int)((float)cmd_input.MaxHp * inputvalueForHealPercentage); 
            }
            return cmd_output;
        }

        [PerkSkillCommandMethod(18)]
        public CommandOutput AddDamageHpOrLess (CommandInput input)
        {

        ADD_DAMAGE_HP_OR_LESS_IPT cmd_input = input as ADD_DAMAGE_HP_OR_LESS_IPT;
        DebugUtils.Assert(cmd_input != null, "input type should equal ADD_DAMAGE_HP_OR_LESS_IPT type");
        DebugUtils.Assert(cmd_input.parameters.Count >= 2 , "Not enough parameters");
            
        // Uses the same inclusive HP gate as AutoHealHpOrLess. When it passes, addDAmage is Dmage
        // times parameter 1, truncated.
        float inputvalueForHpPercentage = float.Parse(cmd_input.parameters[0]);
        float inputvalueForDamagePercentage = float.Parse(cmd_input.parameters[1]);
                        
            
        ADD_DAMAGE_HP_OR_LESS_OPT cmd_output = new ADD_DAMAGE_HP_OR_LESS_OPT();
        if (inputvalueForHpPercentage >= cmd_input.HpPercentage)
        {
        cmd_output.addDAmage = (int)((float)cmd_input.Dmage * inputvalueForDamagePercentage); 
        }
        return cmd_output;
        }

        [PerkSkillCommandMethod(19)]
        public CommandOutput HurtHpOrLess (CommandInput input)
        {

            HURT_HP_OR_LESS_IPT cmd_input = input as HURT_HP_OR_LESS_IPT;
            DebugUtils.Assert(cmd_input != null, "input type should equal HURT_HP_OR_LESS_IPT type");
            DebugUtils.Assert(cmd_input.parameters.Count >= 2 , "Not enough parameters");
            
            // The same HP gate again, scaling the input's hurtValue into the output's hurtValue.
            float inputvalueForHpPercentage = float.Parse(cmd_input.parameters[0]);
            float inputvalueForDamagePercentage = float.Parse(cmd_input.parameters[1]);
                        
            
            HURT_HP_OR_LESS_OPT cmd_output = new HURT_HP_OR_LESS_OPT();
            if (inputvalueForHpPercentage >= cmd_input.HpPercentage)
            {
                cmd_output.hurtValue = (int)((float)cmd_input.hurtValue * inputvalueForDamagePercentage); 
            }
            return cmd_output;
        }

        [PerkSkillCommandMethod(20)]
        public CommandOutput WaveStrong (CommandInput input)
        {

            WAVE_STRONG_IPT cmd_input = input as WAVE_STRONG_IPT;
            DebugUtils.Assert(cmd_input != null, "input type should equal WAVE_STRONG_IPT type");
            DebugUtils.Assert(cmd_input.parameters.Count >= 2 , "Not enough parameters");

             
            // There is no condition here: the color and percentage parameters go straight into
            // colortodamage.
            int inputcolorForWave = int.Parse(cmd_input.parameters[0]);
            float inputvalueForAdditionalPercetage = float.Parse(cmd_input.parameters[1]);
                        
            
            
            WAVE_STRONG_OPT cmd_output = new WAVE_STRONG_OPT();
            // If colortodamage is a class, a fresh WAVE_STRONG_OPT must already hold an instance,
            // or these writes throw NullReferenceException.
            cmd_output.colortodamage.color = inputcolorForWave;
            cmd_output.colortodamage.percentage = inputvalueForAdditionalPercetage;
            return cmd_output;
        }




        [PerkSkillCommandMethod(22)]
        public CommandOutput ComboStrong (CommandInput input)
        {

            COMBO_STRONG_IPT cmd_input = input as COMBO_STRONG_IPT;
            DebugUtils.Assert(cmd_input != null, "input type should equal COMBO_STRONG_IPT type");
            DebugUtils.Assert(cmd_input.parameters.Count >= 2 , "Not enough parameters");


            // Parameter 0 is the combo threshold and parameter 1 the damage multiplier.
            int inputcomboCount = int.Parse(cmd_input.parameters[0]);
            float inputvalueFordamagePercent = float.Parse(cmd_input.parameters[1]);
                        
            
            COMBO_STRONG_OPT cmd_output = new COMBO_STRONG_OPT();
            // At or above the threshold, damage is scaled and totalpercentage is set. Example:
            // threshold 5, totalcombo 7, damage 100 with "0.2" gives 20.
            if (cmd_input.totalcombo >= inputcomboCount)
            {
                cmd_output.damage = (int)((float)cmd_input.damage *inputvalueFordamagePercent); 
                cmd_output.totalpercentage = inputvalueFordamagePercent;
            }
            // isShowFlabel is set only on an exact hit. With threshold 5, totalcombo 5 sets it,
            // while 6 or more still gets the bonus but leaves the flag untouched.
            if (cmd_input.totalcombo == inputcomboCount)
            {
                cmd_output.isShowFlabel = true;
            }
            
            return cmd_output;
        }


        [PerkSkillCommandMethod(23)]
        public CommandOutput AutoHeal (CommandInput input)
        {
            
            AUTO_HEAL_IPT cmd_input = input as AUTO_HEAL_IPT;
            DebugUtils.Assert(cmd_input != null, "input type should equal AUTO_HEAL_IPT type");
            DebugUtils.Assert(cmd_input.parameters.Count >= 1 , "Not enough parameters");
            
            
            // Single fraction of playerMaxHp.
            float inputvalueForAddHpPrecent = float.Parse(cmd_input.parameters[0]);
            
            
            AUTO_HEAL_OPT cmd_output = new AUTO_HEAL_OPT();
            // Any combo of 1 or more heals by playerMaxHp × fraction; a totalcombo of 0 leaves
            // addhp untouched.
            if (cmd_input.totalcombo >= 1)
            {
                cmd_output.addhp = (int)((float)cmd_input.playerMaxHp * inputvalueForAddHpPrecent); 
            }
            return cmd_output;
        }
        
        
        [PerkSkillCommandMethod(24)]
        public CommandOutput HealInCastSkill (CommandInput input)
        {
            HEAL_IN_CAST_SKILL_IPT cmd_input = input as HEAL_IN_CAST_SKILL_IPT;
            DebugUtils.Assert(cmd_input != null, "input type should equal HEAL_IN_CAST_SKILL_IPT type");
            DebugUtils.Assert(cmd_input.parameters.Count >= 1 , "Not enough parameters");


            // Single fraction of playerMaxHp.
            float inputvalueForAddHpPrecent = float.Parse(cmd_input.parameters[0]);

            HEAL_IN_CAST_SKILL_OPT cmd_output = new HEAL_IN_CAST_SKILL_OPT();
            // Always applied, with truncation: playerMaxHp 1200 with "0.05" gives 60.
            cmd_output.addhp = (int)((float)cmd_input.playerMaxHp * inputvalueForAddHpPrecent); 
            return cmd_output;
        }
        
        
        [PerkSkillCommandMethod(25)]
        public CommandOutput Vampire (CommandInput input)
        {
            VAMPIRE_IPT cmd_input = input as VAMPIRE_IPT;
            DebugUtils.Assert(cmd_input != null, "input type should equal VAMPIRE_IPT type");
            DebugUtils.Assert(cmd_input.parameters.Count >= 1 , "Not enough parameters");


            // Integer heal per hit; fractional text makes int.Parse throw.
            int addHealForeachBall  = int.Parse(cmd_input.parameters[0]);


            VAMPIRE_OPT cmd_output = new VAMPIRE_OPT();
            // HitCount times the per-hit heal, so 6 hits at 15 give 90 and 0 hits give 0.
            cmd_output.addHeal = cmd_input.HitCount* addHealForeachBall;

            return cmd_output;
        }
        
        
        [PerkSkillCommandMethod(26)]
        public CommandOutput AddTouchTime (CommandInput input)
        {
            ADD_TOUCH_TIME_IPT cmd_input = input as ADD_TOUCH_TIME_IPT;
            DebugUtils.Assert(cmd_input != null, "input type should equal ADD_TOUCH_TIME_IPT type");
            DebugUtils.Assert(cmd_input.parameters.Count >= 1 , "Not enough parameters");


            // The integer time is copied unchanged into addTime; no input field is read.
            int addTime = int.Parse(cmd_input.parameters[0]);
            
            ADD_TOUCH_TIME_OPT  cmd_output = new ADD_TOUCH_TIME_OPT();   
            cmd_output.addTime = addTime;
            return cmd_output;
        }
        
        
        [PerkSkillCommandMethod(27)]
        public CommandOutput MatchGemStrong (CommandInput input)
        {
            
            MATCH_GEM_STRONG_IPT cmd_input = input as MATCH_GEM_STRONG_IPT;
            DebugUtils.Assert(cmd_input != null, "input type should equal MATCH_GEM_STRONG_IPT type");
            DebugUtils.Assert(cmd_input.parameters.Count >= 3 , "Not enough parameters");



            // The parameters are color, minimum matched-gem count and multiplier, in that order.
            int incolor = int.Parse(cmd_input.parameters[0]);
            int incount = int.Parse(cmd_input.parameters[1]);
            float inPercent = float.Parse(cmd_input.parameters[2]);
            
            MATCH_GEM_STRONG_OPT cmd_output = new MATCH_GEM_STRONG_OPT();
            // The color must match and matchgemcount must reach incount. AccomplishNumber then
            // holds the configured threshold, not the actual count: incount 5 with 7 matched gems
            // reports 5.
            if (incolor == cmd_input.color && cmd_input.matchgemcount >= incount)
            {
                cmd_output.totalpercentage = inPercent;
                cmd_output.damage = (int)((float)cmd_input.damage * inPercent);
                cmd_output.AccomplishNumber = incount;
            }
            
            return cmd_output;
        }


        [PerkSkillCommandMethod(28)]
        public CommandOutput MatchGemAdditional (CommandInput input)
        {
            
            MATCH_GEM_ADDITIONAL_IPT cmd_input = input as MATCH_GEM_ADDITIONAL_IPT;
            DebugUtils.Assert(cmd_input != null, "input type should equal MATCH_GEM_ADDITIONAL_IPT type");
            DebugUtils.Assert(cmd_input.parameters.Count >= 2 , "Not enough parameters");



            // Color code and an additional percentage.
            int incolor = int.Parse(cmd_input.parameters[0]);
            float addpercentage = float.Parse(cmd_input.parameters[1]);
            
            MATCH_GEM_ADDITIONAL_OPT cmd_output = new MATCH_GEM_ADDITIONAL_OPT();
            // The gem-count threshold is fixed in code as more than 3, so exactly 3 gems gives
            // nothing and 4 passes. The percentage is passed through unscaled.
            if (incolor == cmd_input.color && cmd_input.gemcount > 3)
            {
                cmd_output.addpercentage = addpercentage;
            }
            
            return cmd_output;
        }





        [PerkSkillCommandMethod(4)]
        public CommandOutput ShapeDamage (CommandInput input)
        {
            // Its attribute number is 4, although it sits after the method numbered 28.
            SHAPE_DAMAGE_IPT cmd_input = input as SHAPE_DAMAGE_IPT;
            DebugUtils.Assert(cmd_input != null, "input type should equal SHAPE_DAMAGE_IPT type");
            DebugUtils.Assert(cmd_input.parameters.Count >= 2 , "Not enough parameters");
            
            string inputshape = cmd_input.parameters[0];
            float inputvalue = float.Parse(cmd_input.parameters[1]);
            
            SHAPE_DAMAGE_OPT cmd_output = new SHAPE_DAMAGE_OPT();
            // The shape text is lowercased before the lookup, so a match needs lowercase keys in
            // shapename. Only the presence of a key matters; the int values are not read.
            // shapename must be set before the call, since ContainsKey on a null dictionary
            // throws.
            if(cmd_input.shapename.ContainsKey(inputshape.ToLower()) == true)
            {
                cmd_output.damage = (int)((float)cmd_input.damage * inputvalue);
                cmd_output.totalpercentage = inputvalue;
            }
                                               
            return cmd_output;
        }
        
        [PerkSkillCommandMethod(21)]
        public CommandOutput DropGemStrongRate (CommandInput input)
        {
            
            DROP_GEM_STRONG_RATE_IPT cmd_input = input as DROP_GEM_STRONG_RATE_IPT;
            DebugUtils.Assert(cmd_input != null, "input type should equal DROP_GEM_STRONG_RATE_IPT type");
            DebugUtils.Assert(cmd_input.parameters.Count >= 2 , "Not enough parameters");

            
            // Parameter 0 is the color and parameter 1 the rate bonus.
            int inputcolor = int.Parse(cmd_input.parameters[0]);
            float addreate = float.Parse(cmd_input.parameters[1]);
            
            
            
            DROP_GEM_STRONG_RATE_OPT cmd_output = new DROP_GEM_STRONG_RATE_OPT();
            // Color-gated pass-through: on a match, addreate is parameter 1 unscaled; on a
            // mismatch it is left untouched.
            if (inputcolor == cmd_input.color)
            {
                cmd_output.addreate = addreate;
            }
            
            return cmd_output;
        }


        [PerkSkillCommandMethod(29)]
        public CommandOutput ShapeCureRate (CommandInput input)
        {
            // Uses the same lowercased key lookup as ShapeDamage, but the result is a heal:
            // PlayerMaxHp 1000 with "0.5" gives addhp 500.
            SHAPE_CURE_RATE_IPT cmd_input = input as SHAPE_CURE_RATE_IPT;
            DebugUtils.Assert(cmd_input != null, "input type should equal SHAPE_DAMAGE_IPT type");
            DebugUtils.Assert(cmd_input.parameters.Count >= 2 , "Not enough parameters");
            
            string inputshape = cmd_input.parameters[0];
            float inputvalue = float.Parse(cmd_input.parameters[1]);
            
            SHAPE_CURE_RATE_OPT cmd_output = new SHAPE_CURE_RATE_OPT();
            if(cmd_input.shapename.ContainsKey(inputshape.ToLower()) == true)
            {
                cmd_output.addhp= (int)((float)cmd_input.PlayerMaxHp * inputvalue);
                cmd_output.totalpercentage = inputvalue;
            }
            
            return cmd_output;
        }
        
        
        [PerkSkillCommandMethod(30)]
        public CommandOutput Leech (CommandInput input)
        {
            // The count check requires both rates, though only one is read, chosen by commandtype:
            // HP reads parameter 0 and ATTACK reads parameter 1.
            LEECH_COMMAND_ID_IPT cmd_input = input as LEECH_COMMAND_ID_IPT;
            DebugUtils.Assert(cmd_input != null, "input type should equal LEECH_COMMAND_ID_IPT type");
            DebugUtils.Assert(cmd_input.parameters.Count >= 2 , "Not enough parameters");
            
            LEECH_COMMAND_ID_OPT cmd_output = new LEECH_COMMAND_ID_OPT();
            // Any other commandtype leaves totoalrate untouched. Parsing happens only inside the
            // chosen case, so the parameter not chosen is never checked as a number.
            switch (cmd_input.commandtype)
            {
            case LEECH_COMMAND_ID_IPT.CommandType.HP:
                cmd_output.totoalrate = float.Parse(cmd_input.parameters[0]);
                break;
            case LEECH_COMMAND_ID_IPT.CommandType.ATTACK:
                cmd_output.totoalrate = float.Parse(cmd_input.parameters[1]);
                break;
            } 
            
            return cmd_output;
        }
    }
}
