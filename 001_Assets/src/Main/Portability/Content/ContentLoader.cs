/*
 * Loads one content item, picked by id and type, through a small state machine driven by update.
 * It decides whether the JSON lives in the documents folder, the bundled system folder or must be
 * patched from the server. It then decodes and deserializes the JSON into a typed BaseContent,
 * registers its resource files with ResourceManager, and raises notifyComplete with the content or
 * an error. Worker callbacks only record a pending state through the private changeState(EState),
 * and the next update applies it, so each transition takes one update tick. Patching writes the
 * JSON and every resource into the documents folder and then reloads from there. start must be
 * called first; reaching Complete unsubscribes from updates and drops both events.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;
using GalriVo;
using UnityEngine;

/// <summary>
/// A DownloadWorker backed by a WWW request: it posts wwwform when one is given, otherwise it makes
/// a plain GET to url.
/// </summary>
public class ContentLoadWorker : DownloadWorker
{
    public ContentLoadWorker(string url, WWWForm wwwform = null, object[] parameters = null) : base(url, parameters)
    {
        this.wwwform = wwwform;
    }

    private WWWForm wwwform
    {
        get;
        set;
    }

    /// <summary>
    /// The path argument is not used; the request always targets the url handed to the base
    /// constructor, and this method always reports success.
    /// </summary>
    protected override bool initDownload(string path)
    {
        if (wwwform != null)
        {
            www = new WWW(url, wwwform);
        }
        else
        {
            www = new WWW(url);
        }

        return true;
    }

    protected void update()
    {
    }
};

public class ContentLoader
{
    /// <summary>
    /// Where the JSON for this content is read from; Unknow means it has to be fetched by patching
    /// before it can be loaded.
    /// </summary>
    public enum EContentHost
    {
        Unknow = 0,
        InSystem = 1,
        InDocument = 2,
        InRemote = 3
    }

    /// <summary>
    /// Loader steps; CheckToLoadJson waits with a random back-off until the shared worker queue has
    /// room before moving to LoadJson.
    /// </summary>
    public enum EState
    {
        Idle = 0,
        CheckAvailableHost = 1,
        CheckToLoadJson = 2,
        LoadJson = 3,
        LoadResources = 4,
        DownloadPatching = 5,
        Complete = 6
    }

    public delegate void NotifyDownload(ContentLoader loader, int count, int total, string file);

    public delegate void NotifyComplete(uint id, uint type, BaseContent content, ErrorContentInfo error);

    /// <summary>
    /// Files received in the current patching round, keyed by file name; loading continues once its
    /// count equals downloadCount.
    /// </summary>
    public Dictionary<string, bool> downloadedDict = new Dictionary<string, bool>();

    /// <summary>
    /// Resource names that finished loading; the loader completes when its count equals
    /// content.resources.Count.
    /// </summary>
    public Dictionary<string, bool> loadedDict = new Dictionary<string, bool>();

    /// <summary>
    /// The three state fields hold EState values as ints: nextState is the pending request,
    /// currState the applied one.
    /// </summary>
    protected int prevState;

    protected int nextState;

    protected int currState;

    /// <summary>
    /// When false, every path that would need a download ends in an error instead.
    /// </summary>
    public bool isPatchRequest;

    /// <summary>
    /// Raw JSON text from patching, kept in memory and written to disk, encoded, only after every
    /// file of the round has arrived.
    /// </summary>
    private string downloadedJson;

    protected BaseContent content;

    protected EContentHost contentHost;

    protected ErrorContentInfo error;

    /// <summary>
    /// Patching proceeds while downloadRetryCurrCount &lt;= 5, and each round adds one, so counts 0
    /// through 5 give six rounds before DownloadRetryMax.
    /// </summary>
    protected int downloadRetryMaxCount = 5;

    protected int downloadRetryCurrCount;

    /// <summary>
    /// Bounds of the random back-off, in seconds, used while the worker queue is full.
    /// </summary>
    protected float minWaitLoadTime = 0.5f;

    protected float maxWaitLoadTime = 1f;

    protected float initWaitLoadTime;

    protected float currWaitLoadTime;

    /// <summary>
    /// Lets start proceed even when ContentManager has no info for this id and type.
    /// </summary>
    public bool forceLoadStorage;

    protected string tmpJson;

    /// <summary>
    /// When false, resources are only registered with ResourceManager and counted as done at once.
    /// </summary>
    public bool needLoadResource;

    /// <summary>
    /// Set at the end of a successful start so later calls return early; the missing-info error
    /// path leaves it false.
    /// </summary>
    public bool alreadyStartedLoad;

    public event NotifyDownload notifyDownload;

    public event NotifyComplete notifyComplete;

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

    public string key
    {
        get
        {
            return ContentHelper.getContentKey(id, type);
        }
    }

    public bool isInSystem
    {
        get
        {
            if (contentHost == EContentHost.InSystem)
            {
                return true;
            }

            return false;
        }
    }

    /// <summary>
    /// Resource files plus the JSON file itself, e.g. 3 resources give 4 downloads; 0 when there is
    /// no info.
    /// </summary>
    public int downloadCount
    {
        get
        {
            if (contentInfo != null)
            {
                return contentInfo.resources.Count + 1;
            }

            return 0;
        }
    }

    public BaseContentInfo contentInfo
    {
        get
        {
            return ContentManager.instance.getBaseContentInfo(id, type);
        }
    }

    /// <summary>
    /// 0 when patching is globally off (PATCH_STATE 0) or there is no info, otherwise the info's
    /// state; it is sent with every server request.
    /// </summary>
    public uint availableState
    {
        get
        {
            if (ContentConfig.PATCH_STATE == 0)
            {
                return 0;
            }

            if (contentInfo == null)
            {
                return 0;
            }

            return contentInfo.state;
        }
    }

    public ContentLoader()
    {
        content = null;
        contentHost = EContentHost.Unknow;
        isPatchRequest = false;
        forceLoadStorage = false;
        currState = (int)EState.Idle;
        prevState = currState;
        nextState = currState;
    }

    ~ContentLoader()
    {
        Futile.instance.SignalUpdate -= update;
    }

    /// <summary>
    /// Subscribes to updates before checking the info, so the Complete state set by the error path
    /// is still applied on the next update.
    /// </summary>
    public void start()
    {
        if (alreadyStartedLoad)
        {
            return;
        }

        if (contentInfo != null)
        {
        }
        else
        {
            Debug.Log("[CONTENTLOADER]: contentloader.start(), contentinfo is null");
        }

        Futile.instance.SignalUpdate += update;

        // With no info this completes with null content and a null error, since InfoNotFound does
        // not create an error object.
        if ((contentInfo == null) && !forceLoadStorage)
        {
            onErrorProcessing(ErrorContentCode.InfoNotFound);
            return;
        }
        downloadRetryCurrCount = 0;
        content = null;
        error = null;
        changeState(EState.CheckAvailableHost);

        alreadyStartedLoad = true;
    }

    /// <summary>
    /// Only records the request; the public changeState() applies it on the next update.
    /// </summary>
    private void changeState(EState state)
    {
        if ((int)state == nextState)
        {
            Debug.Log(string.Format("SAM! WOAH! Trying to change to same state: id: {0}, type: {1}", contentInfo.id, contentInfo.type));
        }

        nextState = (int)state;
    }

    /// <summary>
    /// Applies the pending state once and runs its entry action, which may request yet another
    /// state for the following call; when nothing changed it returns without doing anything.
    /// </summary>
    public void changeState()
    {
        if (currState == nextState)
        {
            return;
        }

        prevState = currState;
        currState = nextState;
        if (currState == (int)EState.Idle)
        {
        }
        else if (currState == (int)EState.CheckAvailableHost) // find out whether the content is in the assets folder, the documents folder or must be downloaded
        {
            // A copy in the documents folder takes priority over both the bundled copy and
            // patching.
            string path = ContentHelper.getDocumentPathWithJson(id, type);
            if (ContentHelper.isExist(path))
            {
                contentHost = EContentHost.InDocument;
            }
            else
            {
                path = ContentHelper.getSystemPathWithJson(id, type); // json located in strimmed assets folder
                if ((contentInfo != null) && isPatchRequest) // patch request only applies to cdn content
                {
                    // Reduces to: patch when the state is 1 or 2, or when the info version is
                    // newer than the patch proxy's LocalVersion. For example, state 0 with version
                    // 12 against LocalVersion 10 patches, and state 0 with version 9 loads the
                    // bundled copy.
                    if (((availableState != 1) && (availableState != 2) && (contentInfo.version > ContentPatchProxy.instance.LocalVersion)) ||
                         (availableState == 1) || (availableState == 2))
                    {
                        contentHost = EContentHost.Unknow;
                    }
                    else
                    {
                        contentHost = EContentHost.InSystem;
                    }
                }
                else
                {
                    contentHost = EContentHost.InSystem;
                }
            }

            if (contentHost == EContentHost.Unknow)
            {
                changeState(EState.DownloadPatching); // exist in CDN
            }
            else
            {
                changeState(EState.LoadJson);
            }
        }
        else if (currState == (int)EState.CheckToLoadJson)
        {
            // Zeroing both values makes the first back-off check in update pass at once, since
            // elapsed time minus 0 is always >= 0.
            initWaitLoadTime = 0;
            currWaitLoadTime = 0;
        }
        else if (currState == (int)EState.LoadJson) // load from the system folder, the documents folder or the server
        {
            onLoadJson();
        }
        else if (currState == (int)EState.LoadResources)
        {
            onLoadResources();
        }
        else if (currState == (int)EState.DownloadPatching)
        {
            onDownloadPatching();
        }
        else if (currState == (int)EState.Complete)
        {
            // Unsubscribing before notifying means no further ticks run for this loader once
            // listeners hear of completion.
            Futile.instance.SignalUpdate -= update;
            if (error != null)
            {
                FlurryBindings.LogError("ContentError", error.flurryMessage);
                LogData.LogMessageKVP("ContentEror", error.flurryMessage, false);
            }
            callNotifyComplete();
        }
    }

    /// <summary>
    /// Applies any pending state first; while in CheckToLoadJson it waits until the back-off
    /// expires, then either starts a new random wait or moves on to LoadJson.
    /// </summary>
    public void update()
    {
        changeState();
        if ((currState == (int)EState.CheckToLoadJson) &&
            (((Time.realtimeSinceStartup - initWaitLoadTime) >= currWaitLoadTime)))
        {
            if (isWorkerOverloading())
            {
                initWaitLoadTime = Time.realtimeSinceStartup;
                currWaitLoadTime = UnityEngine.Random.Range(minWaitLoadTime, maxWaitLoadTime);
            }
            else
            {
                changeState(EState.LoadJson);
            }
        }
        else
        {
        }
    }

    /// <summary>
    /// Full when executing plus queued workers reach maxNumberOfWorkerPerDownload.
    /// </summary>
    protected bool isWorkerOverloading()
    {
        if ((DownloadWorker.executeList.Count + DownloadWorker.workList.Count) < (DownloadWorker.maxNumberOfWorkerPerDownload))
        {
            return false;
        }

        return true;
    }

    protected void callNotifyDownload(int loaded, int total, string file)
    {
        if ((notifyDownload != null) && (notifyDownload.GetInvocationList() != null) && (notifyDownload.GetInvocationList().Length > 0))
        {
            notifyDownload(this, loaded, total, file);
        }
    }

    /// <summary>
    /// Both events are cleared after firing, so listeners are dropped once the load has finished.
    /// </summary>
    protected void callNotifyComplete()
    {
        if ((notifyComplete != null) && (notifyComplete.GetInvocationList() != null) && (notifyComplete.GetInvocationList().Length > 0))
        {
            notifyComplete(id, type, content, error);
        }

        notifyDownload = null;
        notifyComplete = null;
    }

    /// <summary>
    /// Queues one worker for the JSON file from the current host; the result arrives in
    /// onLoadJsonComplete.
    /// </summary>
    protected void onLoadJson()
    {
        if (contentHost == EContentHost.Unknow)
        {
            changeState(EState.DownloadPatching);
            return;
        }

        string url = string.Empty;
        WWWForm wwwform = null;
        if (contentHost == EContentHost.InSystem)
        {
            url = ContentHelper.convertToWWWLoadPath(ContentHelper.getSystemPathWithJson(id, type));
        }
        else
        {
            if (contentHost == EContentHost.InDocument)
            {
                url = ContentHelper.convertToWWWLoadPath(ContentHelper.getDocumentPathWithJson(id, type));
            }
            else if (contentHost == EContentHost.InRemote)
            {
                // remote url
                // check if this content has been patched in current runtime
                string json = ContentPatchProxy.instance.getContentJson(id, type);
                // JSON that the patch proxy already holds is parsed directly, without another
                // request.
                if (!string.IsNullOrEmpty(json))
                {
                    onLoadJsonProcess(json);
                    return;
                }

                // A POST with file "dw" requests the content JSON; the version is added only when
                // info exists.
                url = ContentConfig.DATA_REQ_PHP;
                wwwform = new WWWForm();
                wwwform.AddField("id", id.ToString());
                wwwform.AddField("type", type.ToString());
                wwwform.AddField("state", availableState.ToString());
                wwwform.AddField("file", "dw");
                if (contentInfo != null)
                {
                    wwwform.AddField("version", contentInfo.version.ToString());
                }
            }
        }

        ContentLoadWorker worker = new ContentLoadWorker(url, wwwform, null);
        if (contentHost == EContentHost.InRemote)
        {
            // Remote requests get a retryCount of -1 and local ones 5; retry is enabled for both.
            worker.retryCount = -1;
        }
        else
        {
            worker.retryCount = 5;
        }

        worker.retry = true;
        worker.onDownloadComplete += onLoadJsonComplete;
        // Added at the front of the queue, ahead of patch downloads, which are added at the back.
        DownloadWorker.workList.AddFirst(worker);

    }

    /// <summary>
    /// A bundled JSON that fails to load falls back to patching; any other host reports its own
    /// error code.
    /// </summary>
    protected void onLoadJsonComplete(DownloadWorker worker)
    {
        if (worker.withError)
        {
            if (contentHost == EContentHost.InSystem)
            {
                changeState(EState.DownloadPatching);
            }
            else if (contentHost == EContentHost.InSystem)
            {
                onErrorProcessing(ErrorContentCode.LoadSystemJsonFail, "Load Fail");
            }
            else if (contentHost == EContentHost.InDocument)
            {
                onErrorProcessing(ErrorContentCode.LoadDocumentJsonFail, "Load Fail");
            }
            else
            {
                onErrorProcessing(ErrorContentCode.LoadRemoteJsonFail, "Load Fail");
            }
        }
        else
        {
            // deserialize the loaded json into content
            onLoadJsonProcess(worker.getText()); // get result, pass in json (string)
        }
    }

    /// <summary>
    /// Turns JSON text into the content class that matches type, then checks its version before
    /// loading resources.
    /// </summary>
    protected void onLoadJsonProcess(string json)
    {
        // local files are stored encoded
        if ((contentHost == EContentHost.InSystem) || (contentHost == EContentHost.InDocument))
        {
            // The key joins type and id, e.g. type 53 and id 7 give "T53N7"; patching encodes with
            // the same key when it writes the file.
            json = ContentHelper.decodeText(json, "T" + this.type + "N" + this.id);
        }

        content = null;
        try
        {
            switch ((ContentType)type)
            {
                case ContentType.Config:
                    content = JsonConvert.DeserializeObject<ConfigContent>(json);
                    break;
                case ContentType.LevelFlow:
                    content = JsonConvert.DeserializeObject<LevelFlowContent>(json);
                    break;
                case ContentType.GemsConfig:
                    content = JsonConvert.DeserializeObject<GemsConfigContent>(json);
                    break;
                case ContentType.ExpTable:
                    content = JsonConvert.DeserializeObject<ExpTableContent>(json);
                    break;
                case ContentType.PackConfig:
                    content = JsonConvert.DeserializeObject<PackConfigContent>(json);
                    break;
                case ContentType.SeasonConfig:
                    content = JsonConvert.DeserializeObject<SeasonConfigContent>(json);
                    break;
                case ContentType.LevelPackConfig:
                    content = JsonConvert.DeserializeObject<LevelPackConfigContent>(json);
                    break;
                case ContentType.PerkConfig:
                    content = JsonConvert.DeserializeObject<PerkConfigContent>(json);
                    break;
                case ContentType.OTBConfig:
                    content = JsonConvert.DeserializeObject<OTBConfigContent>(json);
                    break;
                case ContentType.SceneAddendaConfig:
                    content = JsonConvert.DeserializeObject<SceneAddendaConfigContent>(json);
                    break;
                case ContentType.DailyMissionConfig:
                    content = JsonConvert.DeserializeObject<DailyMissionConfigContent>(json);
                    break;
                case ContentType.Localization:
                    content = JsonConvert.DeserializeObject<LocContent>(json);
                    break;
                case ContentType.Unit:
                    content = JsonConvert.DeserializeObject<UnitContent>(json);
                    break;
                case ContentType.Level:
                    content = JsonConvert.DeserializeObject<LevelContent>(json);
                    break;
                case ContentType.Scene:
                    content = JsonConvert.DeserializeObject<SceneContent>(json);
                    break;
                case ContentType.Enemy:
                    content = JsonConvert.DeserializeObject<EnemyContent>(json);
                    break;
                case ContentType.Suit:
                    content = JsonConvert.DeserializeObject<SuitContent>(json);
                    break;
                case ContentType.Pack:
                    content = JsonConvert.DeserializeObject<PackContent>(json);
                    break;
                case ContentType.EnemyImage:
                    content = JsonConvert.DeserializeObject<EnemyImageContent>(json);
                    break;
                case ContentType.SceneImage:
                    content = JsonConvert.DeserializeObject<SceneImageContent>(json);
                    break;
                case ContentType.Sound:
                    content = JsonConvert.DeserializeObject<SoundContent>(json);
                    break;
                case ContentType.AbilityImage:
                    content = JsonConvert.DeserializeObject<AbilityImageContent>(json);
                    break;
                case ContentType.SeasonImage:
                    content = JsonConvert.DeserializeObject<SeasonImageContent>(json);
                    break;
                case ContentType.LevelPackImage:
                    content = JsonConvert.DeserializeObject<LevelPackImageContent>(json);
                    break;
                case ContentType.PerkImage:
                    content = JsonConvert.DeserializeObject<PerkImageContent>(json);
                    break;
                case ContentType.OTBImage:
                    content = JsonConvert.DeserializeObject<OTBImageContent>(json);
                    break;
                case ContentType.ObstacleImage:
                    content = JsonConvert.DeserializeObject<ObstacleImageContent>(json);
                    break;
                // A type with no case leaves content null, which completes below without an error.
                default:
                    break;
            }
        }
        catch (Exception)
        {
            // A bundled JSON that fails to parse also falls back to patching.
            if (contentHost == EContentHost.InSystem)
            {
                changeState(EState.DownloadPatching);
            }
            else if (contentHost == EContentHost.InSystem)
            {
                onErrorProcessing(ErrorContentCode.LoadSystemJsonFail, "Parse Fail");
            }
            else if (contentHost == EContentHost.InDocument)
            {
                onErrorProcessing(ErrorContentCode.LoadDocumentJsonFail, "Parse Fail");
            }
            else
            {
                onErrorProcessing(ErrorContentCode.LoadRemoteJsonFail, "Parse Fail");
            }

            return;
        }

        if (content == null)
        {
            changeState(EState.Complete);
            return;
        }

        // Only local copies are version-checked; JSON from the server goes straight to loading
        // resources.
        if ((contentHost == EContentHost.InSystem) || (contentHost == EContentHost.InDocument))
        {
            uint version = 0;
            if (contentInfo != null)
            {
                version = contentInfo.version;
            }

            // Stale when the file is older than the info, or when it is bundled and the info has
            // no version (0), or in hack mode for bundled files. For example, bundled version 3
            // against info version 5 patches when isPatchRequest is set, and otherwise fails with
            // "Version Invalid".
            if ((content.version < version) || ((version == 0) && (contentHost == EContentHost.InSystem)) ||
                 (((ContentPatchProxy.instance.hackContentMode) && (contentHost == EContentHost.InSystem))))
            {
                if (isPatchRequest)
                {
                    changeState(EState.DownloadPatching);
                }
                else
                {
                    if (contentHost == EContentHost.InSystem)
                    {
                        onErrorProcessing(ErrorContentCode.LoadSystemJsonFail, "Version Invalid");
                    }
                    else if (contentHost == EContentHost.InDocument)
                    {
                        onErrorProcessing(ErrorContentCode.LoadDocumentJsonFail, "Version Invalid");
                    }
                    else
                    {
                        onErrorProcessing(ErrorContentCode.LoadRemoteJsonFail, "Version Invalid");
                    }
                }
            }
            else
            {
                changeState(EState.LoadResources);
            }
        }
        else
        {
            changeState(EState.LoadResources);
        }
    }
    // load json & all resources
    protected void onLoadResources()
    {
        loadedDict.Clear();
        // With no resources, the call with the default empty name adds nothing and 0 == 0
        // completes at once.
        if (content.resources.Count == 0)
        {
            onLoadResourceComplete();
            return;
        }
        foreach (string filename in content.resources)
        {
            string url = string.Empty;

            switch (contentHost)
            {
                case EContentHost.InSystem:
                    url = ContentHelper.convertToWWWLoadPath(ContentHelper.getSystemPath(id, type, filename));
                    break;
                case EContentHost.InDocument:
                    url = ContentHelper.convertToWWWLoadPath(ContentHelper.getDocumentPath(id, type, filename));
                    break;
                case EContentHost.InRemote:
                    // Remote resources are fetched by GET, e.g.
                    // DATA_REQ_PHP?id=7&type=3&state=0&version=5&file=a.png.
                    url = ContentConfig.DATA_REQ_PHP + "?id=" + id + "&type=" + type + "&state=" + availableState;
                    if (contentInfo != null)
                    {
                        url = url + "&version=" + contentInfo.version;
                    }

                    url = url + "&file=" + filename;

                    break;
                default:
                    break;
            }

            content.setResourcePath(filename, url);

            string resourceName = content.getResourceName(filename);

            int loadResourceType = 0;
            // Type 53 is registered with load type 1, matching the patching path that writes type
            // 53 files unencoded.
            if (type == 53)
            {
                loadResourceType = 1;
            }
            ResourceManager.instance.AddResourceInfo(resourceName, url, loadResourceType, false);
            // Each completion, whether from a ResourceManager callback or immediate, goes through
            // onLoadResourceComplete, which checks the count every time.
            if(needLoadResource)
            {
                ResourceManager.instance.LoadResource(resourceName, (resource) =>
                {
                    onLoadResourceComplete(resource.Name);
                });
            }
            else
            {
                onLoadResourceComplete(resourceName);
            }
        }
    }

    /// <summary>
    /// Records one finished resource and moves to Complete once every name in content.resources is
    /// recorded.
    /// </summary>
    protected void onLoadResourceComplete(string resourceName = "")
    {
        if (resourceName != string.Empty)
        {
            loadedDict[resourceName] = true;
        }

        if (loadedDict.Count == content.resources.Count)
        {
            changeState(EState.Complete);
        }
    }

    /// <summary>
    /// Starts one patching round: it checks the patch flag, the retry limit and the info, then
    /// queues a download for the JSON and for each resource in the info.
    /// </summary>
    protected void onDownloadPatching()
    {
        if (!isPatchRequest)
        {
            if (contentHost == EContentHost.InSystem)
            {
                onErrorProcessing(ErrorContentCode.LoadSystemJsonFail);
            }
            else if (contentHost == EContentHost.InDocument)
            {
                onErrorProcessing(ErrorContentCode.LoadDocumentJsonFail);
            }
            else
            {
                onErrorProcessing(ErrorContentCode.FileNotFound);
            }
            return;
        }

        // The notes name the host; "EMPTY" covers any host other than system or document.
        if (downloadRetryCurrCount > downloadRetryMaxCount)
        {
            if (contentHost == EContentHost.InSystem)
            {
                onErrorProcessing(ErrorContentCode.DownloadRetryMax, "In System");
            }
            else if (contentHost == EContentHost.InDocument)
            {
                onErrorProcessing(ErrorContentCode.DownloadRetryMax, "In Document");
            }
            else
            {
                onErrorProcessing(ErrorContentCode.DownloadRetryMax, "EMPTY");
            }
            return;
        }

        if (contentInfo == null)
        {
            onErrorProcessing(ErrorContentCode.InfoNotFound);
            return;
        }

        downloadRetryCurrCount++;

        // Clears any previously patched files and the received set so that a retried round starts
        // from scratch.
        content = null; // init
        ContentHelper.clearPatchContent(id, type);
        downloadedDict.Clear();

        string path = ContentHelper.getDocumentPath(id, type);
        // The folder must exist before the completion handler writes resource files into it.
        Directory.CreateDirectory(path);

        createDownloaderForPatching(ContentHelper.getContentJsonFileName(id, type));
        // The file list comes from the info, not from any loaded content.
        foreach (string filename in contentInfo.resources)
        {
            createDownloaderForPatching(filename);
        }
    }

    /// <summary>
    /// Builds a POST form for one file; the file name also travels as the worker's first parameter
    /// so the completion handler knows which file arrived.
    /// </summary>
    protected void createDownloaderForPatching(string filename)
    {
        WWWForm wwwform = new WWWForm();
        wwwform.AddField("type", contentInfo.type.ToString());
        wwwform.AddField("version", contentInfo.version.ToString());
        wwwform.AddField("state", availableState.ToString());
        wwwform.AddField("id", contentInfo.id.ToString());
        wwwform.AddField("file", filename);

        ContentLoadWorker worker = new ContentLoadWorker(ContentConfig.DATA_REQ_PHP, wwwform, new object[] { filename });
        worker.retry = true;
        worker.retryCount = 10;

        worker.onDownloadComplete += onDownloadForPatchingComplete;
        DownloadWorker.workList.AddLast(worker);
    }

    /// <summary>
    /// Stores one patched file. Once all of them have arrived it writes the encoded JSON, switches
    /// the host to InDocument and reloads through LoadJson.
    /// </summary>
    protected void onDownloadForPatchingComplete(DownloadWorker worker)
    {
        // Other workers from a round that has already failed can still finish; they are ignored
        // once the loader is complete.
        if (currState == (int)EState.Complete)
        {
            return;
        }

        string filename = (string)worker.parameters[0];

        if (worker.withError)
        {
            if (contentHost == EContentHost.InSystem)
            {
                onErrorProcessing(ErrorContentCode.DownloadFail, filename + " In System");
            }
            else if (contentHost == EContentHost.InDocument)
            {
                onErrorProcessing(ErrorContentCode.DownloadFail, filename + " In Document");
            }
            else
            {
                onErrorProcessing(ErrorContentCode.DownloadFail, filename + " EMPTY");
            }
            return;
        }

        int size = worker.getSize();
        // A file is accepted when its size passes ContentManager verification, or without that
        // check when the info state is 1 or 2.
        if ((ContentManager.instance.isVerifyAvailableFile(id, type, filename, size)) ||
             (contentInfo.state == 1) || (contentInfo.state == 2))
        {
            downloadedDict[filename] = true;

            string path = ContentHelper.getDocumentPath(id, type, filename);

            // The JSON stays in memory until the end, so the documents copy is written only after
            // all resources are on disk.
            if (filename == ContentHelper.getContentJsonFileName(id, type))
            {
                downloadedJson = worker.getText();
            }
            else
            {
                // A file name whose resolved path lands outside this content's documents folder,
                // such as one containing "..", fails the download.
                if (!isInsideContentFolder(path))
                {
                    onErrorProcessing(ErrorContentCode.DownloadFail, filename);
                    return;
                }

                // Type 53 resources are written as received; all other resources are encoded
                // first.
                if(type == 53)
                {
                    File.WriteAllBytes(path, worker.getBytes()); 
                }
                else
                {
                    File.WriteAllBytes(path, ContentHelper.encodeResource(worker.getBytes()));
                }
            }

            callNotifyDownload(downloadedDict.Count, downloadCount, filename);

            // The count includes the JSON file, matching downloadCount.
            if (downloadedDict.Count == downloadCount)
            {
                path = ContentHelper.getDocumentPathWithJson(id, type);
                string json = ContentHelper.encodeText(downloadedJson, "T" + type + "N" + id);
                File.WriteAllText(path, json);
                contentHost = EContentHost.InDocument;
                changeState(EState.LoadJson);
            }
        }
        else
        {
            if (contentHost == EContentHost.InSystem)
            {
                onErrorProcessing(ErrorContentCode.DownloadFail, filename + " In System");
            }
            else if (contentHost == EContentHost.InDocument)
            {
                onErrorProcessing(ErrorContentCode.DownloadFail, filename + " In Document");
            }
            else
            {
                onErrorProcessing(ErrorContentCode.DownloadFail, filename + " EMPTY");
            }
        }
    }

    /// <summary>
    /// Appending one separator after trimming means a base of ".../7" does not match a path under
    /// ".../70".
    /// </summary>
    private bool isInsideContentFolder(string path)
    {
        string baseDir = Path.GetFullPath(ContentHelper.getDocumentPath(id, type))
            .TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
        string fullPath = Path.GetFullPath(path);
        return fullPath.StartsWith(baseDir, StringComparison.Ordinal);
    }

    /// <summary>
    /// Decides whether an error can trigger a second patching attempt, whether the content is
    /// removed as broken, or whether it is reported. Every path that does not retry ends in
    /// Complete.
    /// </summary>
    protected void onErrorProcessing(ErrorContentCode code, string note = "")
    {
        bool reportEvent = true;
        bool removedBrokenContent = false;
        if (code == ErrorContentCode.DownloadFail)
        {
            // For info states 1 or 2 with PATCH_STATE 1 or 2, a released item is patched again
            // with state 3, which is then sent with the requests and no longer bypasses size
            // verification.
            if ((contentInfo.state == 1) || (contentInfo.state == 2))
            {
                if ((ContentConfig.PATCH_STATE == 1) || (ContentConfig.PATCH_STATE == 2))
                {
                    if ((contentInfo.hasRelease) && isPatchRequest)
                    {
                        contentInfo.state = 3;
                        // Inside DownloadPatching a changeState request would equal currState and
                        // never re-run, so the round is restarted directly.
                        if (currState == (int)EState.DownloadPatching)
                        {
                            onDownloadPatching();
                        }
                        else
                        {
                            changeState(EState.DownloadPatching);
                        }
                        return;
                    }
                }
                else
                {
                    // With any other PATCH_STATE, an item that has no release is removed instead.
                    if (!contentInfo.hasRelease)
                    {
                        removedBrokenContent = true;
                    }
                }
            }
        }
        else if (code == ErrorContentCode.InfoNotFound)
        {
            // Missing info completes silently, with a null error.
            reportEvent = false;
        }
        else if (code == ErrorContentCode.LoadDocumentJsonFail)
        {
            if (contentInfo != null)
            {
                if ((contentInfo.state == 1) || (contentInfo.state == 2))
                {
                    if ((contentInfo.hasRelease) && isPatchRequest)
                    {
                        contentInfo.state = 3;
                        changeState(EState.DownloadPatching);
                        return;
                    }
                    // A document JSON that fails to load while its state is 1 or 2 is removed
                    // unless it can be patched again.
                    removedBrokenContent = true;
                }
            }
        }

        // Removed content is dropped from the patch proxy and ContentManager and reported without
        // an error.
        if (removedBrokenContent)
        {
            ContentPatchProxy.instance.removeBrokenContent(id, type);
            ContentPatchProxy.instance.removeContentInfo(contentInfo);
            ContentManager.instance.removeBaseContentInfo(id, type);
            reportEvent = false;
        }

        if (reportEvent)
        {
            error = new ErrorContentInfo(id, type, code, note);
        }

        changeState(EState.Complete);
    }
};
