using System;

// Unit levels: companions level up on experience through their ExpTable content; the Doctor has no level of his
// own and stands at the level of the companions in the team in use.
public static class UnitPropertyComposor
{
	// The average level (level + add_dr_level) of the team's companions, within the Doctor's own level range.
	public static int ComputeDoctorLevel()
	{
		uint[] team = UserData.Instance.data.teamUnitIds;
		int total = 0;
		int count = 0;
		for (int i = 1; i < team.Length; ++i)
		{
			UnitData unit = UserData.Instance.data.bag_data.GetUnitByID(team[i]);
			if (unit == null)
			{
				continue;
			}
			UnitContent content = ContentManager.instance.findContent(unit.id, ContentType.Unit) as UnitContent;
			total += unit.level + (content != null ? content.add_dr_level : 0);
			++count;
		}

		int level = count > 0 ? total / count : 1;

		UnitContent doctor = team.Length > 0 ? ContentManager.instance.findContent(team[0], ContentType.Unit) as UnitContent : null;
		if (doctor != null)
		{
			level = Math.Max(doctor.init_level, Math.Min(doctor.max_level, level));
		}
		return Math.Max(1, level);
	}

	// Adds experience to one of the player's units: each next_level_exp reached is a level (and an attribute
	// point) until max_level, where experience stops. onLevelUp hears of a unit that went up.
	public static void UpdateUnitLevel(uint unitId, int exp, Action<UnitContent> onLevelUp)
	{
		UnitData unit = UserData.Instance.data.bag_data.GetUnitByID(unitId);
		UnitContent content = ContentManager.instance.findContent(unitId, ContentType.Unit) as UnitContent;
		if (unit == null || content == null)
		{
			return;
		}
		ExpTableContent.Table table = content.getExpTable();
		if (table == null)
		{
			return;
		}

		bool levelUp = false;
		unit.exp += exp;
		int nextLevelExp = table.getNextLevelExp(unit.level);
		while (unit.exp >= nextLevelExp)
		{
			if (unit.level >= content.max_level)
			{
				unit.exp = 0;
				break;
			}
			unit.level++;
			unit.exp -= nextLevelExp;
			unit.get_point += 1;
			unit.last_attribute_modified = DateTime.UtcNow;
			levelUp = true;
			nextLevelExp = table.getNextLevelExp(unit.level);
		}

		if (levelUp && onLevelUp != null)
		{
			onLevelUp(content);
		}
		UserData.Instance.Save(false);
	}
}
