/*
 * Counts how many perk groups the player has unlocked and announces new unlocks.
 * CalculateUnlockNormalNumber walks the perk config and skips perk types whose season the player
 * has not finished. It counts a group when the player's star total reaches its group_star, or when
 * the group appears in the crystal purchase list. ShowNoticeBox compares that count with the
 * stored UnlockNormalGroupNumber, queues a notice, refreshes the new-perk flags and saves user
 * data. ListData and UseCrystalBuyGroup hold the chosen and crystal-bought entries as SavePerkData
 * records.
 */
using UnityEngine;
using System.Collections.Generic;
using Newtonsoft.Json;
public class ChosePerkList {
    public int UnlockNormalGroupNumber;
    public List<SavePerkData> ListData;
    public List<SavePerkData> UseCrystalBuyGroup;
    /// <summary>
    /// Starts far below any real count, so the first call always logs its result; this value is
    /// used only for change logging.
    /// </summary>
    int lastUnlockNormalNumber = -99999;
    public ChosePerkList()
    {
        UnlockNormalGroupNumber = 0;
        ListData = new List<SavePerkData>();
        UseCrystalBuyGroup = new List<SavePerkData>();
    }

    public int CalculateUnlockNormalNumber()
    {
        int result = 0;
        int nowStar = UserData.Instance.data.bag_data.CalculateStarNumber();
        PerkConfigContent content = ContentManager.instance.findContent(ContentType.PerkConfig) as PerkConfigContent;
        try
        {
            foreach (PerkConfigContent.PerkData type in content.perk_list)
            {
                if (type.perk_id == 0)
                    continue;

                var perkSeason = PerkData.GetSeasonString((int)type.perk_id);

                // A non-empty season string marks a season-gated type. For example,
                // GetSeasonString returns a season for PERK_2, so that type's groups are ignored
                // until the player has finished that season.
                if (!string.Empty.Equals(perkSeason) && !UserData.Instance.data.levelProgressData.IsFinishedSeason(perkSeason))
                    continue;

                if (type.group_list == null)
                    continue;
                
                foreach (PerkConfigContent.GroupData group in type.group_list)
                {
                    // Groups with a positive star threshold unlock either by stars or by purchase.
                    // Groups with a zero or negative group_star unlock only through a crystal
                    // purchase.
                    if (group.group_star > 0)
                    {
                        if (nowStar >= group.group_star)
                        {
                            result += 1;
                            continue;
                        }
                        // Purchases are read from the ChosePerk object stored in UserData, not
                        // from this instance.
                        ChosePerkList perk_list = UserData.Instance.data.ChosePerk;
                        if (perk_list.HaveSameInCrystalGroup((int)type.perk_id, (int)group.group_id))
                            result += 1;
                    }
                    else
                    {
                        ChosePerkList perk_list = UserData.Instance.data.ChosePerk;
                        if (perk_list.HaveSameInCrystalGroup((int)type.perk_id, (int)group.group_id))
                            result += 1;
                    }
                }
            }
        }
        catch (System.Exception exp)
        {
            GalriVo.Utility.DebugUtils.LogWarningException(exp);
            // Any failure while reading config or user data yields 0 and leaves
            // lastUnlockNormalNumber unchanged.
            return 0;
        }

        if (result != lastUnlockNormalNumber) {
            GalriVo.Utility.DebugUtils.Log(string.Format("CalculateUnlockNormalNumber changed {0} -> {1}", lastUnlockNormalNumber, result));
            lastUnlockNormalNumber = result;
        }

        return result;
    }

    public bool HaveSameInCrystalGroup(int type_id, int group_id)
    {
        foreach (SavePerkData temp in UseCrystalBuyGroup)
        {
            if (temp.TypeID == type_id && temp.GroupID == group_id)
                return true;
        }
        return false;
    }

    public bool SearchFoundListData(int type_id, int group_id, int skill_id)
    {
        foreach (SavePerkData temp in ListData)
        {
            if (temp.TypeID == type_id && temp.GroupID == group_id && temp.SkillID == skill_id)
                return true;
        }
        return false;
    }

    public void ShowNoticeBox(int now_unlock_number)
    {
        // Only an increase has any effect. For example, stored 3 and now 5 gives 2 and the plural
        // notice; an equal or lower count leaves the stored value as it is.
        int dif_number = now_unlock_number - UnlockNormalGroupNumber;
        if (dif_number > 0)
        {
            UserData.Instance.data.newPerkRegister.UseStarCheckHaveNew(UserData.Instance.data.bag_data.CalculateStarNumber());
            if (dif_number > 1)
                NotificationManager.Instance.QueueNotification(GalriVo.Text.Localization.GetString("id_perk_popup_box_several"));
            else
                NotificationManager.Instance.QueueNotification(GalriVo.Text.Localization.GetString("id_perk_popup_box_only"));
            // The new count is stored before saving, so the same unlocks are not announced again
            // on the next call.
            UnlockNormalGroupNumber = now_unlock_number;
            UserData.Instance.Save(false);
        }
    }

    public class SavePerkData
    {
        public int SkillID;
        public int GroupID;
        public int TypeID;
        public SavePerkData(int type, int group, int skill)
        {
            SkillID = skill;
            GroupID = group;
            TypeID = type;
        }

        public SavePerkData()
        {
            SkillID = 0;
            GroupID = 0;
            TypeID = 0;
        }
    }
}
