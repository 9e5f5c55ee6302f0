namespace stdCOMMUNICATION_DROPFRAMEWORK
{
	// The main types a dropped gift carries (InGameContentInfo.mainType): the content types of the catalog.
	public enum GiftMainType
	{
		// A unit: a Doctor, a companion, a time fragment or the crystal.
		ITEM = (int)ContentType.Unit,
		// An outfit.
		CLOTH = (int)ContentType.Suit,
	}
}
