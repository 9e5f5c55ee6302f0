using System;
using System.Collections.Generic;
using GalriVo.UIFramework;
using GalriVo.Utility;
using UnityEngine;

// Loads the images and sounds that contents name (ContentLoader registers where each is with AddResourceInfo) and
// caches them; images become Futile elements of the resource's name. Past maxCacheCount the least recently used
// ones are unloaded: after each load, or only when UnloadExceededResourcesInCache is called while
// EnableManuallyClearExtraCache(true) holds (during a level).
public class ResourceManager
{
    class ResourceInfo
    {
        public string name;
        public string url;
        public int type;
        // Never unloaded to make room.
        public bool persistent;
    }

    class PendingLoad
    {
        public ResourceInfo info;
        public WWW www;
        public List<Action<BaseResource>> callbacks = new List<Action<BaseResource>>();
    }

    // The placeholder size of an image whose pixels do not reach the game (no art here).
    const int BLANK_IMAGE_SIZE = 64;

    static ResourceManager s_Instance;

    public int maxCacheCount = 64;

    readonly Dictionary<string, ResourceInfo> m_Infos = new Dictionary<string, ResourceInfo>();
    readonly Dictionary<string, BaseResource> m_Cache = new Dictionary<string, BaseResource>();
    // Cached names, the least recently used first.
    readonly LinkedList<string> m_Used = new LinkedList<string>();
    readonly Dictionary<string, PendingLoad> m_Pending = new Dictionary<string, PendingLoad>();
    bool m_ManuallyClearExtraCache;
    readonly UpdateHook m_UpdateHook = new UpdateHook();

    public static ResourceManager instance
    {
        get
        {
            if (s_Instance == null)
            {
                s_Instance = new ResourceManager();
            }
            return s_Instance;
        }
    }

    // type: BaseResource.TYPE_IMAGE or TYPE_SOUND.
    public void AddResourceInfo(string name, string url, int type, bool persistent)
    {
        ResourceInfo info = new ResourceInfo();
        info.name = name;
        info.url = url;
        info.type = type;
        info.persistent = persistent;
        m_Infos[name] = info;
    }

    public void LoadResource(string name, Action<BaseResource> onLoaded = null)
    {
        BaseResource resource;
        if (m_Cache.TryGetValue(name, out resource))
        {
            markUsed(name);
            if (onLoaded != null)
            {
                onLoaded(resource);
            }
            return;
        }

        ResourceInfo info;
        if (!m_Infos.TryGetValue(name, out info))
        {
            // No content names it: it is an element Futile knows by that name (or a blank one it makes up).
            if (onLoaded != null)
            {
                onLoaded(new BaseResource(name, BaseResource.TYPE_IMAGE, null, null));
            }
            return;
        }

        PendingLoad pending;
        if (!m_Pending.TryGetValue(name, out pending))
        {
            pending = new PendingLoad();
            pending.info = info;
            pending.www = new WWW(info.url);
            m_Pending[name] = pending;
            m_UpdateHook.Hook(update);
        }
        if (onLoaded != null)
        {
            pending.callbacks.Add(onLoaded);
        }
    }

    public void RemoveResource(string name)
    {
        BaseResource resource;
        if (!m_Cache.TryGetValue(name, out resource))
        {
            return;
        }
        m_Cache.Remove(name);
        m_Used.Remove(name);
        if (resource.Type == BaseResource.TYPE_IMAGE)
        {
            Futile.atlasManager.ActuallyUnloadAtlasOrImage(name, false);
        }
    }

    // Unloads every cached resource but the persistent ones.
    public void ReleaseAll()
    {
        foreach (string name in new List<string>(m_Used))
        {
            if (!isPersistent(name))
            {
                RemoveResource(name);
            }
        }
    }

    public void EnableManuallyClearExtraCache(bool enable)
    {
        m_ManuallyClearExtraCache = enable;
    }

    public void UnloadExceededResourcesInCache()
    {
        LinkedListNode<string> node = m_Used.First;
        int count = m_Cache.Count;
        while (node != null && count > maxCacheCount)
        {
            LinkedListNode<string> following = node.Next;
            if (!isPersistent(node.Value))
            {
                RemoveResource(node.Value);
                count--;
            }
            node = following;
        }
    }

    public static void HelperLoadTexture(UISprite sprite, string name)
    {
        if (sprite == null)
        {
            return;
        }
        instance.LoadResource(name, resource =>
        {
            sprite.ImageSource = resource.Name;
        });
    }

    // Also places the sprite at rect (position and size) with that anchor.
    public static void HelperLoadTexture(UISprite sprite, string name, Rect rect, Vector2 anchor)
    {
        if (sprite == null)
        {
            return;
        }
        instance.LoadResource(name, resource =>
        {
            sprite.ImageSource = resource.Name;
            sprite.SetRectSize(rect.x, rect.y, rect.width, rect.height);
            sprite.Sprite.SetAnchor(anchor);
        });
    }

    bool isPersistent(string name)
    {
        ResourceInfo info;
        return m_Infos.TryGetValue(name, out info) && info.persistent;
    }

    void markUsed(string name)
    {
        m_Used.Remove(name);
        m_Used.AddLast(name);
    }

    void update()
    {
        List<PendingLoad> done = new List<PendingLoad>();
        foreach (PendingLoad pending in m_Pending.Values)
        {
            if (pending.www.isDone)
            {
                done.Add(pending);
            }
        }

        foreach (PendingLoad pending in done)
        {
            m_Pending.Remove(pending.info.name);
            BaseResource resource = makeResource(pending);
            m_Cache[resource.Name] = resource;
            markUsed(resource.Name);
            foreach (Action<BaseResource> callback in pending.callbacks)
            {
                callback(resource);
            }
        }

        if (done.Count > 0 && !m_ManuallyClearExtraCache)
        {
            UnloadExceededResourcesInCache();
        }
        if (m_Pending.Count == 0)
        {
            m_UpdateHook.Unhook();
        }
    }

    BaseResource makeResource(PendingLoad pending)
    {
        ResourceInfo info = pending.info;
        if (!string.IsNullOrEmpty(pending.www.error))
        {
            Debug.LogWarning("[RESOURCE] " + info.name + " not loaded (" + pending.www.error + "): a blank one stands in");
        }
        if (info.type == BaseResource.TYPE_SOUND)
        {
            return new BaseResource(info.name, info.type, info.url, null);
        }

        // No pixels reach the game here: the texture is a blank one.
        Texture2D texture = new Texture2D(BLANK_IMAGE_SIZE, BLANK_IMAGE_SIZE);
        texture.name = info.name;
        Futile.atlasManager.LoadAtlasFromTexture(info.name, texture);
        return new BaseResource(info.name, info.type, info.url, texture);
    }

}
