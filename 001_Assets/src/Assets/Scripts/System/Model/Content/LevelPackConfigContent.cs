/*
 * Configures level packs: LevelPack_Data entries grouped under named LevelPackData, plus several
 * lists of Pack. Both pack types carry a name, a localized title, purchase ids, a banner image id
 * and availability flags, and both resolve their banner file through LevelPackImage content. Only
 * LevelPack_Data decides availability, which it does by comparing dotted version strings part by
 * part.
 */
using System;
using System.Collections.Generic;

public class LevelPackConfigContent : BaseContent
{
    public class LevelPack_Data
    {
        public string name
        {
            get
            {
                return this._name;
            }
            set
            {
                this._name = value;
            }
        }

        protected string _title;

        /// <summary>
        /// The getter localizes the stored title through ContentHelper.getLocLevelPackName; the
        /// setter stores the raw text.
        /// </summary>
        public string title
        {
            get
            {
                return ContentHelper.getLocLevelPackName(this._title);
            }
            set
            {
                this._title = value;
            }
        }

        public string bundle_version
        {
            get;
            set;
        }

        public string bind
        {
            get;
            set;
        }

        public string paid_pack
        {
            get;
            set;
        }

        public string free_pack
        {
            get;
            set;
        }

        public string purchase
        {
            get;
            set;
        }

        public string purchase_facebook
        {
            get;
            set;
        }

        public string purchase_samsung
        {
            get;
            set;
        }

        protected string _name;

        public uint banner_id
        {
            get;
            set;
        }

        public int available_play
        {
            get;
            set;
        }

        public int open_all
        {
            get;
            set;
        }

        public int version_key
        {
            get;
            set;
        }

        public LevelPack_Data()
        {
            // open_all defaults to 1.
            this.open_all = 1;
        }

        /// <summary>
        /// Returns an empty string when no LevelPackImage content exists for banner_id.
        /// </summary>
        public string getImageName()
        {
            LevelPackImageContent levelPackImageContent = (LevelPackImageContent)ContentManager.instance.findContent(this.banner_id, ContentType.LevelPackImage);
            if (levelPackImageContent != null)
            {
                return levelPackImageContent.getImageName();
            }
            return string.Empty;
        }

        /// <summary>
        /// A pack is available when available_play is 1, or when version_key is 1 and checkVersion
        /// finds bundleVersion at least bundle_version.
        /// </summary>
        public bool isAvailablePack(string bundleVersion)
        {
            // A null on either side is treated as "0"; for bundle_version this rewrites the stored
            // property.
            if (bundleVersion == null)
            {
                bundleVersion = "0";
            }
            if (this.bundle_version == null)
            {
                this.bundle_version = "0";
            }
            return (this.version_key == 1 && this.checkVersion(bundleVersion, this.bundle_version)) || this.available_play == 1;
        }

        /// <summary>
        /// Returns true when version1 is at least version2, comparing dot-separated numbers from
        /// the left and stopping at the first difference.
        /// </summary>
        private bool checkVersion(string version1, string version2)
        {
            string rest1 = version1;
            string rest2 = version2;
            int dot1 = 0;
            int dot2 = 0;
            bool equalSoFar = false;
            string part1 = string.Empty;
            string part2 = string.Empty;
            // Walks version1's dotted parts, pairing each with the next part of version2, or with
            // all of version2 when no dot is left in it.
            while ((dot1 = rest1.IndexOf(".")) != -1)
            {
                part1 = rest1.Substring(0, dot1);
                rest1 = rest1.Substring(dot1 + 1, rest1.Length - (dot1 + 1));
                dot2 = rest2.IndexOf(".");
                if (dot2 != -1)
                {
                    part2 = rest2.Substring(0, dot2);
                    rest2 = rest2.Substring(dot2 + 1, rest2.Length - (dot2 + 1));
                }
                else
                {
                    part2 = rest2;
                    rest2 = string.Empty;
                }
                if (System.Convert.ToInt32(part1) > System.Convert.ToInt32(part2))
                {
                    return true;
                }
                if (System.Convert.ToInt32(part1) == System.Convert.ToInt32(part2))
                {
                    equalSoFar = true;
                }
                else
                {
                    if (System.Convert.ToInt32(part1) < System.Convert.ToInt32(part2))
                    {
                        return false;
                    }
                }
                // When version2 runs out while every part so far was equal, version1 counts as at
                // least as new, so "1.2" against "1" gives true.
                if (rest2 == string.Empty)
                {
                    break;
                }
            }
            if (equalSoFar && rest2 == string.Empty)
            {
                return true;
            }
            // Otherwise the last part of version1 is compared with the next part of version2:
            // "1.2.3" against "1.2.0" ends as 3 >= 0, true, and "1.2" against "1.3" ends as 2 >=
            // 3, false.
            if ((dot2 = rest2.IndexOf(".")) != -1)
            {
                rest2 = rest2.Substring(0, dot2);
            }
            return System.Convert.ToInt32(rest1) >= System.Convert.ToInt32(rest2);
        }

        /// <summary>
        /// Returns the text after the first dot and sets first to the text starting at that dot, so
        /// "1.2.3" gives "2.3" with first ".2.3"; without a dot, both are empty.
        /// </summary>
        public string GetValue(string str, out string first)
        {
            first = string.Empty;
            int dotIndex = str.IndexOf(".");
            if (dotIndex == -1)
            {
                return string.Empty;
            }
            first = str.Substring(dotIndex);
            return str.Substring(dotIndex + 1, str.Length - (dotIndex + 1));
        }
    }

    /// <summary>
    /// A named group of LevelPack_Data entries.
    /// </summary>
    public class LevelPackData
    {
        protected string _level_pack_name;

        public string level_pack_name
        {
            get
            {
                return this._level_pack_name;
            }
            set
            {
                this._level_pack_name = value;
            }
        }

        public List<LevelPackConfigContent.LevelPack_Data> packArc;
    }

    /// <summary>
    /// Same fields and banner lookup as LevelPack_Data, but without the availability check.
    /// </summary>
    public class Pack
    {
        public string name
        {
            get
            {
                return this._name;
            }
            set
            {
                this._name = value;
            }
        }

        protected string _title;

        public string title
        {
            get
            {
                return ContentHelper.getLocLevelPackName(this._title);
            }
            set
            {
                this._title = value;
            }
        }

        public string bundle_version
        {
            get;
            set;
        }

        public string bind
        {
            get;
            set;
        }

        public string paid_pack
        {
            get;
            set;
        }

        public string free_pack
        {
            get;
            set;
        }

        public string purchase
        {
            get;
            set;
        }

        public string purchase_facebook
        {
            get;
            set;
        }

        public string purchase_samsung
        {
            get;
            set;
        }

        protected string _name;

        public uint banner_id
        {
            get;
            set;
        }

        public int available_play
        {
            get;
            set;
        }

        public int open_all
        {
            get;
            set;
        }

        public int version_key
        {
            get;
            set;
        }

        public Pack()
        {
            this.open_all = 1;
        }

        public string getImageName()
        {
            LevelPackImageContent levelPackImageContent = (LevelPackImageContent)ContentManager.instance.findContent(this.banner_id, ContentType.LevelPackImage);
            if (levelPackImageContent != null)
            {
                return levelPackImageContent.getImageName();
            }
            return string.Empty;
        }
    }

    /// <summary>
    /// These five lists have no initializer and stay null until assigned.
    /// </summary>
    public List<LevelPackConfigContent.LevelPackData> level_pack_list;

    public List<LevelPackConfigContent.Pack> sp_data;

    public List<LevelPackConfigContent.Pack> fan_data;

    public List<LevelPackConfigContent.Pack> pr_data;

    public List<LevelPackConfigContent.Pack> kids_data;
}
