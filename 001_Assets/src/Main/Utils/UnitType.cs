// UnitContent.unit_type as the upgrade menu names it: the doctor ("pigmi") and the companion.
public enum UnitType
{
    PIGMI = 1,
    COMPANION = 2
}
