using System.Collections.Generic;

// A content as its JSON gives it (deserialised by ContentLoader); the kinds derive from it.
public abstract class BaseContent
{
    // Unit kinds (UnitContent.unit_type).
    public enum UnitType
    {
        DOCTOR = 1,
        COMPANION = 2
    }

    protected string _contentName;

    // Resource file name -> where it was loaded from.
    protected Dictionary<string, string> _resourcePaths = new Dictionary<string, string>();

    protected BaseContent()
    {
        resources = new List<string>();
        links = new List<BaseContentDef>();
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

    public uint version
    {
        get;
        set;
    }

    public uint last_resource_version
    {
        get;
        set;
    }

    public uint state
    {
        get;
        set;
    }

    // The resource files of the content (e.g. "icon.png").
    public List<string> resources
    {
        get;
        set;
    }

    // The contents this one needs: ContentManager loads them with it.
    public List<BaseContentDef> links
    {
        get;
        set;
    }

    public virtual string name
    {
        get
        {
            return _contentName;
        }
        set
        {
            _contentName = value;
        }
    }

    public string notes
    {
        get;
        set;
    }

    public string key
    {
        get
        {
            return ContentHelper.getContentKey(id, type);
        }
    }

    // The name a resource file of this content is known by (ResourceManager, Futile elements).
    public string getResourceName(string filename)
    {
        return key + "/" + filename;
    }

    public void setResourcePath(string filename, string url)
    {
        _resourcePaths[filename] = url;
    }
}
