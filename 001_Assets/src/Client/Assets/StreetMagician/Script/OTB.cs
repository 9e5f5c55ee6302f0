/*
 * Chooses a random buff set for a level and exposes its effects. GetRandBuff skips excepted
 * levels, then makes a weighted draw over the enabled otb_list entries. It stores the chosen index
 * in otbIndex and copies that entry's buffs into buffTypeList as fractional bonuses. CancelBuff
 * and every failed draw reset both. The description, image and ContainBuff queries read that
 * stored state, while NewLevelData is a separate tree of level ids with a looked flag.
 */
using UnityEngine;
using GalriVo.UIFramework;
using System;

public class NewLevelData
{
    public System.Collections.Generic.List<NewLevelData> levels;
    public NewLevelData()
    { 
        levels = new System.Collections.Generic.List<NewLevelData>();
    }
    public string id { set; get; }
    public bool looked { set; get; }
}


public class OTBSystem
{
    public static readonly short INVALID_VALUE = -1;
    /// <summary>
    /// INVALID_VALUE means no buff is active; any other value is an index into otb_list.
    /// </summary>
    private short otbIndex = INVALID_VALUE;
    private System.Collections.Generic.Dictionary<OTBBuffType, float> buffTypeList = new System.Collections.Generic.Dictionary<OTBBuffType, float>();
    public short OTBIndex
    {
        get { return otbIndex; }
        private set { }
    }
    public System.Collections.Generic.Dictionary<OTBBuffType, float> BuffTypeList
    {
        // Returns the live dictionary, not a copy.
        get { return buffTypeList; }
        private set { }
    }
    public enum OTBBuffType
    {
        ATK = 1,
        HEAL = 2,
        HP = 3,
        DROP = 4
    }
    public OTBSystem()
    {
    }
    private void GetNowBuffAllType(OTBConfigContent.OTBData data)
    {
        buffTypeList.Clear();
        if (otbIndex == INVALID_VALUE || data == null)
        {
            return;
        }
        foreach (OTBConfigContent.OTBBuffData buff in data.buff_list)
        {
            // The bonus is converted to int and then divided by 100, so a buff_bonus of 25 gives
            // 0.25. A repeated buff_config_id makes Add throw, which GetRandBuff catches and turns
            // into no buff.
            buffTypeList.Add((OTBBuffType)buff.buff_config_id, Convert.ToInt32(buff.buff_bonus) / 100f);
        }
    }
    public bool ContainBuff(OTBBuffType type)
    {
        return buffTypeList.ContainsKey(type);
    }
    public string GetOTBDescription()
    {
        OTBConfigContent contenData = ContentManager.instance.findContent(ContentType.OTBConfig) as OTBConfigContent;
        if (contenData == null || otbIndex == INVALID_VALUE || contenData.otb_list[otbIndex] == null)
        {
            return string.Empty;
        }
        return contenData.otb_list[otbIndex].otb_description;
    }
    public void GetRandBuff()
    {
        OTBConfigContent contenData = ContentManager.instance.findContent(ContentType.OTBConfig) as OTBConfigContent;
        if (IsExceptLevel())
        {
            CancelBuff();
            return;
        }
        try
        {
            // Seeded from the hash of a fresh Guid rather than from the clock.
            System.Random ranGen = new System.Random(Guid.NewGuid().GetHashCode());
            // Draws a value from 0 to 99 and walks a running total of otb_chance. With chances 30
            // and 50, draws 0-30 pick the first entry, 31-80 pick the second, and 81-99 leave no
            // buff.
            int ranResult = ranGen.Next(100);
            int sum = 0;
            short index = 0;
            foreach (OTBConfigContent.OTBData config in contenData.otb_list)
            {
                if (!config.otb_enable)
                {
                    // Disabled entries still advance index, so otbIndex stays aligned with
                    // positions in otb_list.
                    ++index;
                    continue;
                }
                sum += Convert.ToInt32(config.otb_chance);
                if (ranResult <= sum)
                {
                    otbIndex = index;
                    GetNowBuffAllType(contenData.otb_list[otbIndex]);
                    // This static flag is set only when a buff is actually picked.
                    EpisodeMenu.initShowOTB = true;
                    GalriVo.Utility.DebugUtils.Log("OTB buff index is " + index + "!!!");
                    return;
                }
                ++index;
            }
            otbIndex = INVALID_VALUE;
            GetNowBuffAllType(null);
        }
        catch (Exception e)
        {
            otbIndex = INVALID_VALUE;
            GetNowBuffAllType(null);
            GalriVo.Utility.DebugUtils.LogWarningException(e);
        }
    }
    public void CancelBuff()
    {
        otbIndex = INVALID_VALUE;
        GetNowBuffAllType(null);
    }
    public void SetOTBImageName(UISprite sp)
    {
        OTBConfigContent contenData = ContentManager.instance.findContent(ContentType.OTBConfig) as OTBConfigContent;
        if (contenData == null || otbIndex == INVALID_VALUE || contenData.otb_list[otbIndex] == null)
        {
            sp.ImageSource = string.Empty;
            return;
        }
        // The texture is placed at the sprite's bound origin with a fixed 50 by 50 size.
        ResourceManager.HelperLoadTexture(sp, contenData.otb_list[otbIndex].getImageName(), new Rect(sp.Bound.x, sp.Bound.y, 50, 50), UnityEngine.Vector2.zero);
    }
    public bool IsExceptLevel()
    {
        OTBConfigContent contenData = ContentManager.instance.findContent(ContentType.OTBConfig) as OTBConfigContent;
        if (contenData != null)
        {
            foreach (OTBConfigContent.ExceptLevelData item in contenData.except_level_list)
            {
                // Any except-level entry matching the current level disables buffs; when no config
                // is loaded, no level counts as excepted.
                if (item.level_id == UserData.Instance.data.currentLevel)
                {
                    return true;
                }
            }
        }
        return false;
    }
}
