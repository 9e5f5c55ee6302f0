/*
 * Maps purchase SKUs to level pack entries in the LevelPackConfig content and records unlocked
 * packs in UserData's PaidPackList. Entries in that list are keyed by the text after "##" in each
 * pack's bind string. PurchaseLevelPack builds the list of purchase ids on first read and caches
 * it until ResetPurchaseLevelPack clears it. UnlockPaidLevelPack and LockLevel both resolve the
 * SKU through GetPaidLevelPackData before changing the stored flag.
 */
using System.Collections.Generic;
using GalriVo;

public class IAPLevelKeyData {


    #region Operations

    public static readonly string SonicAdventurePack = "dwlegacy_levelpack_100";

    public static readonly string KidsAdventurePack = "dwlegacy_levelpack_200";

  
    /// <summary>
    /// A null value means the list is rebuilt from content on the next read of PurchaseLevelPack.
    /// </summary>
    private static List<string> m_PurchaseLevelPack;

    public static void ResetPurchaseLevelPack()
    {
        m_PurchaseLevelPack = null;
    }

    public static string[] PurchaseLevelPack
    {
        get
        {
            if (m_PurchaseLevelPack == null)
            {
                m_PurchaseLevelPack = new List<string>();

                // get pack arcs from level pack content
                LevelPackConfigContent levelPackConfigContent = (LevelPackConfigContent)ContentManager.instance.findContent(ContentType.LevelPackConfig);
                if (levelPackConfigContent != null)
                {
                    // for each pack in the content
                    foreach (var pack in levelPackConfigContent.level_pack_list)
                    {
                        // and every (sub) pack arc
                        foreach (var arc in pack.packArc)
                        {
                            // compose the iap level key
                            if (!string.IsNullOrEmpty(arc.purchase))
                            {
                                m_PurchaseLevelPack.Add(arc.purchase);
                            }
                        }
                    }
                }
            }

            // ToArray hands back a new array on each read, so callers cannot change the cache.
            // Duplicate purchase ids in the content are kept.
            return m_PurchaseLevelPack.ToArray();
        }
    }

    public static LevelPackConfigContent.LevelPack_Data GetPaidLevelPackData(string sku)
    {
        LevelPackConfigContent levelPackConfigContent = (LevelPackConfigContent)ContentManager.instance.findContent(ContentType.LevelPackConfig);
        if (levelPackConfigContent != null)
        {
            for (int i = 0; i < levelPackConfigContent.level_pack_list.Count; i++)
            {
                int arcsCount = levelPackConfigContent.level_pack_list[i].packArc.Count;
                for (int j = 0; j < arcsCount; j++)
                {
                    LevelPackConfigContent.LevelPack_Data data = levelPackConfigContent.level_pack_list[i].packArc[j];
                    if (!string.IsNullOrEmpty(data.purchase))
                    {
                        // The match is by substring, and the first arc in content order whose
                        // purchase, Facebook or Samsung id appears in the SKU wins. For example, a
                        // SKU of "dwlegacy_levelpack_1000" contains "dwlegacy_levelpack_100", so
                        // it matches whichever arc with one of those ids is listed first.
                        if (sku.Contains(data.purchase))
                        {
                            return data;
                        }
                    }
                    if (!string.IsNullOrEmpty(data.purchase_facebook))
                    {
                        if (sku.Contains(data.purchase_facebook))
                        {
                            return data;
                        }
                    }
                    if (!string.IsNullOrEmpty(data.purchase_samsung))
                    {
                        if (sku.Contains(data.purchase_samsung))
                        {
                            return data;
                        }
                    }
                }
            }
        }
        return null;
    }

    public static bool UnlockPaidLevelPack(string sku)
    {
        LevelPackConfigContent.LevelPack_Data paiddata = GetPaidLevelPackData(sku);
        if (paiddata != null)
        {
            bool tempValue = false;
            // A missing key leaves tempValue false, so a pack never recorded is treated as locked.
            UserData.Instance.data.PaidPackList.TryGetValue(GetPackName(paiddata.bind), out tempValue);
            if (tempValue == false)
            {

                // Progress is copied from the free pack into the bound pack before the flag is
                // set. A pack already marked unlocked skips both steps and still returns true.
                UserData.Instance.data.levelProgressData.InheritLevelProgress(paiddata.free_pack, paiddata.bind);
                if (!UserData.Instance.UpdatePaidPackList(GetPackName(paiddata.bind), true))
                {
                    return false;
                }
            }
            return true;
        }
        return false;
    }

    public static string GetPackName(string name)
    {
        if (name == null)
        {
            return string.Empty;
        }
        // Only the first "##" counts. For example, "pack##Sonic" has index 4, so the result is
        // "Sonic". A name ending in "##" gives an empty string.
        int index = name.IndexOf("##");
        if (index == -1)
        {
            return string.Empty;
        }
        return name.Substring(index + 2, name.Length - (index + 2));
    }

    public static bool IsUnlock(string paidName)
    {
        bool value = false;
        // An absent key counts as locked.
        if (UserData.Instance.data.PaidPackList.TryGetValue(paidName, out value))
        {
            return value;
        }
        return false;
    }

    public static void LockLevel(string sku)
    {
        LevelPackConfigContent.LevelPack_Data paiddata = GetPaidLevelPackData(sku);
        if (paiddata != null)
        {
            // Only an existing entry is set to false, and no key is added. The data is saved
            // whenever the SKU resolves to a pack.
            if (UserData.Instance.data.PaidPackList.ContainsKey(GetPackName(paiddata.bind)))
            {
                UserData.Instance.data.PaidPackList[GetPackName(paiddata.bind)] = false;
            }
            UserData.Instance.Save(true);
        }
    }
    #endregion
}
