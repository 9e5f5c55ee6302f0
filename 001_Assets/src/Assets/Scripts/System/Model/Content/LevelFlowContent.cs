/*
 * Holds a tree of levels in which each node has an id, a name, a selection flag and child nodes.
 */
using System;
using System.Collections.Generic;
using Content;
using GalriVo;

public class LevelFlowContent : BaseContent
{
    public class Level
    {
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

        public bool selected
        {
            get;
            set;
        }

        public List<LevelFlowContent.Level> levels;

        public Level()
        {
        }

        /// <summary>
        /// The name comes from ContentManager, with null turned into an empty string. Only the text
        /// after the first "##" is kept, so "A##B" gives "B"; a name without "##" is returned
        /// whole.
        /// </summary>
        public string getDisplayName()
        {
            string levelName = ContentManager.instance.getLevelName(this.id);
            if (string.IsNullOrEmpty(levelName))
            {
                levelName = string.Empty;
            }
            int separatorIndex = levelName.IndexOf("##");
            if (separatorIndex == -1)
            {
                return levelName;
            }
            return levelName.Substring(separatorIndex + 2, levelName.Length - (separatorIndex + 2));
        }

        /// <summary>
        /// Flattens descendants depth-first in list order. A child with a nonzero id is kept as is;
        /// a child with id 0 is replaced by its own flattened descendants and is not itself
        /// included.
        /// </summary>
        public List<LevelFlowContent.Level> getAllChildLevels()
        {
            List<LevelFlowContent.Level> childLevels = new List<LevelFlowContent.Level>();
            foreach (LevelFlowContent.Level child in this.levels)
            {
                if (child.id != 0u)
                {
                    childLevels.Add(child);
                }
                else
                {
                    List<LevelFlowContent.Level> subLevels = child.getAllChildLevels();
                    foreach (LevelFlowContent.Level subLevel in subLevels)
                    {
                        childLevels.Add(subLevel);
                    }
                }
            }
            return childLevels;
        }
    }

    public LevelFlowContent.Level level_flow;
}
