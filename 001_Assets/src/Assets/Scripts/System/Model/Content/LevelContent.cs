/*
 * Describes one level: per-enemy stat sets with drop data, waves with enemy placements and match
 * grids, limits, rewards, links and default teams. Each entry in enemies_mod holds a properties
 * list, which getDropsList indexes by its level argument while getDropData walks every entry. Name
 * and location come first from localized lookups. getTVLink resolves platform names through the
 * loaded ConfigContent.
 */
using System;
using System.Collections.Generic;
using Content;
using GalriVo.Text;

public class LevelContent : BaseContent
{
    public class Enemy
    {
        /// <summary>
        /// One stat set of a level enemy, with normal drop data and optional daily drop variants.
        /// </summary>
        public class Property
        {
            public float atk
            {
                get;
                set;
            }

            public float hp
            {
                get;
                set;
            }

            public float def
            {
                get;
                set;
            }

            public int cd
            {
                get;
                set;
            }

            public int attribute
            {
                get;
                set;
            }

            public DropData drop
            {
                get;
                set;
            }

            public AbilitiesData abilities
            {
                get;
                set;
            }

			/// <summary>
			/// When true, getDropData prefers the daily drop of the first entry in
			/// daily_drop_data_array over drop.
			/// </summary>
			public bool daily_drop_data_enable
			{
				get;
				set;
			}

			public int daily_drop_page_type_id
			{
				get;
				set;
			}

			public List<DailyDropData> daily_drop_data_array
			{
				get;
				set;
			}

			/// <summary>
			/// First daily drop entry whose drop_data_type_id equals type_id, or null when the
			/// array is unset or has no match.
			/// </summary>
			public DailyDropData getDailyDropDataBytypeID(int type_id)
			{
				if (this.daily_drop_data_array == null)
				{
					return null;
				}
				DailyDropData dailyDropData = this.daily_drop_data_array.Find((DailyDropData data) => { return data.drop_data_type_id == type_id; });
				return dailyDropData;
			}
        }

        public uint id
        {
            get;
            set;
        }

        public uint enemy_id
        {
            get;
            set;
        }

        public string desc
        {
            get;
            set;
        }

        /// <summary>
        /// getDropData iterates every entry; getDropsList reads the single index given by its level
        /// argument.
        /// </summary>
        public List<LevelContent.Enemy.Property> properties;

        public Enemy()
        {
        }
    }

    public class Wave
    {
        /// <summary>
        /// Places one enemy in a wave by id and position.
        /// </summary>
        public class Enemy
        {
            public uint id
            {
                get;
                set;
            }

            public float pos_x
            {
                get;
                set;
            }

            public float pos_y
            {
                get;
                set;
            }

            public Enemy()
            {
            }
        }

        public int boss_fight
        {
            get;
            set;
        }

        public uint scene_id
        {
            get;
            set;
        }

        public List<LevelContent.Wave.Enemy> enemies;

        /// <summary>
        /// Grid rows, each a list of ints.
        /// </summary>
        public List<List<int>> match_grid;

        public Wave()
        {
        }
    }

    public class DropGem
    {
        public int id
        {
            get;
            set;
        }

        public float rate
        {
            get;
            set;
        }

        public DropGem()
        {
        }
    }

    public class LinkResource
    {
        public uint id;

        public uint type;
    }

    public class TVLink
    {
        public string id
        {
            get;
            set;
        }

        public string link
        {
            get;
            set;
        }

        public TVLink()
        {
        }
    }

    public List<LevelContent.Enemy> enemies_mod;

    public List<int> enemies;

    public List<LevelContent.Wave> waves;

    public uint limit_time
    {
        get;
        set;
    }

    public uint limit_count
    {
        get;
        set;
    }

    public int crystal_limit
    {
        get;
        set;
    }

    public uint exp
    {
        get;
        set;
    }

    /// <summary>
    /// Fallback for level_location when no localized string exists.
    /// </summary>
    protected string _level_location;

    public List<LevelContent.DropGem> gems_drop;

    public List<LevelContent.LinkResource> link_resources;

    public string script
    {
        get;
        set;
    }

    public int origin
    {
        get;
        set;
    }

    public uint boss
    {
        get;
        set;
    }

    public string level_location
    {
        get
        {
            // The key is built from the level id, so id 5 gives "T22_N5_LOCATION"; a localized
            // string under that key wins over the stored value.
            string key = "T22_N" + this.id + "_LOCATION";
            if (Localization.ContainsString(key))
            {
                return Localization.GetString(key);
            }
            return this._level_location;
        }
        set
        {
            this._level_location = value;
        }
    }

    public List<LevelContent.TVLink> tv_links;

    /// <summary>
    /// The getter always asks ContentManager by id, so a value assigned through the setter is
    /// stored in _contentName but is not returned here.
    /// </summary>
    public override string name
    {
        get
        {
            return ContentManager.instance.getLevelName(this.id);
        }
        set
        {
            this._contentName = value;
        }
    }

	public List<uint> default_team;

	public List<uint> kids_team;

    /// <summary>
    /// Both team lists start empty and crystal_limit starts at 0.
    /// </summary>
    public LevelContent()
    {
        this.crystal_limit = 0;
		this.default_team = new List<uint>();
		this.kids_team = new List<uint>();
    }

    /// <summary>
    /// First entry in enemies_mod whose id matches, or null.
    /// </summary>
    public LevelContent.Enemy getLevelEnemy(uint id)
    {
        if (this.enemies_mod == null)
        {
            return null;
        }
        using (List<LevelContent.Enemy>.Enumerator enumerator = this.enemies_mod.GetEnumerator())
        {
            while (enumerator.MoveNext())
            {
                LevelContent.Enemy current = enumerator.Current;
                if (current.id == id)
                {
                    return current;
                }
            }
        }
        return null;
    }

    /// <summary>
    /// boss holds an enemies_mod id; the result is that enemy's desc, or an empty string when no
    /// entry has that id.
    /// </summary>
    public string getBossName()
    {
        string result = string.Empty;
        LevelContent.Enemy levelEnemy = this.getLevelEnemy(this.boss);
        if (levelEnemy == null)
        {
            return result;
        }
        return levelEnemy.desc;
    }

	/// <summary>
	/// Passes the drop data of every enemy property to DropData.Flatten together with allDrops, so
	/// results from all enemies and property sets go into the caller's list.
	/// </summary>
	public void getDropData(List<DropData.DropRowData> allDrops)
	{
		using (List<LevelContent.Enemy>.Enumerator enumerator = this.enemies_mod.GetEnumerator())
		{
			while (enumerator.MoveNext())
			{
				LevelContent.Enemy current = enumerator.Current;
				using (List<LevelContent.Enemy.Property>.Enumerator enumerator2 = current.properties.GetEnumerator())
				{
					while (enumerator2.MoveNext())
					{
						LevelContent.Enemy.Property current2 = enumerator2.Current;
						// A property with daily drops enabled uses the first daily entry's
						// daily_drop when both exist, and otherwise the regular drop; disabled
						// properties always use drop.
						if (current2.daily_drop_data_enable)
						{
							if (current2.daily_drop_data_array != null && current2.daily_drop_data_array[0].daily_drop != null)
							{
								DropData.Flatten(current2.daily_drop_data_array[0].daily_drop, allDrops);
							}
							else
							{
								DropData.Flatten(current2.drop, allDrops);
							}
						}
						else
						{
							DropData.Flatten(current2.drop, allDrops);
						}
					}
				}
			}
		}
	}

    /// <summary>
    /// level is an index into each enemy's properties list and defaults to the first entry.
    /// </summary>
    public void getDropsList(List<List<DropData.DropInfo>> dropsList, int level = 0)
    {
        using (List<LevelContent.Enemy>.Enumerator enumerator = this.enemies_mod.GetEnumerator())
        {
            while (enumerator.MoveNext())
            {
                LevelContent.Enemy current = enumerator.Current;
                // Enemies with too few property sets are skipped, so level 2 skips an enemy that
                // has two sets; sets without drop data are skipped as well.
                if (level >= current.properties.Count)
                {
                    continue;
                }
                if (current.properties[level].drop == null)
                {
                    continue;
                }
                // Drop info goes into dropsList through getDropInfoList, with null as the second
                // argument.
                current.properties[level].drop.getDropInfoList(dropsList, null);
            }
        }
    }

    /// <summary>
    /// Case-insensitive match that returns the link of the first entry whose platform id maps to
    /// platform_name, or an empty string.
    /// </summary>
    public string getTVLink(string platform_name)
    {
        ConfigContent configContent = (ConfigContent)ContentManager.instance.findContent(ContentType.Config);
        if (configContent != null && this.tv_links != null)
        {
            foreach (LevelContent.TVLink current in this.tv_links)
            {
                // Each link's id is turned into a platform name through the config's platform_list
                // before the comparison.
                if (configContent.getPlatformName(current.id).ToLower() == platform_name.ToLower())
                {
                    return current.link;
                }
            }
        }
        return string.Empty;
    }
}
