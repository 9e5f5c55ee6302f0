// Fixed ids the level scene builds its windows with.
public static class Define
{
	// Window ids of the in-level HUD (UIdata.xml, read by UIBuilder).
	public enum UIID
	{
		// The team's HP bar window (a "wnds" whose child window 11 is the bar).
		HPUI = 10,
	}
}
