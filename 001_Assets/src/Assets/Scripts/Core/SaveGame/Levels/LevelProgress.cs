using System;
using System.Collections.Generic;
using UnityEngine;
using GalriVo.Utility;
using GalriVo;

public class LevelProgress
{
    public static readonly string FAN_LEVELS = "Fan Levels";

    public static readonly string SPECIAL_LEVELS = "Special Level";

    public static readonly string PREMIUM = "Premium";

    public static readonly string KIDS = "Kids";

    public static readonly string PACK_ADVENTURE_FREE = "Sonic Adventure Free";

    public static readonly string PACK_ADVENTURE = "Sonic Adventure";

    public static readonly string PACK_KIDS_FREE = "Kids 01 Free";

    public static readonly string PACK_KIDS = "Kids 01";

    public static readonly string PACK_TRICKSTER_PACK = "Trickster Pack";

    public static readonly string DEFAULT_SEASON = "Season 7";

    public Dictionary<string, int[]> progress { get; set; }

    public string CurrentSeason { get; set; }

    public bool IsCompleteMessageShown
    {
        get;
        set;
    }

    public LevelProgress()
    {
        progress = new Dictionary<string, int[]>();
    }

    public void StartAtHighestSeason()
    {
        CheckNextSeason();
        if (string.IsNullOrEmpty(CurrentSeason))
        {
            LevelFlowContent levelFlowContent = ContentManager.instance.findContent(1u, ContentType.LevelFlow) as LevelFlowContent;
            if (levelFlowContent == null)
            {
                FlurryBindings.LogError("StartAtHighstSeason", "NULL Content");
                LogData.LogMessageKVP("StartAtHighstSeason", "NULL Content", false);
                DebugUtils.LogError("StartAtHighestSeason-NULL Content");
                return;
            }
            int num = -1;
            int num2 = -1;
            for (int i = 0; i < levelFlowContent.level_flow.levels.Count; i++)
            {
                string[] array = levelFlowContent.level_flow.levels[i].name.Split(new string[1]
                {
                " "
                }, StringSplitOptions.RemoveEmptyEntries);
                int result;
                if (array.Length == 2 && array[0].CompareTo("Season") == 0 && int.TryParse(array[1], out result) && result > num)
                {
                    num = result;
                    num2 = i;
                }
            }
            if (num == -1 || num2 == -1)
            {
                DebugUtils.LogError("Could not find the start of the season. Default to season 7");
                FlurryBindings.LogError("StartAtHighstSeason", "Error-001");
                LogData.LogMessageKVP("StartAtHighstSeason", "Error-001", false);
                num2 = 0;
            }
            UserData.Instance.data.levelProgressData.StartSeason(levelFlowContent.level_flow.levels[num2].name, true);
            UserData.Instance.data.levelProgressData.Print();
        }
        if (!HasSeason(FAN_LEVELS))
        {
            UserData.Instance.data.levelProgressData.StartSeason(FAN_LEVELS, true);
        }
        if (!HasSeason(SPECIAL_LEVELS))
        {
            UserData.Instance.data.levelProgressData.StartSeason(SPECIAL_LEVELS, true);
        }
        UserData.Instance.Save(false);
    }

    public bool HasSeason(string seasonName)
    {
        return progress.ContainsKey(seasonName);
    }

    public List<string> GetLevelNames(string seasonName, int levelDirIndex, int levelFileIndex)
    {
        List<string> list = new List<string>();
        LevelFlowContent levelFlowContent = ContentManager.instance.findContent(1u, ContentType.LevelFlow) as LevelFlowContent;
        if (levelFlowContent == null)
        {
            return null;
        }
        LevelFlowContent.Level level = levelFlowContent.level_flow.levels.Find((LevelFlowContent.Level n) => n.name == seasonName);
        if (level == null)
        {
            return null;
        }
        int i = 0;
        int num = 0;
        while (i < level.levels.Count)
        {
            for (; num < level.levels[i].levels.Count; num++)
            {
                list.Add(level.levels[i].levels[num].name);
            }
            i++;
            num = 0;
            if (i >= levelDirIndex)
            {
                break;
            }
        }
        return list;
    }

    public List<LevelFlowContent.Level> GetUnlockedLevels(string seasonName)
    {
        List<LevelFlowContent.Level> list = new List<LevelFlowContent.Level>();
        LevelFlowContent levelFlowContent = ContentManager.instance.findContent(1u, ContentType.LevelFlow) as LevelFlowContent;
        if (levelFlowContent == null)
        {
            return null;
        }
        LevelFlowContent.Level level = levelFlowContent.level_flow.levels.Find((LevelFlowContent.Level n) => n.name == seasonName);
        if (level == null)
        {
            return null;
        }
        if (!HasSeason(seasonName))
        {
            return null;
        }
        int[] array = progress[seasonName];
        int num = 0;
        int num2 = 0;
        int num3 = (array[0] >= level.levels.Count) ? (level.levels.Count - 1) : array[0];
        do
        {
            for (num2 = 0; num2 < level.levels[num].levels.Count; num2++)
            {
                list.Add(level.levels[num].levels[num2]);
                if (num == array[0])
                {
                    if (num2 >= array[1])
                    {
                        break;
                    }
                }
            }
            num++;
        }
        while (num <= num3);
        DebugUtils.Log("Unlocked levels for [" + seasonName + "] count:" + list.Count);
        return list;
    }

    public int[] StartSeason(string seasonName, bool overwrite)
    {
        if (progress.ContainsKey(seasonName) && !overwrite)
        {
            return null;
        }
        progress.Remove(seasonName);
        int[] array = new int[2];
        progress.Add(seasonName, array);
        if (seasonName.StartsWith("Season"))
        {
            CurrentSeason = seasonName;
        }
        return array;
    }

    public LevelFlowContent.Level GetCurrentProgress(string seasonName)
    {
        LevelFlowContent levelFlowContent = ContentManager.instance.findContent(1u, ContentType.LevelFlow) as LevelFlowContent;
        if (levelFlowContent == null)
        {
            return null;
        }
        if (!HasSeason(seasonName))
        {
            return null;
        }
        LevelFlowContent.Level level = levelFlowContent.level_flow.levels.Find((LevelFlowContent.Level lvl) => lvl.name == seasonName);
        if (level == null)
        {
            return null;
        }
        int[] array = progress[seasonName];
        if (array.Length < 2)
        {
            return null;
        }
        if (array[0] >= level.levels.Count)
        {
            return null;
        }
        if (array[1] >= level.levels[array[0]].levels.Count)
        {
            array[1] = level.levels[array[0]].levels.Count - 1;
        }
        level = level.levels[array[0]].levels[array[1]];
        return level;
    }

    public void UnlockNext(string seasonName)
    {
        LevelFlowContent levelFlowContent = ContentManager.instance.findContent(1u, ContentType.LevelFlow) as LevelFlowContent;
        if (levelFlowContent == null)
        {
            return;
        }
        LevelFlowContent.Level level = levelFlowContent.level_flow.levels.Find((LevelFlowContent.Level lvl) => lvl.name == seasonName);
        if (level == null)
        {
            return;
        }
        int[] array = progress[seasonName];
        array[1]++;
        if (array[1] >= level.levels[array[0]].levels.Count)
        {
            array[1] = 0;
            array[0]++;
            if (array[0] >= level.levels.Count)
            {
                array[0] = level.levels.Count;
                DebugUtils.LogAlways("End of season reached!");
                return;
            }
        }
        DebugUtils.Log("Level now unlocked: " + level.levels[array[0]].levels[array[1]].name);
    }

    public void CheckSeasonAchievement()
    {
        SeasonConfigContent seasonConfigContent = ContentManager.instance.findContent(ContentType.SeasonConfig) as SeasonConfigContent;
        if (!(seasonConfigContent == null))
        {
            LevelFlowContent levelFlowContent = ContentManager.instance.findContent(1u, ContentType.LevelFlow) as LevelFlowContent;
            if (!(levelFlowContent == null))
            {
                bool flag = false;
                foreach (SeasonConfigContent.Season item in seasonConfigContent.season_data)
                {
                    SeasonConfigContent.Season season = item;
                    if (season.available_play != 1)
                    {
                        continue;
                    }
                    LevelFlowContent.Level level = levelFlowContent.level_flow.levels.Find((LevelFlowContent.Level lvl) => lvl.name == season.bind_season);
                    if (level != null && progress.ContainsKey(season.bind_season))
                    {
                        int[] array = progress[season.bind_season];
                        if (array != null && array.Length >= 2 && array[0] >= level.levels.Count)
                        {
                            GalriVo.DoctorWho.GameAchievement.ReportCompleteSeason(season.bind_season);
                            flag = true;
                        }
                    }
                }
                if (flag)
                {
                    GalriVo.DoctorWho.GameAchievement.Save();
                }
            }
        }
    }

    public string CheckNextSeason()
    {
        CheckSeasonAchievement();
        if (string.IsNullOrEmpty(CurrentSeason))
        {
            return string.Empty;
        }
        LevelFlowContent levelFlowContent = ContentManager.instance.findContent(1u, ContentType.LevelFlow) as LevelFlowContent;
        if (levelFlowContent == null)
        {
            FlurryBindings.LogError("CheckNextSeason", "NULL Content");
            LogData.LogMessageKVP("CheckNextSeason", "NULL Content", false);
            DebugUtils.LogError("CheckNextSeason-NULL Content");
            return string.Empty;
        }
        LevelFlowContent.Level level = levelFlowContent.level_flow.levels.Find((LevelFlowContent.Level lvl) => lvl.name == CurrentSeason);
        if (level == null)
        {
            return string.Empty;
        }
        if (!progress.ContainsKey(CurrentSeason))
        {
            return string.Empty;
        }
        int[] array = progress[CurrentSeason];
        if (array == null || array.Length < 2)
        {
            return string.Empty;
        }
        if (array[0] < level.levels.Count)
        {
            return string.Empty;
        }
        int result;
        string[] array2 = CurrentSeason.Split(new string[1]
        {
        " "
        }, StringSplitOptions.RemoveEmptyEntries);
        if (array2.Length != 2 || array2[0].CompareTo("Season") != 0)
        {
            return string.Empty;
        }
        int.TryParse(array2[1], out result);
        int num = -1;
        for (int i = 0; i < levelFlowContent.level_flow.levels.Count; i++)
        {
            string[] array3 = levelFlowContent.level_flow.levels[i].name.Split(new string[1]
            {
            " "
            }, StringSplitOptions.RemoveEmptyEntries);
            int result2;
            if (array3.Length == 2 && array3[0].CompareTo("Season") == 0 && int.TryParse(array3[1], out result2) && result2 == result - 1)
            {
                SeasonConfigContent seasonConfigContent = ContentManager.instance.findContent(ContentType.SeasonConfig) as SeasonConfigContent;
                if (seasonConfigContent == null || !seasonConfigContent.isAvailableSeason(array3[0] + " " + array3[1]))
                {
                    continue;
                }
                num = i;
                break;
            }
        }
        if (num == -1)
        {
            DebugUtils.Log("Could not find the next of the season.");
            if (!IsCompleteMessageShown)
            {
                NotificationManager.Instance.QueueNotification(string.Format(GalriVo.Text.Localization.GetString("id_msgbox_complete_all_season"), UserData.Instance.data.levelProgressData.ReNameSaesonName(CurrentSeason)));
                IsCompleteMessageShown = true;
            }
            return string.Empty;
        }
        if (UserData.Instance.data.levelProgressData.StartSeason(levelFlowContent.level_flow.levels[num].name, false) == null)
        {
            CurrentSeason = levelFlowContent.level_flow.levels[num].name;
        }
        else
        {
            string bind = string.Empty;
            LevelFlowContent.Level level2 = levelFlowContent.level_flow.levels.Find((LevelFlowContent.Level lvl) => lvl.name == CurrentSeason);
            if (level2 != null && level2.levels != null && level2.levels.Count > 0)
            {
                LevelFlowContent.Level level3 = level2.levels[0];
                if (level3 != null && level3.levels != null && level3.levels.Count > 0)
                {
                    LevelFlowContent.Level level4 = level3.levels[0];
                    if (level4 != null)
                    {
                        bind = "\"" + level4.getDisplayName() + "\"";
                    }
                }
            }
            NotificationManager.Instance.QueueNotification(string.Format(GalriVo.Text.Localization.GetString("id_msgbox_unlock_next_season"), UserData.Instance.data.levelProgressData.ReNameSaesonName(CurrentSeason), bind));
            IsCompleteMessageShown = false;
        }
        return CurrentSeason;
    }

    public void FinishSeasonDebug(string seasonName)
    {
        LevelFlowContent levelFlowContent = ContentManager.instance.findContent(1u, ContentType.LevelFlow) as LevelFlowContent;
        if (levelFlowContent == null)
        {
            return;
        }
        LevelFlowContent.Level level = levelFlowContent.level_flow.levels.Find((LevelFlowContent.Level lvl) => lvl.name == seasonName);
        if (level != null)
        {
            int count = level.levels.Count;
            int num = count - 1;
            progress[seasonName] = new int[2]
            {
       num,
       level.levels[num].levels.Count - 1
            };
        }
    }

    public bool IsFinishedSeason(string seasonName)
    {
        LevelFlowContent levelFlowContent = ContentManager.instance.findContent(1u, ContentType.LevelFlow) as LevelFlowContent;
        if (levelFlowContent == null)
        {
            return false;
        }
        LevelFlowContent.Level level = levelFlowContent.level_flow.levels.Find((LevelFlowContent.Level lvl) => lvl.name == seasonName);
        if (level == null)
        {
            return false;
        }
        int[] value;
        bool result = false;
        if (progress.TryGetValue(seasonName, out value) && value != null && level.levels != null && value[0] >= level.levels.Count)
        {
            result = true;
        }
        return result;
    }

    public List<string> GetPassedSeason()
    {
        List<string> list = new List<string>();
        LevelFlowContent levelFlowContent = ContentManager.instance.findContent(1u, ContentType.LevelFlow) as LevelFlowContent;
        if (levelFlowContent != null)
        {
            foreach (KeyValuePair<string, int[]> seasondata in progress)
            {
                LevelFlowContent.Level level = levelFlowContent.level_flow.levels.Find((LevelFlowContent.Level lvl) => lvl.name == seasondata.Key);
                if (level != null && seasondata.Value != null && seasondata.Value.Length == 2 && seasondata.Value[0] == level.levels.Count)
                {
                    list.Add(seasondata.Key);
                }
            }
        }
        return list;
    }

    public static LevelProgress Merge(LevelProgress basedata, LevelProgress mergedata)
    {
        if (basedata == null)
        {
            basedata = mergedata;
        }
        else if (mergedata != null && mergedata.progress != null)
        {
            foreach (KeyValuePair<string, int[]> item in mergedata.progress)
            {
                if (basedata.progress.ContainsKey(item.Key))
                {
                    int[] array = basedata.progress[item.Key];
                    int[] array2 = mergedata.progress[item.Key];
                    if (array[0] < array2[0])
                    {
                        array[0] = array2[0];
                        array[1] = array2[1];
                    }
                    else if (array[0] == array2[0] && array[1] < array2[1])
                    {
                        array[1] = array2[1];
                    }
                }
                else
                {
                    basedata.progress.Add(item.Key, item.Value);
                }
            }
        }
        if (string.IsNullOrEmpty(basedata.CurrentSeason))
        {
            if (mergedata != null && !string.IsNullOrEmpty(mergedata.CurrentSeason))
            {
                basedata.CurrentSeason = mergedata.CurrentSeason;
            }
            else
            {
                basedata.CurrentSeason = DEFAULT_SEASON;
            }
        }
        return basedata;
    }

    public static LevelFlowContent.Level GetNextLevel(string seasonName, uint levelId, out string newSeason)
    {
        newSeason = string.Empty;
        if (string.IsNullOrEmpty(seasonName))
        {
            return null;
        }
        LevelFlowContent levelFlowContent = ContentManager.instance.findContent(1u, ContentType.LevelFlow) as LevelFlowContent;
        if (levelFlowContent == null)
        {
            return null;
        }
        LevelFlowContent.Level level = levelFlowContent.level_flow.levels.Find((LevelFlowContent.Level lvl) => lvl.name == seasonName);
        if (level == null)
        {
            return null;
        }
        List<LevelFlowContent.Level> levelsInSeason = GetLevelsInSeason(seasonName);
        int num = 0;
        bool flag = false;
        for (int i = 0; i < levelsInSeason.Count; i++)
        {
            if (levelsInSeason[i].id == levelId)
            {
                flag = true;
                break;
            }
            num++;
        }
        if (!flag)
        {
            newSeason = string.Empty;
            return null;
        }
        int num2 = num + 1;
        if (num2 >= levelsInSeason.Count)
        {
            if (seasonName.StartsWith("Season "))
            {
                int result;
                if (!int.TryParse(seasonName.Replace("Season ", string.Empty).Trim(), out result))
                {
                    DebugUtils.LogWarning("Could not parses season string --> " + seasonName);
                    return null;
                }
                result--;
                if (result <= 0)
                {
                    DebugUtils.LogWarning("Reached the end of the series.");
                    return null;
                }
                string nextseasonname = "Season " + result;
                LevelFlowContent.Level level2 = levelFlowContent.level_flow.levels.Find((LevelFlowContent.Level lvl) => lvl.name == nextseasonname);
                if (level2 == null)
                {
                    DebugUtils.LogWarning("Not found next season and nextseasonname --> " + nextseasonname);
                    return null;
                }
                if (level2.levels.Count <= 0)
                {
                    DebugUtils.LogWarning("Found next season but found no levels inside --> " + nextseasonname);
                    return null;
                }
                newSeason = nextseasonname;
                return level2.levels[0].levels[0];
            }
            DebugUtils.LogWarning("Not dealing with real season --> " + seasonName);
            return null;
        }
        newSeason = seasonName;
        return levelsInSeason[num2];
    }

    public static List<LevelFlowContent.Level> GetLevelsInSeason(string seasonName)
    {
        List<LevelFlowContent.Level> list = new List<LevelFlowContent.Level>();
        LevelFlowContent levelFlowContent = ContentManager.instance.findContent(1u, ContentType.LevelFlow) as LevelFlowContent;
        if (levelFlowContent == null)
        {
            return null;
        }
        LevelFlowContent.Level level = levelFlowContent.level_flow.levels.Find((LevelFlowContent.Level n) => n.name == seasonName);
        if (level == null)
        {
            return null;
        }
        for (int i = 0; i < level.levels.Count; i++)
        {
            for (int j = 0; j < level.levels[i].levels.Count; j++)
            {
                list.Add(level.levels[i].levels[j]);
            }
        }
        return list;
    }

    public List<LevelFlowContent.Level> GetUnlockedLevelsWithSpecial(string spName)
    {
        LevelPackConfigContent levelPackConfigContent = ContentManager.instance.findContent(ContentType.LevelPackConfig) as LevelPackConfigContent;
        if (levelPackConfigContent == null)
        {
            return null;
        }
        LevelPackConfigContent.LevelPackData levelPackData = levelPackConfigContent.level_pack_list.Find((LevelPackConfigContent.LevelPackData n) => n.level_pack_name == SPECIAL_LEVELS);
        if (levelPackData == null)
        {
            return null;
        }
        return GetUnlockedLevelsByData(spName, levelPackData.packArc);
    }

    public List<LevelFlowContent.Level> GetUnlockedLevelsByData(string spName, List<LevelPackConfigContent.LevelPack_Data> pack)
    {
        if (pack == null)
        {
            return null;
        }
        List<LevelFlowContent.Level> list = new List<LevelFlowContent.Level>();
        int num = spName.IndexOf("##");
        if (num == -1)
        {
            return null;
        }
        string spGroupName = spName.Substring(0, num);
        LevelFlowContent levelFlowContent = ContentManager.instance.findContent(1u, ContentType.LevelFlow) as LevelFlowContent;
        if (levelFlowContent == null)
        {
            return null;
        }
        LevelFlowContent.Level level = levelFlowContent.level_flow.levels.Find((LevelFlowContent.Level n) => n.name == spGroupName);
        if (level == null)
        {
            return null;
        }
        string spPackName = spName.Substring(num + 2, spName.Length - (num + 2));
        LevelFlowContent.Level level2 = level.levels.Find((LevelFlowContent.Level n) => n.name == spPackName);
        if (level2 == null)
        {
            return null;
        }
        LevelPackConfigContent levelPackConfigContent = ContentManager.instance.findContent(ContentType.LevelPackConfig) as LevelPackConfigContent;
        if (levelPackConfigContent == null)
        {
            return null;
        }
        LevelPackConfigContent.LevelPackData levelPackData = levelPackConfigContent.level_pack_list.Find((LevelPackConfigContent.LevelPackData n) => n.level_pack_name == spGroupName);
        if (levelPackData == null)
        {
            return null;
        }
        LevelPackConfigContent.LevelPack_Data levelPack_Data = levelPackData.packArc.Find((LevelPackConfigContent.LevelPack_Data n) => n.bind == spName);
        if (levelPack_Data != null && levelPack_Data.open_all == 1)
        {
            level2.levels.ForEach(delegate (LevelFlowContent.Level n)
            {
                list.Add(n);
            });
            list.Reverse();
            return list;
        }
        if (!HasSeason(spName))
        {
            progress[spName] = new int[2];
        }
        if (progress[spName].Length != 2)
        {
            progress[spName] = new int[2];
        }
        int[] array = progress[spName];
        int count = level2.levels.Count;
        int num2 = (array[0] >= count) ? (count - 1) : array[0];
        for (int i = 0; i <= num2; i++)
        {
            list.Add(level2.levels[level2.levels.Count - 1 - i]);
        }
        return list;
    }

    public static LevelFlowContent.Level GetNextLevelWithSpecial(string spName, uint levelId)
    {
        int num = spName.IndexOf("##");
        if (num == -1)
        {
            return null;
        }
        string spGroupName = spName.Substring(0, num);
        LevelFlowContent levelFlowContent = ContentManager.instance.findContent(1u, ContentType.LevelFlow) as LevelFlowContent;
        if (levelFlowContent == null)
        {
            return null;
        }
        LevelFlowContent.Level level = levelFlowContent.level_flow.levels.Find((LevelFlowContent.Level n) => n.name == spGroupName);
        if (level == null)
        {
            return null;
        }
        string spPackName = spName.Substring(num + 2, spName.Length - (num + 2));
        LevelFlowContent.Level level2 = level.levels.Find((LevelFlowContent.Level n) => n.name == spPackName);
        if (level2 == null)
        {
            return null;
        }
        for (int num2 = level2.levels.Count - 1; num2 >= 0; num2--)
        {
            if (level2.levels[num2].id == levelId)
            {
                if (num2 > 0)
                {
                    return level2.levels[num2 - 1];
                }
                return null;
            }
        }
        return null;
    }

    public void UnlockNextWithPremiumOrKids(string spName, int levelId, string type, bool unlockNext = true)
    {
        if (!HasSeason(spName))
        {
            progress[spName] = new int[2];
        }
        if (progress[spName].Length != 2)
        {
            progress[spName] = new int[2];
        }
        int[] array = progress[spName];
        if (array[1] == 0)
        {
            array[1] = levelId;
        }
        if (unlockNext)
        {
            LevelPackConfigContent levelPackConfigContent = ContentManager.instance.findContent(ContentType.LevelPackConfig) as LevelPackConfigContent;
            if (levelPackConfigContent == null)
            {
                return;
            }
            LevelPackConfigContent.LevelPack_Data levelPack_Data;
            if (type.CompareTo(KIDS) == 0)
            {
                LevelPackConfigContent.LevelPackData levelPackData = levelPackConfigContent.level_pack_list.Find((LevelPackConfigContent.LevelPackData n) => n.level_pack_name == KIDS);
                if (levelPackData == null)
                {
                    return;
                }
                levelPack_Data = levelPackData.packArc.Find((LevelPackConfigContent.LevelPack_Data n) => n.bind == spName);
            }
            else
            {
                if (type.CompareTo(PREMIUM) != 0)
                {
                    return;
                }
                LevelPackConfigContent.LevelPackData levelPackData2 = levelPackConfigContent.level_pack_list.Find((LevelPackConfigContent.LevelPackData n) => n.level_pack_name == PREMIUM);
                if (levelPackData2 == null)
                {
                    return;
                }
                levelPack_Data = levelPackData2.packArc.Find((LevelPackConfigContent.LevelPack_Data n) => n.bind == spName);
            }
            if (levelPack_Data == null || levelPack_Data.open_all == 1)
            {
                return;
            }
            int num = spName.IndexOf("##");
            if (num == -1)
            {
                return;
            }
            string spGroupName = spName.Substring(0, num);
            LevelFlowContent levelFlowContent = ContentManager.instance.findContent(1u, ContentType.LevelFlow) as LevelFlowContent;
            if (levelFlowContent == null)
            {
                return;
            }
            LevelFlowContent.Level level = levelFlowContent.level_flow.levels.Find((LevelFlowContent.Level n) => n.name == spGroupName);
            if (level == null)
            {
                return;
            }
            string spPackName = spName.Substring(num + 2, spName.Length - (num + 2));
            LevelFlowContent.Level level2 = level.levels.Find((LevelFlowContent.Level n) => n.name == spPackName);
            if (level2 == null || level2.levels.Count <= array[0])
            {
                return;
            }
            int num2 = (int)level2.levels[level2.levels.Count - 1 - array[0]].id;
            if (array[1] == 0 || num2 == levelId)
            {
                int num3 = array[0] + 1;
                if (num3 < level2.levels.Count)
                {
                    array[1] = levelId;
                    array[0] = num3;
                }
                else if (num3 == level2.levels.Count)
                {
                    if (array[1] != (int)level2.levels[0].id && levelId == (int)level2.levels[0].id)
                    {
                        array[1] = levelId;
                        if (spPackName.CompareTo(PACK_KIDS_FREE) == 0)
                        {
                            UserData.Instance.data.PassKidsFreeLevel = true;
                        }
                        else if (spPackName.CompareTo(PACK_ADVENTURE_FREE) == 0)
                        {
                            UserData.Instance.data.PassSonicAdventureFreeLevel = true;
                        }
                    }
                    else if (levelId == (int)level2.levels[0].id)
                    {
                        if (spPackName.CompareTo(PACK_KIDS_FREE) == 0)
                        {
                            UserData.Instance.data.PassKidsFreeLevel = true;
                        }
                        else if (spPackName.CompareTo(PACK_ADVENTURE_FREE) == 0)
                        {
                            UserData.Instance.data.PassSonicAdventureFreeLevel = true;
                        }
                    }
                }
            }
        }
    }

    public void UnlockNextWithSpecial(string spName, int levelId, bool unlockNext = true)
    {
        if (!HasSeason(spName))
        {
            progress[spName] = new int[2];
        }
        if (progress[spName].Length != 2)
        {
            progress[spName] = new int[2];
        }
        int[] array = progress[spName];
        if (array[1] == 0)
        {
            array[1] = levelId;
        }
        if (!unlockNext)
        {
            return;
        }
        LevelPackConfigContent levelPackConfigContent = ContentManager.instance.findContent(ContentType.LevelPackConfig) as LevelPackConfigContent;
        if (levelPackConfigContent == null)
        {
            return;
        }
        LevelPackConfigContent.LevelPackData levelPackData = levelPackConfigContent.level_pack_list.Find((LevelPackConfigContent.LevelPackData n) => n.level_pack_name == SPECIAL_LEVELS);
        if (levelPackData == null)
        {
            return;
        }
        LevelPackConfigContent.LevelPack_Data levelPack_Data = levelPackData.packArc.Find((LevelPackConfigContent.LevelPack_Data n) => n.bind == spName);
        if (levelPack_Data == null || levelPack_Data.open_all == 1)
        {
            return;
        }
        int num = spName.IndexOf("##");
        if (num == -1)
        {
            return;
        }
        string spGroupName = spName.Substring(0, num);
        LevelFlowContent levelFlowContent = ContentManager.instance.findContent(1u, ContentType.LevelFlow) as LevelFlowContent;
        if (levelFlowContent == null)
        {
            return;
        }
        LevelFlowContent.Level level = levelFlowContent.level_flow.levels.Find((LevelFlowContent.Level n) => n.name == spGroupName);
        if (level == null)
        {
            return;
        }
        string spPackName = spName.Substring(num + 2, spName.Length - (num + 2));
        LevelFlowContent.Level level2 = level.levels.Find((LevelFlowContent.Level n) => n.name == spPackName);
        if (level2 == null)
        {
            return;
        }
        int num2 = (int)level2.levels[level2.levels.Count - 1 - array[0]].id;
        if (array[1] == 0 || num2 == levelId)
        {
            int num3 = array[0] + 1;
            if (num3 < level2.levels.Count)
            {
                array[1] = levelId;
                array[0] = num3;
            }
            else if (num3 == level2.levels.Count && array[1] != (int)level2.levels[0].id && levelId == (int)level2.levels[0].id)
            {
                array[1] = levelId;
                UserData.Instance.data.PassSpeicalLevel = true;
                UserData.Instance.data.PassSpeicalLevelName = "id_msgbox_complete_special_" + spPackName.Replace(" ", "_").ToLower();
            }
        }
    }

    public bool isSpecialPlayed(string spName)
    {
        if (!HasSeason(spName))
        {
            progress[spName] = new int[2];
        }
        if (progress[spName].Length != 2)
        {
            progress[spName] = new int[2];
        }
        int[] array = progress[spName];
        if (array[1] == 0)
        {
            return false;
        }
        return true;
    }

    public string ReNameSaesonName(string season)
    {
        return season.Replace("Season 7", "Chapter one").Replace("Season 6", "Chapter two").Replace("Season 5", "Chapter three")
            .Replace("Season 4", "Chapter four");
    }

    public void InheritLevelProgress(string source, string des)
    {
        try
        {
            if (HasSeason(source) && progress[source].Length == 2)
            {
                if (!HasSeason(des) || progress[source].Length != 2)
                {
                    progress[des] = new int[2];
                }
                if (progress[des][0] <= progress[source][0])
                {
                    progress[des] = progress[source];
                }
            }
        }
        catch (Exception ex)
        {
            DebugUtils.LogWarning(ex.Message);
        }
    }

    public static bool IsConflicted(LevelProgress progressA, LevelProgress progressB)
    {
        if (progressA == null || progressA.progress == null || progressB == null || progressB.progress == null)
        {
            return true;
        }
        if (progressA.progress.Keys.Count != progressB.progress.Keys.Count)
        {
            return true;
        }
        foreach (KeyValuePair<string, int[]> item in progressA.progress)
        {
            int[] value;
            if (!progressB.progress.TryGetValue(item.Key, out value))
            {
                return true;
            }
            if (item.Value[0] != value[0] || item.Value[1] != value[1])
            {
                return true;
            }
        }
        return false;
    }

    public void Fixup()
    {
        if (!HasSeason(DEFAULT_SEASON))
        {
            StartSeason(DEFAULT_SEASON, false);
        }
    }

    public void Print()
    {
        DebugUtils.Log("LevelProgress --> " + Newtonsoft.Json.JsonConvert.SerializeObject(this));
    }
}
