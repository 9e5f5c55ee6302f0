/*
 * Describes a pack with a list of items (each an id, a type and a count), a crystal amount, an
 * onsale flag and platform restrictions. The title and product text come from localization keys
 * built from the content id, falling back to stored text. isAvailablePlatform passes every
 * platform when platform_setup is 0. Otherwise it maps each listed platform through the Config
 * content's getPlatformName and compares the result with the caller's platform, ignoring case.
 */
using System;
using System.Collections.Generic;
using System.Text;

public class PackContent : BaseContent
{
    public class Item
    {
        public Item()
        {
        }

        public uint id
        {
            get;
            set;
        }
        public uint type
        {
            get;
            set;
        }
        public int count
        {
            get;
            set;
        }
    }

    public PackContent()
    {
        this.onsale = false;
    }

    protected string _pack_title;
    public string pack_title
    {
        get
        {
            // Key example: id 12 gives "T26_N12_TITLE"; when no such string exists, the stored
            // title is returned instead.
            string loc_id = "T26_N" + this.id + "_TITLE";
            if (GalriVo.Text.Localization.ContainsString(loc_id) == true)
                return GalriVo.Text.Localization.GetString(loc_id);
            else
                return this._pack_title; 
        }
        set { this._pack_title = value; } 
    }

    protected string _product;
    public string product
    {
        get
        {
            string loc_id = "T26_N" + this.id + "_PRODUCT";
            if (GalriVo.Text.Localization.ContainsString(loc_id) == true)
                return GalriVo.Text.Localization.GetString(loc_id);
            else
                return this._product;
        }
        set { this._product = value; }
    }

    public int crystal
    {
        get;
        set;
    }

    public int platform_setup
    {
        get;
        set;
    }

    public List<Item> item_list;
    public bool onsale
    {
        get;
        set;
    }

    public List<string> platform;
    public bool isAvailablePlatform(string check_platform)
    {
        // 0 turns the platform restriction off entirely.
        if (this.platform_setup == 0)
            return true;

        // Without a registered Config content no platform can be matched, so the method falls
        // through to false.
        ConfigContent config = ContentManager.instance.findContent(ContentType.Config) as ConfigContent;
        if (config != null)
        {
            // platform must be set whenever platform_setup is nonzero, because it is enumerated
            // here directly.
            foreach (string plat in this.platform)
            {
                // Both sides are lowercased before comparing, so "iOS" matches "ios".
                if (config.getPlatformName(plat).ToLower() == check_platform.ToLower())
                    return true;
            }
        }
        return false;
    }

    public string getImageName()
    {
        return this.getResourceName("image.png");
    }
}
