/*
 * Each request moves from m_AddList to m_WaitList on load(), then becomes a ContentLoader in
 * m_Loaders, and on completion its content is stored by key and its links are queued. The update
 * hook runs DownloadWorker's shared work list each frame, and that list also carries the in-game
 * info reads begun by readIngameInfos. A load is finished only when waiting requests, running
 * loaders and pending in-game reads are all gone. The errors gathered are then handed over and
 * reset. release() bumps a generation counter so that late in-game callbacks are ignored.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using UnityEngine;

// The registry of the game's content. Callers queue contents (addLoadFile), then load them: each is read by a
// ContentLoader (the downloaded copy, else the shipped one), together with the contents it links; notifyProgress
// reports the count still to load after each one, 0 once all are in (never before the frame after load()), and
// notifyComplete the errors of that load. findContent answers the loaded ones.
// The catalog (BaseContentInfo of every content) comes from ContentPatchProxy; the in-game infos of every unit,
// suit and level are read from their JSON at the first load.
public class ContentManager
{
    // The content types of the bag and the drops (InGameContentInfo.mainType).
    public enum ContentType
    {
        Unit = 21,
        Suit = 25,
        Item = 27
    }

    public delegate void NotifyProgress(int remainCount, string file);

    public delegate void NotifyComplete(Dictionary<string, ErrorContentInfo> errors);

    public static event NotifyProgress notifyProgress;

    public static event NotifyComplete notifyComplete;

    // Single contents (configs, level flow, localisation) have this id.
    public const uint SINGLE_CONTENT_ID = 1;

    /// <summary>
    /// async and isPatchRequest stay false until load() stamps them. Linked requests copy all four
    /// flags from the request whose content named them.
    /// </summary>
    class LoadRequest
    {
        public uint id;
        public uint type;
        public bool needLoadResource;
        public bool async;
        public bool isPatchRequest;

        public string key
        {
            get { return ContentHelper.getContentKey(id, type); }
        }
    }

    static ContentManager s_Instance;

    readonly Dictionary<string, BaseContent> m_Contents = new Dictionary<string, BaseContent>();
    /// <summary>
    /// Null until ensureCatalog fills it from ContentPatchProxy; release() sets it back to null, so
    /// the next use builds it again.
    /// </summary>
    Dictionary<string, BaseContentInfo> m_ContentInfos;
    readonly List<InGameContentInfo> m_IngameList = new List<InGameContentInfo>();
    readonly Dictionary<string, InGameContentInfo> m_IngameDict = new Dictionary<string, InGameContentInfo>();
    /// <summary>
    /// Pending reads in m_IngameReading count toward remainCount, so a load waits for them;
    /// m_IngameRead marks that all were read or there were none.
    /// </summary>
    bool m_IngameRead;
    int m_IngameReading;

    readonly List<LoadRequest> m_AddList = new List<LoadRequest>();
    readonly List<LoadRequest> m_WaitList = new List<LoadRequest>();
    readonly Dictionary<string, ContentLoader> m_Loaders = new Dictionary<string, ContentLoader>();
    /// <summary>
    /// Holds the errors of the current load by content key; checkComplete hands the whole
    /// dictionary over and starts a new one.
    /// </summary>
    Dictionary<string, ErrorContentInfo> m_Errors = new Dictionary<string, ErrorContentInfo>();
    bool m_Loading;
    /// <summary>
    /// The final notifyProgress(0, ...) repeats this name.
    /// </summary>
    string m_LastFile = string.Empty;

    // Callbacks of work begun before a release are dropped.
    int m_Generation;
    readonly UpdateHook m_UpdateHook = new UpdateHook();

    public static ContentManager instance
    {
        get
        {
            if (s_Instance == null)
            {
                s_Instance = new ContentManager();
            }
            return s_Instance;
        }
    }

    public List<InGameContentInfo> ingameList
    {
        get { return m_IngameList; }
    }

    // By "{id}##{mainType}".
    public Dictionary<string, InGameContentInfo> ingameDict
    {
        get { return m_IngameDict; }
    }

    /// <summary>
    /// Example: 2 waiting requests, 1 running loader and 3 pending in-game reads give 6.
    /// </summary>
    int remainCount
    {
        get { return m_WaitList.Count + m_Loaders.Count + m_IngameReading; }
    }

    #region Loading

    public void addLoadFile(global::ContentType type, bool needLoadResource = false)
    {
        addLoadFile(SINGLE_CONTENT_ID, (uint)type, needLoadResource);
    }

    public void addLoadFile(uint id, global::ContentType type, bool needLoadResource = false)
    {
        addLoadFile(id, (uint)type, needLoadResource);
    }

    public void addLoadFile(uint id, uint type, bool needLoadResource = false)
    {
        string key = ContentHelper.getContentKey(id, type);
        // Duplicates are dropped whether the content is loaded, in either list or running, so the
        // first request's needLoadResource wins.
        if (m_Contents.ContainsKey(key) || isQueued(key))
        {
            return;
        }

        LoadRequest request = new LoadRequest();
        request.id = id;
        request.type = type;
        request.needLoadResource = needLoadResource;
        m_AddList.Add(request);
    }

    // async: the queued contents are read one after another instead of all at once.
    // isPatchRequest: a content missing or outdated here is downloaded from the patch server.
    public void load(bool async, bool isPatchRequest = false)
    {
        // Only requests added since the last load take this call's flags; requests already waiting
        // keep theirs.
        foreach (LoadRequest request in m_AddList)
        {
            request.async = async;
            request.isPatchRequest = isPatchRequest;
            m_WaitList.Add(request);
        }
        m_AddList.Clear();

        // Only the first load after start or after release() reads the in-game infos; later calls
        // return at once.
        readIngameInfos();

        // Even with nothing queued, the next update finds remainCount at 0 and reports completion
        // with no errors.
        m_Loading = true;
        m_UpdateHook.Hook(update);
    }

    bool isQueued(string key)
    {
        if (m_Loaders.ContainsKey(key))
        {
            return true;
        }
        return m_AddList.Exists(r => r.key == key) || m_WaitList.Exists(r => r.key == key);
    }

    /// <summary>
    /// checkComplete runs last, so loaders started this frame keep remainCount above 0 and the load
    /// is not reported early.
    /// </summary>
    void update()
    {
        DownloadWorker.processWorkList();
        startWaitingLoaders();
        checkComplete();
    }

    void startWaitingLoaders()
    {
        while (m_WaitList.Count > 0)
        {
            LoadRequest request = m_WaitList[0];
            // Only the head is checked: an async request waits while any loader runs, which makes
            // them load one at a time, and it also holds back non-async requests queued behind it.
            if (request.async && m_Loaders.Count > 0)
            {
                return;
            }
            m_WaitList.RemoveAt(0);
            startLoader(request);
        }
    }

    void startLoader(LoadRequest request)
    {
        ContentLoader loader = new ContentLoader();
        loader.id = request.id;
        loader.type = request.type;
        loader.needLoadResource = request.needLoadResource;
        loader.isPatchRequest = request.isPatchRequest;
        // The lambda captures this request and loader, so onLoaderComplete can check that the
        // loader is still the registered one.
        loader.notifyComplete += (id, type, content, error) => onLoaderComplete(request, loader, content, error);
        m_Loaders[request.key] = loader;
        loader.start();
    }

    void onLoaderComplete(LoadRequest request, ContentLoader loader, BaseContent content, ErrorContentInfo error)
    {
        // The loader has left the update loop; its finalizer would only touch Futile from the finalizer thread.
        GC.SuppressFinalize(loader);

        ContentLoader current;
        // A loader that is no longer registered, such as after release() cleared m_Loaders, is
        // ignored, so its result never enters the cleared tables.
        if (!m_Loaders.TryGetValue(request.key, out current) || current != loader)
        {
            return;
        }
        m_Loaders.Remove(request.key);

        if (content != null)
        {
            m_Contents[request.key] = content;
            // Each new link joins the end of the wait list with the parent's flags. Links of links
            // therefore load in the same pass, and completion waits for them.
            foreach (BaseContentDef link in content.links)
            {
                string linkKey = ContentHelper.getContentKey(link.id, link.type);
                if (m_Contents.ContainsKey(linkKey) || isQueued(linkKey))
                {
                    continue;
                }
                LoadRequest linked = new LoadRequest();
                linked.id = link.id;
                linked.type = link.type;
                linked.needLoadResource = request.needLoadResource;
                linked.async = request.async;
                linked.isPatchRequest = request.isPatchRequest;
                m_WaitList.Add(linked);
            }
        }
        // An error is recorded even when content also came back, and that content stays stored.
        if (error != null)
        {
            Debug.LogWarning("[CONTENTMANAGER] " + request.key + ": " + error.errorMessage + " " + error.note);
            m_Errors[request.key] = error;
        }

        m_LastFile = ContentHelper.getContentJsonFileName(request.id, request.type);
        // When nothing remains, completion runs here at once instead of on the next frame.
        if (remainCount > 0)
        {
            if (notifyProgress != null)
            {
                notifyProgress(remainCount, m_LastFile);
            }
        }
        else
        {
            checkComplete();
        }
    }

    void checkComplete()
    {
        // Also returns when no load is active, so a load's completion is reported only once.
        if (!m_Loading || remainCount > 0)
        {
            return;
        }

        m_Loading = false;
        m_UpdateHook.Unhook();
        // m_Errors is replaced before the handlers run, so a handler that starts another load
        // collects that load's errors apart.
        Dictionary<string, ErrorContentInfo> errors = m_Errors;
        m_Errors = new Dictionary<string, ErrorContentInfo>();

        if (notifyProgress != null)
        {
            notifyProgress(0, m_LastFile);
        }
        if (notifyComplete != null)
        {
            notifyComplete(errors);
        }
    }


    #endregion

    #region Contents

    /// <summary>
    /// Only finished contents are found; a queued or running one gives null.
    /// </summary>
    public BaseContent findContent(uint id, global::ContentType type)
    {
        BaseContent content;
        m_Contents.TryGetValue(ContentHelper.getContentKey(id, (uint)type), out content);
        return content;
    }

    public BaseContent findContent(global::ContentType type)
    {
        return findContent(SINGLE_CONTENT_ID, type);
    }

    // Drops every content, the catalog and the in-game infos (read again at the next load), and their resources.
    public void release()
    {
        // In-game reads already in DownloadWorker's list still call back later; the new generation
        // makes onIngameInfoRead drop them.
        m_Generation++;
        foreach (ContentLoader loader in m_Loaders.Values)
        {
            GC.SuppressFinalize(loader);
        }
        m_Loaders.Clear();
        m_AddList.Clear();
        m_WaitList.Clear();
        m_Errors.Clear();
        m_Contents.Clear();
        m_ContentInfos = null;
        m_IngameList.Clear();
        m_IngameDict.Clear();
        m_IngameRead = false;
        m_IngameReading = 0;
        m_Loading = false;
        m_UpdateHook.Unhook();
        ResourceManager.instance.ReleaseAll();
    }

    /// <summary>
    /// Contents this one linked stay loaded.
    /// </summary>
    public void release(uint id, global::ContentType type)
    {
        string key = ContentHelper.getContentKey(id, (uint)type);
        BaseContent content;
        if (!m_Contents.TryGetValue(key, out content))
        {
            return;
        }
        m_Contents.Remove(key);
        foreach (string filename in content.resources)
        {
            ResourceManager.instance.RemoveResource(content.getResourceName(filename));
        }
    }

    #endregion

    #region Catalog

    /// <summary>
    /// The catalog is built on first use, so this works before any load.
    /// </summary>
    public BaseContentInfo getBaseContentInfo(uint id, uint type)
    {
        ensureCatalog();
        BaseContentInfo info;
        m_ContentInfos.TryGetValue(ContentHelper.getContentKey(id, type), out info);
        return info;
    }

    // A catalog entry from a patch.
    public void addBaseContentInfo(BaseContentInfo info)
    {
        ensureCatalog();
        m_ContentInfos[info.key] = info;
    }

    public void removeBaseContentInfo(uint id, uint type)
    {
        ensureCatalog();
        m_ContentInfos.Remove(ContentHelper.getContentKey(id, type));
    }

    /// <summary>
    /// Only the first verify entry for this id, type and file name decides. It gives true when that
    /// entry's size matches, and false when no entry exists.
    /// </summary>
    public bool isVerifyAvailableFile(uint id, uint type, string filename, int size)
    {
        foreach (VerifyData verify in ContentPatchProxy.instance.verifyList)
        {
            if (verify.id == id && verify.type == type && verify.filename == filename)
            {
                return verify.filesize == size;
            }
        }
        return false;
    }

    /// <summary>
    /// When two entries share a key, the later one replaces the earlier.
    /// </summary>
    void ensureCatalog()
    {
        if (m_ContentInfos != null)
        {
            return;
        }
        m_ContentInfos = new Dictionary<string, BaseContentInfo>();
        foreach (BaseContentInfo info in ContentPatchProxy.instance.contentInfos)
        {
            m_ContentInfos[info.key] = info;
        }
    }

    #endregion

    #region In-game infos

    public InGameContentInfo getContentInfo(uint id, uint type)
    {
        InGameContentInfo info;
        m_IngameDict.TryGetValue(id + "##" + type, out info);
        return info;
    }

    public InGameContentInfo getUnitInfo(uint id)
    {
        return getContentInfo(id, (uint)global::ContentType.Unit);
    }

    public InGameContentInfo getSuitInfo(uint id)
    {
        return getContentInfo(id, (uint)global::ContentType.Suit);
    }

    public InGameContentInfo getLevelInfo(uint id)
    {
        return getContentInfo(id, (uint)global::ContentType.Level);
    }

    /// <summary>
    /// The in-game name comes first, then the catalog name, then an empty string. A missing name in
    /// the JSON was already replaced by the catalog name when it was read.
    /// </summary>
    public string getLevelName(uint id)
    {
        InGameContentInfo info = getLevelInfo(id);
        if (info != null && !string.IsNullOrEmpty(info.name))
        {
            return info.name;
        }
        BaseContentInfo baseInfo = getBaseContentInfo(id, (uint)global::ContentType.Level);
        if (baseInfo != null && baseInfo.name != null)
        {
            return baseInfo.name;
        }
        return string.Empty;
    }

    void readIngameInfos()
    {
        if (m_IngameRead || m_IngameReading > 0)
        {
            return;
        }
        ensureCatalog();

        int generation = m_Generation;
        foreach (BaseContentInfo info in m_ContentInfos.Values)
        {
            if (info.type != (uint)global::ContentType.Unit && info.type != (uint)global::ContentType.Suit &&
                info.type != (uint)global::ContentType.Level)
            {
                continue;
            }

            // The downloaded copy is preferred. If it is absent, the shipped path is used
            // unchecked, and a failed read only logs a warning.
            string path = ContentHelper.getDocumentPathWithJson(info.id, info.type);
            if (!ContentHelper.isExist(path))
            {
                path = ContentHelper.getSystemPathWithJson(info.id, info.type);
            }
            DownloadWorker worker = new DownloadWorker(ContentHelper.convertToWWWLoadPath(path), info);
            worker.retry = true;
            worker.retryCount = 5;
            worker.onDownloadComplete += (done) => onIngameInfoRead(done, generation);
            DownloadWorker.workList.AddLast(worker);
            m_IngameReading++;
        }
        // A catalog with no unit, suit or level leaves nothing pending, so the infos count as read
        // at once.
        m_IngameRead = (m_IngameReading == 0);
    }

    void onIngameInfoRead(DownloadWorker worker, int generation)
    {
        // A read begun before release() is dropped without touching the counters, which release()
        // already zeroed.
        if (generation != m_Generation)
        {
            return;
        }
        // The count drops before the result is checked, so a failed or unreadable info still lets
        // the load complete.
        m_IngameReading--;
        m_IngameRead = (m_IngameReading == 0);

        BaseContentInfo baseInfo = (BaseContentInfo)worker.parameters[0];
        if (worker.withError)
        {
            Debug.LogWarning("[CONTENTMANAGER] no in-game info for " + baseInfo.key);
            return;
        }

        JObject json;
        try
        {
            // decodeText returns text without the mark unchanged, so both the plain shipped JSON
            // and the masked downloaded JSON parse here. The content key serves as the mask key.
            json = JObject.Parse(ContentHelper.decodeText(worker.getText(), baseInfo.key));
        }
        catch (JsonException)
        {
            Debug.LogWarning("[CONTENTMANAGER] unreadable in-game info for " + baseInfo.key);
            return;
        }

        InGameContentInfo info = new InGameContentInfo();
        info.id = baseInfo.id;
        info.mainType = baseInfo.type;
        info.name = (string)json["name"] ?? baseInfo.name;
        // Missing values default to 0, except rank, which defaults to 1. Suit infos keep only
        // their id, type and name.
        if (baseInfo.type == (uint)global::ContentType.Unit)
        {
            info.subType = (uint?)json["unit_type"] ?? 0;
            info.initLevel = (int?)json["init_level"] ?? 0;
            info.rank = (int?)json["rank"] ?? 1;
            info.group = (uint?)json["group"] ?? 0;
            info.defaultSuit = (uint?)json["default_suit"] ?? 0;
            // The default suit comes first and repeated ids are skipped: default 7 with suits [7,
            // 9] gives [7, 9].
            if (info.defaultSuit != 0)
            {
                info.suits.Add(info.defaultSuit);
            }
            if (json["suits"] is JArray suits)
            {
                foreach (JToken suit in suits)
                {
                    if (!info.suits.Contains((uint)suit))
                    {
                        info.suits.Add((uint)suit);
                    }
                }
            }
            if (json["unit_attribute"] is JArray attributes)
            {
                foreach (JToken attribute in attributes)
                {
                    info.attributes.Add((int)attribute);
                }
            }
        }
        else if (baseInfo.type == (uint)global::ContentType.Level)
        {
            info.levelInfo.crystal_limit = (int?)json["crystal_limit"] ?? 0;
            info.origin = ((int?)json["origin"] ?? 0) != 0;
        }

        // An info read again replaces the old one in both the dictionary and the list, so the list
        // keeps one entry per key.
        InGameContentInfo old;
        if (m_IngameDict.TryGetValue(info.key, out old))
        {
            m_IngameList.Remove(old);
        }
        m_IngameDict[info.key] = info;
        m_IngameList.Add(info);
    }

    #endregion
}
