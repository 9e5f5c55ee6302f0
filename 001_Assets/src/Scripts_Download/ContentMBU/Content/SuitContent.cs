//Suit config

public class SuitContent : BaseContent
{
    public int skill_range_x
    {
        get;
        set;
    }
    public int skill_range_y
    {
        get;
        set;
    }
    public uint skill_range_width
    {
        get;
        set;
    }
    public uint skill_range_height
    {
        get;
        set;
    }
    /// <summary>
    /// Set to nothing by the constructor, so it stays 0 until assigned.
    /// </summary>
    public float suit_image_scale
    {
        get;
        set;
    }

    public SuitContent()
    {
    }

    /// <summary>
    /// Three fixed file names resolved through getResourceName; UnitContent calls these for its
    /// default suit before falling back to its own files.
    /// </summary>
    public string getIconName()
    {
        return this.getResourceName("icon.png");
    }

    public string getSquareIconName()
    {
        return this.getResourceName("square_icon.png");
    }

    public string getImageName()
    {
        return this.getResourceName("image.png");
    }
}
