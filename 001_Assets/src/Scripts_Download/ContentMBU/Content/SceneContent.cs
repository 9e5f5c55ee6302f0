/*
 * Describes a scene as background and foreground lists of placed images. Each image carries size,
 * position, tilt and depth values plus an_x and an_y. Its file is found by looking up the
 * SceneImageContent whose id equals the entry's id.
 */
using System.Collections.Generic;

public class SceneContent : BaseContent
{
    public class Image
    {
        public Image()
        {
        }

        public uint id
        {
            get;
            set;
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
        public float an_x
        {
            get;
            set;
        }
        public float an_y
        {
            get;
            set;
        }
        public float pos_x
        {
            get;
            set;
        }
        public float pos_y
        {
            get;
            set;
        }
        public float tilt_x
        {
            get;
            set;
        }
        public float tilt_y
        {
            get;
            set;
        }
        public float depth
        {
            get;
            set;
        }

        public string getImageName()
        {
            // This lookup has no zero or null guard, so id must name a registered SceneImage
            // content, or the next line dereferences null.
            SceneImageContent available_image = ContentManager.instance.findContent(this.id, ContentType.SceneImage) as SceneImageContent;
            return available_image.getImageName();
        }
    }

    public SceneContent()
    {
    }

    public List<Image> bg_list;
    public List<Image> fg_list;
}
