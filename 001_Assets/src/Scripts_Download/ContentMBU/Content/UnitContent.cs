/*
 * Describes a unit: its level range, per-level stats, attribute, series and race lists, evolution
 * target and items, friends, suits and abilities. Profile strings and ability names and
 * descriptions come from localization keys built from the content id, falling back to stored text.
 * Icon and image names prefer the files of the default suit's SuitContent, found through
 * ContentManager, over the unit's own. Level stats come from a linear scan of levels_property, and
 * the experience table comes from the registered ExpTable content.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

public class UnitContent : BaseContent
{
    public int unit_type;
    public int init_level {
        get;
        set;
    }
    public int max_level {
        get;
        set;
    }
    public class UnitLevel
    {
        public UnitLevel()
        {
        }
        public int level
        {
            get;
            set;
        }
        public float hp
        {
            get;
            set;
        }
        public float min_atk
        {
            get;
            set;
        }
        public float max_atk
        {
            get;
            set;
        }
        public float heal
        {
            get;
            set;
        }
    }

    public class Friend
    {
        public Friend()
        {
        }

        public uint id
        {
            get;
            set;
        }
        public int score
        {
            get;
            set;
        }
    }

    public class EvoItem
    {
        public EvoItem()
        {
        }

        public uint id
        {
            get;
            set;
        }
        public uint count
        {
            get;
            set;
        }
    }

    public UnitContent()
    {
        // Rank and evo_crystal default to 1 rather than 0; the lists and unsigned ids are left
        // null or 0.
        rank = 1;
        evo_crystal = 1;

        add_dr_level = 0;
        ex_point = 0;
    }

    public List<int> unit_attribute
    {
        get;
        set;
    }
    public List<int> unit_series
    {
        get;
        set;
    }
    public List<int> unit_race
    {
        get;
        set;
    }

    public uint exp_id
    {
        get;
        set;
    }
    public int rank
    {
        get;
        set;
    }
    public uint evo_target
    {
        get;
        set;
    }
    public List<EvoItem> evo_items
    {
        get;
        set;
    }

    public List<Friend> friends;
    public List<UnitLevel> levels_property;
    public uint group;

    protected string _profile_race
    {
        get;
        set;
    }
    public string profile_race
    {
        get
        {
            // Example: id 5 gives "T21_N5_PROF_RACE"; the stored value is used when that key is
            // absent.
            string loc_id = "T21_N" + this.id + "_PROF_RACE";
            if (GalriVo.Text.Localization.ContainsString(loc_id) == true)
                return GalriVo.Text.Localization.GetString(loc_id);
            else
                return this._profile_race;
        }
        set { this._profile_race = value; }
    }

    protected string _profile_origin
    {
        get;
        set;
    }
    public string profile_origin
    {
        get
        {
            string loc_id = "T21_N" + this.id + "_PROF_ORIGIN";
            if (GalriVo.Text.Localization.ContainsString(loc_id) == true)
                return GalriVo.Text.Localization.GetString(loc_id);
            else
                return this._profile_origin;
        }
        set { this._profile_origin = value; }
    }

    protected string _profile_first_episode
    {
        get;
        set;
    }
    public string profile_first_episode
    {
        get
        {
            string loc_id = "T21_N" + this.id + "_PROF_FIRST_EPISODE";
            if (GalriVo.Text.Localization.ContainsString(loc_id) == true)
                return GalriVo.Text.Localization.GetString(loc_id);
            else
                return this._profile_first_episode;
        }
        set { this._profile_first_episode = value; }
    }

    protected string _profile_notable_associates
    {
        get;
        set;
    }
    public string profile_notable_associates
    {
        get
        {
            string loc_id = "T21_N" + this.id + "_PROF_NOTABLE_ASSOCIATES";
            if (GalriVo.Text.Localization.ContainsString(loc_id) == true)
                return GalriVo.Text.Localization.GetString(loc_id);
            else
                return this._profile_notable_associates;
        }
        set { this._profile_notable_associates = value; }
    }

    /// <summary>
    /// 0 means no default suit to getAllSuit and to the icon getters.
    /// </summary>
    public uint default_suit;
    public List<uint> suits;
    public int evo_crystal
    {
        get;
        set;
    }
    public int add_dr_level
    {
        get;
        set;
    }
    public int ex_point
    {
        get;
        set;
    }

    /// <summary>
    /// 0 is never treated as a suit, even when listed. Any other id matches either the default suit
    /// or an entry of suits, and a null suits list means no extra suits.
    /// </summary>
    public bool isMySuit(uint suitID)
    {
        if (suitID == 0)
            return false;

        if (this.default_suit == suitID)
            return true;

        if (this.suits == null)
            return false;

        foreach (uint cSuit in this.suits)
        {
            if (cSuit == suitID)
                return true;
        }

        return false;
    }

    /// <summary>
    /// Puts the default suit first when it is nonzero, then the listed suits in order, dropping
    /// repeats with a nested scan. Example: default 3 and suits [5, 3, 5] give [3, 5]. A 0 inside
    /// suits is kept, because only the default is checked for zero.
    /// </summary>
    public List<uint> getAllSuit()
    {
        List<uint> totalSuit = new List<uint>();
        if (this.default_suit > 0)
            totalSuit.Add(this.default_suit);

        if (this.suits != null)
        {
            foreach (uint s in this.suits)
            {
                bool hasSuit = false;
                foreach (uint t in totalSuit)
                {
                    if (t == s)
                    {
                        hasSuit = true;
                        break;
                    }
                }
                if (hasSuit == false)
                    totalSuit.Add(s);
            }
        }

        return totalSuit;
    }

    public string getIconName()
    {
        // Falls back to the unit's own icon.png when there is no default suit or it does not
        // resolve to a SuitContent.
        SuitContent iconSuit = null;
        if (this.default_suit > 0)
        {
            iconSuit = ContentManager.instance.findContent(this.default_suit, ContentType.Suit) as SuitContent;
        }

        if (iconSuit != null)
            return iconSuit.getIconName();

        return this.getResourceName("icon.png");
    }

    public string getSquareIconName()
    {
        // Same default-suit preference and fallback as getIconName, for square_icon.png.
        SuitContent iconSuit = null;
        if (this.default_suit > 0)
        {
            iconSuit = ContentManager.instance.findContent(this.default_suit, ContentType.Suit) as SuitContent;
        }

        if (iconSuit != null)
            return iconSuit.getSquareIconName();

        return this.getResourceName("square_icon.png");
    }

    public string getImageName()
    {
        // Same default-suit preference and fallback as getIconName, for image.png.
        SuitContent iconSuit = null;
        if (this.default_suit > 0)
        {
            iconSuit = ContentManager.instance.findContent(this.default_suit, ContentType.Suit) as SuitContent;
        }

        if (iconSuit != null)
            return iconSuit.getImageName();

        return this.getResourceName("image.png");
    }

    public UnitContent.UnitLevel getLevelProperty(int level)
    {
        // levels_property must be non-null. Returns the first entry whose level equals the
        // argument, or null.
        foreach (UnitContent.UnitLevel u in this.levels_property)
        {
            if (u.level == level)
                return u;
        }
        return null;
    }

    public ExpTableContent.Table getExpTable()
    {
        // An ExpTable content must be registered, because etl is dereferenced directly.
        ExpTableContent etl = ContentManager.instance.findContent(ContentType.ExpTable) as ExpTableContent;
        return etl.getExpTable(this.exp_id);
    }

    //loc
    public string getLocAbilityNameByIndex(int index)
    {
        // index must not be negative; an index at or past the count returns empty, and abilities
        // and its list must be set. Example: id 5 and index 2 give the key "T21_N5_AB_2_NAME".
        if (index >= this.abilities.abilities.Count)
            return string.Empty;
        
        string loc_key = "T21_N" + this.id + "_AB_" + index + "_NAME";
        if (GalriVo.Text.Localization.ContainsString(loc_key))
            return GalriVo.Text.Localization.GetString(loc_key);

        return this.abilities.abilities[index].name;
    }

    public string getLocAbilityNameByObj(AbilityData abilityData)
    {
        // Finds the object's position by identity, so the localized text follows list order; an
        // object outside this unit's list gives an empty string.
        for (int i = 0; i < this.abilities.abilities.Count; i++) {
            if(object.ReferenceEquals(abilityData, this.abilities.abilities[i]) == true)
                return this.getLocAbilityNameByIndex(i);
        }

        return string.Empty;
    }

    public string getLocAbilityDescByIndex(int index) {
        if (index >= this.abilities.abilities.Count)
            return string.Empty;

        // Same as the name variant, but with the "_DESC" key and the desc fallback.
        string loc_key = "T21_N" + this.id + "_AB_" + index + "_DESC";
        if (GalriVo.Text.Localization.ContainsString(loc_key))
            return GalriVo.Text.Localization.GetString(loc_key);

        return this.abilities.abilities[index].desc;
    }

    public string getLocAbilityDescByObj(AbilityData abilityData)
    {
        for (int i = 0; i < this.abilities.abilities.Count; i++) {
            if(object.ReferenceEquals(abilityData, this.abilities.abilities[i]) == true)
                return this.getLocAbilityDescByIndex(i);
        }

        return string.Empty;
    }

    /// <summary>
    /// Wrapper whose inner abilities list holds the AbilityData entries that the localization
    /// methods index.
    /// </summary>
    public AbilitiesData abilities;
}
