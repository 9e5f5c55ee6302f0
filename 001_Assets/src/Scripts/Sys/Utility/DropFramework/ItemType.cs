namespace stdCOMMUNICATION_DROPFRAMEWORK
{
	// The sub-types of a dropped unit (InGameContentInfo.subType), as the result screen sorts them: the two kinds of
	// character (Doctors, companions) are shown as characters, the stock units (time fragments) with their count.
	public enum ItemType
	{
		TIMEFRAGMENT = 1,
		CHARACTER = 2,
		SPECIAL = 3,
	}
}
