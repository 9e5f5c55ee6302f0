// Main types of in-game contents as the drops carry them (InGameContentInfo.mainType).
public enum MainType
{
    // The crystal (unit 45) is a unit-type content.
    CrystalCharacter = 21
}
