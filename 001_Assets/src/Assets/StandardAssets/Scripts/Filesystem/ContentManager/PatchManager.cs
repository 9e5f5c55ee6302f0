/*
 * Holds a version, a force-patch flag, lists of content files, verify entries and broken entries,
 * two integer settings and one more flag. The constructor starts each list empty rather than null,
 * so callers can add to them at once.
 */
using UnityEngine;
using System.Collections.Generic;

using WDFileUtil;
using JsonFx.Json;
using P31RestKit;
public class SaveConfigData {
	public SaveConfigData () {
		version = 0u;
		forcePatch = false;
		files = new List<BaseContentInfo> ();
		verify_list = new List<VerifyData> ();
		broken_list = new List<BaseContentDef> ();

		internalServerType = 0;
		internalDataType = 0;
		hackContentMode = false;
	}

	public uint version {
		get;set;
	}
	public bool forcePatch {
		get;set;
	}
	public List<BaseContentInfo> files {
		get;set;
	}
	public List<VerifyData> verify_list {
		get;set;
	}
	public List<BaseContentDef> broken_list {
		get;set;
	}
	public int internalServerType {
		get;set;
	}
	public int internalDataType {
		get;set;
	}
	public bool hackContentMode {
		get;set;
	}
}
