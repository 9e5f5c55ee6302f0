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

        public string getDisplayName()
        {
            string text = ContentManager.instance.getLevelName(this.id);
            if (string.IsNullOrEmpty(text))
            {
                text = string.Empty;
            }
            int num = text.IndexOf("##");
            if (num == -1)
            {
                return text;
            }
            return text.Substring(num + 2, text.Length - (num + 2));
        }

        public List<LevelFlowContent.Level> getAllChildLevels()
        {
            List<LevelFlowContent.Level> list = new List<LevelFlowContent.Level>();
            foreach (LevelFlowContent.Level current in this.levels)
            {
                if (current.id != 0u)
                {
                    list.Add(current);
                }
                else
                {
                    List<LevelFlowContent.Level> list2 = current.getAllChildLevels();
                    foreach (LevelFlowContent.Level current2 in list2)
                    {
                        list.Add(current2);
                    }
                }
            }
            return list;
        }
    }

    public LevelFlowContent.Level level_flow;
}
