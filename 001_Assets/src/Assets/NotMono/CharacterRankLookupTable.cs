/*
 * Static lookups that fetch a unit's content by id from ContentManager and read its evolution
 * data: the next form's id, the first form of its chain, its rank and its evolution item list.
 * Nothing is cached between calls. An unknown id gives 0, rank 1 or null, depending on the method.
 */
using UnityEngine;

using System;
using System.Collections.Generic;
using System.Linq;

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

    public static uint GetRootRankID(uint id)
    {
        uint rootID = id;
        UnitContent unitResult = ContentManager.instance.findContent(rootID, ContentType.Unit) as UnitContent;
        if (unitResult != null)
        {
            while (unitResult != null)
            {
                // Each pass scans the whole in-game list for a unit whose evo_target is the
                // current rootID and steps back to it. For a chain A→B→C, starting at C returns A
                // after two passes.
                unitResult = ContentManager.instance.ingameList.Select(info => ContentManager.instance.findContent(info.id, ContentType.Unit) as UnitContent)
                    .FirstOrDefault(unit => unit != null && unit.evo_target == rootID);
                if (unitResult != null)
                {
                    rootID = unitResult.id;
                }
            }

            return rootID;
        }

        return 0;
    }

    public static uint GetRankByID(uint id)
    {
        uint rootID = id;
        UnitContent unitResult = ContentManager.instance.findContent(rootID, ContentType.Unit) as UnitContent;
        // Ids with no unit content report rank 1.
        uint rootRank = 1;

        if (unitResult != null)
        {
            return (uint)unitResult.rank;
        }

        return rootRank;
    }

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
