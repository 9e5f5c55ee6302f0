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

        public bool isAvailablePack(string bundleVersion)
        {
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

        private bool checkVersion(string version1, string version2)
        {
            string text = version1;
            string text2 = version2;
            int num = 0;
            int num2 = 0;
            bool flag = false;
            string text3 = string.Empty;
            string text4 = string.Empty;
            while ((num = text.IndexOf(".")) != -1)
            {
                text3 = text.Substring(0, num);
                text = text.Substring(num + 1, text.Length - (num + 1));
                num2 = text2.IndexOf(".");
                if (num2 != -1)
                {
                    text4 = text2.Substring(0, num2);
                    text2 = text2.Substring(num2 + 1, text2.Length - (num2 + 1));
                }
                else
                {
                    text4 = text2;
                    text2 = string.Empty;
                }
                if (System.Convert.ToInt32(text3) > System.Convert.ToInt32(text4))
                {
                    return true;
                }
                if (System.Convert.ToInt32(text3) == System.Convert.ToInt32(text4))
                {
                    flag = true;
                }
                else
                {
                    if (System.Convert.ToInt32(text3) < System.Convert.ToInt32(text4))
                    {
                        return false;
                    }
                }
                if (text2 == string.Empty)
                {
                    break;
                }
            }
            if (flag && text2 == string.Empty)
            {
                return true;
            }
            if ((num2 = text2.IndexOf(".")) != -1)
            {
                text2 = text2.Substring(0, num2);
            }
            return System.Convert.ToInt32(text) >= System.Convert.ToInt32(text2);
        }

        public string GetValue(string str, out string first)
        {
            first = string.Empty;
            int num = str.IndexOf(".");
            if (num == -1)
            {
                return string.Empty;
            }
            first = str.Substring(num);
            return str.Substring(num + 1, str.Length - (num + 1));
        }
    }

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

    public List<LevelPackConfigContent.LevelPackData> level_pack_list;

    public List<LevelPackConfigContent.Pack> sp_data;

    public List<LevelPackConfigContent.Pack> fan_data;

    public List<LevelPackConfigContent.Pack> pr_data;

    public List<LevelPackConfigContent.Pack> kids_data;
}
