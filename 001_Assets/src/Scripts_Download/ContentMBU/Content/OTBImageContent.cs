/// <summary>
/// Image content carrying a width and a height; its file is image.png resolved through
/// getResourceName, and OTBData.getImageName calls it.
/// </summary>
public class OTBImageContent : BaseContent
{
    public OTBImageContent()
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

    public string getImageName()
    {
        return this.getResourceName("image.png");
    }
}
