namespace GalriVo.GemFramework
{
	// The gem colours by their type number (the first attribute of a gem in GemsConfig).
	public enum GemColorType
	{
		STONE = 0,
		RED = 1,
		BLUE = 2,
		YELLOW = 3,
		GREEN = 4,
		BLACK = 5,
		PINK = 6,
	}
}
