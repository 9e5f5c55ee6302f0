using System.Collections.Generic;

namespace GalriVo.ComboSys
{
	// One combo: the gems of one colour matched together, by board index (index -> gem EID).
	public class GemCombo
	{
		public int ID { get; private set; }
		public uint matchColor;
		public Dictionary<uint, uint> matches = new Dictionary<uint, uint>();
		public List<string> shapes = new List<string>();
		public List<GemsConfigContent.MatchEvent> matchEvents = new List<GemsConfigContent.MatchEvent>();

		public GemCombo(int id)
		{
			ID = id;
		}

		// Adds a match found by a rule (the dictionary is copied). A combo already holding one of its cells is
		// the same combo: it is merged into this one.
		public void addMatches(Dictionary<uint, uint> newMatches, GemComboManager manager, List<GemsConfigContent.MatchEvent> events, uint color, string name)
		{
			foreach (KeyValuePair<uint, uint> pair in newMatches)
			{
				int other = manager.getComboIDAtIndex(pair.Key);
				if (other != -1 && other != ID)
				{
					manager.MergeCombo(this, other);
				}
			}

			foreach (KeyValuePair<uint, uint> pair in newMatches)
			{
				matches[pair.Key] = pair.Value;
				manager.SetComboIDAtIndex(pair.Key, ID);
			}
			matchColor = color;
			if (!string.IsNullOrEmpty(name) && !shapes.Contains(name))
			{
				shapes.Add(name);
			}
			foreach (GemsConfigContent.MatchEvent matchEvent in events)
			{
				if (!matchEvents.Contains(matchEvent))
				{
					matchEvents.Add(matchEvent);
				}
			}
		}

		internal void Absorb(GemCombo other)
		{
			foreach (KeyValuePair<uint, uint> pair in other.matches)
			{
				matches[pair.Key] = pair.Value;
			}
			foreach (string shape in other.shapes)
			{
				if (!shapes.Contains(shape))
				{
					shapes.Add(shape);
				}
			}
			foreach (GemsConfigContent.MatchEvent matchEvent in other.matchEvents)
			{
				if (!matchEvents.Contains(matchEvent))
				{
					matchEvents.Add(matchEvent);
				}
			}
		}
	}
}
