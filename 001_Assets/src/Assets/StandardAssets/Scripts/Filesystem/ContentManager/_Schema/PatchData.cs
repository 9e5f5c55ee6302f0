/*
 * Holds patch data: a count, two version numbers, lists of files and unpatched files, verify
 * entries, an int update indicator and an app URL. The empty constructor leaves each list null.
 */
using UnityEngine;
using System.Collections.Generic;

using WDFileUtil;

public class PatchData
{
    public PatchData()
    {
        
    }
    public int count
    {
        get; set;
    }
    public int new_patch_version{get;set;}
        public uint version
    {
        get; set;
    }

    public List<BaseContentInfo> files
    {
        get; set;
    }
    public List<BaseContentInfo> unPatchFiles
    {
        get; set;
    }
    
    public List<VerifyData> verifies
    {
        get; set;
    }

    public int need_update_client
    {
        get; set;
    }
    public string app_url{get;set;}
}
