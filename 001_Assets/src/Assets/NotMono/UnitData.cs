using System;

// A Doctor or companion the player owns, as the save holds it.
public class UnitData
{
	// The "new" badges of the unit in the TARDIS, the team menu and the outfit box.
	public class NewLogoData
	{
		public bool new_tardis_unit;
		public bool new_team_unit;
		public bool new_change_outfit;
	}

	public uint id;
	public int level;
	public int exp;
	public uint wear_suit { get; set; }

	public int add_hp;
	public int add_atk;
	public int add_heal;
	public int get_point;
	public int get_bonus_point;
	public int get_total_bonus_points;

	public DateTime last_attribute_modified;
	public DateTime last_suit_modified;

	public NewLogoData new_logo_data = new NewLogoData();

	// Dressing the unit: the change is stamped so that merges keep the latest outfit.
	public uint WearSuit
	{
		set
		{
			wear_suit = value;
			last_suit_modified = DateTime.UtcNow;
		}
	}

	// Takes in a copy of the same unit: the further progress, the latest attribute points and outfit.
	public void Merge(UnitData other)
	{
		if (other.level > level || (other.level == level && other.exp > exp))
		{
			level = other.level;
			exp = other.exp;
		}

		if (other.last_attribute_modified > last_attribute_modified)
		{
			add_hp = other.add_hp;
			add_atk = other.add_atk;
			add_heal = other.add_heal;
			get_point = other.get_point;
			get_bonus_point = other.get_bonus_point;
			get_total_bonus_points = other.get_total_bonus_points;
			last_attribute_modified = other.last_attribute_modified;
		}

		if (other.last_suit_modified > last_suit_modified)
		{
			wear_suit = other.wear_suit;
			last_suit_modified = other.last_suit_modified;
		}

		new_logo_data.new_tardis_unit |= other.new_logo_data.new_tardis_unit;
		new_logo_data.new_team_unit |= other.new_logo_data.new_team_unit;
		new_logo_data.new_change_outfit |= other.new_logo_data.new_change_outfit;
	}
}
