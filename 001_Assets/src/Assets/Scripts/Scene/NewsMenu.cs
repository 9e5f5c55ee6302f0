/*
 * Plain data holders for news: each NewsData entry and a NewsInfo list of them.
 */
using System.Collections.Generic;

public class NewsData
{
	public string title;
	public string content;
	public string releasedate;
	public string link;
	
	public NewsData()
	{		
	}
}

public class NewsInfo
{
	public List<NewsData> news;

	public NewsInfo()
	{
	}
}
