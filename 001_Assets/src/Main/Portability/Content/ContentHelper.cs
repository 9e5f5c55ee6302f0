using System;
using System.IO;
using System.Text;
using UnityEngine;

// Where a content lives and how its local files are stored.
// A content "T{type}N{id}" is the JSON file Data/T{type}N{id}.json and its resources in the folder Data/T{type}N{id}/,
// in the shipped copy (under systemRoot, the game's StreamingAssets) and in the downloaded copy (the documents path).
public static class ContentHelper
{
    public const string DATA_FOLDER = "Data";

    // Local JSON written by encodeText starts with this mark; text without it is plain JSON (the shipped copy).
    const string ENCODED_MARK = "GVC1:";

    static readonly byte[] RESOURCE_KEY = Encoding.UTF8.GetBytes("GalriVo.Content");

    static string s_SystemRoot;

    // The folder of the shipped copy (Unity's StreamingAssets, beside Resources); a setting.
    public static string systemRoot
    {
        get
        {
            if (s_SystemRoot == null && Resources.root != null)
            {
                s_SystemRoot = Path.Combine(Path.GetDirectoryName(Resources.root), "StreamingAssets");
            }
            return s_SystemRoot;
        }
        set
        {
            s_SystemRoot = value;
        }
    }

    public static string systemDataPath
    {
        get { return Path.Combine(systemRoot, DATA_FOLDER); }
    }

    public static string documentDataPath
    {
        get { return Path.Combine(Application.persistentDataPath, DATA_FOLDER); }
    }

    public static string getContentKey(uint id, uint type)
    {
        return "T" + type + "N" + id;
    }

    public static string getContentJsonFileName(uint id, uint type)
    {
        return getContentKey(id, type) + ".json";
    }

    public static string getDocumentPath(uint id, uint type)
    {
        return Path.Combine(documentDataPath, getContentKey(id, type));
    }

    public static string getDocumentPath(uint id, uint type, string filename)
    {
        return Path.Combine(getDocumentPath(id, type), filename);
    }

    public static string getDocumentPathWithJson(uint id, uint type)
    {
        return Path.Combine(documentDataPath, getContentJsonFileName(id, type));
    }

    public static string getSystemPath(uint id, uint type)
    {
        return Path.Combine(systemDataPath, getContentKey(id, type));
    }

    public static string getSystemPath(uint id, uint type, string filename)
    {
        return Path.Combine(getSystemPath(id, type), filename);
    }

    public static string getSystemPathWithJson(uint id, uint type)
    {
        return Path.Combine(systemDataPath, getContentJsonFileName(id, type));
    }

    public static string convertToWWWLoadPath(string path)
    {
        if (path.Contains("://"))
        {
            return path;
        }
        return "file://" + path;
    }

    public static bool isExist(string path)
    {
        return File.Exists(path);
    }

    // Removes the downloaded copy of a content: its JSON and its resources.
    public static void clearPatchContent(uint id, uint type)
    {
        string json = getDocumentPathWithJson(id, type);
        if (File.Exists(json))
        {
            File.Delete(json);
        }
        string folder = getDocumentPath(id, type);
        if (Directory.Exists(folder))
        {
            Directory.Delete(folder, true);
        }
    }

    public static string encodeText(string text, string key)
    {
        return ENCODED_MARK + Convert.ToBase64String(mask(Encoding.UTF8.GetBytes(text), Encoding.UTF8.GetBytes(key)));
    }

    public static string decodeText(string text, string key)
    {
        if (text == null || !text.StartsWith(ENCODED_MARK, StringComparison.Ordinal))
        {
            return text;
        }
        byte[] data = Convert.FromBase64String(text.Substring(ENCODED_MARK.Length));
        return Encoding.UTF8.GetString(mask(data, Encoding.UTF8.GetBytes(key)));
    }

    public static byte[] encodeResource(byte[] data)
    {
        return mask(data, RESOURCE_KEY);
    }

    static byte[] mask(byte[] data, byte[] key)
    {
        byte[] result = new byte[data.Length];
        for (int i = 0; i < data.Length; i++)
        {
            result[i] = (byte)(data[i] ^ key[i % key.Length]);
        }
        return result;
    }

    // The localised title of a level pack (key "LEVELPACK_{title}"), else the title itself.
    public static string getLocLevelPackName(string title)
    {
        string locId = "LEVELPACK_" + title;
        if (GalriVo.Text.Localization.ContainsString(locId))
        {
            return GalriVo.Text.Localization.GetString(locId);
        }
        return title;
    }

    // "Special Level##Easter" -> "Easter": the pack's own name without its group.
    public static string convertSimpleLevelPackName(string name)
    {
        if (string.IsNullOrEmpty(name))
        {
            return string.Empty;
        }
        int index = name.IndexOf("##", StringComparison.Ordinal);
        if (index == -1)
        {
            return name;
        }
        return name.Substring(index + 2);
    }

    public static int getUnixTimeStamp()
    {
        return (int)DateTimeOffset.UtcNow.ToUnixTimeSeconds();
    }
}
