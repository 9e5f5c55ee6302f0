using System.Collections.Generic;

// The abilities of a unit or of a level's enemy, as their content gives them ("abilities": {"abilities": [...]}).
public class AbilitiesData
{
    public AbilitiesData()
    {
        abilities = new List<AbilityData>();
    }

    public List<AbilityData> abilities;
}
