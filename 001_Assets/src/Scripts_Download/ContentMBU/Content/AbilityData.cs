using System.Collections.Generic;
using GalriVo;

// One ability: what the player reads (name, desc), when it is ready (cd), how it works (the skill that Config's
// "abilities" maps its id to, with its parameters) and its icon (an AbilityImage content).
public class AbilityData
{
    public AbilityData()
    {
        parameters = new List<string>();
    }

    // The key of the ability in Config.abilities.
    public string id;

    public string name;

    public string desc;

    public int cd;

    public int rate;

    public int count;

    public uint link_image;

    // Percent of hp.
    public int roll_hp;

    public List<string> parameters;

    public string getImageName()
    {
        AbilityImageContent image = ContentManager.instance.findContent(link_image, ContentType.AbilityImage) as AbilityImageContent;
        if (image == null)
        {
            return string.Empty;
        }
        return image.getImageName();
    }

    // The name of the skill ([Skill]) that performs the ability.
    public string getAbilityGMName()
    {
        ConfigContent config = ContentManager.instance.findContent(ContentType.Config) as ConfigContent;
        if (config != null && config.abilities != null)
        {
            foreach (ConfigContent.AbilityCfg ability in config.abilities)
            {
                if (ability.id == id)
                {
                    return ability.gmcommand;
                }
            }
        }
        return string.Empty;
    }
}
