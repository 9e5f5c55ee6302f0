using System.Collections.Generic;

// What the game knows of every unit, suit and level of the catalog without loading it: the drop lists, the bag
// rules and the gacha work on these. ContentManager reads them from the contents' JSON.
public class InGameContentInfo
{
    public class LevelInfo
    {
        public int crystal_limit;
    }

    public InGameContentInfo()
    {
        suits = new List<uint>();
        attributes = new List<int>();
        levelInfo = new LevelInfo();
    }

    public uint id;

    // The content type (ContentType.Unit, Suit, Level).
    public uint mainType;

    // Units: the unit type (1 doctor, 2 companion, 3 time fragment, other: items such as the crystal).
    public uint subType;

    public string name;

    // Units: every suit the unit can wear, its default suit first.
    public List<uint> suits;

    public uint defaultSuit;

    // Units of one group are ranks of one character (0: the unit is its own group).
    public uint group;

    public int initLevel;

    public int rank;

    // Levels: false for a level of a time distortion.
    public bool origin;

    public LevelInfo levelInfo;

    // Units: their colours.
    public List<int> attributes;

    public string key
    {
        get
        {
            return id + "##" + mainType;
        }
    }
}
