/*
 * Describes a daily mission schedule: a start date and time split into fields, an enable flag,
 * drop pages and per-day level lists. The two lookup methods find a day by day_id, then a level
 * inside it by level_id, taking the first match at each step. Both report success through their
 * bool return value and hand out the result through an out parameter that is reset before
 * searching.
 */
using GalriVo.Loc;
using System.Collections.Generic;

public class DailyMissionConfigContent : BaseContent
{
    public int daily_mission_start_year;
    public int daily_mission_start_month;
    public int daily_mission_start_day;
    public int daily_mission_start_hour;
    public int daily_mission_start_minute;
    public bool daily_mission_enable;

    public List<DailyMissionConfigContent.DailyDropPageData> daily_drop_page_array;
    public List<DailyMissionConfigContent.DailyDayData> daily_day_array;

    /// <summary>
    /// Both lists start empty, but the lookups still check daily_day_array for null, since a public
    /// field can be reassigned.
    /// </summary>
    public DailyMissionConfigContent()
    {
        this.daily_drop_page_array = new List<DailyMissionConfigContent.DailyDropPageData>();
        this.daily_day_array = new List<DailyMissionConfigContent.DailyDayData>();
    }

	public bool getDailyLevelDataByLevelID(int day_id, int level_id, out DailyMissionConfigContent.DailyLevelData daily_level_data)
	{
		// Reset first so the out value is null whenever false is returned.
		daily_level_data = null;
		if (this.daily_day_array != null)
		{
			// The int day_id is compared with the uint field after both widen to long, so a
			// negative argument never matches.
			DailyMissionConfigContent.DailyDayData dailyDayData = this.daily_day_array.Find((DailyMissionConfigContent.DailyDayData data) => { return data.day_id == day_id; });
			if (dailyDayData != null)
            {
				// The level search runs only within the matched day's list.
				DailyMissionConfigContent.DailyLevelData dailyLevelData = dailyDayData.day_level_list.Find((DailyMissionConfigContent.DailyLevelData data) => { return data.level_id == level_id; });
				if (dailyLevelData != null)
				{
					daily_level_data = dailyLevelData;
					return true;
				}
			}
		}
		return false;
	}

	/// <summary>
	/// Same two-step search as getDailyLevelDataByLevelID, but hands out only drop_type_id cast to
	/// int; type_id stays 0 on failure.
	/// </summary>
	public bool getDailyLevelDropTypeByLevelID(int day_id, int level_id, out int type_id)
	{
		type_id = 0;
		if (this.daily_day_array != null)
		{
			DailyMissionConfigContent.DailyDayData dailyDayData = this.daily_day_array.Find((DailyMissionConfigContent.DailyDayData data) => { return data.day_id == day_id; });
			if (dailyDayData != null)
			{
				DailyMissionConfigContent.DailyLevelData dailyLevelData = dailyDayData.day_level_list.Find((DailyMissionConfigContent.DailyLevelData data) => { return data.level_id == level_id; });
				if (dailyLevelData != null)
				{
					type_id = (int)dailyLevelData.drop_type_id;
					return true;
				}
			}
		}
		return false;
	}

    /// <summary>
    /// Id and name of a drop page; no lookup in this class reads it.
    /// </summary>
    public class DailyDropPageData
    {
        protected string _name;

        public uint id
        {
            get;
            set;
        }

        public string name
        {
            get
            {
                return this._name;
            }
            set
            {
                this._name = value;
            }
        }

        public DailyDropPageData()
        {
        }
    }

    /// <summary>
    /// One level entry within a day, linking level_id to drop_type_id, with display names for both.
    /// </summary>
    public class DailyLevelData
    {
        public uint level_id
        {
            get;
            set;
        }

        public uint drop_type_id
        {
            get;
            set;
        }

        protected string _level_name;

        public string level_name
        {
            get
            {
                return this._level_name;
            }
            set
            {
                this._level_name = value;
            }
        }

        protected string _drop_type_name;

        public string drop_type_name
        {
            get
            {
                return this._drop_type_name;
            }
            set
            {
                this._drop_type_name = value;
            }
        }

        public DailyLevelData()
        {
        }
    }

    /// <summary>
    /// A day and its levels; day_level_list starts empty.
    /// </summary>
    public class DailyDayData
    {
        public uint day_id
        {
            get;
            set;
        }

        protected string _day_name;

        public List<DailyMissionConfigContent.DailyLevelData> day_level_list;

        public string day_name
        {
            get
            {
                return this._day_name;
            }
            set
            {
                this._day_name = value;
            }
        }

        public DailyDayData()
        {
            this.day_level_list = new List<DailyMissionConfigContent.DailyLevelData>();
        }
    }
}
