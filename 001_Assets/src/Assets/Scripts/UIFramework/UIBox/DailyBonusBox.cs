using System;
using UnityEngine;
using GalriVo.UIFramework;
using GalriVo.Utility;
using GalriVo.Utility.Tools;

// The daily login bonus: once a day (local days) the player may take the bonus of the day the config's table
// (ConfigContent.daily_bonus) gives for it. Days taken one after the other walk down the table; a missed day starts
// it again, and so does the day after its last one.
public class DailyBonusBox : UIDialog
{
	public enum DailyBonusState
	{
		CanGetBonus,
		GotBonus,
	}

	// The player's daily bonus, kept in the save (Data.dailyBonus).
	public class DailyBonusData
	{
		static readonly DateTime s_Epoch = new DateTime(1970, 1, 1);

		// The day of the table whose bonus was taken last (0: none yet).
		public int Days;

		// The local date the last bonus was taken on, in days since 1970-01-01 (0: never).
		public int LastBonusDay;

		[Newtonsoft.Json.JsonIgnore]
		public DailyBonusState Bonus
		{
			get
			{
				return LastBonusDay < Today() ? DailyBonusState.CanGetBonus : DailyBonusState.GotBonus;
			}
		}

		// From the last sign-in (LoginManager.loginTimeByPlaytime) to the next local midnight, when a bonus comes again.
		[Newtonsoft.Json.JsonIgnore]
		public TimeSpan RefeshTime
		{
			get
			{
				double sinceLogin = Time.realtimeSinceStartup - LoginManager.Instance.loginTimeByPlaytime;
				return DateTime.Today.AddDays(1) - DateTime.Now + TimeSpan.FromSeconds(sinceLogin);
			}
		}

		// The day of the table whose bonus comes next.
		[Newtonsoft.Json.JsonIgnore]
		public int NextDay
		{
			get
			{
				int day = (Days > 0 && LastBonusDay >= Today() - 1) ? Days + 1 : 1;
				return GetBonus(day) != null ? day : 1;
			}
		}

		// Whether the table has a bonus for the next day; text tells what it is.
		public bool CheckDays(out string text)
		{
			ConfigContent.DailyBonus bonus = GetBonus(NextDay);
			text = bonus != null ? Describe(bonus) : string.Empty;
			return bonus != null;
		}

		public void TakeBonus(int day)
		{
			Days = day;
			LastBonusDay = Today();
		}

		public static ConfigContent.DailyBonus GetBonus(int day)
		{
			ConfigContent config = ContentManager.instance.findContent(ContentType.Config) as ConfigContent;
			return config != null ? config.getDailyBonus(day) : null;
		}

		// "count x name" of the bonus's item.
		public static string Describe(ConfigContent.DailyBonus bonus)
		{
			InGameContentInfo info = ContentManager.instance.getContentInfo(bonus.item_id, bonus.item_type);
			string name = (info != null && !string.IsNullOrEmpty(info.name)) ? info.name : bonus.item_id.ToString();
			return string.Format("{0} x {1}", bonus.count, name);
		}

		static int Today()
		{
			return (int)(DateTime.Today - s_Epoch).TotalDays;
		}
	}

	static readonly UnityEngine.Rect s_IconRect = new UnityEngine.Rect(0f, 0f, 100f, 100f);

	static bool s_IsExist;

	int m_Day;
	ConfigContent.DailyBonus m_Bonus;

	// Whether a daily bonus box is open.
	public static bool IsExist
	{
		get { return s_IsExist; }
	}

	public DailyBonusBox()
	{
		UIEventBinder.Register("DailyBonusBox", this);
	}

	protected override void OnStart()
	{
		DailyBonusData data = UserData.Instance.data.dailyBonus;
		m_Day = data.NextDay;
		m_Bonus = DailyBonusData.GetBonus(m_Day);
		if (data.Bonus != DailyBonusState.CanGetBonus || m_Bonus == null || !LoadFromFile("UI/DailyBonusBox/DailyBonusLayout", false))
		{
			Destroy();
			return;
		}

		s_IsExist = true;
		Initial();
		Futile.stage.AddChild(this);
	}

	void Initial()
	{
		UIText dayText = GetObjectByPath("frame.day_text") as UIText;
		if (dayText != null)
		{
			dayText.Text = string.Format("Day {0}", m_Day);
		}

		UIText itemText = GetObjectByPath("frame.item_text") as UIText;
		if (itemText != null)
		{
			itemText.Text = DailyBonusData.Describe(m_Bonus);
		}

		string iconName = GetIconName(m_Bonus);
		if (!string.IsNullOrEmpty(iconName))
		{
			ResourceManager.HelperLoadTexture(GetObjectByPath("frame.item_icon") as UISprite, iconName, s_IconRect, new Vector2(0.5f, 0.5f));
		}
	}

	// The icon of a unit or suit whose content is loaded (the crystal's always is).
	static string GetIconName(ConfigContent.DailyBonus bonus)
	{
		if (bonus.item_type == (uint)ContentType.Suit)
		{
			SuitContent suit = ContentManager.instance.findContent(bonus.item_id, ContentType.Suit) as SuitContent;
			return suit != null ? suit.getSquareIconName() : null;
		}
		UnitContent unit = ContentManager.instance.findContent(bonus.item_id, ContentType.Unit) as UnitContent;
		return unit != null ? unit.getSquareIconName() : null;
	}

	// Puts the bonus in the bag: a Doctor or companion joins the team's units, a stock unit (time fragment, crystal)
	// goes in by its count, an outfit joins the outfits.
	static void GiveBonus(ConfigContent.DailyBonus bonus)
	{
		BagData bag = UserData.Instance.data.bag_data;
		if (bonus.item_type == (uint)ContentType.Suit)
		{
			bag.AddNewSuit(bonus.item_id, false, true);
			return;
		}

		InGameContentInfo info = ContentManager.instance.getUnitInfo(bonus.item_id);
		if (info != null && (info.subType == (uint)BaseContent.UnitType.DOCTOR || info.subType == (uint)BaseContent.UnitType.COMPANION))
		{
			bag.AddNewUnit(bonus.item_id, true, true);
		}
		else
		{
			bag.AddItem(bonus.item_id, bonus.count, false);
		}
	}

	[UIMethod("OnGetBonus")]
	public void OnGetBonus(UIObject receiver)
	{
		GiveBonus(m_Bonus);
		UserData.Instance.data.dailyBonus.TakeBonus(m_Day);
		UserData.Instance.Save(false);
		DebugUtils.Log("Daily bonus of day " + m_Day + " taken: " + DailyBonusData.Describe(m_Bonus));
		Destroy();
	}

	protected override void OnDestroy()
	{
		s_IsExist = false;
		RemoveFromContainer();
	}
}
