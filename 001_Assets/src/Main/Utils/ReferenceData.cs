// Reference values of the units.
public static class ReferenceData
{
    public static class UnitsData
    {
        // The gem colours of unit attributes; heal is the pink gem.
        public enum attribute
        {
            HEAL = 6
        }
    }
}
