/*
 * Fills the drop area of a battle result screen from the gifts in
 * UserData.Instance.data.giftdatalist. ComposeMenu sorts the gifts into three lists and hands each
 * to a layout method. Each layout method puts a cloned divider and a grid of cloned tiles, four
 * per row, into the drop frame, and returns the y where the next section starts. Every clone is
 * also queued in m_AnimationList, and StartShowingAnimation, called at the end of ComposeMenu,
 * fades the queued objects in one after another.
 */
using UnityEngine;
using stdCOMMUNICATION_DROPFRAMEWORK;
using stdCOMMUNICATION_GIFTFRAMEWORK;
using System.Collections.Generic;
using GalriVo.UIFramework;
using GalriVo.DropFramework;
using GalriVo;
using GalriVo.Utility.GoKitTween;

public class ResultDropMenu
{
    /// <summary>
    /// Owning result screen, the source of named objects, templates for cloning and the unit image
    /// helpers; every method depends on it being non-null, though only ComposeMenu checks.
    /// </summary>
    private ResultMenu m_Parent;
	/// <summary>
	/// Container that receives every divider and tile; it is set by ComposeMenu, which the layout
	/// methods rely on having run first.
	/// </summary>
	private UIObject m_DropFrame;
    /// <summary>
    /// Objects in the order they were added to the frame, which is also the order they fade in.
    /// </summary>
    private List<UIObject> m_AnimationList;


    // Constructor
    public ResultDropMenu(ResultMenu parent)
    {
        m_Parent = parent;
        m_AnimationList = new List<UIObject>();
    }

    /// <summary>
    /// Returns false and builds nothing if the parent or the "result_list.drop_frame" object is
    /// missing; otherwise lays out all sections, starts the fade-in and returns true.
    /// </summary>
    public bool ComposeMenu()
    {
        if (m_Parent != null)
        {
            m_DropFrame = m_Parent.GetObjectByPath("result_list.drop_frame");
            if (m_DropFrame != null)
            {
                m_DropFrame.isVisible = true;
                List<Gift> fragmentListInfo = new List<Gift>();
                List<Gift> characterListInfo = new List<Gift>();
                List<Gift> outfitListInfo = new List<Gift>();

                // Check to see if there is any item dropped during this battle
                UIObject nothingDrop = m_Parent.GetObjectByName("nothing_drop");
                if (nothingDrop != null)
                {
                    // The label depends only on whether the gift list is empty, not on how many
                    // gifts end up with a tile.
                    if (UserData.Instance.data.giftdatalist.Count == 0)
                    {
                        nothingDrop.isVisible = true;
                    }
                    else
                    {
                        nothingDrop.isVisible = false;
                    }
                }

                // Check to see if there is any dropping items
                foreach (Gift giftInfo in UserData.Instance.data.giftdatalist)
                {
                    // Only ITEM and CLOTH gifts are placed; gifts of any other main type are
                    // skipped.
                    if (giftInfo.GiftInfo.mainType == (uint)GiftMainType.ITEM)
                    {
                        // Time fragment and character items share the character section, one tile
                        // per gift with no merging.
                        if (giftInfo.GiftInfo.subType == (uint)ItemType.TIMEFRAGMENT || giftInfo.GiftInfo.subType == (uint)ItemType.CHARACTER)                       
                        {
                            characterListInfo.Add(giftInfo);
                        }
                        else if (giftInfo.GiftInfo.subType == (uint)ItemType.SPECIAL)
                        {
                            // Special items are merged by id: the first gift with an id stays in
                            // the list and later copies raise its "count" parameter. A first gift
                            // with no "count" counts as 1, so the second copy writes "2" and the
                            // third parses "2" and writes "3". int.Parse throws if an existing
                            // "count" is not a whole number.
                            bool found = false;
                            foreach (Gift compareInfo in fragmentListInfo)
                            {
                                if (compareInfo.GiftInfo.id == giftInfo.GiftInfo.id)
                                {
                                    int count = 1;
                                    string value;
                                    if (compareInfo.GiftParameters.TryGetValue("count", out value))
                                    {
                                        count = int.Parse(value);
                                    }
                                    count++;
                                    compareInfo.GiftParameters["count"] = count.ToString();
                                    found = true;
                                    break;
                                }
                            }
                            if (!found)
                            {
                                fragmentListInfo.Add(giftInfo);
                            }
                          
                        }
                        else if (giftInfo.GiftInfo.id == (uint)ItemID.TRACER)
                        {
                            // Increment the result
                            bool found = false;
                            foreach (Gift compareInfo in fragmentListInfo)
                            {
                                if (compareInfo.GiftInfo.id == giftInfo.GiftInfo.id)
                                {
                                    int count = 1;
                                    string value;
                                    if (compareInfo.GiftParameters.TryGetValue("count", out value))
                                    {
                                        count = int.Parse(value);
                                    }
                                    count++;
                                    compareInfo.GiftParameters["count"] = count.ToString();
                                    found = true;
                                    break;
                                }
                            }
                            if (!found)
                            {
                                fragmentListInfo.Add(giftInfo);
                            }
                        }
                    }
                    else if (giftInfo.GiftInfo.mainType == (uint)GiftMainType.CLOTH)
                    {
                        outfitListInfo.Add(giftInfo);
                    }
                }

                // The sections stack from startY = 725. Each section method returns the y for the
                // next one, so an empty section takes no space.
                float startX, startY;
                // Prepare Fragment section
                startX = 40;
                startY = 725;
                startY = PrepareFragmentLayout(fragmentListInfo, startX, startY);
                startY = PrepareCharacterLayout(characterListInfo, startX, startY);
                startY = PrepareOutfitLayout(outfitListInfo, startX, startY);


                StartShowingAnimation();


                return true;

            }
        }
        return false;
    }

    // Start the Animation Sequence
    public void StartShowingAnimation()
    {
        // Each object fades from alpha 0 to 1 over 0.5 s, starting 0.15 s after the one before it.
        // The sixth object (i = 5) starts at 0.75 s and is fully shown at 1.25 s.
        float delayShowing = 0.5f;
        float delayCharacterShowing = 0.15f;
        if (m_AnimationList.Count > 0)
        {
            for (int i = 0; i < m_AnimationList.Count; i++)
            {
                UIObject pObject = m_AnimationList[i];
                pObject.alpha = 0;
                // The tween config is taken from Factory and handed back once the tween has been
                // created from it.
                GoTweenConfig pConfig = Factory.PopConfig();
                Factory.CreateGoTo(pObject, delayShowing, pConfig.floatProp("alpha", 1, false).setDelay(delayCharacterShowing * i));
                Factory.PushConfig(pConfig);
            }
        }
    }

	/// <summary>
	/// Returns y unchanged when the list is empty. With 5 merged fragments and y = 725, the divider
	/// sits at (40, 725) and y becomes 735. The first row's tiles are centred at x = 106, 222, 338
	/// and 454, y = 685. The fifth tile starts a new row at y 615 (centre 565), and the method
	/// returns 615 − 170 = 445.
	/// </summary>
	private float PrepareFragmentLayout(List<Gift> fragments, float x, float y)
	{
		if (fragments.Count > 0)
		{
			UIObject divider = m_Parent.CloneObjectByNameFromTemplate("divider");
			if (divider != null)
			{
                m_AnimationList.Add(divider);
				divider.Name = "fragment_divider";
				UIText divider_text = divider.GetObjectByName("text") as UIText;
				if (divider_text != null)
				{
					divider_text.Text = "Time Fragments";
				}

				divider.SetPosition(x, y);
                
				m_DropFrame.AddObject(divider);
			}
			// Small gap
			y += (10);

			// Starting Pos
			int itemCount = 0;
			// Tiles advance 116 units each (100 plus this gap), and each row starts 16 units in
			// from x.
			float xGap = 16;
			float currentX = x + xGap;

			foreach (Gift fragment in fragments)
			{
				// Go Next Row if needed
				if (itemCount != 0 && (itemCount % 4) == 0)
				{
					y -= (120);
					currentX = x + xGap;
				}
				UIObject drop_fragment = m_Parent.CloneObjectByNameFromTemplate("drop_fragment");
				if (drop_fragment != null)
				{
                    m_AnimationList.Add(drop_fragment);
					// The name is unique within the section because merging left one gift per id.
					drop_fragment.Name = "fragment_"+fragment.GiftInfo.id;

					UISprite fragment_img = drop_fragment.GetObjectByName("img_fragment") as UISprite;
					if (fragment_img != null)
					{
                        UnitContent content = (UnitContent)ContentManager.instance.findContent(fragment.GiftInfo.id, ContentType.Unit);
                        if (content != null)
						    ResourceManager.HelperLoadTexture(fragment_img, content.getSquareIconName());
					}

					string strCount;
					if (fragment.GiftParameters.TryGetValue("count", out strCount))
					{
						int count = int.Parse(strCount);
						// Single items keep the count group in its template state; only counts
						// above 1 are shown.
						if (count > 1)
						{
							UIObject countGroup = drop_fragment.GetObjectByName("count_group");
							if (countGroup != null)
							{
								countGroup.isVisible = true;
								UIText countText = countGroup.GetObjectByName("count") as UIText;
								if (countText != null)
								{
									countText.Text = strCount;
								}
							}
						}
					}
                    // The background is 150x150, lets align it to center
					drop_fragment.SetPosition(currentX + 50, y-50);

					m_DropFrame.AddObject(drop_fragment);

					currentX = currentX + 100 + xGap;
				}

				itemCount++;
			}

			// Moving downward
			y -= (170);
		}
		return y;

	}

	/// <summary>
	/// Uses the same grid arithmetic as the fragment section, one tile per gift. The head icon,
	/// background and attribute image are set only when a unit content is found for the id.
	/// </summary>
	private float PrepareCharacterLayout(List<Gift> characters, float x, float y)
	{
		if (characters.Count > 0)
		{
			UIObject divider = m_Parent.CloneObjectByNameFromTemplate("divider");
			if (divider != null)
			{
                m_AnimationList.Add(divider);
				divider.Name = "character_divider";
				UIText divider_text = divider.GetObjectByName("text") as UIText;
				if (divider_text != null)
				{
					divider_text.Text = "Characters";
				}
				
				divider.SetPosition(x, y);
				
				m_DropFrame.AddObject(divider);
			}
			// Small gap
			y += (10);
			
			// Starting Pos
			int itemCount = 0;
			float xGap = 16;
			float currentX = x + xGap;
			
			foreach (Gift character in characters)
			{
				// Go Next Row if needed
				if (itemCount != 0 && (itemCount % 4) == 0)
				{
					y -= (120);
					currentX = x + xGap;
				}    

				UIObject drop_unit = m_Parent.CloneObjectByNameFromTemplate("drop_unit");
				if (drop_unit != null)
				{
                    m_AnimationList.Add(drop_unit);
					// The id and the tile index are joined as text, so repeated ids still get
					// distinct names.
					drop_unit.Name = "character_"+character.GiftInfo.id+itemCount;
					
					UISprite fragment_img = drop_unit.GetObjectByName("img_head") as UISprite;
					if (fragment_img != null)
					{
						UnitContent content = (UnitContent)ContentManager.instance.findContent(character.GiftInfo.id, ContentType.Unit);
						if (content != null)
						{
							ResourceManager.HelperLoadTexture(fragment_img, content.getSquareIconName());
							// The background and attribute images are set only when the image
							// sprite and the unit content both exist, along with the icon.
							m_Parent.SetupUnitBackGroundTypeImage(content, drop_unit);
							m_Parent.SetUnitAttributeTypeImage(content, drop_unit.GetObjectByName("unit_attribute"));
						}
					}
					
					// The background is 150x150, lets align it to center
					drop_unit.SetPosition(currentX + 50, y-50);
					
					m_DropFrame.AddObject(drop_unit);
					
					currentX = currentX + 100 + xGap;
				}
				itemCount++;
			}
			
			// Moving downward
			y -= (170);
		}
		return y;
	}

	/// <summary>
	/// Uses the same grid arithmetic as the other sections, one tile per cloth gift, with the icon
	/// taken from the suit content for the id.
	/// </summary>
	private float PrepareOutfitLayout(List<Gift> outfits, float x, float y)
	{
		if (outfits.Count > 0)
		{
			UIObject divider = m_Parent.CloneObjectByNameFromTemplate("divider");
			if (divider != null)
			{
                m_AnimationList.Add(divider);
				divider.Name = "outfit_divider";
				UIText divider_text = divider.GetObjectByName("text") as UIText;
				if (divider_text != null)
				{
					divider_text.Text = "Outfits";
				}
				
				divider.SetPosition(x, y);
				
				m_DropFrame.AddObject(divider);
			}
			// Small gap
			y += (10);
			
			// Starting Pos
			int itemCount = 0;
			float xGap = 16;
			float currentX = x + xGap;
			
			foreach (Gift outfit in outfits)
			{
				// Go Next Row if needed
				if (itemCount != 0 && (itemCount % 4) == 0)
				{
					y -= (120);
					currentX = x + xGap;
				}    
				
				UIObject drop_unit = m_Parent.CloneObjectByNameFromTemplate("outfit");
				if (drop_unit != null)
				{
                    m_AnimationList.Add(drop_unit);
					drop_unit.Name = "outfit_"+outfit.GiftInfo.id+itemCount;
					
					UISprite fragment_img = drop_unit.GetObjectByName("image") as UISprite;
					if (fragment_img != null)
					{
						// Outfits are looked up as suit content, not unit content, so the same id
						// can refer to different content here.
						SuitContent content = (SuitContent)ContentManager.instance.findContent(outfit.GiftInfo.id, ContentType.Suit);
						if (content != null)
						{
							ResourceManager.HelperLoadTexture(fragment_img, content.getSquareIconName());
						}
					}
					
					// The background is 150x150, lets align it to center
					drop_unit.SetPosition(currentX + 50, y-50);
					
					m_DropFrame.AddObject(drop_unit);
					
					currentX = currentX + 100 + xGap;
				}
				itemCount++;
			}
			
			// Moving downward
			y -= (170);
		}
		// The y returned after the last section is not used by ComposeMenu.
		return y;
	}
}
