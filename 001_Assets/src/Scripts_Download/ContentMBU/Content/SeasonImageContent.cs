/// <summary>
/// Season image content whose file is image.png, resolved through getResourceName.
/// </summary>
public class SeasonImageContent : BaseContent
{
    public SeasonImageContent()
    {
    }

    public string getImageName()
    {
        return this.getResourceName("image.png");
    }
}
