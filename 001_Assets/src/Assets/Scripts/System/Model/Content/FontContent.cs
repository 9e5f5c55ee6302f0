/// <summary>
/// Font settings that default to name "default", size 30 and an empty font_def; the texture name
/// comes from getResourceName("font.png").
/// </summary>
public class FontContent : BaseContent
{
    public string font_name
    {
        get;
        set;
    }

    public int size
    {
        get;
        set;
    }

    public string font_def
    {
        get;
        set;
    }

    public FontContent()
    {
        this.font_name = "default";
        this.size = 30;
        this.font_def = string.Empty;
    }

    public string getFontTextureName()
    {
        return base.getResourceName("font.png");
    }
}
