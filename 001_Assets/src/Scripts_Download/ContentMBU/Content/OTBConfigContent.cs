/*
 * Holds OTB configuration: a list of excepted levels, a list of OTB entries that each carry a list
 * of buffs, and a list of buff configs. Every lookup by id scans its list linearly and returns the
 * first match, or null when the list is null or nothing matches. An entry's name, chance and
 * description come from the localization table under keys built from otb_id, falling back to
 * stored text. An entry's image is resolved by asking ContentManager for an OTB image content with
 * the linked id.
 */
using System;
using System.Collections.Generic;
using System.Text;

public class OTBConfigContent : BaseContent
{
        public class ExceptLevelData
        {
            public uint level_id { get; set; }
            public string label { get; set; }
        }

        public class OTBBuffData
        {
            public uint buff_id { get; set; }
            public uint buff_config_id { get; set; }
            
            public string buff_name { get; set; }
            public string buff_bonus { get; set; }

            public string label { get; set; }
        }

        public class OTBData
        {
            public uint otb_id { get; set; }
            /// <summary>
            /// Raw text returned when no localized string exists; it is assigned through the public
            /// otb_name setter.
            /// </summary>
            protected string _otb_name { get; set; }
            protected string _otb_chance { get; set; }
            protected string _otb_description { get; set; }
            public bool otb_enable { get; set; }

            /// <summary>
            /// Prefix shared by the localized fields: otb_id 7 gives "OTB_7", so the name key is
            /// "OTB_7_NAME" and the description key is "OTB_7_DESC".
            /// </summary>
            public string getLocIdHeader()
            {
                return "OTB_" + otb_id;
            }

            public string otb_name
            {
                get
                {
                    string loc_id = this.getLocIdHeader() + "_NAME";
                    // A localized string wins whenever its key exists; otherwise the stored raw
                    // value is returned, which is null if it was never set.
                    if (GalriVo.Text.Localization.ContainsString(loc_id) == true)
                        return GalriVo.Text.Localization.GetString(loc_id);
                    else
                        return this._otb_name;
                }

                set { this._otb_name = value; }
            }

            public string otb_chance
            {
                get
                {
                    string loc_id = this.getLocIdHeader() + "_CHANCE";
                    if (GalriVo.Text.Localization.ContainsString(loc_id) == true)
                        return GalriVo.Text.Localization.GetString(loc_id);
                    else
                        return this._otb_chance;
                }

                set { this._otb_chance = value; }
            }


            public string otb_description
            {
                get
                {
                    string loc_id = this.getLocIdHeader() + "_DESC";
                    if (GalriVo.Text.Localization.ContainsString(loc_id) == true)
                        return GalriVo.Text.Localization.GetString(loc_id);
                    else
                        return this._otb_description;
                }

                set { this._otb_description = value; }
            }

            /// <summary>
            /// A public field that stays null until filled; getBuffByID treats null as an empty
            /// list.
            /// </summary>
            public List<OTBBuffData> buff_list;
            public uint otb_link_image { get; set; }

            /// <summary>
            /// Returns the first buff whose buff_id matches, so a duplicate id is hidden behind the
            /// earlier entry; a null list or an unknown id gives null.
            /// </summary>
            public OTBConfigContent.OTBBuffData getBuffByID(uint id)
            {
                if (this.buff_list == null)
                    return null;

                foreach (OTBConfigContent.OTBBuffData b in this.buff_list)
                {
                    if (b.buff_id == id)
                        return b;
                }

                return null;
            }
            public string getImageName()
            {
                // 0 means no image is linked, so an empty name is returned without asking
                // ContentManager.
                if (this.otb_link_image == 0)
                    return String.Empty;

                // The as-cast turns content of any other type into null, and the next check turns
                // that null into an empty name.
                OTBImageContent image = ContentManager.instance.findContent(this.otb_link_image, ContentType.OTBImage) as OTBImageContent;

                if (image == null)
                    return String.Empty;

                return image.getImageName();
            }

        }

        public class BuffConfigData
        {
            public uint id { get; set; }
            public string name { get; set; }
            public string bonus { get; set; }
        }

        public List<ExceptLevelData> except_level_list;

        public List<OTBData> otb_list;
        public List<BuffConfigData> otb_buff_config_list;

        public OTBConfigContent()
        {
        }

        /// <summary>
        /// Same first-match linear search as the nested lookups; returns null when otb_list is null
        /// or no otb_id matches.
        /// </summary>
        public OTBConfigContent.OTBData getOTBByID(uint id)
        {
            if (this.otb_list == null)
                return null;

            foreach (OTBConfigContent.OTBData o in this.otb_list)
            {
                if (o.otb_id == id)
                    return o;
            }

            return null;
        }

        /// <summary>
        /// Matches on the config's own id field; returns null when the list is null or no id
        /// matches.
        /// </summary>
        public OTBConfigContent.BuffConfigData getBuffConfigByConfigID(uint config_id)
        {
            if (this.otb_buff_config_list == null)
                return null;

            foreach (OTBConfigContent.BuffConfigData o in this.otb_buff_config_list)
            {
                if (o.id == config_id)
                    return o;
            }

            return null;
        }
}
