/*
 * Doubles the power of a random set of gem types on the board by sending one DoubleToGemByType
 * command per chosen type, each with the same EID and rate.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using GalriVo.GemFramework;
using GalriVo.Utility;
using GalriVo.Utility.Tools;
using GalriVo.Utility.Math;

namespace GalriVo.SkillFrameWork.Skills
{
    [Skill("RandomIncreaseGemPower")]
    public class Skill_RandomIncreaseGemPower : BaseCharacterSkill<Skill_RandomIncreaseGemPower>
    {

        /// <summary>
        /// Randomly double some gems type. => RandomIncreaseGemPower 
        /// parameters : EID number rate
        /// </summary>
        [GmMethod("RandomIncreaseGemPower")]
        public override bool Run(params string[] parameters)
        {
            if (parameters.Length < 3)
            {
                DebugUtils.LogWarning("Not enough parameters. usage RandomIncreaseGemPower <EID><number><rate>");

                return false;
            }

            int number = int.Parse(parameters[1]);
            // A number above 6 is rejected. Otherwise it is clamped to the types on the board, so
            // asking for 4 with 3 types picks all 3.
            if (number > 6)
            {
                return false;
            }

            List<uint> types = GemType.GetAllTypesInGemBoard();
            if (number > types.Count)
            {
                number = types.Count;
            }

            int[] choice = new int[number];
            choice = RandomUtils.Array_RandomNoRepeatElement(types.Count, number);
            for (int i = 0; i < choice.Length; i++)
            {
                // The command's result is ignored, so this returns true even when no gem was
                // affected.
                GMTool.HandleSingleCommand("DoubleToGemByType", new string[] { parameters[0],      //eid
                                                        types[choice[i]].ToString(),    //type
                                                        parameters[2]});
            }
            return true;
        }
    }
}
