/*
 * Stores experience tables, each holding per-level thresholds; getExpTable picks a table by id,
 * and getNextLevelExp reads one level's next_level_exp.
 */
using System.Collections.Generic;

public class ExpTableContent : BaseContent
{
    public List<ExpTableContent.Table> table_list;

    public ExpTableContent()
    {
    }

    /// <summary>
    /// Linear scan returning the first table with a matching id, or null when none matches.
    /// </summary>
    public ExpTableContent.Table getExpTable(uint id)
    {
        using (List<ExpTableContent.Table>.Enumerator enumerator = this.table_list.GetEnumerator())
        {
            while (enumerator.MoveNext())
            {
                ExpTableContent.Table current = enumerator.Current;
                if (current.id == id)
                {
                    return current;
                }
            }
        }
        return null;
    }

    public class Table
    {
        /// <summary>
        /// One row giving the experience needed to go from level to the next.
        /// </summary>
        public class Property
        {
            public int level
            {
                get;
                set;
            }

            public int next_level_exp
            {
                get;
                set;
            }

            public Property()
            {
            }
        }

        public List<ExpTableContent.Table.Property> levels;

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

        public Table()
        {
        }

        /// <summary>
        /// Returns next_level_exp from the first row whose level equals the argument; a level with
        /// no row yields 0, for example level 99 when the rows stop at 50.
        /// </summary>
        public int getNextLevelExp(int level)
        {
            foreach (ExpTableContent.Table.Property current in this.levels)
            {
                if (current.level == level)
                {
                    return current.next_level_exp;
                }
            }
            return 0;
        }
    }
}
