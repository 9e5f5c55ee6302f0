// The perk bags: the special perks (PerkData.PerkKind.PERK_S, the doctor's) and the first normal perk bag.
public class PerkBagData
{
	public enum BAG_TYPE
	{
		DOCTOR,
		COMPANION
	}
}
