/*
 * Holds a clock reading in seconds since 1970, set from outside, and uses the DailyMissionConfig
 * content to find which day of the daily mission that reading falls on. getDailyMissionStartDay
 * calls getDailyMissionStartTimeSeconds and only gives a nonzero day once nowTimeSeconds has been
 * set to a positive value. Both methods return 0 when the config is missing or disabled.
 */
using UnityEngine;
using System;
public class DailyDateTimeData
{
    public string DailyMissionServerURL;
    public bool DailyMissionServerEnable;
    public int nowTimeSeconds;

    public DailyDateTimeData()
    {
        DailyMissionServerURL = "https://time.gamestudio.example:19000/D50/Service/UTCTimestamp.php";
        DailyMissionServerEnable = false;
        nowTimeSeconds = 0;
    }

    public int getNowTimeSecounds()
    {
        return nowTimeSeconds;
    }

    public int getDailyMissionStartTimeSeconds()
    {
        DailyMissionConfigContent dailyMissionConfigContentm = ContentManager.instance.findContent(ContentType.DailyMissionConfig) as DailyMissionConfigContent;
        if (dailyMissionConfigContentm != null && dailyMissionConfigContentm.daily_mission_enable && dailyMissionConfigContentm.daily_mission_start_year>1970)
        {
            string startTimeStr = string.Format("{0}-{1}-{2} {3}:{4}", dailyMissionConfigContentm.daily_mission_start_year, dailyMissionConfigContentm.daily_mission_start_month, dailyMissionConfigContentm.daily_mission_start_day, dailyMissionConfigContentm.daily_mission_start_hour, dailyMissionConfigContentm.daily_mission_start_minute);
            // The parse uses the current culture. Subtracting a DateTime of unspecified kind
            // applies no time zone conversion, so the configured wall-clock time is counted as
            // seconds from 1970.
            int startTimeSeconds = (int)(Convert.ToDateTime(startTimeStr) - new DateTime(1970, 1, 1)).TotalSeconds;
            return startTimeSeconds;
        }
        return 0;
    }

    public int getDailyMissionStartDay()
    {
        DailyMissionConfigContent dailyMissionConfigContentm = ContentManager.instance.findContent(ContentType.DailyMissionConfig) as DailyMissionConfigContent;
        if (dailyMissionConfigContentm != null && dailyMissionConfigContentm.daily_mission_enable)
        {
            int startTimeSeconds = getDailyMissionStartTimeSeconds();
            // Moves the start back 28800 seconds before the day count, so day boundaries fall at
            // that shifted time.
            startTimeSeconds = startTimeSeconds - (8 * 60 * 60);
            if (startTimeSeconds > 0 && nowTimeSeconds > 0 && nowTimeSeconds > startTimeSeconds)
            {
                float time = (float)(nowTimeSeconds - startTimeSeconds);
                float second = (float)(60 * 60 * 24);
                float days = time / second;
                int todayindays = 0;
                // Rounding up makes the start second itself day 0, which is excluded by the strict
                // comparison. For example, one second after the shifted start is day 1 and 1.5
                // days after is day 2. Convert.ToInt16 throws past 32767 days.
                todayindays = Convert.ToInt16(Math.Ceiling(days / 1f));
                if (todayindays > 0)
                {
                    return todayindays;
                }
            }
        }
        return 0;
    }
}
