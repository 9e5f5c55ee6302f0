/*
 * Holds perk configuration as a three-level tree: perks contain groups, and groups contain skills.
 * Each skill carries a list of functions with string parameters, and a flat list of function
 * configs sits beside the tree. Children keep no reference to their parent; getParent instead
 * fetches the PerkConfig content from ContentManager and searches the whole tree for the same
 * object by reference. Localization keys chain through these parents, so a skill key begins with
 * its group's key, which begins with "PERK_" and the perk id. Lookups by id are linear first-match
 * scans that return null on a null list or no match.
 */
using System;
using System.Collections.Generic;
using System.Text;

public class PerkConfigContent : BaseContent
{
    public class FunctionData
    {
        public FunctionData()
        {
        }

        public uint function_id
        {
            get;
            set;
        }
        public string function_name
        {
            get;
            set;
        }
        public List<string> function_parameters;
    }

    public class SkillData
    {
        public SkillData()
        {
        }

        public uint skill_id
        {
            get;
            set;
        }
        public string skill_name
        {
            get;
            set;
        }

        /// <summary>
        /// Public raw text returned when the localized description key is absent.
        /// </summary>
        public string _skill_description;
        public string skill_description
        {
            get
            {
                // Example: perk 3, group 2, skill 5 gives "PERK_3_2_5_DESC". A skill that is not
                // in the registered tree gets an empty header, so its key is just "_DESC".
                string loc_id = this.getLocIdHeader() + "_DESC";
                if (GalriVo.Text.Localization.ContainsString(loc_id) == true)
                    return GalriVo.Text.Localization.GetString(loc_id);
                else
                    return this._skill_description;
            }

            set { this._skill_description = value; }
        }
        
        public uint skill_link_image
        {
            get;
            set;
        }
        
        public uint skill_detail_link_image
        {
            get;
            set;
        }

        public List<PerkConfigContent.FunctionData> function_list;

        /// <summary>
        /// Walks every perk and group of the PerkConfig content held by ContentManager and returns
        /// the group whose skill_list holds this exact instance. An equal copy, or a skill in
        /// another PerkConfigContent instance, is not found. perk_list, each group_list and each
        /// skill_list must be non-null, because they are enumerated directly, and the walk covers
        /// the whole tree on every call.
        /// </summary>
        public PerkConfigContent.GroupData getParent()
        {
            PerkConfigContent content = ContentManager.instance.findContent(ContentType.PerkConfig) as PerkConfigContent;
            if (content != null)
            {
                foreach (PerkConfigContent.PerkData perk in content.perk_list)
                {
                    foreach (PerkConfigContent.GroupData group in perk.group_list)
                    {
                        foreach (PerkConfigContent.SkillData skill in group.skill_list)
                        {
                            // Identity, not value equality, decides the match.
                            if (object.ReferenceEquals(skill, this) == true)
                                return group;
                        }
                    }
                }
            }
            return null;
        }

        //loc
        public string getLocIdHeader()
        {
            // Each call walks the tree through getParent, and the group's own header walks it
            // again to find its perk.
            PerkConfigContent.GroupData parent = this.getParent();
            if (parent != null)
                return parent.getLocIdHeader() + "_" + this.skill_id;
            else
                return string.Empty;
        }

        /// <summary>
        /// Returns the first function whose function_id matches; null when the list is null or
        /// nothing matches.
        /// </summary>
        public PerkConfigContent.FunctionData getFunctionbyID(uint id)
        {
            if (this.function_list == null)
                return null;

            foreach (PerkConfigContent.FunctionData f in this.function_list)
            {
                if (f.function_id == id)
                    return f;
            }

            return null;
        }

        /// <summary>
        /// A link of 0, an id with no content, or content that is not a PerkImageContent all yield
        /// an empty name.
        /// </summary>
        public string getImageName()
        {
            if (this.skill_link_image == 0)
                return String.Empty;

            PerkImageContent image = ContentManager.instance.findContent(this.skill_link_image, ContentType.PerkImage) as PerkImageContent;

            if (image == null)
                return String.Empty;

            return image.getImageName();
        }

        /// <summary>
        /// Same resolution as getImageName, but through the separate detail image id.
        /// </summary>
        public string getDetailImageName()
        {
            if (this.skill_detail_link_image == 0)
                return String.Empty;

            PerkImageContent image = ContentManager.instance.findContent(this.skill_detail_link_image, ContentType.PerkImage) as PerkImageContent;

            if (image == null)
                return String.Empty;

            return image.getImageName();
        }
        
    }

    public class GroupData
    {
        public GroupData()
        {
        }

        public uint group_id
        {
            get;
            set;
        }

        /// <summary>
        /// Stored name returned when no localized key exists.
        /// </summary>
        protected string _group_name;
        public string group_name
        {
            get
            {
                // Example: group 2 under perk 3 gives "PERK_3_2_NAME"; a group outside the
                // registered tree gets the key "_NAME".
                string loc_id = this.getLocIdHeader() + "_NAME";
                if (GalriVo.Text.Localization.ContainsString(loc_id) == true)
                    return GalriVo.Text.Localization.GetString(loc_id);
                else
                    return this._group_name;
            }

            set { this._group_name = value; }
        }
        
        public uint group_star
        {
            get;
            set;
        }
        
        public uint group_crystal
        {
            get;
            set;
        }

        public List<PerkConfigContent.SkillData> skill_list;
        /// <summary>
        /// Returns the perk whose group_list contains this exact GroupData instance in the
        /// registered PerkConfig content; null when that content is missing or the group is not in
        /// it.
        /// </summary>
        public PerkConfigContent.PerkData getParent()
        {
            PerkConfigContent content = ContentManager.instance.findContent(ContentType.PerkConfig) as PerkConfigContent;
            if (content != null)
            {
                foreach (PerkConfigContent.PerkData perk in content.perk_list)
                {
                    foreach (PerkConfigContent.GroupData group in perk.group_list)
                    {
                        if (object.ReferenceEquals(group, this) == true)
                            return perk;
                    }
                }
            }
            return null;
        }

        //loc
        public string getLocIdHeader()
        {
            PerkConfigContent.PerkData parent = this.getParent();
            if (parent != null)
                return parent.getLocIdHeader() + "_" + this.group_id;
            else
                return string.Empty;
        }

        public PerkConfigContent.SkillData getSkillByID(uint id)
        {
            if (this.skill_list == null)
                return null;

            foreach (PerkConfigContent.SkillData s in this.skill_list)
            {
                if (s.skill_id == id)
                    return s;
            }

            return null;
        }
    }

    public class PerkData
    {
        public PerkData()
        {
        }

        public uint perk_id
        {
            get;
            set;
        }

        /// <summary>
        /// Root of the key chain that every group and skill key starts from; perk_id 3 gives
        /// "PERK_3".
        /// </summary>
        public string getLocIdHeader()
        {
            return "PERK_" + this.perk_id;
        }

        protected string _perk_name;
        public string perk_name
        {
            get
            {
                string loc_id = this.getLocIdHeader() + "_NAME";
                if (GalriVo.Text.Localization.ContainsString(loc_id) == true)
                    return GalriVo.Text.Localization.GetString(loc_id);
                else
                    return this._perk_name;
            }
            
            set { this._perk_name = value; }
        }
        
        public uint perk_link_image
        {
            get;
            set;
        }

        public List<PerkConfigContent.GroupData> group_list;

        /// <summary>
        /// Returns the first group whose group_id matches; null when the list is null or nothing
        /// matches.
        /// </summary>
        public PerkConfigContent.GroupData getGroupByID(uint id)
        {
            if (this.group_list == null)
                return null;

            foreach (PerkConfigContent.GroupData g in this.group_list)
            {
                if (g.group_id == id)
                    return g;
            }

            return null;
        }

        public string getImageName()
        {
            // 0 means no image is linked; an id that does not resolve to a PerkImageContent also
            // gives an empty name.
            if (this.perk_link_image == 0)
                return String.Empty;

            PerkImageContent image = ContentManager.instance.findContent(this.perk_link_image, ContentType.PerkImage) as PerkImageContent;

            if (image == null)
                return String.Empty;

            return image.getImageName();
        }
    }

    public class FunctionConfigData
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
        public List<string> arguments;
    }

    public PerkConfigContent()
    {
    }

    /// <summary>
    /// Root of the tree that getParent searches in the nested types; getPerkByID treats null as
    /// empty.
    /// </summary>
    public List<PerkData> perk_list;
    public List<FunctionConfigData> perk_function_config_list;

    public PerkConfigContent.PerkData getPerkByID(uint id)
    {
        if (this.perk_list == null)
            return null;

        foreach (PerkConfigContent.PerkData p in this.perk_list)
        {
            if (p.perk_id == id)
                return p;
        }

        return null;
    }

    /// <summary>
    /// Matches on FunctionConfigData.id; returns null when the list is null or no id matches.
    /// </summary>
    public PerkConfigContent.FunctionConfigData getFunctionConfigByID(uint id)
    {
        if (this.perk_function_config_list == null)
            return null;

        foreach (PerkConfigContent.FunctionConfigData f in this.perk_function_config_list)
        {
            if (f.id == id)
                return f;
        }

        return null;
    }
}
