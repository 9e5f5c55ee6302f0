/*
 * Picks two different gem types on the board and converts both into one random type from 1 to 6
 * that is neither of them. Fails when the board holds fewer than two types.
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
    /// <summary>
    /// Randomly : Change 2 gem type to random other type . 
    /// </summary>
    [Skill("RandomChange2GemTo1")]
    public class Skill_RandomChange2GemTo1 : BaseCharacterSkill<Skill_RandomChange2GemTo1>
    {
        [GmMethod("RandomChange2GemTo1")]
        public override bool Run(params string[] parameters)
        {
            if (parameters.Length < 1)
            {
                DebugUtils.LogWarning("Not enough parameters. usage RandomChange2GemTo1 <EID>");
                return false;
            }

            List<uint> gemtypes = GemType.GetAllTypesInGemBoard();
            if (gemtypes.Count < 2)
            {
                return false;
            }

            // Two distinct indices into gemtypes, so the two source types always differ.
            int[] targettypes = RandomUtils.Array_RandomNoRepeatElement(gemtypes.Count, 2);
            uint[] typearray = { 1u, 2u, 3u, 4u, 5u, 6u };

            List<uint> desttypes = new List<uint>();
            // Six types minus the two sources leaves four candidates; sources 2 and 5 leave 1, 3,
            // 4 and 6.
            for (int i = 0; i < typearray.Length; i++)
            {
                if (typearray[i] == gemtypes[targettypes[0]])
                    continue;
                if (gemtypes.Count > 1 && typearray[i] == gemtypes[targettypes[1]])
                    continue;
                desttypes.Add(typearray[i]);
            }

            int convertindex = UnityEngine.Random.Range(0, desttypes.Count);
            levelscene.ConvertGemsA2B(gemtypes[targettypes[0]].ToString(), desttypes[convertindex].ToString());
            // Both conversions use the same destination index, so the two source types merge into
            // one type.
            levelscene.ConvertGemsA2B(gemtypes[targettypes[1]].ToString(), desttypes[convertindex].ToString());
            return true;
        }
    }
}
