/*
 * Models the perk hierarchy: each TypeData holds SkillGroup objects, and each SkillGroup holds
 * SkillData. Types and groups carry lock flags, and each group has a browsing cursor.
 * GetSeasonString ties the PERK_2 and PERK_3 ids to a season string, which the unlock count uses
 * to skip those types until that season is finished.
 */
using System.Collections.Generic;
using UnityEngine;

public class PerkData
{
    public List<TypeData> EveryType;

    public enum PerkKind
    {
        PERK_S,
        PERK_1,
        PERK_2,
        PERK_3,
        NONE,
    }

    public PerkData()
    {
        EveryType = new List<TypeData>();
    }

    public static string GetSeasonString(int id)
    {
        var result = string.Empty;
        // The int id is cast to PerkKind, so ids 2 and 3 map to PERK_2 and PERK_3; every other id
        // gives an empty string.
        switch((PerkKind)id)
        {
            case PerkKind.PERK_2:
                result = "Season 7";
                break;

            case PerkKind.PERK_3:
                result = "Season 6";
                break;

            default:
                break;
        }

        return result;
    }

    public TypeData GetPerkTypeByID(int id)
    {
        foreach (TypeData temp in EveryType)
        {
            if (temp.TypeID == id)
                return temp;
        }
        return null;
    }


    public class SkillData
    {
        public int SkillID;
        public SkillData(int skill_id)
        {
            SkillID = skill_id;
        }
    }
    public class SkillGroup
    {
        public int GroupID;
        public bool IsLock;
        public int LookIndex;
        public List<SkillData> SkillContainer;
        public SkillGroup(int group_id)
        {
            GroupID = group_id;
            IsLock = true;
            LookIndex = 0;
            SkillContainer = new List<SkillData>();
        }

        public int GetNextIndex()
        {
            // Wraps forward, so with 3 skills index 2 becomes 0. An empty SkillContainer makes the
            // modulo throw DivideByZeroException.
            LookIndex = (LookIndex + 1) % SkillContainer.Count;
            return LookIndex;
        }

        public int GetPreviousIndex()
        {
            int new_index = (LookIndex - 1) % SkillContainer.Count;
            // The C# remainder keeps the sign, so from index 0 with 3 skills (0 - 1) % 3 is -1,
            // and adding 3 gives 2.
            if (new_index < 0)
                new_index += SkillContainer.Count;
            LookIndex = new_index;
            return LookIndex;
        }
    }
    public class TypeData
    {
        public int TypeID;
        public bool IsLock;
        public List<SkillGroup> GroupContainer;
        public TypeData(int type_id)
        {
            TypeID = type_id;
            IsLock = true;
            GroupContainer = new List<SkillGroup>();
        }

        public SkillGroup GetGroupByID(int id)
        {
            foreach (SkillGroup temp in GroupContainer)
            {
                if (temp.GroupID == id)
                    return temp;
            }
            return null;
        }
    }
}
