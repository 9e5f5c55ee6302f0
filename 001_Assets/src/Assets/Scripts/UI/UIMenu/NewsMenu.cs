/*
 * Loads the news list from a JSON text resource into a list view, draws each entry on demand, and
 * opens an entry's link when it is tapped. The same view shows the daily bonus button whenever
 * CanGetDailyBonus allows it. That check runs at Start, on a frame interval in Update, and after a
 * tap on the button. A press-and-cancel flag keeps a scroll gesture from counting as a tap on a
 * news entry.
 */
using UnityEngine;
using JsonFx.Json;
using GalriVo.UIFramework;
using GalriVo.UITutorial;
using GalriVo.Utility;
using GalriVo.Utility.Text;
using GalriVo.Utility.Tools;

// The home page of the main frame: the news (NewsInfo, shipped as Resources/News/News), each opening its link when
// tapped, and the button of the daily bonus while there is one to take.
public class NewsMenu : ContentView
{
	const string NEWS_FILE = "News/News";
	const int CONTENT_TEXT_WIDTH = 40;

	UIListView m_ListView;
	UIObject m_BonusButton;
	/// <summary>
	/// Set by OnNewsCancelled and cleared by OnNewsDown, so OnNewsClicked can ignore the release of
	/// a press that turned into a cancel.
	/// </summary>
	bool m_IsClickCancelled;

	// Whether the daily bonus is known this session: set once the game is entered (signed in or offline).
	public static bool ShowBonusButton { get; set; }

	public NewsMenu(MainFrameScene parent) : base(parent)
	{
		UIEventBinder.Register("NewsMenu", this);
	}

	public override bool Start()
	{
		if (LoadFromFile("UI/NewsMenu/NewsMenuLayout", false))
		{
			base.Start();
			m_ListView = GetObjectByName("news_list") as UIListView;
			m_BonusButton = GetObjectByPath("bonus_bar.bonus");
			InitNewsList();
			UpdateBonusButton();
			return true;
		}
		return false;
	}

	public override void UIModifyByResolution(SceneManager.ScreenType now_resolution)
	{
		if (now_resolution == SceneManager.ScreenType.TYPE_0_56)
		{
			float bottom = SceneManager.instance.GetPositionByScreen(SceneManager.SceneVerticalAlign.Bottom, 10f);
			float top = SceneManager.instance.GetPositionByScreen(SceneManager.SceneVerticalAlign.Top, -25f);
			GetObjectByPath("menu_title").SetPosition(320f, top);
			GetObjectByPath("bonus_bar").SetPosition(0f, bottom);
		}
	}

	public override void Update()
	{
		// The interval is counted in frames, based on the fixed timestep: a fixedDeltaTime of 0.02
		// gives 25, so the bonus button is rechecked every 25th frame. Mathf.Max keeps the
		// interval at 1 or more, because a timestep above 0.5 would round down to 0 and the modulo
		// would divide by zero.
		int interval = Mathf.Max((int)(0.5f / Time.fixedDeltaTime), 1);
		if (Time.frameCount % interval == 0)
		{
			UpdateBonusButton();
		}
	}

	void InitNewsList()
	{
		if (m_ListView == null)
		{
			return;
		}

		m_ListView.SetOnRestoreEachItem(delegate(UIObject item)
		{
			item.MakeVisible(false);
		});
		m_ListView.SetOnDrawEachItem(DrawNewsItem);

		// Old item data is cleared first, so running this again does not add the news a second
		// time.
		m_ListView.RemoveAllItemData();
		NewsInfo info = LoadNews();
		if (info != null && info.news != null)
		{
			foreach (NewsData news in info.news)
			{
				m_ListView.CreateNewItemData().ItemObject = news;
			}
		}
		m_ListView.UpdatePage(0);

		UIObject noNews = GetObjectByName("no_news");
		if (noNews != null)
		{
			// This also covers a missing resource or a null news array, because in both cases no
			// items were added.
			noNews.isVisible = m_ListView.ItemDataList.Count == 0;
		}
	}

	static NewsInfo LoadNews()
	{
		TextAsset file = Resources.Load(NEWS_FILE, typeof(TextAsset)) as TextAsset;
		// A missing resource returns null, which InitNewsList treats the same as having no news.
		return file != null ? JsonReader.Deserialize<NewsInfo>(file.text) : null;
	}

	void DrawNewsItem(UIObject item)
	{
		UIListItemData data = item.CustomData as UIListItemData;
		NewsData news = data != null ? data.ItemObject as NewsData : null;
		if (news == null)
		{
			return;
		}

		item.MakeVisible(true);
		SetText(item, "title", news.title);
		SetText(item, "date", news.releasedate);
		// A null content becomes an empty string before it is wrapped at width 40.
		SetText(item, "content", WordWrap.Wrap(news.content ?? string.Empty, CONTENT_TEXT_WIDTH));

		UIObject link = item.GetObjectByName("link");
		if (link != null)
		{
			// The link marker shows only for entries whose link OnNewsClicked would actually open.
			link.isVisible = !string.IsNullOrEmpty(news.link);
		}
	}

	static void SetText(UIObject item, string name, string text)
	{
		UIText label = item.GetObjectByName(name) as UIText;
		if (label != null)
		{
			label.Text = text ?? string.Empty;
		}
	}

	// The bonus button shows once the tutorial is over, while the day's bonus is there to take.
	static bool CanGetDailyBonus()
	{
		DailyBonusBox.DailyBonusData data = UserData.Instance.data.dailyBonus;
		string bonusText;
		return ShowBonusButton && !DailyBonusBox.IsExist
			&& UserData.Instance.data.UITutorialState == (int)UITutorialState.PlayLevel
			&& data.Bonus == DailyBonusBox.DailyBonusState.CanGetBonus
			&& data.CheckDays(out bonusText);
	}

	void UpdateBonusButton()
	{
		if (m_BonusButton != null)
		{
			m_BonusButton.isVisible = CanGetDailyBonus();
		}
	}

	[UIMethod("OnBonus")]
	public void OnBonus(UIObject receiver)
	{
		if (CanGetDailyBonus())
		{
			DailyBonusBox box = new DailyBonusBox();
			box.Start();
		}
		// Opening the box sets DailyBonusBox.IsExist, so this update hides the button while the
		// box is open.
		UpdateBonusButton();
	}

	[UIMethod("OnNewsDown")]
	public void OnNewsDown(UIObject receiver)
	{
		m_IsClickCancelled = false;
	}

	[UIMethod("OnNewsCancelled")]
	public void OnNewsCancelled(UIObject receiver)
	{
		m_IsClickCancelled = true;
	}

	[UIMethod("OnNewsClicked")]
	public void OnNewsClicked(UIObject receiver)
	{
		// The flag is reset here as well, so only the one cancelled press is swallowed.
		if (m_IsClickCancelled)
		{
			m_IsClickCancelled = false;
			return;
		}

		UIListItemData data = receiver.CustomData as UIListItemData;
		NewsData news = data != null ? data.ItemObject as NewsData : null;
		if (news != null && !string.IsNullOrEmpty(news.link))
		{
			SSToolkit.OpenURL(news.link);
		}
	}
}
