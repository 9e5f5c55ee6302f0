namespace stdCOMMUNICATION_DROPFRAMEWORK
{
	// Units the result screen knows by id.
	public enum ItemID
	{
		// The crystal: counted with the fragments.
		TRACER = (int)ClientConst.ConstGoldItemId,
	}
}
