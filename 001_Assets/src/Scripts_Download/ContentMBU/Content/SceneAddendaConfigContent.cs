/*
 * Holds a list of obstacle entries, each with an id and a linked image id that is resolved to an
 * ObstacleImageContent through ContentManager. The constructor creates the list empty.
 * getObstacleByID returns the first entry with a matching id, or null.
 */
using System;
using System.Collections.Generic;

public class SceneAddendaConfigContent : BaseContent
{
    public class ObstacleData
    {
        public ObstacleData()
        {
        }

        public uint id
        {
            get;
            set;
        }
        protected string name
        {
            get;
            set;
        }

        //loc
        public string getLocIdHeader()
        {
            // Example: id 4 gives "OBSTACLE_4".
            return "OBSTACLE_" + this.id;
        }

        public uint link_image
        {
            get;
            set;
        }

        public string getImageName()
        {
            // 0 means no image is linked; a missing or wrongly typed content also yields an empty
            // name.
            if (this.link_image == 0)
                return String.Empty;

            ObstacleImageContent image = ContentManager.instance.findContent(this.link_image, ContentType.ObstacleImage) as ObstacleImageContent;

            if (image == null)
                return String.Empty;

            return image.getImageName();
        }
    }

    public List<ObstacleData> obstacle_list;

    public SceneAddendaConfigContent()
    {
        this.obstacle_list = new List<ObstacleData>();
    }

    public SceneAddendaConfigContent.ObstacleData getObstacleByID(uint id)
    {
        if (this.obstacle_list == null)
            return null;

        foreach (SceneAddendaConfigContent.ObstacleData o in this.obstacle_list)
        {
            if (o.id == id)
                return o;
        }

        return null;
    }
}
