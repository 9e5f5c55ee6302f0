using System;
using System.Collections.Generic;
using GalriVo.DropFramework;

// A drop table of the content (an enemy's drop, a season's roll): one card of rows that DropBuilder turns into
// drop cards. type names the card's DropCard class ("multi": one row by cumulative rates, "single": each row
// by its own rate); a row sets one gift column ("column,value") and may lead to a next card.
public class DropData
{
	public class DropRowData
	{
		public int rate { get; set; }
		public string gift { get; set; }
		public string check { get; set; }
		public DropData next { get; set; }
	}

	// One step of a drop: the gift column it sets ("column,value") and the chance of that row in its card.
	public class DropInfo
	{
		public string gift;
		public float chance;
	}

	public string type { get; set; }
	public List<DropRowData> rows { get; set; }

	// Adds to dropsList every way through the cards to a last row: the gift columns of a drop, step by step, after
	// the steps of path (null from the first card).
	public void getDropInfoList(List<List<DropInfo>> dropsList, List<DropInfo> path)
	{
		if (rows == null)
		{
			return;
		}

		float range = DropSys.DiceRange;
		float reached = 0f;
		float missed = 1f;
		foreach (DropRowData row in rows)
		{
			float chance;
			if (type == "single")
			{
				chance = missed * Math.Min(1f, row.rate / range);
				missed -= chance;
			}
			else
			{
				float top = Math.Min(range, reached + row.rate);
				chance = Math.Max(0f, top - reached) / range;
				reached = Math.Max(reached, top);
			}

			DropInfo info = new DropInfo();
			info.gift = row.gift;
			info.chance = chance;

			List<DropInfo> steps = path == null ? new List<DropInfo>() : new List<DropInfo>(path);
			steps.Add(info);
			if (row.next == null)
			{
				dropsList.Add(steps);
			}
			else
			{
				row.next.getDropInfoList(dropsList, steps);
			}
		}
	}

	// Adds every row of the table, its next cards' rows too, to allDrops.
	public static void Flatten(DropData data, List<DropRowData> allDrops)
	{
		if (data == null || data.rows == null)
		{
			return;
		}
		foreach (DropRowData row in data.rows)
		{
			allDrops.Add(row);
			Flatten(row.next, allDrops);
		}
	}
}
