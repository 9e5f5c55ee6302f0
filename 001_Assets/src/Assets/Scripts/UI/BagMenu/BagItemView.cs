/*
 * Shows the bag's fragment inventory. For each id that UnitFragment.FragementType() returns, it
 * fills a numbered list slot with the unit's icon and the count held in the bag. It also writes a
 * localized, word-wrapped note about the item limit. Start loads the layout and then fills both
 * parts. OnAbout works back from a tapped slot's name to the same array index and opens a message
 * box with that fragment's localized description.
 */
using System;
using UnityEngine;
using P31RestKit;
using GalriVo.UIFramework;
using GalriVo.Utility.IO;
using GalriVo.Text;
using GalriVo.Utility.Tools;
using GalriVo.DoctorWho.Config;

public class BagItemView : ContentView
{
    /// <summary>
    /// Localization keys for the fragment descriptions; OnAbout picks one of these by fragment id.
    /// </summary>
    private readonly string FRAGMENT_ABOUT_RED = "id_fragment_about_red";
    private readonly string FRAGMENT_ABOUT_YELLOW = "id_fragment_about_yellow";
    private readonly string FRAGMENT_ABOUT_PINK = "id_fragment_about_pink";
    private readonly string FRAGMENT_ABOUT_BLACK = "id_fragment_about_black";
    private readonly string FRAGMENT_ABOUT_GREEN = "id_fragment_about_green";
    private readonly string FRAGMENT_ABOUT_BLUE = "id_fragment_about_blue";
    private readonly string FRAGMENT_ABOUT_OMEGA = "id_fragment_about_omega";
    private readonly string FRAGMENT_ABOUT_RASSILON = "id_fragment_about_rassilon";
    private readonly string FRAGMENT_ABOUT_INFINITY = "id_fragment_about_infinity";
    private readonly string FRAGMENT_ABOUT_PURPLE = "id_fragment_about_purple";
    private readonly string FRAGMENT_ABOUT_PAST = "id_fragment_about_past";
    private readonly string FRAGMENT_ABOUT_FUTURE = "id_fragment_about_future";
    
	public BagItemView(MainFrameScene parent) : base(parent)
	{
        // Registers this instance under the name BagItemView with UIEventBinder, as the other
        // views here do for their UIMethod handlers such as OnAbout.
        UIEventBinder.Register("BagItemView", this);
        this.m_AutoDestroyAnimation = false;
	}
	
	public override bool Start()
	{
		// Initial runs only when the layout loaded, because it looks up objects by path inside it;
		// on failure Start returns false and nothing is filled.
		if (LoadFromFile("UI/BagMenu/BagItemLayout", false))
		{
            Initial();
			return true;
		}
		
		return false;
	}

    private void Initial()
    {
        UpdateItem();
        UpdateItemLimit();
    }

    public void UpdateItem()
    {
        // Array index i maps to slot i + 1, so the first id fills listitem01. An id with no unit
        // content is skipped, and its slot keeps whatever the layout shows.
        for (int i = 0; i < UnitFragment.FragementType().Length; i++)
        {
            UnitContent unit_content = ContentManager.instance.findContent(UnitFragment.FragementType()[i], ContentType.Unit) as UnitContent;
            if (unit_content == null)
            {
                continue;
            }
            UIObject list_item = GetListItemPath(i + 1);
            UISprite icon = list_item.GetObjectByPath("button.item_icom") as UISprite;
            ResourceManager.HelperLoadTexture(icon, unit_content.getSquareIconName());
            UIText number = list_item.GetObjectByPath("button.number") as UIText;
            ItemData item_data = UserData.Instance.data.bag_data.GetItemByID(UnitFragment.FragementType()[i]);
            // An id absent from the bag shows 0 rather than leaving the text empty.
            if (item_data == null)
            {
                number.Text = "0";
            }
            else
            {
                number.Text = item_data.count.ToString();
            }
        }
    }

    private UIObject GetListItemPath(int id)
    {
        // Pads to two digits, e.g. 3 becomes listitem03 and 12 stays listitem12.
        string path = "item_list.listview_item.listitem" + id.ToString("00");
        return GetObjectByPath(path);
    }

    public void UpdateItemLimit()
    {
        UIText limit_text = GetObjectByPath("item_list.item_limit") as UIText;
        if (limit_text != null)
        {
            // Wrap width in characters, and the limit shown when no config content exists.
            int max_length = 40;
            int other_perk_credit_number = 20;

            // Other Perk
            ConfigContent config = (ConfigContent)ContentManager.instance.findContent(ContentType.Config);
            if (config != null)
            {
                other_perk_credit_number = config.time_fragment_limit;
            }

            // The localized template takes the limit as its first format argument before the text
            // is wrapped.
            string string_id = String.Format(Localization.GetString("id_tardis_items_limit"), other_perk_credit_number);

            limit_text.Text = GalriVo.Utility.Text.WordWrap.Wrap(string_id, max_length);
        }
    }

    [UIMethod("OnAbout")]
    public void OnAbout(UIObject receiver)
    {
        if (receiver == null)
        {
            return;
        }
        // The button's parent is the slot, so a name such as listitem03 yields 3 and index 2,
        // reversing the numbering of GetListItemPath. A name not of that form makes
        // Convert.ToInt32 throw.
        string parent_name = (receiver.Parent as UIObject).Name;
        int item_num = Convert.ToInt32(parent_name.Replace("listitem", string.Empty));
        string about_information = string.Empty;
        switch (UnitFragment.FragementType()[item_num - 1])
        {
            case 37: about_information = FRAGMENT_ABOUT_RED; break;
            case 38: about_information = FRAGMENT_ABOUT_YELLOW; break;
            case 39: about_information = FRAGMENT_ABOUT_PINK; break;
            case 40: about_information = FRAGMENT_ABOUT_BLACK; break;
            case 41: about_information = FRAGMENT_ABOUT_GREEN; break;
            case 42: about_information = FRAGMENT_ABOUT_BLUE; break;
            case 496: about_information = FRAGMENT_ABOUT_OMEGA; break;
            case 497: about_information = FRAGMENT_ABOUT_RASSILON; break;
            case 498: about_information = FRAGMENT_ABOUT_INFINITY; break;
            case 814: about_information = FRAGMENT_ABOUT_PURPLE; break;
            case 1311: about_information = FRAGMENT_ABOUT_PAST; break;
            case 1312: about_information = FRAGMENT_ABOUT_FUTURE; break;
        }
        // Ids not listed above leave the key empty, so no message box opens.
        if (about_information != string.Empty)
        {
            UIMessageBox tardis_success = new UIMessageBox(Localization.GetString(about_information), UIMessageBox.ShowButton.Ok);
            tardis_success.Start(true, true);
        }
    }
}
