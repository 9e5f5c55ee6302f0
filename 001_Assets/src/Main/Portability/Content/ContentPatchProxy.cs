/*
 * Runs one patch at a time as a chain of callbacks. start() posts the local state and hooks
 * update() to run each frame; update() polls the request and hands the reply to onPatchData().
 * onPatchData() merges the reply into the catalog, queues the changed contents and starts the
 * first one. Each ContentLoader's completion starts the next, and the last calls finish(), which
 * unhooks update() and may write the state. Every step reads and writes the same SaveConfigData
 * through the config getter.
 */
using System.Collections.Generic;
using System.IO;
using GalriVo.DoctorWho.Config;
using GalriVo.Utility;
using Newtonsoft.Json;
using UnityEngine;

// The game's client of its patch server. It keeps the local patch state (SaveConfigData: the content catalog, the
// patch version, the file sizes to verify, the broken contents) in the documents path, starting from the shipped
// one. start() asks the server (ContentConfig.PATCH_URL_PHP) what changed since LocalVersion (PatchData) and
// downloads those contents one after another through ContentLoader; notifyProgress reports (loaded, total, file) after
// each and total 0 at the end.
public class ContentPatchProxy
{
    public delegate void NotifyProgress(int progressLoaded, int progressTotal, string file);

    public static event NotifyProgress notifyProgress;

    public const string CONFIG_FILE = "patch_config.json";

    /// <summary>
    /// Created on first use by instance, so every caller shares one patch state and one run.
    /// </summary>
    static ContentPatchProxy s_Instance;

    SaveConfigData m_Config;
    string m_ConfigFolder;
    /// <summary>
    /// True when m_Config came from, or was written to, the documents file; the config getter uses
    /// it to notice that file's deletion and reload.
    /// </summary>
    bool m_ConfigSaved;

    WWW m_PatchRequest;
    PatchData m_PatchData;
    readonly Dictionary<string, ContentLoader> m_Loaders = new Dictionary<string, ContentLoader>();
    /// <summary>
    /// Contents still to download; only one loader runs at a time, so m_Loaders holds at most one
    /// entry.
    /// </summary>
    Queue<BaseContentInfo> m_Waiting;
    // The JSON of the contents patched in this run.
    readonly Dictionary<string, string> m_ContentJson = new Dictionary<string, string>();
    int m_Loaded;
    int m_Total;
    bool m_Failed;
    bool m_PatchSuccess;
    readonly UpdateHook m_UpdateHook = new UpdateHook();

    public static ContentPatchProxy instance
    {
        get
        {
            if (s_Instance == null)
            {
                s_Instance = new ContentPatchProxy();
            }
            return s_Instance;
        }
    }

    // The store page of the game, as the patch server gives it.
    public string AppUrl
    {
        get;
        private set;
    }

    public uint LocalVersion
    {
        get { return config.version; }
    }

    public bool hackContentMode
    {
        get { return config.hackContentMode; }
    }

    public List<BaseContentInfo> contentInfos
    {
        get { return config.files; }
    }

    public List<VerifyData> verifyList
    {
        get { return config.verify_list; }
    }

    // The patch state of the current documents path: the downloaded one, or the shipped one when that is newer; read
    // again once the downloaded one is deleted (PatchConfigScene's Delete patch).
    SaveConfigData config
    {
        get
        {
            // Reloads when nothing is loaded yet, the documents path changed, or a saved file has
            // since been deleted.
            if (m_Config == null || m_ConfigFolder != ContentHelper.documentDataPath ||
                (m_ConfigSaved && !File.Exists(Path.Combine(m_ConfigFolder, CONFIG_FILE))))
            {
                m_ConfigFolder = ContentHelper.documentDataPath;
                SaveConfigData shipped = readConfig(Path.Combine(ContentHelper.systemDataPath, CONFIG_FILE));
                SaveConfigData downloaded = readConfig(Path.Combine(m_ConfigFolder, CONFIG_FILE));
                // The downloaded state wins ties: downloaded version 5 with shipped 5 keeps the
                // downloaded one, but shipped 6 replaces it.
                m_ConfigSaved = downloaded != null && (shipped == null || downloaded.version >= shipped.version);
                if (m_ConfigSaved)
                {
                    m_Config = downloaded;
                }
                else
                {
                    // With neither file readable, an empty state is used.
                    m_Config = shipped ?? new SaveConfigData();
                }
            }
            return m_Config;
        }
    }

    /// <summary>
    /// A missing or malformed file gives null, so the config getter falls back to the other copy.
    /// </summary>
    static SaveConfigData readConfig(string path)
    {
        if (!File.Exists(path))
        {
            return null;
        }
        try
        {
            return JsonConvert.DeserializeObject<SaveConfigData>(File.ReadAllText(path));
        }
        catch (JsonException)
        {
            return null;
        }
    }

    void saveConfig()
    {
        Directory.CreateDirectory(m_ConfigFolder);
        File.WriteAllText(Path.Combine(m_ConfigFolder, CONFIG_FILE), JsonConvert.SerializeObject(config));
        m_ConfigSaved = true;
    }

    public void start()
    {
        // Calls made while a request or download is in flight are ignored.
        if (m_PatchRequest != null || m_Loaders.Count > 0)
        {
            return;
        }

        m_PatchSuccess = false;
        m_Failed = false;
        m_Loaded = 0;
        m_Total = 0;
        m_PatchData = null;

        WWWForm form = new WWWForm();
        form.AddField("version", LocalVersion.ToString());
        form.AddField("state", ContentConfig.PATCH_STATE.ToString());
        form.AddField("platform", AppInformation.ClientPlatform);
        form.AddField("bundle", CurrentBundleVersion.Version);
        // Contents removed by removeBrokenContent are reported in this request.
        form.AddField("broken", JsonConvert.SerializeObject(config.broken_list));
        m_PatchRequest = new WWW(ContentConfig.PATCH_URL_PHP, form);

        // update() then runs every frame until finish() unhooks it.
        m_UpdateHook.Hook(update);
    }

    public bool isCurrentPatchSuccess()
    {
        return m_PatchSuccess;
    }

    public string getContentJson(uint id, uint type)
    {
        string json;
        m_ContentJson.TryGetValue(ContentHelper.getContentKey(id, type), out json);
        return json;
    }

    // A downloaded copy that could not be read: it goes, and the server hears of it at the next patch.
    public void removeBrokenContent(uint id, uint type)
    {
        ContentHelper.clearPatchContent(id, type);
        // Each content is listed once, however often it breaks.
        if (!config.broken_list.Exists(d => d.id == id && d.type == type))
        {
            config.broken_list.Add(new BaseContentDef(id, type));
        }
        saveConfig();
    }

    public void removeContentInfo(BaseContentInfo info)
    {
        if (info == null)
        {
            return;
        }
        config.files.RemoveAll(f => f.id == info.id && f.type == info.type);
        saveConfig();
    }

    void update()
    {
        // The download work list is advanced each hooked frame, before the patch request is
        // polled.
        DownloadWorker.processWorkList();

        if (m_PatchRequest != null && m_PatchRequest.isDone)
        {
            WWW request = m_PatchRequest;
            // Cleared before handling, so the start() guard no longer sees this request once the
            // reply is handled.
            m_PatchRequest = null;
            onPatchData(request);
        }
    }

    void onPatchData(WWW request)
    {
        if (!string.IsNullOrEmpty(request.error))
        {
            Debug.Log("[PATCH] patch server not reached: " + request.error);
            finish(false);
            return;
        }

        try
        {
            m_PatchData = JsonConvert.DeserializeObject<PatchData>(request.text);
        }
        catch (JsonException)
        {
            m_PatchData = null;
        }
        if (m_PatchData == null)
        {
            Debug.Log("[PATCH] unreadable patch data");
            finish(false);
            return;
        }

        AppUrl = m_PatchData.app_url;
        if (m_PatchData.need_update_client != 0)
        {
            Debug.Log("[PATCH] a newer client is out: " + AppUrl);
        }
        if (m_PatchData.verifies != null)
        {
            // The verify list is replaced only when the server sends one.
            config.verify_list = m_PatchData.verifies;
        }
        if (m_PatchData.unPatchFiles != null)
        {
            foreach (BaseContentInfo info in m_PatchData.unPatchFiles)
            {
                // These removals live only in memory until finish() writes the state; a non-empty
                // unPatchFiles is enough to make it write.
                ContentHelper.clearPatchContent(info.id, info.type);
                config.files.RemoveAll(f => f.id == info.id && f.type == info.type);
            }
        }

        List<BaseContentInfo> files = m_PatchData.files ?? new List<BaseContentInfo>();
        // Nothing to download ends the run here, but finish() may still save the version, verify
        // list or removals.
        if (files.Count == 0)
        {
            finish(true);
            return;
        }

        foreach (BaseContentInfo info in files)
        {
            // An existing entry with the same id and type is replaced, so the catalog keeps one
            // entry per content.
            config.files.RemoveAll(f => f.id == info.id && f.type == info.type);
            config.files.Add(info);
        }
        // The contents read so far and the catalog are outdated now.
        ContentManager.instance.release();

        m_Total = files.Count;
        if (notifyProgress != null)
        {
            notifyProgress(0, m_Total, string.Empty);
        }
        // With 3 files, listeners get (0,3), then (1,3), (2,3), (3,3) as each completes, and (3,0)
        // from finish().
        m_Waiting = new Queue<BaseContentInfo>(files);
        startNextContent();
    }

    void startNextContent()
    {
        BaseContentInfo info = m_Waiting.Dequeue();
        ContentLoader loader = new ContentLoader();
        loader.id = info.id;
        loader.type = info.type;
        loader.isPatchRequest = true;
        // The lambda captures this loader and info, so the completion is matched to its own
        // content.
        loader.notifyComplete += (id, type, content, error) => onContentPatched(loader, info, error);
        m_Loaders[info.key] = loader;
        loader.start();
    }

    void onContentPatched(ContentLoader loader, BaseContentInfo info, ErrorContentInfo error)
    {
        System.GC.SuppressFinalize(loader);
        m_Loaders.Remove(info.key);
        m_Loaded++;

        // A failed content does not stop the queue: the rest still load, but the run ends with
        // finish(false).
        if (error != null)
        {
            Debug.Log("[PATCH] " + info.key + ": " + error.errorMessage);
            m_Failed = true;
        }
        else
        {
            string path = ContentHelper.getDocumentPathWithJson(info.id, info.type);
            if (ContentHelper.isExist(path))
            {
                // The content key is the decoding key; plain shipped-style JSON passes through
                // unchanged.
                m_ContentJson[info.key] = ContentHelper.decodeText(File.ReadAllText(path), "T" + info.type + "N" + info.id);
            }
        }

        if (notifyProgress != null)
        {
            notifyProgress(m_Loaded, m_Total, ContentHelper.getContentJsonFileName(info.id, info.type));
        }
        if (m_Waiting.Count > 0)
        {
            startNextContent();
        }
        else
        {
            finish(!m_Failed);
        }
    }

    void finish(bool success)
    {
        // Runs on every ending, including failure, so the per-frame hook never outlives the run.
        m_UpdateHook.Unhook();
        m_PatchSuccess = success;
        // The state is written only when the patch changed it: otherwise the shipped one stays in use.
        if (success && m_PatchData != null && (m_Total > 0 || m_PatchData.version > config.version ||
            config.broken_list.Count > 0 || hasEntries(m_PatchData.unPatchFiles) || hasEntries(m_PatchData.verifies)))
        {
            // The version only ever rises.
            if (m_PatchData.version > config.version)
            {
                config.version = m_PatchData.version;
            }
            // The broken list went out with this run's request, so it is emptied once the patch
            // succeeds.
            config.broken_list.Clear();
            saveConfig();
        }

        if (notifyProgress != null)
        {
            notifyProgress(m_Loaded, 0, string.Empty);
        }
    }

    /// <summary>
    /// A null list counts as empty.
    /// </summary>
    static bool hasEntries<T>(List<T> list)
    {
        return list != null && list.Count > 0;
    }

}
