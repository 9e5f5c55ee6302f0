/*
 * A tree node for daily mission levels, with an id, a child list and a dailylooked flag.
 * ResetDailyLookedAllLevel clears the flag on the node, its children and their children only, so
 * nodes three or more levels down keep their flags.
 */
using System.Collections.Generic;
using UnityEngine;
public class DailyMissionLevelData
{
    public DailyMissionLevelData()
    {
        this.levels = new List<DailyMissionLevelData>();
    }
    public string id
    {
        get;
        set;
    }

    public List<DailyMissionLevelData> levels;

    public void ResetDailyLookedAllLevel()
    {
        this.dailylooked = false;
     
        if (this.levels != null)
        {
            foreach (DailyMissionLevelData dailylevel in this.levels)
            {
                dailylevel.dailylooked = false;

                // check super
                if (dailylevel.levels != null)
                {
                    foreach (DailyMissionLevelData superdailylevel in dailylevel.levels)
                    {
                        superdailylevel.dailylooked = false;
                    }
                }
            }       
        }
    }

    public bool dailylooked
    {
        get;
        set;
    }
}
