// The colours of a character (UnitContent.unit_attribute); COLOR_MAX sizes the arrays indexed by them.
public enum COLOR_TYPE
{
	COLOR_NONE = 0,
	COLOR_RED = 1,
	COLOR_BLUE = 2,
	COLOR_YELLOW = 3,
	COLOR_GREEN = 4,
	COLOR_BLACK = 5,
	COLOR_MAX = 6,
}
