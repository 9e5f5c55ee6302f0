/*
 * Records one content-loading failure by content id, type, numeric error code and note. The
 * constructor picks a readable message from the code, and two read-only properties build report
 * strings, one of which queries the content manager on every read.
 */
using UnityEngine;
using System;

using WDFileUtil;

public class ErrorContentInfo
{
    public ErrorContentInfo(  uint id
                            , uint type
                            , ErrorContentCode errorCode
                            , string note = "" )
    {
        this.id = id;
        this.type = type;
        
        // Stored as the raw uint. For a code the chain below does not match, errorMessage stays
        // null.
        this.errorCode = (uint)errorCode;

        this.note = note;
        
        if (errorCode == ErrorContentCode.LoadSystemJsonFail)
        {
            errorMessage = "Load System Json Failed";
        }
        else if (errorCode == ErrorContentCode.LoadSystemFileFail)
        {
            errorMessage = "Load System File Failed : " + note;
        }
        else if (errorCode == ErrorContentCode.LoadDocumentJsonFail)
        {
            errorMessage = "Load Document Json Failed";
        }
        else if (errorCode == ErrorContentCode.LoadDocumentFileFail)
        {
            errorMessage = "Load Document File Failed : " + note;
        }
        else if (errorCode == ErrorContentCode.LoadRemoteJsonFail)
        {
            errorMessage = "Load Remote Json Failed : " + note;
        }
        else if (errorCode == ErrorContentCode.LoadRemoteFileFail)
        {
            errorMessage = "Load Remote File Failed : " + note;
        }
        else if (errorCode == ErrorContentCode.DownloadFail)
        {
            errorMessage = "Download Failed : " + note;
        }
    }

    public uint id
    {
        get; set;
    }
    public uint type
    {
        get; set;
    }

    public uint errorCode
    {
        get; set;
    }
	public string errorMessage
    {
        get; set;
    }
    public string note
    {
        get; set;
    }

    public string secretMessage
    {
        get
        {
            // Stays [EMPTY] unless the manager returns info for this id and type, giving for
            // example [2.5] for state 2 and version 5.
            string message = "[EMPTY] ";
            
            BaseContentInfo info = ContentManager.instance.getBaseContentInfo(id, type);

            if (info != null)
            {
                message = "[" + info.state + "." + info.version + "] ";
            }


            string newNote = note;
            if (string.IsNullOrEmpty(newNote))
            {
                newNote = "NONE";
            }

            // Example: errorCode 3, id 10, type 2 and an empty note give the prefix plus
            // 3-10-2-Tk9ORQ==. The note is Base64-encoded from UTF-8, so no dash inside it can
            // split the dash-separated layout.
            message += errorCode + "-" + id + "-" + type +
                       "-" + Convert.ToBase64String(
                                 System.Text.Encoding.UTF8.GetBytes(newNote));

            return message;
        }
    }

    /// <summary>
    /// Comma form such as 3,10-2,timeout, built only from stored fields with no lookup and no
    /// encoding.
    /// </summary>
    public string flurryMessage
    {
        get
        {
            return errorCode + "," + id + "-" + type + "," + note;
        }
    }
}
