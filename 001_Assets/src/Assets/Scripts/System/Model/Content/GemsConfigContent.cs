/*
 * Configures gems and matching: gem definitions with attribute lists, named match layouts of grid
 * cells with event strings, match events with a command and arguments, and skins that list gem
 * ids. The constructor creates every list empty. Lookups scan linearly and return the first entry
 * with a matching id, or null. isSameAttributeGem compares two gems it finds through those
 * lookups.
 */
using System;
using System.Collections.Generic;
using GalriVo.Loc;

public class GemsConfigContent : BaseContent
{
    public class Gem
    {
        /// <summary>
        /// A gem may carry several attributes; duplicates are allowed and isSameAttributeGem
        /// handles them.
        /// </summary>
        public List<int> attribute;

        public uint id
        {
            get;
            set;
        }

        public string name
        {
            get;
            set;
        }

        public Gem()
        {
        }
    }

    /// <summary>
    /// One cell of a match layout, given by column, row and attribute.
    /// </summary>
    public class MatchGrid
    {
        public int col
        {
            get;
            set;
        }

        public int row
        {
            get;
            set;
        }

        public int attribute
        {
            get;
            set;
        }
    }

    /// <summary>
    /// A named grid layout together with a list of event strings.
    /// </summary>
    public class Match
    {
        public List<GemsConfigContent.MatchGrid> data;

        public List<string> events;

        public string name
        {
            get;
            set;
        }
    }

    /// <summary>
    /// A command string with string arguments, found by id through getMatchEventData.
    /// </summary>
    public class MatchEvent
    {
        public List<string> arguments;

        public string id
        {
            get;
            set;
        }

        public string command
        {
            get;
            set;
        }
    }

    /// <summary>
    /// A skin named by title, tied to gem_id and listing gem ids in gems, which starts empty.
    /// </summary>
    public class Skin
    {
        public uint gem_id
        {
            get;
            set;
        }

        public List<uint> gems = new List<uint>();

        public string title
        {
            get;
            set;
        }
    }

    public List<GemsConfigContent.Gem> gems;

    public List<GemsConfigContent.Match> matchdata;

    public List<GemsConfigContent.MatchEvent> events;

    public List<GemsConfigContent.Skin> skins;

    public GemsConfigContent()
    {
        this.gems = new List<GemsConfigContent.Gem>();
        this.matchdata = new List<GemsConfigContent.Match>();
        this.events = new List<GemsConfigContent.MatchEvent>();
        this.skins = new List<GemsConfigContent.Skin>();
    }

    public GemsConfigContent.Gem getGemData(uint id)
    {
        using (List<GemsConfigContent.Gem>.Enumerator enumerator = this.gems.GetEnumerator())
        {
            while (enumerator.MoveNext())
            {
                GemsConfigContent.Gem current = enumerator.Current;
                if (current.id == id)
                {
                    return current;
                }
            }
        }
        return null;
    }

    /// <summary>
    /// True when every attribute of the second gem also appears among the first gem's attributes,
    /// so the test is one-sided: gem1 [1,2] with gem2 [2] gives true, but swapping the two gives
    /// false. An unknown id on either side gives false.
    /// </summary>
    public bool isSameAttributeGem(uint gemId1, uint gemId2)
    {
        GemsConfigContent.Gem gemData = this.getGemData(gemId1);
        GemsConfigContent.Gem gemData2 = this.getGemData(gemId2);
        if (gemData != null && gemData2 != null)
        {
            // Copies are made so the removals below leave the stored attribute lists untouched.
            List<int> attributes1 = new List<int>(gemData.attribute);
            List<int> attributes2 = new List<int>(gemData2.attribute);
            // Each pass takes the first remaining attribute of gem1 and removes all its
            // occurrences from both lists, so the loop ends once gem1's list is empty.
            while (attributes1.Count > 0)
            {
                int attribute = attributes1[0];
                int i = 0;
                while (i < attributes1.Count)
                {
                    if (attributes1[i] == attribute)
                    {
                        attributes1.RemoveAt(i);
                    }
                    else
                    {
                        i++;
                    }
                }
                i = 0;
                while (i < attributes2.Count)
                {
                    if (attributes2[i] == attribute)
                    {
                        attributes2.RemoveAt(i);
                    }
                    else
                    {
                        i++;
                    }
                }
            }
            // Anything left in attributes2 is an attribute gem1 lacks; a second gem with no
            // attributes therefore always matches.
            if (attributes2.Count == 0)
            {
                return true;
            }
        }
        return false;
    }

    public GemsConfigContent.MatchEvent getMatchEventData(string id)
    {
        using (List<GemsConfigContent.MatchEvent>.Enumerator enumerator = this.events.GetEnumerator())
        {
            while (enumerator.MoveNext())
            {
                GemsConfigContent.MatchEvent current = enumerator.Current;
                if (current.id == id)
                {
                    return current;
                }
            }
        }
        return null;
    }
}
