/*
 * Static lookups on a unit's evolution data in ContentManager: its next target, chain end, rank
 * and upgrade items. Each method works from the id alone.
 */
using UnityEngine;

using System;
using System.Collections.Generic;

public class CharacterRankLookupTable : System.Object
{
    public CharacterRankLookupTable()
    {

    }

    public static uint GetNextRankID(uint id)
    {
        UnitContent unitResult = ContentManager.instance.findContent(id, ContentType.Unit) as UnitContent;
        if (unitResult != null)
        {
            return unitResult.evo_target;
        }

        return 0;
    }

    /// <summary>
    /// Follows evo_target until it is 0 and returns the last id reached. If a target has no
    /// content, the loop stops at that id. An unknown starting id gives 0.
    /// </summary>
    public static uint GetRootRankID(uint id)
    {
        uint rootID = id;
        UnitContent unitResult = ContentManager.instance.findContent(rootID, ContentType.Unit) as UnitContent;
        if (unitResult != null)
        {
            while (unitResult != null && unitResult.evo_target != 0)
            {
                rootID = unitResult.evo_target;
                unitResult = ContentManager.instance.findContent(rootID, ContentType.Unit) as UnitContent;
            }

            return rootID;
        }

        return 0;
    }

    /// <summary>
    /// Unknown ids report rank 1.
    /// </summary>
    public static uint GetRankByID(uint id)
    {
        uint rootID = id;
        UnitContent unitResult = ContentManager.instance.findContent(rootID, ContentType.Unit) as UnitContent;
        uint rootRank = 1;

        if (unitResult != null)
        {
            return (uint)unitResult.rank;
        }

        return rootRank;
    }

    /// <summary>
    /// Returns null for an unknown id.
    /// </summary>
    public static List<UnitContent.EvoItem> GetUpgradeRecipe(uint id)
    {
        UnitContent unitResult = ContentManager.instance.findContent(id, ContentType.Unit) as UnitContent;
        if (unitResult != null)
        {
            return unitResult.evo_items;
        }

        return null;
    }
}
