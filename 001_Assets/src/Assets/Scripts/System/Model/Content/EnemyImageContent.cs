/// <summary>
/// Enemy image size, plus its file name built by passing "image.png" to getResourceName.
/// </summary>
public class EnemyImageContent : BaseContent
{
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

    public EnemyImageContent()
    {
    }

    public string getImageName()
    {
        return base.getResourceName("image.png");
    }
}
