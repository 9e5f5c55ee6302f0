//Skill / Perk Icon

public class PerkImageContent : BaseContent
{
    public PerkImageContent()
    {
    }

    public float width
    {
        get;
        set;
    }
    public float height
    {
        get;
        set;
    }

    /// <summary>
    /// Resolves image.png through getResourceName; PerkData and SkillData reach this by looking up
    /// their image ids in ContentManager.
    /// </summary>
    public string getImageName()
    {
        return this.getResourceName("image.png");
    }
}
