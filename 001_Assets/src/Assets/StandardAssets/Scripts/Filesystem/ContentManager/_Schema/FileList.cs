/*
 * Plain data holders: VerifyData pairs a content id and type with a file name and an int size, and
 * AllJsonData keeps a list of entries that each carry id, type, version, state and a JSON text.
 */
using UnityEngine;
using System.Collections.Generic;

using WDFileUtil;
using JsonFx.Json;

public class VerifyData
{
    public VerifyData()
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

    public string filename
    {
        get;
        set;
    }
    public int filesize
    {
        get;
        set;
    }
}

public class AllJsonData
{
	/// <summary>
	/// Null until assigned, since nothing here creates the list.
	/// </summary>
	public List<JsonInfo> files = null;

	public class JsonInfo
	{
	    public JsonInfo()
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

	    public uint state
	    {
	        get;
	        set;
	    }

	    public string json
	    {
	        get;
	        set;
	    }
	}
}
