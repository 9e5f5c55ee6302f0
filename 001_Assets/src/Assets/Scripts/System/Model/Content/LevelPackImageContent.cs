/// <summary>
/// Level pack banner whose file name comes from getResourceName("image.png").
/// </summary>
public class LevelPackImageContent : BaseContent
{
    public LevelPackImageContent()
    {
    }

    public string getImageName()
    {
        return base.getResourceName("image.png");
    }
}
