// The localisation keys of the crystal tutorial: the two messages UserData.CrystalTutorialIsHappen shows the first
// time the player has crystals to spend (a promotion gave enough) or looks at the character roll without enough.
public static class TutorialCrystal
{
	public const string ENOUGH_CRYSTAL_1 = "id_tutorial_crystal_enough_1";
	public const string ENOUGH_CRYSTAL_2 = "id_tutorial_crystal_enough_2";
	public const string NOT_ENOUGH_CRYSTAL_1 = "id_tutorial_crystal_not_enough_1";
	public const string NOT_ENOUGH_CRYSTAL_2 = "id_tutorial_crystal_not_enough_2";
}
