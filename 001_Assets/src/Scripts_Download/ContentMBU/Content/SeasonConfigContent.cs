/*
 * Holds season configuration. Each Season binds to a season name and carries crystal costs, image
 * ids, play and roll availability, roll data and per-character roll chances. getPassCrystal starts
 * from basic_crystal and lowers it to the smallest SeasonCrystal value bound to any of the given
 * season names. The outer content finds seasons by bind_season, and isAvailableSeason also
 * requires a nonzero available_play. Image names come from SeasonImage contents looked up through
 * ContentManager, and are empty when none is found.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

public class SeasonConfigContent : BaseContent
{
    public class Season
    {
        public class SeasonCrystal
        {
            public SeasonCrystal()
            {
            }

            public int id
            {
                get;
                set;
            }

            public string name
            {
                get;
                set;
            }

            public string bind_season
            {
                get;
                set;
            }

            public int crystal
            {
                get;
                set;
            }
        }

        public class CharacterChance
        {
            public CharacterChance()
            {
            }

            public uint id
            {
                get;
                set;
            }

            public float chance
            {
                get;
                set;
            }
        }

        public Season()
        {
        }

        public int id
        {
            get;
            set;
        }
        public string name
        {
            get;
            set;
        }

        protected string _title;
        public string title
        {
            get
            {
                // Localization of the stored title is handed to ContentHelper.getLocLevelPackName.
                return ContentHelper.getLocLevelPackName(this._title);
            }
            set { this._title = value; }
        }

        protected string _product_name;
        public string product_name
        {
            get
            {
                // The key is built from the raw stored product name, not from an id; "Winter"
                // gives "SEASON_Winter".
                string loc_id = "SEASON_" + this._product_name;
                if (GalriVo.Text.Localization.ContainsString(loc_id) == true)
                    return GalriVo.Text.Localization.GetString(loc_id);
                else
                    return this._product_name;
            }

            set { this._product_name = value; }
        }
        public string bind_season
        {
            get;
            set;
        }
        public int basic_crystal
        {
            get;
            set;
        }
        /// <summary>
        /// Enumerated by getPassCrystal without a null check, so it must be set before that call.
        /// </summary>
        public List<SeasonCrystal> season_crystal;
        public uint season_image_id
        {
            get;
            set;
        }
        public uint roll_image_id
        {
            get;
            set;
        }
        public int available_play
        {
            get;
            set;
        }
        public int available_roll
        {
            get;
            set;
        }

        public DropData roll_data
        {
            get;
            set;
        }

        public int getPassCrystal(List<string> seasonList)
        {
            // The list overload copies to an array and delegates to the array overload.
            return this.getPassCrystal(seasonList.ToArray());
        }

        public int getPassCrystal(string[] seasonList)
        {
            // Worked example: basic_crystal 100, entries (A, 80) and (B, 60), and seasonList [A,
            // B]. A lowers 100 to 80 and B lowers 80 to 60, so the result is 60. An entry at or
            // above the running value never applies, and an empty list returns basic_crystal.
            int passCrystal = this.basic_crystal;
            foreach (string season in seasonList)
            {
                foreach (SeasonCrystal seasonData in this.season_crystal)
                {
                    if (season == seasonData.bind_season && seasonData.crystal < passCrystal)
                    {
                        passCrystal = seasonData.crystal;
                        // Stops at the first entry for this season that lowers the value, so a
                        // lower entry for the same season further down is not reached in this
                        // pass.
                        break;
                    }
                }
            }

            return passCrystal;
        }

        public string getPlaySeasonImageName()
        {
            // No zero check here, unlike the other image getters; a null or wrongly typed lookup
            // result gives an empty name.
            SeasonImageContent image = ContentManager.instance.findContent(this.season_image_id, ContentType.SeasonImage) as SeasonImageContent;
            if (image != null)
                return image.getImageName();

            return String.Empty;
        }

        public string getRollSeasonImageName()
        {
            SeasonImageContent image = ContentManager.instance.findContent(this.roll_image_id, ContentType.SeasonImage) as SeasonImageContent;
            if (image != null)
                return image.getImageName();

            return String.Empty;
        }

        public float pa_suit;
        /// <summary>
        /// Created empty, so getAdditionRollChance can enumerate it even when no chances were
        /// loaded.
        /// </summary>
        public List<CharacterChance> pa_character = new List<CharacterChance>();
        /// <summary>
        /// Returns the chance of the first pa_character entry whose id equals attribute, or 0 when
        /// none does.
        /// </summary>
        public float getAdditionRollChance(uint attribute)
        {
            foreach (CharacterChance cc in this.pa_character)
            {
                if (cc.id == attribute)
                    return cc.chance;
            }

            return 0;
        }
    }

    public SeasonConfigContent()
    {
    }

    public List<Season> season_data;

    public bool isAvailableSeason(string seasonName)
    {
        // season_data must be set. The loop scans every season, so a later entry with the same
        // name and a nonzero available_play still counts.
        foreach (SeasonConfigContent.Season s in this.season_data)
        {
            if (s.bind_season == seasonName && s.available_play != 0)
                return true;
        }
        return false;
    }

    /// <summary>
    /// Returns the first season bound to the name regardless of available_play; null when none
    /// matches.
    /// </summary>
    public SeasonConfigContent.Season getSeasonData(string bindSeason)
    {
        foreach (SeasonConfigContent.Season s in this.season_data)
        {
            if (s.bind_season == bindSeason)
            {
                return s;
            }
        }
        return null;
    }
}
