/*
 * Holds one enemy's combat stats, drop data, image reference and profile texts, and resolves its
 * image file name through the content manager.
 */
using Content;

public class EnemyContent : BaseContent
{
    public int attribute
    {
        get;
        set;
    }

    public float atk
    {
        get;
        set;
    }

    public float hp
    {
        get;
        set;
    }

    public float def
    {
        get;
        set;
    }

    public int cd
    {
        get;
        set;
    }

    public uint image_id
    {
        get;
        set;
    }

    public float image_width
    {
        get;
        set;
    }

    public float image_height
    {
        get;
        set;
    }

    public DropData drop_data
    {
        get;
        set;
    }

    public string profile_name
    {
        get;
        set;
    }

    public string profile_race
    {
        get;
        set;
    }

    public string profile_origin
    {
        get;
        set;
    }

    public string profile_first_episode
    {
        get;
        set;
    }

    public string profile_notable_associates
    {
        get;
        set;
    }

    public string profile_biography
    {
        get;
        set;
    }

    public EnemyContent()
    {
        // attribute defaults to 1 when the data does not set it.
        this.attribute = 1;
    }

    public string getImageName()
    {
        // image_id is looked up as EnemyImage content and the result is cast directly before being
        // asked for its image name.
        EnemyImageContent enemyImageContent = (EnemyImageContent)ContentManager.instance.findContent(this.image_id, ContentType.EnemyImage);
        return enemyImageContent.getImageName();
    }
}
