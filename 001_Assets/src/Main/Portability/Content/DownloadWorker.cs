/*
 * Queues WWW downloads and runs them through a static pump shared by every worker. Each
 * processWorkList call moves workers from workList into executeList until it is full, starts their
 * requests, and then polls every running worker. A finished worker either restarts its request, if
 * it failed and retries remain, or leaves executeList. On leaving, a successful worker adds its
 * byte size to downloadSize, and then onDownloadComplete fires whether or not the request failed.
 */
using System.Collections.Generic;
using System.Text;
using UnityEngine;

// One WWW request. Workers wait in workList; processWorkList (called each frame by whoever is loading) runs up to
// maxNumberOfWorkerPerDownload of them at once, retries failed ones and reports each finished one.
public class DownloadWorker
{
    public delegate void DownloadComplete(DownloadWorker worker);

    public static LinkedList<DownloadWorker> workList = new LinkedList<DownloadWorker>();

    public static LinkedList<DownloadWorker> executeList = new LinkedList<DownloadWorker>();

    public static int maxNumberOfWorkerPerDownload = 4;

    // Bytes downloaded since it was last reset.
    public static int downloadSize;

    public event DownloadComplete onDownloadComplete;

    protected WWW www;

    // Retries after the first failure; -1: no limit.
    public int retryCount;

    public bool retry;

    int m_Retried;

    public DownloadWorker(string url, params object[] parameters)
    {
        this.url = url;
        this.parameters = parameters;
        retry = false;
        retryCount = 0;
    }

    public string url
    {
        get;
        private set;
    }

    public object[] parameters
    {
        get;
        private set;
    }

    public bool withError
    {
        // True also when no request exists (initDownload returned false), so such a worker counts
        // as failed.
        get { return www == null || !string.IsNullOrEmpty(www.error); }
    }

    protected virtual bool initDownload(string path)
    {
        www = new WWW(path);
        return true;
    }

    public string getText()
    {
        return www.text;
    }

    public byte[] getBytes()
    {
        // Re-encodes the decoded text as UTF-8 rather than returning the raw response bytes, so
        // getSize and downloadSize count those bytes.
        return Encoding.UTF8.GetBytes(www.text);
    }

    public int getSize()
    {
        return getBytes().Length;
    }

    public static void processWorkList()
    {
        // Fills free slots first in, first out. With a limit of 4 and three running, one waiting
        // worker starts.
        while (executeList.Count < maxNumberOfWorkerPerDownload && workList.Count > 0)
        {
            DownloadWorker next = workList.First.Value;
            workList.RemoveFirst();
            executeList.AddLast(next);
            if (!next.initDownload(next.url))
            {
                next.www = null;
            }
        }

        LinkedListNode<DownloadWorker> node = executeList.First;
        while (node != null)
        {
            // Reads the next node before this one may be removed, which keeps the walk valid.
            LinkedListNode<DownloadWorker> following = node.Next;
            DownloadWorker worker = node.Value;
            if (worker.www == null || worker.www.isDone)
            {
                // With retryCount 2, retries happen at m_Retried 0 and 1, giving three attempts in
                // all. When retry is false, a failure finishes the worker at once.
                if (worker.withError && worker.retry && (worker.retryCount < 0 || worker.m_Retried < worker.retryCount))
                {
                    worker.m_Retried++;
                    Debug.Log("[DOWNLOAD] retry " + worker.m_Retried + ": " + worker.url);
                    worker.initDownload(worker.url);
                }
                else
                {
                    executeList.Remove(node);
                    if (!worker.withError)
                    {
                        downloadSize += worker.getSize();
                    }
                    if (worker.onDownloadComplete != null)
                    {
                        worker.onDownloadComplete(worker);
                    }
                }
            }
            node = following;
        }
    }
}
