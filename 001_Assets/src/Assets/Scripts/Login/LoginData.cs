/*
 * Holds a player id and a secret key, with presence checks, deletion by blanking, and local
 * generation of either when absent. The literal "null" counts as no id. Generated ids start with
 * the "self" prefix, which HasSelfGeneratedId checks to tell them apart from other ids.
 */
using System;
using JsonFx.Json;
using GalriVo.Utility.Text;

public class LoginData
{
    public static readonly string SelfGeneratedPrefix = "self";

    public string PlayerId { get; set; }

    public bool HasPlayerId()
    {
        // The comparison is case-sensitive, whereas IsNullorEmptyPlayerID lowercases first, so
        // "NULL" passes this check but fails that one.
        return !string.IsNullOrEmpty(PlayerId) && PlayerId != "null";
    }

    public bool HasSelfGeneratedId()
    {
        return !string.IsNullOrEmpty(PlayerId) && PlayerId.StartsWith(SelfGeneratedPrefix);
    }

    public void DeletePlayerId()
    {
        PlayerId = string.Empty;
    }
    
    public string SecretKey { get; set; }
    
    public bool HasSecretKey()
    {
        return !string.IsNullOrEmpty(SecretKey);
    }
    
    public void DeleteSecretKey()
    {
        SecretKey = string.Empty;
    }

    /// <summary>
    /// Returns false and keeps the current id when one is already present.
    /// </summary>
    public bool GenerateSelfID()
    {
        if(HasPlayerId())
            return false;

        string guid = Guid.NewGuid().ToString();

        int last = guid.LastIndexOf('-');
        if(last == -1 || string.IsNullOrEmpty(guid))
        {
            // well, random
            guid = LoginData.SelfGeneratedPrefix + "-" + UnityEngine.Random.Range(100000,999999) + "-" + UnityEngine.Random.Range(100000,999999);
        }
        else
        {
            // keep only the last group of the guid: self-xxxxxxxxxxxx
            guid = LoginData.SelfGeneratedPrefix + guid.Substring(last);
        }

        PlayerId = guid;

        return true;
    }
    
    public bool GenerateSelfSecretKey()
    {
        // An existing key is never replaced; the method returns false instead.
        if(HasSecretKey())
            return false;

        SecretKey = Rand.StringLen(10).ToUpper();
        
        return true;
    }
    
    public static bool IsNullorEmptyPlayerID(string playerid)
    {
        return string.IsNullOrEmpty(playerid) || playerid.ToLower() == "null";
    }
}
