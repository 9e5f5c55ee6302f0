using System.Collections.Generic;
using GalriVo.DropFramework;

namespace GalriVo.Utility
{
	// The rules of owning contents, on their in-game infos.
	public static class ContentRule
	{
		// May a player who owns the first content get the second one too? Not a second copy of a suit, nor a
		// doctor or companion of a group he has (the ranks of one character), unless it is a higher rank arriving
		// as a new unit (it then replaces his: the bag merges it) or as a level's drop. Items and fragments stack.
		public static bool canGetSameOne(InGameContentInfo owned, InGameContentInfo other)
		{
			return canGetSameOne(owned, other, false, false);
		}

		public static bool canGetSameOne(InGameContentInfo owned, InGameContentInfo other, bool newUnit)
		{
			return canGetSameOne(owned, other, newUnit, false);
		}

		public static bool canGetSameOne(uint ownedId, uint ownedType, uint otherId, uint otherType, bool newUnit, bool levelUnit)
		{
			if (ownedType != otherType)
			{
				return true;
			}
			InGameContentInfo owned = ContentManager.instance.getContentInfo(ownedId, ownedType);
			InGameContentInfo other = ContentManager.instance.getContentInfo(otherId, otherType);
			if (owned == null || other == null)
			{
				return ownedId != otherId;
			}
			return canGetSameOne(owned, other, newUnit, levelUnit);
		}

		static bool canGetSameOne(InGameContentInfo owned, InGameContentInfo other, bool newUnit, bool levelUnit)
		{
			if (owned == null || other == null || owned.mainType != other.mainType)
			{
				return true;
			}
			if (owned.mainType == (uint)ContentType.Suit)
			{
				return owned.id != other.id;
			}
			if (owned.mainType != (uint)ContentType.Unit)
			{
				return true;
			}
			if (!isCharacter(owned) || !isCharacter(other))
			{
				return true;
			}

			uint ownedGroup = owned.group == 0 ? owned.id : owned.group;
			uint otherGroup = other.group == 0 ? other.id : other.group;
			if (ownedGroup != otherGroup)
			{
				return true;
			}
			if (other.rank > owned.rank && (newUnit || levelUnit))
			{
				if (newUnit)
				{
					UserData.Instance.data.bag_data.canMergeUnit = true;
				}
				return true;
			}
			return false;
		}

		static bool isCharacter(InGameContentInfo info)
		{
			return info.subType == (uint)BaseContent.UnitType.DOCTOR || info.subType == (uint)BaseContent.UnitType.COMPANION;
		}

		// The contents the chains of drops can give ("{id}##{type}" -> content), each with its chance: a chain's
		// chance (its steps' chances multiplied) shared by the contents it describes, summed over the chains.
		public static void getDropContentsInfo(List<List<DropData.DropInfo>> dropsList, Dictionary<string, DropContentInfo> contents)
		{
			foreach (List<DropData.DropInfo> drops in dropsList)
			{
				Dictionary<string, string> columns = new Dictionary<string, string>();
				float chance = 1f;
				foreach (DropData.DropInfo drop in drops)
				{
					addColumn(columns, drop.gift);
					chance *= drop.chance;
				}

				List<InGameContentInfo> found = findByColumns(columns);
				foreach (InGameContentInfo info in found)
				{
					DropContentInfo content;
					if (!contents.TryGetValue(info.key, out content))
					{
						content = new DropContentInfo();
						content.id = info.id;
						content.type = info.mainType;
						content.info = info;
						contents.Add(info.key, content);
					}
					content.chance += chance / found.Count;
				}
			}
		}

		// One of the contents the gift's columns ("id", "type", "sub_type", "rank", "group", "attribute") describe,
		// chosen at random; null when none.
		public static InGameContentInfo getInGameInfoByDrops(Dictionary<string, string> columns)
		{
			List<InGameContentInfo> found = findByColumns(columns);
			if (found.Count == 0)
			{
				return null;
			}
			return found[UnityEngine.Random.Range(0, found.Count)];
		}

		// "column,value"
		static void addColumn(Dictionary<string, string> columns, string gift)
		{
			if (string.IsNullOrEmpty(gift))
			{
				return;
			}
			string[] pair = gift.Split(',');
			if (pair.Length >= 2)
			{
				columns[pair[0].Trim()] = pair[1].Trim();
			}
		}

		static List<InGameContentInfo> findByColumns(Dictionary<string, string> columns)
		{
			List<InGameContentInfo> found = new List<InGameContentInfo>();
			if (columns.Count == 0)
			{
				return found;
			}
			foreach (InGameContentInfo info in ContentManager.instance.ingameList)
			{
				// Levels are no gifts.
				if (info.mainType != (uint)ContentType.Level && matches(info, columns))
				{
					found.Add(info);
				}
			}
			return found;
		}

		static bool matches(InGameContentInfo info, Dictionary<string, string> columns)
		{
			foreach (KeyValuePair<string, string> column in columns)
			{
				int value;
				if (!int.TryParse(column.Value, out value))
				{
					return false;
				}
				if (column.Key == "attribute")
				{
					if (!info.attributes.Contains(value))
					{
						return false;
					}
					continue;
				}

				long actual;
				switch (column.Key)
				{
					case "id":
						actual = info.id;
						break;
					case "type":
						actual = info.mainType;
						break;
					case "sub_type":
						actual = info.subType;
						break;
					case "rank":
						actual = info.rank;
						break;
					case "group":
						actual = info.group == 0 ? info.id : info.group;
						break;
					default:
						continue;
				}
				if (actual != value)
				{
					return false;
				}
			}
			return true;
		}
	}
}
