/*
 * Tracks a player's progress through seasons and level packs. It keeps a dictionary from each
 * season or pack name to a two-integer record, and reads the level layout from the LevelFlow
 * content to turn those records into level lists, next levels and unlock steps. A season record
 * holds a chapter index and a level index, and the season counts as finished once the chapter
 * index reaches the chapter count; seasons are numbered downward, so finishing "Season N" leads to
 * "Season N-1". Special, premium and kids packs are named "group##pack", store an unlock-step
 * count plus a recorded level id, and are played from the end of their level list toward its
 * start. CheckNextSeason and StartAtHighestSeason also report achievements, queue notifications
 * and save through the UserData singleton, while Merge, IsConflicted and InheritLevelProgress
 * compare or combine the records of two instances.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using GalriVo.Utility;
using GalriVo;

public class LevelProgress
{
    /// <summary>
    /// Used both as a progress key and as a top-level LevelFlow name; StartAtHighestSeason creates
    /// its record when missing.
    /// </summary>
    public static readonly string FAN_LEVELS = "Fan Levels";

    /// <summary>
    /// Names the LevelPackConfig entry whose packs the Special methods look up, and is also a
    /// progress key that StartAtHighestSeason creates when missing.
    /// </summary>
    public static readonly string SPECIAL_LEVELS = "Special Level";

    /// <summary>
    /// Compared with the type argument of UnlockNextWithPremiumOrKids and then used as the
    /// LevelPackConfig entry name for that type; KIDS plays the same two roles.
    /// </summary>
    public static readonly string PREMIUM = "Premium";

    public static readonly string KIDS = "Kids";

    /// <summary>
    /// Pack names, the part after "##", for which finishing the whole pack sets a pass flag on the
    /// user data in UnlockNextWithPremiumOrKids; PACK_KIDS_FREE is the other one.
    /// </summary>
    public static readonly string PACK_ADVENTURE_FREE = "Sonic Adventure Free";

    public static readonly string PACK_ADVENTURE = "Sonic Adventure";

    public static readonly string PACK_KIDS_FREE = "Kids 01 Free";

    public static readonly string PACK_KIDS = "Kids 01";

    public static readonly string PACK_TRICKSTER_PACK = "Trickster Pack";

    /// <summary>
    /// Fallback season: Merge assigns it when neither side has a CurrentSeason, and Fixup creates
    /// its record when missing.
    /// </summary>
    public static readonly string DEFAULT_SEASON = "Season 7";

    /// <summary>
    /// Maps a season or pack name to its record, created here with two elements. Readers index [0]
    /// and [1] directly; pack methods recreate a record of another length, and some season checks
    /// skip it. The arrays are handed out and changed in place, so a caller holding one sees later
    /// progress.
    /// </summary>
    public Dictionary<string, int[]> progress { get; set; }

    /// <summary>
    /// Name of the season being played; within this class it is set by StartSeason (only for names
    /// beginning with "Season"), by CheckNextSeason and by Merge.
    /// </summary>
    public string CurrentSeason { get; set; }

    /// <summary>
    /// Makes the all-seasons-complete notification in CheckNextSeason appear once; it is cleared
    /// again whenever CheckNextSeason starts a new season.
    /// </summary>
    public bool IsCompleteMessageShown
    {
        get;
        set;
    }

    /// <summary>
    /// Begins with no records and a null CurrentSeason, so CheckNextSeason returns an empty string
    /// until a season is started or merged in.
    /// </summary>
    public LevelProgress()
    {
        progress = new Dictionary<string, int[]>();
    }

    /// <summary>
    /// Brings the save to a playable state: it first advances a finished current season, then, if
    /// there is still no current season, starts the highest-numbered "Season N" from the level
    /// flow. It also makes sure the fan and special entries exist, then saves the user data.
    /// </summary>
    public void StartAtHighestSeason()
    {
        // Runs first so that a finished current season is moved to its successor, and achievements
        // are reported, before the empty check below decides whether to pick a season from
        // scratch.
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
            // -1 means no "Season N" name has been found yet; any larger parsed number replaces
            // it, so the loop keeps the largest number and its position. Example: entries "Season
            // 5", "Fan Levels", "Season 7" give 7 at index 2.
            int highestSeasonNumber = -1;
            int highestSeasonIndex = -1;
            for (int i = 0; i < levelFlowContent.level_flow.levels.Count; i++)
            {
                // Splitting on spaces with empty entries removed still gives two parts for "Season
                // 7" with a double space; names with more words fail the length check and are
                // skipped.
                string[] nameParts = levelFlowContent.level_flow.levels[i].name.Split(new string[1]
                {
                " "
                }, StringSplitOptions.RemoveEmptyEntries);
                int seasonNumber;
                if (nameParts.Length == 2 && nameParts[0].CompareTo("Season") == 0 && int.TryParse(nameParts[1], out seasonNumber) && seasonNumber > highestSeasonNumber)
                {
                    highestSeasonNumber = seasonNumber;
                    highestSeasonIndex = i;
                }
            }
            // No season entry was found, so the first level-flow entry is used instead, whatever
            // its name.
            if (highestSeasonNumber == -1 || highestSeasonIndex == -1)
            {
                DebugUtils.LogError("Could not find the start of the season. Default to season 7");
                FlurryBindings.LogError("StartAtHighstSeason", "Error-001");
                LogData.LogMessageKVP("StartAtHighstSeason", "Error-001", false);
                highestSeasonIndex = 0;
            }
            // Overwrite true resets that season's record to [0, 0] even if one exists; the call
            // goes to UserData.Instance.data.levelProgressData rather than to this instance.
            UserData.Instance.data.levelProgressData.StartSeason(levelFlowContent.level_flow.levels[highestSeasonIndex].name, true);
            UserData.Instance.data.levelProgressData.Print();
        }
        // Both entries are checked on this instance but created through the UserData instance,
        // with overwrite, as empty [0, 0] records.
        if (!HasSeason(FAN_LEVELS))
        {
            UserData.Instance.data.levelProgressData.StartSeason(FAN_LEVELS, true);
        }
        if (!HasSeason(SPECIAL_LEVELS))
        {
            UserData.Instance.data.levelProgressData.StartSeason(SPECIAL_LEVELS, true);
        }
        // Saves once, after all three possible starts.
        UserData.Instance.Save(false);
    }

    /// <summary>
    /// True whenever a record exists under the exact name, whatever its contents; seasons and packs
    /// share this check.
    /// </summary>
    public bool HasSeason(string seasonName)
    {
        return progress.ContainsKey(seasonName);
    }

    /// <summary>
    /// Returns the names of every level in chapters 0 up to levelDirIndex - 1 of the season, in
    /// order, or null when the level flow or the season is missing. The break is tested after a
    /// chapter is added, so chapter 0 is always included: levelDirIndex 0 or 1 gives chapter 0
    /// only, and 3 gives chapters 0, 1 and 2.
    /// </summary>
    public List<string> GetLevelNames(string seasonName, int levelDirIndex, int levelFileIndex)
    {
        List<string> levelNames = new List<string>();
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
        int levelIndex = 0;
        while (i < level.levels.Count)
        {
            // levelIndex is reset to 0 after each chapter, so the inner loop restarts at the first
            // level of the next chapter.
            for (; levelIndex < level.levels[i].levels.Count; levelIndex++)
            {
                levelNames.Add(level.levels[i].levels[levelIndex].name);
            }
            i++;
            levelIndex = 0;
            if (i >= levelDirIndex)
            {
                break;
            }
        }
        return levelNames;
    }

    /// <summary>
    /// Lists the season's levels from the first up to the current position inclusive: every level
    /// of the chapters before progress[0], then levels 0 through progress[1] of chapter
    /// progress[0]. Returns null when the content, season entry or record is missing. Example:
    /// record [1, 2] with five-level chapters gives all 5 levels of chapter 0 plus 3 of chapter 1,
    /// 8 in all.
    /// </summary>
    public List<LevelFlowContent.Level> GetUnlockedLevels(string seasonName)
    {
        List<LevelFlowContent.Level> unlockedLevels = new List<LevelFlowContent.Level>();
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
        int[] seasonProgress = progress[seasonName];
        int chapterIndex = 0;
        int levelIndex = 0;
        // A finished season has progress[0] equal to the chapter count, so the last chapter index
        // is clamped; no chapter then matches progress[0], and every level of every chapter is
        // returned.
        int lastChapterIndex = (seasonProgress[0] >= level.levels.Count) ? (level.levels.Count - 1) : seasonProgress[0];
        do
        {
            for (levelIndex = 0; levelIndex < level.levels[chapterIndex].levels.Count; levelIndex++)
            {
                unlockedLevels.Add(level.levels[chapterIndex].levels[levelIndex]);
                // The level is added before this test, so the level at progress[1] itself is
                // included before the loop stops.
                if (chapterIndex == seasonProgress[0])
                {
                    if (levelIndex >= seasonProgress[1])
                    {
                        break;
                    }
                }
            }
            chapterIndex++;
        }
        while (chapterIndex <= lastChapterIndex);
        DebugUtils.Log("Unlocked levels for [" + seasonName + "] count:" + unlockedLevels.Count);
        return unlockedLevels;
    }

    /// <summary>
    /// Replaces any record with a fresh [0, 0] and returns that array, the same one now stored in
    /// the dictionary. With overwrite false an existing record is kept and null is returned, which
    /// CheckNextSeason uses to tell a resumed season from a new one.
    /// </summary>
    public int[] StartSeason(string seasonName, bool overwrite)
    {
        if (progress.ContainsKey(seasonName) && !overwrite)
        {
            return null;
        }
        progress.Remove(seasonName);
        int[] seasonProgress = new int[2];
        progress.Add(seasonName, seasonProgress);
        // Only names beginning with "Season" become current; pack and fan entries get a record
        // without changing CurrentSeason.
        if (seasonName.StartsWith("Season"))
        {
            CurrentSeason = seasonName;
        }
        return seasonProgress;
    }

    /// <summary>
    /// Returns the level at the record's chapter and level index. It returns null when the content,
    /// record or season is missing, when the record is short, or when the season is finished
    /// (chapter index at or past the chapter count).
    /// </summary>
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
        int[] seasonProgress = progress[seasonName];
        if (seasonProgress.Length < 2)
        {
            return null;
        }
        if (seasonProgress[0] >= level.levels.Count)
        {
            return null;
        }
        // An out-of-range level index is clamped to the chapter's last level and written back into
        // the stored record, so this read changes the record. Example: index 6 in a 4-level
        // chapter becomes 3.
        if (seasonProgress[1] >= level.levels[seasonProgress[0]].levels.Count)
        {
            seasonProgress[1] = level.levels[seasonProgress[0]].levels.Count - 1;
        }
        level = level.levels[seasonProgress[0]].levels[seasonProgress[1]];
        return level;
    }

    /// <summary>
    /// Advances the season by one level, rolling into the next chapter at a chapter's end, and
    /// marks the season finished by setting the chapter index to the chapter count. The record must
    /// already exist, since the dictionary indexer throws for a missing key. Example: three 4-level
    /// chapters at [2, 3] go to [3, 0], the end state that IsFinishedSeason and CheckNextSeason
    /// test.
    /// </summary>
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
        int[] seasonProgress = progress[seasonName];
        seasonProgress[1]++;
        if (seasonProgress[1] >= level.levels[seasonProgress[0]].levels.Count)
        {
            // The level index is reset before the chapter moves on, so a finished season is left
            // at [chapter count, 0].
            seasonProgress[1] = 0;
            seasonProgress[0]++;
            if (seasonProgress[0] >= level.levels.Count)
            {
                // Clamped to exactly the chapter count, the value GetPassedSeason compares with by
                // equality.
                seasonProgress[0] = level.levels.Count;
                DebugUtils.LogAlways("End of season reached!");
                return;
            }
        }
        DebugUtils.Log("Level now unlocked: " + level.levels[seasonProgress[0]].levels[seasonProgress[1]].name);
    }

    /// <summary>
    /// Reports a complete-season achievement for each playable season config (available_play == 1)
    /// whose bound level-flow season has a finished record. Achievements are then saved once if
    /// anything was reported. A season that stays finished is reported again on every call.
    /// </summary>
    public void CheckSeasonAchievement()
    {
        SeasonConfigContent seasonConfigContent = ContentManager.instance.findContent(ContentType.SeasonConfig) as SeasonConfigContent;
        if (!(seasonConfigContent == null))
        {
            LevelFlowContent levelFlowContent = ContentManager.instance.findContent(1u, ContentType.LevelFlow) as LevelFlowContent;
            if (!(levelFlowContent == null))
            {
                // Lets Save run once after the loop rather than once per report.
                bool reported = false;
                foreach (SeasonConfigContent.Season seasonConfig in seasonConfigContent.season_data)
                {
                    SeasonConfigContent.Season season = seasonConfig;
                    if (season.available_play != 1)
                    {
                        continue;
                    }
                    LevelFlowContent.Level level = levelFlowContent.level_flow.levels.Find((LevelFlowContent.Level lvl) => lvl.name == season.bind_season);
                    if (level != null && progress.ContainsKey(season.bind_season))
                    {
                        int[] seasonProgress = progress[season.bind_season];
                        if (seasonProgress != null && seasonProgress.Length >= 2 && seasonProgress[0] >= level.levels.Count)
                        {
                            GalriVo.DoctorWho.GameAchievement.ReportCompleteSeason(season.bind_season);
                            reported = true;
                        }
                    }
                }
                if (reported)
                {
                    GalriVo.DoctorWho.GameAchievement.Save();
                }
            }
        }
    }

    /// <summary>
    /// When the current season is finished, moves to the season numbered one lower that the season
    /// config marks available, and returns its name; otherwise it returns an empty string. A newly
    /// started season queues an unlock notification, and a season that already had a record is
    /// switched to without one. When no lower season is left, a completion notification is queued
    /// once.
    /// </summary>
    public string CheckNextSeason()
    {
        // Achievement reporting runs first, on every call, even when no season change follows.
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
        int[] seasonProgress = progress[CurrentSeason];
        if (seasonProgress == null || seasonProgress.Length < 2)
        {
            return string.Empty;
        }
        // The season is unfinished while its chapter index is below the chapter count, so nothing
        // changes.
        if (seasonProgress[0] < level.levels.Count)
        {
            return string.Empty;
        }
        int currentSeasonNumber;
        string[] currentNameParts = CurrentSeason.Split(new string[1]
        {
        " "
        }, StringSplitOptions.RemoveEmptyEntries);
        if (currentNameParts.Length != 2 || currentNameParts[0].CompareTo("Season") != 0)
        {
            return string.Empty;
        }
        // When the number part does not parse, currentSeasonNumber is 0, so the loop below looks
        // for a season numbered -1.
        int.TryParse(currentNameParts[1], out currentSeasonNumber);
        int nextSeasonIndex = -1;
        for (int i = 0; i < levelFlowContent.level_flow.levels.Count; i++)
        {
            string[] nameParts = levelFlowContent.level_flow.levels[i].name.Split(new string[1]
            {
            " "
            }, StringSplitOptions.RemoveEmptyEntries);
            int seasonNumber;
            // Seasons count down, so the successor of "Season 7" is "Season 6". A matching name
            // that the season config does not list as available is skipped, and the search
            // continues.
            if (nameParts.Length == 2 && nameParts[0].CompareTo("Season") == 0 && int.TryParse(nameParts[1], out seasonNumber) && seasonNumber == currentSeasonNumber - 1)
            {
                SeasonConfigContent seasonConfigContent = ContentManager.instance.findContent(ContentType.SeasonConfig) as SeasonConfigContent;
                // The name is rebuilt from its two parts, so any extra spaces in the stored name
                // are dropped before the availability check.
                if (seasonConfigContent == null || !seasonConfigContent.isAvailableSeason(nameParts[0] + " " + nameParts[1]))
                {
                    continue;
                }
                nextSeasonIndex = i;
                break;
            }
        }
        if (nextSeasonIndex == -1)
        {
            DebugUtils.Log("Could not find the next of the season.");
            // The flag keeps this notification from being queued again on later calls while the
            // player stays on the final season.
            if (!IsCompleteMessageShown)
            {
                NotificationManager.Instance.QueueNotification(string.Format(GalriVo.Text.Localization.GetString("id_msgbox_complete_all_season"), UserData.Instance.data.levelProgressData.ReNameSaesonName(CurrentSeason)));
                IsCompleteMessageShown = true;
            }
            return string.Empty;
        }
        // StartSeason without overwrite returns null when the next season already has a record,
        // keeping its progress; CurrentSeason is then set here directly.
        if (UserData.Instance.data.levelProgressData.StartSeason(levelFlowContent.level_flow.levels[nextSeasonIndex].name, false) == null)
        {
            CurrentSeason = levelFlowContent.level_flow.levels[nextSeasonIndex].name;
        }
        else
        {
            string bind = string.Empty;
            // Looks up CurrentSeason, which StartSeason sets to the new season's name on the
            // instance it is called on. The quoted display name of that season's first level fills
            // the notification, or the slot stays empty when the season has no levels.
            LevelFlowContent.Level nextSeason = levelFlowContent.level_flow.levels.Find((LevelFlowContent.Level lvl) => lvl.name == CurrentSeason);
            if (nextSeason != null && nextSeason.levels != null && nextSeason.levels.Count > 0)
            {
                LevelFlowContent.Level firstChapter = nextSeason.levels[0];
                if (firstChapter != null && firstChapter.levels != null && firstChapter.levels.Count > 0)
                {
                    LevelFlowContent.Level firstLevel = firstChapter.levels[0];
                    if (firstLevel != null)
                    {
                        bind = "\"" + firstLevel.getDisplayName() + "\"";
                    }
                }
            }
            NotificationManager.Instance.QueueNotification(string.Format(GalriVo.Text.Localization.GetString("id_msgbox_unlock_next_season"), UserData.Instance.data.levelProgressData.ReNameSaesonName(CurrentSeason), bind));
            // Cleared so the completion message can appear again once this newly started season is
            // finished.
            IsCompleteMessageShown = false;
        }
        return CurrentSeason;
    }

    /// <summary>
    /// Puts the season at its last chapter and last level. That unlocks every level but is not yet
    /// the finished state; one more UnlockNext reaches it. Does nothing when the content or season
    /// is missing.
    /// </summary>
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
            int lastChapterIndex = count - 1;
            progress[seasonName] = new int[2]
            {
       lastChapterIndex,
       level.levels[lastChapterIndex].levels.Count - 1
            };
        }
    }

    /// <summary>
    /// True only when the content, the season entry and the record all exist and the chapter index
    /// has reached the chapter count; a season with no record counts as not finished.
    /// </summary>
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
        int[] seasonProgress;
        bool finished = false;
        if (progress.TryGetValue(seasonName, out seasonProgress) && seasonProgress != null && level.levels != null && seasonProgress[0] >= level.levels.Count)
        {
            finished = true;
        }
        return finished;
    }

    /// <summary>
    /// Lists the keys whose record has exactly two elements and a chapter index equal to the
    /// chapter count of the top-level level-flow entry with that name. Equality, rather than &gt;=,
    /// matches the value UnlockNext clamps to.
    /// </summary>
    public List<string> GetPassedSeason()
    {
        List<string> passedSeasons = new List<string>();
        LevelFlowContent levelFlowContent = ContentManager.instance.findContent(1u, ContentType.LevelFlow) as LevelFlowContent;
        if (levelFlowContent != null)
        {
            foreach (KeyValuePair<string, int[]> seasondata in progress)
            {
                LevelFlowContent.Level level = levelFlowContent.level_flow.levels.Find((LevelFlowContent.Level lvl) => lvl.name == seasondata.Key);
                if (level != null && seasondata.Value != null && seasondata.Value.Length == 2 && seasondata.Value[0] == level.levels.Count)
                {
                    passedSeasons.Add(seasondata.Key);
                }
            }
        }
        return passedSeasons;
    }

    /// <summary>
    /// Combines two saves into basedata, keeping the further record for each key, and returns
    /// basedata; when basedata is null, mergedata itself is returned. Records of basedata are
    /// changed in place. Keys found only in mergedata are added with mergedata's own arrays, so
    /// both objects share those arrays afterwards.
    /// </summary>
    public static LevelProgress Merge(LevelProgress basedata, LevelProgress mergedata)
    {
        if (basedata == null)
        {
            basedata = mergedata;
        }
        else if (mergedata != null && mergedata.progress != null)
        {
            foreach (KeyValuePair<string, int[]> entry in mergedata.progress)
            {
                if (basedata.progress.ContainsKey(entry.Key))
                {
                    int[] baseProgress = basedata.progress[entry.Key];
                    int[] mergeProgress = mergedata.progress[entry.Key];
                    // Records compare chapter first, then level: base [2, 5] with merge [3, 0]
                    // becomes [3, 0]; with merge [2, 7] it becomes [2, 7]; with merge [1, 9] it
                    // stays [2, 5].
                    if (baseProgress[0] < mergeProgress[0])
                    {
                        baseProgress[0] = mergeProgress[0];
                        baseProgress[1] = mergeProgress[1];
                    }
                    else if (baseProgress[0] == mergeProgress[0] && baseProgress[1] < mergeProgress[1])
                    {
                        baseProgress[1] = mergeProgress[1];
                    }
                }
                else
                {
                    basedata.progress.Add(entry.Key, entry.Value);
                }
            }
        }
        // CurrentSeason is taken from mergedata, or else DEFAULT_SEASON, only when basedata has
        // none; a non-empty base value is kept.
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

    /// <summary>
    /// Finds the level after levelId in the season's flattened order. Inside the season it returns
    /// that level and sets newSeason to seasonName. After the last level, a "Season N" name leads
    /// to the first level of "Season N-1", with newSeason set to that name. Other names, an N-1 of
    /// 0 or less, or a missing next season give null. Example: the last level of "Season 7" returns
    /// the first level of "Season 6".
    /// </summary>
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
        int levelIndex = 0;
        bool found = false;
        for (int i = 0; i < levelsInSeason.Count; i++)
        {
            if (levelsInSeason[i].id == levelId)
            {
                found = true;
                break;
            }
            // At the match levelIndex equals i, the flat position of levelId.
            levelIndex++;
        }
        if (!found)
        {
            // An id not found in the season gives null, with newSeason left empty.
            newSeason = string.Empty;
            return null;
        }
        int nextLevelIndex = levelIndex + 1;
        if (nextLevelIndex >= levelsInSeason.Count)
        {
            if (seasonName.StartsWith("Season "))
            {
                int seasonNumber;
                if (!int.TryParse(seasonName.Replace("Season ", string.Empty).Trim(), out seasonNumber))
                {
                    DebugUtils.LogWarning("Could not parses season string --> " + seasonName);
                    return null;
                }
                seasonNumber--;
                if (seasonNumber <= 0)
                {
                    DebugUtils.LogWarning("Reached the end of the series.");
                    return null;
                }
                string nextseasonname = "Season " + seasonNumber;
                LevelFlowContent.Level nextSeason = levelFlowContent.level_flow.levels.Find((LevelFlowContent.Level lvl) => lvl.name == nextseasonname);
                if (nextSeason == null)
                {
                    DebugUtils.LogWarning("Not found next season and nextseasonname --> " + nextseasonname);
                    return null;
                }
                if (nextSeason.levels.Count <= 0)
                {
                    DebugUtils.LogWarning("Found next season but found no levels inside --> " + nextseasonname);
                    return null;
                }
                newSeason = nextseasonname;
                // Only the chapter count is checked, so the next season's first chapter is
                // expected to hold at least one level.
                return nextSeason.levels[0].levels[0];
            }
            DebugUtils.LogWarning("Not dealing with real season --> " + seasonName);
            return null;
        }
        newSeason = seasonName;
        return levelsInSeason[nextLevelIndex];
    }

    /// <summary>
    /// Flattens the season's chapters into one list, chapter by chapter and level by level in
    /// stored order. Returns null when the content or season is missing, and an empty list when the
    /// season has no levels.
    /// </summary>
    public static List<LevelFlowContent.Level> GetLevelsInSeason(string seasonName)
    {
        List<LevelFlowContent.Level> levelsInSeason = new List<LevelFlowContent.Level>();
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
                levelsInSeason.Add(level.levels[i].levels[j]);
            }
        }
        return levelsInSeason;
    }

    /// <summary>
    /// Resolves the SPECIAL_LEVELS entry of the level pack config and passes its pack list on,
    /// returning null when either is missing.
    /// </summary>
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

    /// <summary>
    /// spName must contain "##": the part before it names both a top-level level-flow entry and a
    /// pack-config entry, and the part after it names a chapter inside that level-flow entry. Null
    /// is returned when pack is null, the separator is absent or any lookup fails. Example:
    /// "Special Level##Trickster Pack" splits into "Special Level" and "Trickster Pack".
    /// </summary>
    public List<LevelFlowContent.Level> GetUnlockedLevelsByData(string spName, List<LevelPackConfigContent.LevelPack_Data> pack)
    {
        if (pack == null)
        {
            return null;
        }
        List<LevelFlowContent.Level> unlockedLevels = new List<LevelFlowContent.Level>();
        int separatorIndex = spName.IndexOf("##");
        if (separatorIndex == -1)
        {
            return null;
        }
        string spGroupName = spName.Substring(0, separatorIndex);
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
        string spPackName = spName.Substring(separatorIndex + 2, spName.Length - (separatorIndex + 2));
        LevelFlowContent.Level spPack = level.levels.Find((LevelFlowContent.Level n) => n.name == spPackName);
        if (spPack == null)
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
        // Pack settings are matched by the full "group##pack" name in their bind field.
        LevelPackConfigContent.LevelPack_Data levelPack_Data = levelPackData.packArc.Find((LevelPackConfigContent.LevelPack_Data n) => n.bind == spName);
        if (levelPack_Data != null && levelPack_Data.open_all == 1)
        {
            // An open_all pack unlocks everything and returns its levels reversed, since packs are
            // played from the end of their list toward the start.
            spPack.levels.ForEach(delegate (LevelFlowContent.Level n)
            {
                unlockedLevels.Add(n);
            });
            unlockedLevels.Reverse();
            return unlockedLevels;
        }
        // Reading a pack creates its [0, 0] record when it is missing or not two elements long, so
        // this query also writes to progress.
        if (!HasSeason(spName))
        {
            progress[spName] = new int[2];
        }
        if (progress[spName].Length != 2)
        {
            progress[spName] = new int[2];
        }
        int[] packProgress = progress[spName];
        int count = spPack.levels.Count;
        // progress[0] counts unlock steps; it is clamped to the last index, and that many levels
        // plus one are taken from the end of the list backwards. Example: five levels with
        // progress[0] = 2 give indices 4, 3, 2.
        int lastUnlockedIndex = (packProgress[0] >= count) ? (count - 1) : packProgress[0];
        for (int i = 0; i <= lastUnlockedIndex; i++)
        {
            unlockedLevels.Add(spPack.levels[spPack.levels.Count - 1 - i]);
        }
        return unlockedLevels;
    }

    /// <summary>
    /// Returns the level played after levelId within a "group##pack" pack, which is the one at the
    /// next lower index, following the reversed play order. Returns null when levelId is at index 0
    /// (the final level in play order), is absent, or the pack cannot be resolved.
    /// </summary>
    public static LevelFlowContent.Level GetNextLevelWithSpecial(string spName, uint levelId)
    {
        int separatorIndex = spName.IndexOf("##");
        if (separatorIndex == -1)
        {
            return null;
        }
        string spGroupName = spName.Substring(0, separatorIndex);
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
        string spPackName = spName.Substring(separatorIndex + 2, spName.Length - (separatorIndex + 2));
        LevelFlowContent.Level spPack = level.levels.Find((LevelFlowContent.Level n) => n.name == spPackName);
        if (spPack == null)
        {
            return null;
        }
        for (int levelIndex = spPack.levels.Count - 1; levelIndex >= 0; levelIndex--)
        {
            if (spPack.levels[levelIndex].id == levelId)
            {
                if (levelIndex > 0)
                {
                    return spPack.levels[levelIndex - 1];
                }
                return null;
            }
        }
        return null;
    }

    /// <summary>
    /// Records a played premium or kids pack level and, when it was the most recently unlocked one,
    /// unlocks the next. progress[0] counts unlocked levels beyond the first, and progress[1] holds
    /// a level id, set on the first play and on each advance. type must equal KIDS or PREMIUM; a
    /// pack with no settings or marked open_all keeps only the first-play id.
    /// </summary>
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
        int[] packProgress = progress[spName];
        // The first level played is recorded even when unlockNext is false, so isSpecialPlayed
        // reports the pack as played for any nonzero id.
        if (packProgress[1] == 0)
        {
            packProgress[1] = levelId;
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
                LevelPackConfigContent.LevelPackData premiumPackData = levelPackConfigContent.level_pack_list.Find((LevelPackConfigContent.LevelPackData n) => n.level_pack_name == PREMIUM);
                if (premiumPackData == null)
                {
                    return;
                }
                levelPack_Data = premiumPackData.packArc.Find((LevelPackConfigContent.LevelPack_Data n) => n.bind == spName);
            }
            if (levelPack_Data == null || levelPack_Data.open_all == 1)
            {
                return;
            }
            int separatorIndex = spName.IndexOf("##");
            if (separatorIndex == -1)
            {
                return;
            }
            string spGroupName = spName.Substring(0, separatorIndex);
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
            string spPackName = spName.Substring(separatorIndex + 2, spName.Length - (separatorIndex + 2));
            LevelFlowContent.Level spPack = level.levels.Find((LevelFlowContent.Level n) => n.name == spPackName);
            // Stops when the step count already reaches the level count, which would put the index
            // below out of range.
            if (spPack == null || spPack.levels.Count <= packProgress[0])
            {
                return;
            }
            // Play order runs from the end of the list, so the newest unlocked level sits at index
            // count - 1 - progress[0]. Example: four levels with progress[0] = 1 point at index 2.
            int lastUnlockedId = (int)spPack.levels[spPack.levels.Count - 1 - packProgress[0]].id;
            // Only finishing the newest unlocked level advances; replaying an earlier one leaves
            // the steps unchanged.
            if (packProgress[1] == 0 || lastUnlockedId == levelId)
            {
                // Example: four levels at progress[0] = 3 have reached index 0; finishing it makes
                // this 4, equal to the count, so the pack completes instead of advancing.
                int nextUnlockedIndex = packProgress[0] + 1;
                if (nextUnlockedIndex < spPack.levels.Count)
                {
                    packProgress[1] = levelId;
                    packProgress[0] = nextUnlockedIndex;
                }
                else if (nextUnlockedIndex == spPack.levels.Count)
                {
                    // Finishing index 0, the last level in play order, completes the pack; in both
                    // branches the free Kids and Sonic Adventure packs set their pass flag on the
                    // user data. This first branch also records that level's id in progress[1].
                    if (packProgress[1] != (int)spPack.levels[0].id && levelId == (int)spPack.levels[0].id)
                    {
                        packProgress[1] = levelId;
                        if (spPackName.CompareTo(PACK_KIDS_FREE) == 0)
                        {
                            UserData.Instance.data.PassKidsFreeLevel = true;
                        }
                        else if (spPackName.CompareTo(PACK_ADVENTURE_FREE) == 0)
                        {
                            UserData.Instance.data.PassSonicAdventureFreeLevel = true;
                        }
                    }
                    else if (levelId == (int)spPack.levels[0].id)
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

    /// <summary>
    /// Applies the unlock rule of UnlockNextWithPremiumOrKids to packs listed under SPECIAL_LEVELS.
    /// The first play is recorded, finishing the newest unlocked level unlocks the one before it in
    /// the list, and finishing index 0 completes the pack.
    /// </summary>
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
        int[] packProgress = progress[spName];
        if (packProgress[1] == 0)
        {
            packProgress[1] = levelId;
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
        int separatorIndex = spName.IndexOf("##");
        if (separatorIndex == -1)
        {
            return;
        }
        string spGroupName = spName.Substring(0, separatorIndex);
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
        string spPackName = spName.Substring(separatorIndex + 2, spName.Length - (separatorIndex + 2));
        LevelFlowContent.Level spPack = level.levels.Find((LevelFlowContent.Level n) => n.name == spPackName);
        if (spPack == null)
        {
            return;
        }
        int lastUnlockedId = (int)spPack.levels[spPack.levels.Count - 1 - packProgress[0]].id;
        if (packProgress[1] == 0 || lastUnlockedId == levelId)
        {
            int nextUnlockedIndex = packProgress[0] + 1;
            if (nextUnlockedIndex < spPack.levels.Count)
            {
                packProgress[1] = levelId;
                packProgress[0] = nextUnlockedIndex;
            }
            else if (nextUnlockedIndex == spPack.levels.Count && packProgress[1] != (int)spPack.levels[0].id && levelId == (int)spPack.levels[0].id)
            {
                // progress[1] now holds the final level's id, which fails the test above on later
                // calls, so the pass flag and message key are set only on the first completion.
                packProgress[1] = levelId;
                UserData.Instance.data.PassSpeicalLevel = true;
                // Builds the message key from the pack name: "Trickster Pack" becomes
                // "id_msgbox_complete_special_trickster_pack".
                UserData.Instance.data.PassSpeicalLevelName = "id_msgbox_complete_special_" + spPackName.Replace(" ", "_").ToLower();
            }
        }
    }

    /// <summary>
    /// Reports whether a level id has been recorded for the pack; a recorded id of 0 reads as not
    /// played. As a side effect it creates a [0, 0] record when the entry is missing or not two
    /// elements long.
    /// </summary>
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
        int[] packProgress = progress[spName];
        if (packProgress[1] == 0)
        {
            return false;
        }
        return true;
    }

    /// <summary>
    /// Maps season names to chapter labels for display, from "Season 7" to "Chapter one" down to
    /// "Season 4" to "Chapter four"; any other text passes through. The replacement works on
    /// substrings, so the labels also change inside longer names.
    /// </summary>
    public string ReNameSaesonName(string season)
    {
        return season.Replace("Season 7", "Chapter one").Replace("Season 6", "Chapter two").Replace("Season 5", "Chapter three")
            .Replace("Season 4", "Chapter four");
    }

    /// <summary>
    /// Copies the source record onto des when des is missing or has not gone past source's chapter.
    /// The assignment stores the same array under both keys, so later progress on either key moves
    /// the other. Exceptions are caught and logged as warnings.
    /// </summary>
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
                // Compared by chapter only: des [2, 9] with source [2, 0] is still overwritten
                // with [2, 0].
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

    /// <summary>
    /// True when the two saves differ: either side or its dictionary is null, the key counts
    /// differ, a key of progressA is missing from progressB, or the first two values of any record
    /// differ. Equal key counts plus every key of progressA being found in progressB means the key
    /// sets match.
    /// </summary>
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
        foreach (KeyValuePair<string, int[]> entry in progressA.progress)
        {
            int[] otherProgress;
            if (!progressB.progress.TryGetValue(entry.Key, out otherProgress))
            {
                return true;
            }
            if (entry.Value[0] != otherProgress[0] || entry.Value[1] != otherProgress[1])
            {
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Ensures the default season has a record; creating it through StartSeason also makes it
    /// CurrentSeason, while an existing record leaves CurrentSeason untouched.
    /// </summary>
    public void Fixup()
    {
        if (!HasSeason(DEFAULT_SEASON))
        {
            StartSeason(DEFAULT_SEASON, false);
        }
    }

    /// <summary>
    /// Logs the public state (records, CurrentSeason and the message flag) as JSON through
    /// Newtonsoft.Json.
    /// </summary>
    public void Print()
    {
        DebugUtils.Log("LevelProgress --> " + Newtonsoft.Json.JsonConvert.SerializeObject(this));
    }
}
