/*
 * Keeps a per perk-group "new" flag so the interface can mark groups the player has reached.
 * InitialSetting registers one RegiserData entry for each configured group not yet in newListData,
 * and marks it new when the current star total meets the group's group_star. UseStarCheckHaveNew
 * later raises more flags as the star total grows. The lookup methods read these flags by perk
 * type, or by type and group. The methods here only ever set flags to 1 and never clear them.
 */
using UnityEngine;
using System.Collections.Generic;
using Newtonsoft.Json;

public class RegisterShowPerkNew
{

    public List<RegiserData> newListData;

    public RegisterShowPerkNew()
    {
        newListData = new List<RegiserData>();
    }

    public void InitialSetting()
    {
        PerkConfigContent content = ContentManager.instance.findContent(ContentType.PerkConfig) as PerkConfigContent;

        foreach (PerkConfigContent.PerkData type in content.perk_list)
        {
            if (type.perk_id == 0)
                continue;
            if (type.group_list == null)
                continue;

            foreach (PerkConfigContent.GroupData group in type.group_list)
            {
                // Existing entries are kept as they are, so calling this again only adds groups
                // that appear in the config later.
                RegiserData newPerk = SearchByID((int)type.perk_id, (int)group.group_id);
                if (newPerk == null)
                {
                    newPerk = new RegiserData((int)type.perk_id, (int)group.group_id, 0);
                    // For example, a group with group_star 10 is flagged at once when the player
                    // has 10 or more stars. The skill id is always 0 for these entries.
                    if (UserData.Instance.data.bag_data.CalculateStarNumber() >= group.group_star)
                        newPerk.IsNew = 1;
                    newListData.Add(newPerk);
                }
            }
        }
    }

    public bool CheckPerkHaveNew(int type)
    {
        RegiserData newPerk = newListData.Find(delegate (RegiserData obj)
        {
            if (obj.TypeID == type && obj.IsNew == 1)
                return true;
            else
                return false;
        }
            );

        if (newPerk == null)
            return false;
        else
            return true;
    }

    /// <summary>
    /// Counts every group of every non-zero perk type, with no season or unlock filter.
    /// </summary>
    public int CalculateTotalNormalGroupNumber()
    {
        PerkConfigContent content = ContentManager.instance.findContent(ContentType.PerkConfig) as PerkConfigContent;
        int total_number = 0;
        foreach (PerkConfigContent.PerkData type in content.perk_list)
        {
            if (type.perk_id == 0)
                continue;
            if (type.group_list == null)
                continue;
            total_number += type.group_list.Count;
        }
        return total_number;
    }

    public void UseStarCheckHaveNew(int star)
    {
        PerkConfigContent content = ContentManager.instance.findContent(ContentType.PerkConfig) as PerkConfigContent;
        if (content != null)
        {
            foreach (RegiserData data in newListData)
            {
                PerkConfigContent.PerkData perk = content.getPerkByID((uint)data.TypeID);
                PerkConfigContent.GroupData perkGroup = perk.getGroupByID((uint)data.GroupID);
                // A failure reading the group's star threshold is logged with the type and group
                // ids, and the loop moves on to the next entry.
                try
                {
                    // The flag only moves from 0 to 1 here, so a group once flagged stays flagged
                    // through later star checks.
                    if (perkGroup.group_star <= star)
                    {
                        if (data.IsNew == 0)
                            data.IsNew = 1;
                    }
                }
                catch (System.Exception exp)
                {
                    GalriVo.Utility.DebugUtils.LogWarning("Perk Type : " + data.TypeID.ToString() + ", Perk Group : " + data.GroupID.ToString());
                    GalriVo.Utility.DebugUtils.LogWarningException(exp);
                }
            }
        }
    }

    public RegiserData SearchByID(int type_id, int group_id)
    {
        RegiserData temp = newListData.Find(delegate (RegiserData obj)
           {
               if (obj.TypeID == type_id && obj.GroupID == group_id)
                   return true;
               else
                   return false;
           }
            );
        return temp;
    }

    public bool SearchHaveNewByID(int type_id, int group_id)
    {
        foreach (RegiserData temp in newListData)
        {
            // Only the first matching entry is checked, and its flag decides the result.
            if (temp.TypeID == type_id && temp.GroupID == group_id)
            {
                if (temp.IsNew == 1)
                    return true;
                else
                    return false;
            }
        }
        return false;
    }

    public class RegiserData : ChosePerkList.SavePerkData
    {
        /// <summary>
        /// 1 marks the group as new, 0 as not new.
        /// </summary>
        public byte IsNew;
        public RegiserData()
            : base()
        {
            IsNew = 0;
        }
        public RegiserData(int type, int group, int skill) : base(type, group, skill)
        {
            IsNew = 0;
        }
    }
}
