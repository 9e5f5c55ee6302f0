/*
 * Plain data holders for content metadata. BaseContentDef pairs an id with a type for link lists,
 * and BaseContentInfo describes one item's version, state, resource file names and links under the
 * id/type key that ContentLoader uses.
 */
using System.Collections.Generic;

public class BaseContentDef
{
    public BaseContentDef()
    {
        id = 0;
        type = 0;
    }

    public BaseContentDef(uint id, uint type)
    {
        this.id = id;
        this.type = type;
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
};

public class BaseContentInfo
{
    public BaseContentInfo()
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

    public List<string> resources
    {
        get;
        set;
    }

    public List<BaseContentDef> links
    {
        get;
        set;
    }

    public string name
    {
        get;
        set;
    }

    public string notes
    {
        get;
        set;
    }

    /// <summary>
    /// updateFromContent does not copy this; ContentLoader reads it to decide whether a failing
    /// item may be patched again.
    /// </summary>
    public bool hasRelease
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

    /// <summary>
    /// Copies metadata from loaded content and does nothing on null; id, type and hasRelease are
    /// left as they were.
    /// </summary>
    public void updateFromContent(BaseContent content)
    {
        if (content == null)
        {
            return;
        }

        version = content.version;
        last_resource_version = content.last_resource_version;
        state = content.state;
        // The lists are assigned by reference, so this info and the content share the same list
        // objects.
        resources = content.resources;
        links = content.links;
        name = content.name;
        notes = content.notes;
    }
}
