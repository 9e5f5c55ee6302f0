/*
 * Returns the bonus string for one buff inside an OTB config entry, or null if the config, the
 * entry or the buff is missing, or the OTB id is invalid.
 */
using System.Collections.Generic;
using UnityEngine;

public class OneTurnBuff
{
    public static List<int> BuffIDs;

    public static string GetParmByIDAndBuffID(int OTBID, int BuffID)
    {
        var iContent = ContentManager.instance.findContent(ContentType.OTBConfig) as OTBConfigContent;
        if (null == iContent)
        { 
            return null;
        }
        if(OTBID == OTBSystem.INVALID_VALUE) 
        { 
            return null;
        }
        OTBConfigContent.OTBData iOTBData = iContent.otb_list[OTBID];
        if (null == iOTBData)
        {
            return null;
        }
        // The first matching buff_config_id wins, and later duplicates are ignored.
        foreach(OTBConfigContent.OTBBuffData bufData in iOTBData.buff_list)
        {
            if(bufData.buff_config_id == BuffID)
            {
                return bufData.buff_bonus;
            }

        }
        return null;
    }
}
