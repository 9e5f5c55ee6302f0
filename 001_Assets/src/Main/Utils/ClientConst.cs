// Content types and item kinds of the bag, as InGameContentInfo.mainType / subType carry them.
public static class ClientConst
{
    public enum CONTENT_MAIN_TYPE
    {
        SUIT = 25,
        ITEM = 27
    }

    public enum CONTENT_SUB_TYPE
    {
        ITEM_POWER_SPRING = 1,
        ITEM_BOMB = 2,
        ITEM_GEM = 3
    }

    // The currency item: the crystal.
    public const uint ConstGoldItemId = 45;
}
