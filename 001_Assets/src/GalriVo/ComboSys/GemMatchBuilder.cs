using System;
using System.Collections.Generic;
using System.Xml;
using GalriVo.GemFramework;
using GalriVo.Utility;

namespace GalriVo.ComboSys
{
	// The match rules of the board, and the scripted gem boards used for testing.
	//
	// A rule is a shape of cells (offsets from the cell it is tested at) that must all hold a gem of one colour.
	// The runs of three of each colour, across and up, are always rules; longer runs are found as overlapping
	// runs of three, which join into one combo. Named shapes with match events come from the GemsConfig content
	// (matchdata/events) and from the "matcheventdata" XML:
	//   <matcheventdata>
	//     <event id="e1" command="GmCommand" arguments="a b"/>
	//     <match name="cross" events="e1"><cell col="0" row="0" color="0"/>...</match>
	//   </matcheventdata>
	// A shape whose cells all have colour 0 stands for each of the six colours.
	//
	// Test boards ("testGemdata"): <testGemdata><gemboard name="x">1 2 3 ...</gemboard></testGemdata>, the gem keys
	// by board index (column + row * columns, bottom row first). A board longer than the board's cells is a series
	// of boards: each refill of a cell takes the cell's key from the next one.
	public class GemMatchBuilder
	{
		public class MatchDef
		{
			public class Pair
			{
				public int Col;
				public int Row;
				public int color;

				public Pair(int col, int row, int color)
				{
					Col = col;
					Row = row;
					this.color = color;
				}
			}

			public string Name;
			public List<Pair> pairs = new List<Pair>();
			public List<GemsConfigContent.MatchEvent> MatchEvent = new List<GemsConfigContent.MatchEvent>();
		}

		public const string HORIZONTAL_MATCH = "horizontal";
		public const string VERTICAL_MATCH = "vertical";
		public const int MIN_MATCH = 3;
		public static readonly int[] GEM_COLORS = { 1, 2, 3, 4, 5, 6 };

		private List<MatchDef> m_Matches = new List<MatchDef>();
		private Dictionary<string, List<string>> m_TestBoards = new Dictionary<string, List<string>>();
		private List<string> m_DefaultTestBoard;
		private List<string> m_RunBoard;
		private Dictionary<int, int> m_RunRefillCount = new Dictionary<int, int>();

		public List<MatchDef> matches
		{
			get { return m_Matches; }
		}

		public bool isRunGemBoardData { get; set; }

		public void buildMatchRule()
		{
			m_Matches.Clear();
			foreach (int color in GEM_COLORS)
			{
				MatchDef horizontal = new MatchDef();
				horizontal.Name = HORIZONTAL_MATCH;
				MatchDef vertical = new MatchDef();
				vertical.Name = VERTICAL_MATCH;
				for (int i = 0; i < MIN_MATCH; i++)
				{
					horizontal.pairs.Add(new MatchDef.Pair(i, 0, color));
					vertical.pairs.Add(new MatchDef.Pair(0, i, color));
				}
				m_Matches.Add(horizontal);
				m_Matches.Add(vertical);
			}

			GemsConfigContent config = ContentManager.instance.findContent(global::ContentType.GemsConfig) as GemsConfigContent;
			if (config == null)
			{
				return;
			}
			foreach (GemsConfigContent.Match match in config.matchdata)
			{
				List<MatchDef.Pair> cells = new List<MatchDef.Pair>();
				foreach (GemsConfigContent.MatchGrid grid in match.data)
				{
					cells.Add(new MatchDef.Pair(grid.col, grid.row, grid.attribute));
				}
				List<GemsConfigContent.MatchEvent> events = new List<GemsConfigContent.MatchEvent>();
				if (match.events != null)
				{
					foreach (string id in match.events)
					{
						GemsConfigContent.MatchEvent matchEvent = config.getMatchEventData(id);
						if (matchEvent != null)
						{
							events.Add(matchEvent);
						}
					}
				}
				AddShape(match.name, cells, events);
			}
		}

		public void ParseMatchEventXmlDoc(ref XmlDocument xmlDoc)
		{
			XmlElement root = xmlDoc.DocumentElement;
			if (root == null)
			{
				return;
			}

			Dictionary<string, GemsConfigContent.MatchEvent> events = new Dictionary<string, GemsConfigContent.MatchEvent>();
			foreach (XmlNode node in root.SelectNodes("event"))
			{
				GemsConfigContent.MatchEvent matchEvent = new GemsConfigContent.MatchEvent();
				matchEvent.id = GetAttribute(node, "id");
				matchEvent.command = GetAttribute(node, "command");
				matchEvent.arguments = new List<string>(SplitValues(GetAttribute(node, "arguments")));
				events[matchEvent.id] = matchEvent;
			}

			foreach (XmlNode node in root.SelectNodes("match"))
			{
				List<MatchDef.Pair> cells = new List<MatchDef.Pair>();
				foreach (XmlNode cell in node.SelectNodes("cell"))
				{
					cells.Add(new MatchDef.Pair(int.Parse(GetAttribute(cell, "col")), int.Parse(GetAttribute(cell, "row")),
						string.IsNullOrEmpty(GetAttribute(cell, "color")) ? 0 : int.Parse(GetAttribute(cell, "color"))));
				}
				List<GemsConfigContent.MatchEvent> matchEvents = new List<GemsConfigContent.MatchEvent>();
				foreach (string id in SplitValues(GetAttribute(node, "events")))
				{
					GemsConfigContent.MatchEvent matchEvent;
					if (events.TryGetValue(id, out matchEvent))
					{
						matchEvents.Add(matchEvent);
					}
					else
					{
						DebugUtils.LogWarning("GemMatchBuilder: no match event " + id);
					}
				}
				AddShape(GetAttribute(node, "name"), cells, matchEvents);
			}
		}

		// A shape of colour 0 becomes one rule per colour.
		private void AddShape(string name, List<MatchDef.Pair> cells, List<GemsConfigContent.MatchEvent> events)
		{
			if (cells.Count == 0)
			{
				return;
			}
			bool anyColor = cells.TrueForAll(cell => cell.color == 0);
			foreach (int color in anyColor ? GEM_COLORS : new int[] { 0 })
			{
				MatchDef match = new MatchDef();
				match.Name = name;
				match.MatchEvent.AddRange(events);
				foreach (MatchDef.Pair cell in cells)
				{
					match.pairs.Add(new MatchDef.Pair(cell.Col, cell.Row, anyColor ? color : cell.color));
				}
				m_Matches.Add(match);
			}
		}

		public void ParseGemBoardTestXmlDoc(ref XmlDocument xmlDoc)
		{
			m_TestBoards.Clear();
			m_DefaultTestBoard = null;
			XmlElement root = xmlDoc.DocumentElement;
			if (root == null)
			{
				return;
			}
			foreach (XmlNode node in root.SelectNodes("gemboard"))
			{
				List<string> keys = new List<string>(SplitValues(node.InnerText));
				if (keys.Count == 0)
				{
					continue;
				}
				m_TestBoards[GetAttribute(node, "name")] = keys;
				if (m_DefaultTestBoard == null)
				{
					m_DefaultTestBoard = keys;
				}
			}
		}

		public void ReLoadBoardTestXml(string path)
		{
			AssetHelper.ParseFile(path, ParseGemBoardTestXmlDoc);
		}

		// Refills come from the named test board from now on.
		public bool ReStartGemBoardData(string name)
		{
			List<string> board;
			if (!m_TestBoards.TryGetValue(name, out board))
			{
				DebugUtils.LogWarning("GemMatchBuilder: no test gem board " + name);
				return false;
			}
			m_RunBoard = board;
			m_RunRefillCount.Clear();
			isRunGemBoardData = true;
			return true;
		}

		// The key of the first test board at a board index.
		public string GetGemType(int index)
		{
			if (m_DefaultTestBoard == null)
			{
				DebugUtils.LogWarning("GemMatchBuilder: no test gem board loaded");
				return GEM_COLORS[UnityEngine.Random.Range(0, GEM_COLORS.Length)].ToString();
			}
			return m_DefaultTestBoard[index % m_DefaultTestBoard.Count];
		}

		// The key of the running test board at a board index, one board further on each refill of the cell.
		public string GetGemTypeEX(int index)
		{
			int refills;
			m_RunRefillCount.TryGetValue(index, out refills);
			m_RunRefillCount[index] = refills + 1;
			GemBoard board = DWGemManager.Instance.gemBoard;
			int cells = (int)(board.NumCols * board.NumRows);
			return m_RunBoard[(refills * cells + index) % m_RunBoard.Count];
		}

		private static string GetAttribute(XmlNode node, string name)
		{
			XmlAttribute attribute = node.Attributes == null ? null : node.Attributes[name];
			return attribute == null ? string.Empty : attribute.Value;
		}

		private static string[] SplitValues(string text)
		{
			return text.Split(new char[] { ' ', ',', '\t', '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries);
		}
	}
}
