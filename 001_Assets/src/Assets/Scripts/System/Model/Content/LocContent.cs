/*
 * Lists localization languages and fonts; both lists start empty. The language and font lookups
 * match when the requested code appears anywhere inside the stored text, not only when the two are
 * equal.
 */
using System;
using System.Collections.Generic;

public class LocContent : BaseContent
{
    public List<LocContent.LocFontData> loc_font = new List<LocContent.LocFontData>();

    public List<LocContent.LocLangData> loc_lang = new List<LocContent.LocLangData>();

    public LocContent()
    {
    }

    /// <summary>
    /// Returns the json of the first available language whose name contains lang, so "en" matches
    /// "en_US"; an empty string when none does.
    /// </summary>
    public string getLangJson(string lang)
    {
        using (List<LocContent.LocLangData>.Enumerator enumerator = this.loc_lang.GetEnumerator())
        {
            while (enumerator.MoveNext())
            {
                LocContent.LocLangData current = enumerator.Current;
                if (current.name.IndexOf(lang) >= 0 && current.available)
                {
                    return current.json;
                }
            }
        }
        return string.Empty;
    }

    /// <summary>
    /// Collects every font that has at least one language entry containing lang; the enable flag is
    /// not checked.
    /// </summary>
    public List<LocContent.LocFontData> getLangFonts(string lang)
    {
        List<LocContent.LocFontData> list = new List<LocContent.LocFontData>();
        foreach (LocContent.LocFontData current in this.loc_font)
        {
            bool flag = false;
            foreach (string text in current.languages)
            {
                if (text.IndexOf(lang) >= 0)
                {
                    flag = true;
                    break;
                }
            }
            if (flag)
            {
                list.Add(current);
            }
        }
        return list;
    }

    public class LocFontData
    {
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

        public string definition
        {
            get;
            set;
        }

        public bool enable
        {
            get;
            set;
        }

        public List<string> languages = new List<string>();

        public string getFontImageName()
        {
            // Built from the numeric id, so id 3 gives "Font_3.png".
            return "Font_" + this.id.ToString() + ".png";
        }
    }

    public class LocLangData
    {
        public string name
        {
            get;
            set;
        }

        public string json
        {
            get;
            set;
        }

        public bool available
        {
            get;
            set;
        }
    }
}
