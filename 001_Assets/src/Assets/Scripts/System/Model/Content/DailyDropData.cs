// An enemy's drop on daily-mission days: the drop table for one drop type of the day (DailyMissionConfig's
// drop_type_id).
public class DailyDropData
{
	public int drop_data_type_id { get; set; }
	public DropData daily_drop { get; set; }
}
