// The time fragments: the unit ids of the fragment items, in the order the bag shows them.
public static class UnitFragment
{
	public static uint[] FragementType()
	{
		return new uint[] { 37, 38, 39, 40, 41, 42, 496, 497, 498, 814, 1311, 1312 };
	}
}
