/*
 * Holds game-wide configuration tables as nested record types and offers lookups over them. The
 * constructor leaves every public list unset, so each lookup first checks for null and then scans
 * linearly, returning the first entry whose key matches. Depending on the method, a missing key
 * gives null, an empty string, an empty list, "none" or 0. Argument and event values are stored as
 * strings; the WithInt and WithFloat wrappers parse them on demand on top of the string lookups.
 * Product picks its crystal count per client platform through reflection.
 */
using System;
using System.Collections.Generic;
using Content;
using GalriVo;
using GalriVo.Loc;
using GalriVo.Text;

public class ConfigContent : BaseContent
{
    /// <summary>
    /// Pairs an integer id with a float damage value; Property keeps a list of these in damage_ref.
    /// </summary>
    public class DamageRef
    {
        public int id {
            get;
            set;
        }

        public float damage {
            get;
            set;
        }
        public DamageRef()
        {
        }
    }

    /// <summary>
    /// One row shared by the attribute, race and type tables; getAttrProperty, getRaceProperty and
    /// getTypeProperty match on its id.
    /// </summary>
    public class Property
    {
        /// <summary>
        /// Has no initializer, so it is null unless assigned.
        /// </summary>
        public List<ConfigContent.DamageRef> damage_ref;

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

        public uint color
        {
            get;
            set;
        }

        public Property()
        {
            // color starts at 0 unless the loaded data sets it.
            this.color = 0u;
        }
    }

    /// <summary>
    /// Named group of strings; getScrollingTextList matches name case-insensitively and returns
    /// list.
    /// </summary>
    public class ScrollingData
    {
        public List<string> list;

        public string name
        {
            get;
            set;
        }

        public ScrollingData()
        {
        }
    }

    /// <summary>
    /// Pairs an ability id string with a gmcommand string; nothing in this class reads them.
    /// </summary>
    public class AbilityCfg
    {
        public string id
        {
            get;
            set;
        }

        public string gmcommand
        {
            get;
            set;
        }

        public AbilityCfg()
        {
        }
    }

    /// <summary>
    /// Store product with one product id and one crystal count for each of five platform prefixes,
    /// plus a fallback count in _crystal.
    /// </summary>
    public class Product
    {
        public string name
        {
            get;
            set;
        }

        public string apple_product_id
        {
            get;
            set;
        }

        public string android_product_id
        {
            get;
            set;
        }

        public string amazon_product_id
        {
            get;
            set;
        }

        public string facebook_product_id
        {
            get;
            set;
        }

        public string samsung_product_id
        {
            get;
            set;
        }

        public int apple_product_crystal
        {
            get;
            set;
        }

        public int android_product_crystal
        {
            get;
            set;
        }

        public int amazon_product_crystal
        {
            get;
            set;
        }

        public int facebook_product_crystal
        {
            get;
            set;
        }

        public int samsung_product_crystal
        {
            get;
            set;
        }

        public int available
        {
            get;
            set;
        }

        public int onsale
        {
            get;
            set;
        }

        /// <summary>
        /// Fallback crystal count, written here only by the crystal setter; the getter uses it when
        /// the platform-specific count is missing or 0.
        /// </summary>
        protected int _crystal
        {
            get;
            set;
        }

        public int crystal
        {
            get
            {
                // The platform string chooses which per-platform property is read.
                string platform = GalriVo.DoctorWho.Config.AppInformation.ClientPlatform;
                // "ios" is renamed to "apple" so that the built name matches
                // apple_product_crystal.
                if (platform == "ios")
                {
                    platform = "apple";
                }
                // Builds the property name; for example "android" becomes
                // "android_product_crystal".
                string propertyName = platform + "_product_crystal";
                int result = this._crystal;
                try
                {
                    // Reflection reads the matching int property; for a platform with no such
                    // property, GetProperty returns null and the call throws.
                    result = (int)this.GetType().GetProperty(propertyName).GetValue(this, null);
                }
                catch (Exception)
                {
                    // Any failure of the reflective read, such as an unknown platform, falls back
                    // to _crystal.
                    result = this._crystal;
                }
                // A count of 0 counts as no value, so _crystal is used instead; on "ios" with
                // apple_product_crystal 120 the result is 120, and with 0 it is _crystal.
                if (result == 0)
                {
                    result = this._crystal;
                }
                return result;
            }
            set
            {
                // The setter only writes the fallback, so a nonzero per-platform count still wins
                // over a value assigned here.
                this._crystal = value;
            }
        }

        /// <summary>
        /// Every product id starts empty and every per-platform count starts at 0, so until data
        /// overwrites them the crystal getter returns _crystal.
        /// </summary>
        public Product()
        {
            this.apple_product_id = string.Empty;
            this.android_product_id = string.Empty;
            this.amazon_product_id = string.Empty;
            this.facebook_product_id = string.Empty;
            this.samsung_product_id = string.Empty;
            this.apple_product_crystal = 0;
            this.android_product_crystal = 0;
            this.amazon_product_crystal = 0;
            this.facebook_product_crystal = 0;
            this.samsung_product_crystal = 0;
        }
    }

    /// <summary>
    /// Reward for one day; getDailyBonus matches on day and returns the first matching entry.
    /// </summary>
    public class DailyBonus
    {
        public uint item_id
        {
            get;
            set;
        }

        public uint item_type
        {
            get;
            set;
        }

        public int day
        {
            get;
            set;
        }

        public int count
        {
            get;
            set;
        }

        public DailyBonus()
        {
        }
    }

    /// <summary>
    /// Name and value pair nested under an Argument; getArgumentDetail matches on name.
    /// </summary>
    public class ArgumentDetail
    {
        public string name
        {
            get;
            set;
        }

        public string value
        {
            get;
            set;
        }

        public ArgumentDetail()
        {
        }
    }

    /// <summary>
    /// Named configuration value with optional sub-values; detail starts as an empty list rather
    /// than null.
    /// </summary>
    public class Argument
    {
        public List<ConfigContent.ArgumentDetail> detail = new List<ConfigContent.ArgumentDetail>();

        public string name
        {
            get;
            set;
        }

        public string value
        {
            get;
            set;
        }

        public Argument()
        {
        }
    }

    /// <summary>
    /// Detail entry of an EventOf; getEventOfDetail returns value and passes times back through its
    /// out parameter.
    /// </summary>
    public class EventOfDetail
    {
        public string name
        {
            get;
            set;
        }

        public string value
        {
            get;
            set;
        }

        public string times
        {
            get;
            set;
        }

        public EventOfDetail()
        {
        }
    }

    /// <summary>
    /// Named event whose detail entries start as an empty list.
    /// </summary>
    public class EventOf
    {
        public List<ConfigContent.EventOfDetail> detail = new List<ConfigContent.EventOfDetail>();

        public string name
        {
            get;
            set;
        }

        public EventOf()
        {
        }
    }

    /// <summary>
    /// Maps a platform id to a display name for getPlatformName, which LevelContent.getTVLink
    /// relies on.
    /// </summary>
    public class Platform
    {
        public string id
        {
            get;
            set;
        }

        public string name
        {
            get;
            set;
        }

        public Platform()
        {
        }
    }

    /// <summary>
    /// Like the other lists here, the three Property tables have no initializer and stay null until
    /// assigned.
    /// </summary>
    public List<ConfigContent.Property> info_attribute;

    public List<ConfigContent.Property> info_race;

    public List<ConfigContent.Property> info_type;

    public List<ConfigContent.Product> product_list;

    public List<ConfigContent.AbilityCfg> abilities;

    public List<ConfigContent.ScrollingData> scrolling_data;

    public List<ConfigContent.Argument> argument_list;

    public List<ConfigContent.EventOf> event_list;

    public List<ConfigContent.Platform> platform_list;

    /// <summary>
    /// A plain stored value set to 0 by the constructor, unlike the three limits below, which are
    /// read from argument_list.
    /// </summary>
    public int time_fragment_limit
    {
        get;
        set;
    }

    /// <summary>
    /// Read on every access from the argument named "team_slot_limit"; a missing or non-integer
    /// value yields 0. doctor_count and companion_count work the same way with their own names.
    /// </summary>
    public int team_slot_limit
    {
        get
        {
            return this.getArgumentWithInt("team_slot_limit");
        }
    }

    public int doctor_count
    {
        get
        {
            return this.getArgumentWithInt("doctor_count");
        }
    }

    public int companion_count
    {
        get
        {
            return this.getArgumentWithInt("companion_count");
        }
    }

    public List<ConfigContent.DailyBonus> daily_bonus;

    public ConfigContent()
    {
        this.time_fragment_limit = 0;
    }

    /// <summary>
    /// Linear scan for the first entry with the given id; null when the table is unset or has no
    /// match. getRaceProperty and getTypeProperty do the same on their own tables.
    /// </summary>
    public ConfigContent.Property getAttrProperty(uint id)
    {
        if (this.info_attribute == null)
        {
            return null;
        }
        using (List<ConfigContent.Property>.Enumerator enumerator = this.info_attribute.GetEnumerator())
        {
            while (enumerator.MoveNext())
            {
                ConfigContent.Property current = enumerator.Current;
                if (current.id == id)
                {
                    return current;
                }
            }
        }
        return null;
    }

    public ConfigContent.Property getRaceProperty(uint id)
    {
        if (this.info_race == null)
        {
            return null;
        }
        using (List<ConfigContent.Property>.Enumerator enumerator = this.info_race.GetEnumerator())
        {
            while (enumerator.MoveNext())
            {
                ConfigContent.Property current = enumerator.Current;
                if (current.id == id)
                {
                    return current;
                }
            }
        }
        return null;
    }

    public ConfigContent.Property getTypeProperty(uint id)
    {
        if (this.info_type == null)
        {
            return null;
        }
        using (List<ConfigContent.Property>.Enumerator enumerator = this.info_type.GetEnumerator())
        {
            while (enumerator.MoveNext())
            {
                ConfigContent.Property current = enumerator.Current;
                if (current.id == id)
                {
                    return current;
                }
            }
        }
        return null;
    }

    /// <summary>
    /// Group names are compared case-insensitively by lowering both sides.
    /// </summary>
    public List<string> getScrollingTextList(string group)
    {
        // This empty list is returned when the table is unset or no group matches; a match returns
        // the stored list itself, so changes the caller makes reach the configuration.
        List<string> list = new List<string>();
        if (this.scrolling_data == null)
        {
            return list;
        }
        using (List<ConfigContent.ScrollingData>.Enumerator enumerator = this.scrolling_data.GetEnumerator())
        {
            while (enumerator.MoveNext())
            {
                ConfigContent.ScrollingData current = enumerator.Current;
                if (current.name.ToLower() == group.ToLower())
                {
                    return current.list;
                }
            }
        }
        return list;
    }

    /// <summary>
    /// Exact, case-sensitive name match where the first match wins; returns an empty string when
    /// the list is unset or the name absent. The typed wrappers below parse this string.
    /// </summary>
    public string getArgument(string name)
    {
        if (this.argument_list == null)
        {
            return string.Empty;
        }
        using (List<ConfigContent.Argument>.Enumerator enumerator = this.argument_list.GetEnumerator())
        {
            while (enumerator.MoveNext())
            {
                ConfigContent.Argument current = enumerator.Current;
                if (current.name == name)
                {
                    return current.value;
                }
            }
        }
        return string.Empty;
    }

    public int getArgumentWithInt(string name)
    {
        string argument = this.getArgument(name);
        int result = 0;
        // TryParse leaves 0 on failure, so "12" gives 12 while "abc", "" or a missing name give 0;
        // the return value of TryParse is ignored.
        int.TryParse(argument, out result);
        return result;
    }

    public float getArgumentWithFloat(string name)
    {
        string argument = this.getArgument(name);
        float result = 0f;
        // Same fallback as the int version: unparsable text yields 0f.
        float.TryParse(argument, out result);
        return result;
    }

    /// <summary>
    /// Returns the whole Argument entry so its detail list can be searched; null when the list is
    /// unset or the name absent.
    /// </summary>
    public ConfigContent.Argument getArgumentData(string name)
    {
        if (this.argument_list == null)
        {
            return null;
        }
        using (List<ConfigContent.Argument>.Enumerator enumerator = this.argument_list.GetEnumerator())
        {
            while (enumerator.MoveNext())
            {
                ConfigContent.Argument current = enumerator.Current;
                if (current.name == name)
                {
                    return current;
                }
            }
        }
        return null;
    }

    /// <summary>
    /// Two-step lookup: finds the argument by name, then the first detail whose name equals key; an
    /// empty string if either step fails.
    /// </summary>
    public string getArgumentDetail(string name, string key)
    {
        ConfigContent.Argument argumentData = this.getArgumentData(name);
        if (argumentData != null)
        {
            foreach (ConfigContent.ArgumentDetail current in argumentData.detail)
            {
                if (current.name == key)
                {
                    return current.value;
                }
            }
        }
        return string.Empty;
    }

    /// <summary>
    /// Parsing follows getArgumentWithInt, so missing or unparsable text gives 0; the float version
    /// below does the same with 0f.
    /// </summary>
    public int getArgumentDetailWithInt(string name, string key)
    {
        string argumentDetail = this.getArgumentDetail(name, key);
        int result = 0;
        int.TryParse(argumentDetail, out result);
        return result;
    }

    public float getArgumentDetailWithFloat(string name, string key)
    {
        string argumentDetail = this.getArgumentDetail(name, key);
        float result = 0f;
        float.TryParse(argumentDetail, out result);
        return result;
    }

    /// <summary>
    /// First event whose name matches exactly, or null.
    /// </summary>
    public ConfigContent.EventOf getEventOfData(string name)
    {
        if (this.event_list == null)
        {
            return null;
        }
        using (List<ConfigContent.EventOf>.Enumerator enumerator = this.event_list.GetEnumerator())
        {
            while (enumerator.MoveNext())
            {
                ConfigContent.EventOf current = enumerator.Current;
                if (current.name == name)
                {
                    return current;
                }
            }
        }
        return null;
    }

    public string getEventOfDetail(string name, string key, out string times)
    {
        // times is cleared first, so the out parameter is assigned even when nothing matches.
        times = string.Empty;
        ConfigContent.EventOf eventOfData = this.getEventOfData(name);
        if (eventOfData != null)
        {
            foreach (ConfigContent.EventOfDetail current in eventOfData.detail)
            {
                if (current.name == key)
                {
                    times = current.times;
                    // On a match, both the value and its times string are handed back.
                    return current.value;
                }
            }
        }
        return string.Empty;
    }

    /// <summary>
    /// Same search as getEventOfDetail, but returns only times, or an empty string when nothing is
    /// found.
    /// </summary>
    public string getEventOfDetailTimes(string name, string key)
    {
        ConfigContent.EventOf eventOfData = this.getEventOfData(name);
        if (eventOfData != null)
        {
            foreach (ConfigContent.EventOfDetail current in eventOfData.detail)
            {
                if (current.name == key)
                {
                    return current.times;
                }
            }
        }
        return string.Empty;
    }

    /// <summary>
    /// Parses the value from getEventOfDetail and passes times through unchanged; a failed parse
    /// gives 0, and 0f in the float version.
    /// </summary>
    public int getEventOfDetailWithInt(string name, string key, out string times)
    {
        string eventOfDetail = this.getEventOfDetail(name, key, out times);
        int result = 0;
        int.TryParse(eventOfDetail, out result);
        return result;
    }

    public float getEventOfDetailWithFloat(string name, string key, out string times)
    {
        string eventOfDetail = this.getEventOfDetail(name, key, out times);
        float result = 0f;
        float.TryParse(eventOfDetail, out result);
        return result;
    }

    /// <summary>
    /// Returns "none" rather than null or empty when the table is unset or the id unknown, so
    /// callers can call string methods on the result.
    /// </summary>
    public string getPlatformName(string id)
    {
        if (this.platform_list == null)
        {
            return "none";
        }
        using (List<ConfigContent.Platform>.Enumerator enumerator = this.platform_list.GetEnumerator())
        {
            while (enumerator.MoveNext())
            {
                ConfigContent.Platform current = enumerator.Current;
                if (current.id == id)
                {
                    return current.name;
                }
            }
        }
        return "none";
    }

    /// <summary>
    /// First bonus whose day equals the argument, or null; an entry that repeats an earlier day is
    /// never returned.
    /// </summary>
    public ConfigContent.DailyBonus getDailyBonus(int day)
    {
        if (this.daily_bonus == null)
        {
            return null;
        }
        using (List<ConfigContent.DailyBonus>.Enumerator enumerator = this.daily_bonus.GetEnumerator())
        {
            while (enumerator.MoveNext())
            {
                ConfigContent.DailyBonus current = enumerator.Current;
                if (current.day == day)
                {
                    return current;
                }
            }
        }
        return null;
    }
}
