/*
 * Shows a detail page for one unit in the bag menu: its name, character image, a scrollable
 * profile list and a skill panel whose layout depends on the unit's type. Start loads the layout
 * and fills the page through InitDoctorInfo, which calls UpdateDoctorInfo, which in turn calls
 * LoadCharacterProfile; Start also registers the back handler that End removes. The profile list
 * is built by pushing title and content items one at a time, and ShowListView then binds the draw,
 * restore and scroll callbacks. A suit picked in the outfit box comes back through
 * CallBackFromChangeOutfitBox, which saves the choice and reloads the image.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using GalriVo.UIFramework;
using GalriVo.Text;
using GalriVo.Utility;
using GalriVo.Utility.Text;
using GalriVo.Utility.Tools;


public class BagDoctorInfoView : ContentView
{
	/// <summary>
	/// Used by BackToBagDoctorMenu to hide and re-enable the sliding menu after switching to
	/// BagDoctorMenu.
	/// </summary>
	private MainFrameScene	parent;
	private UnitData 		unitData;
	
	/// <summary>
	/// Both are looked up in InitDoctorInfo, and UpdateDoctorInfo reads child widgets from them, so
	/// UpdateDoctorInfo must not run before InitDoctorInfo.
	/// </summary>
	private UIObject intro_view;
	private UIObject skill_view;
	
	/// <summary>
	/// Null until UpdateDoctorInfo runs, which is why ScrollUp and ScrollDown check it first.
	/// </summary>
	private UIListView m_ProfileListView;
	private UIObject scroll;
	
	
	/// <summary>
	/// Suit id whose image is shown; set from the unit's worn suit and again by the outfit box
	/// callback.
	/// </summary>
	private uint m_CurrentClothes;

	/// <summary>
	/// An image whose bound height exceeds this after loading gets scale 0.9, e.g. a height of 700
	/// gets scaled, while 650 does not.
	/// </summary>
	int Max_Height = 650;
	
	public BagDoctorInfoView(MainFrameScene parent,UnitData data):base(parent)
	{
		this.unitData = data;
		this.parent = parent;
		
		// Registers this instance with UIEventBinder under the view name, alongside the [UIMethod]
		// handlers declared in this class.
		UIEventBinder.Register( "BagDoctorInfoView", this);
	}
	
	public override bool Start()
	{			
		// The layout must load before any widget lookup; on failure Start returns false without
		// filling the page or registering the back handler.
		if( LoadFromFile( "UI/BagMenu/BagDoctorInfoView" ) )
		{
			base.Start();
			
			InitDoctorInfo();
			InitNewLogo();
			// Paired with the UnRegister in End, so the back handler is removed when the view
			// ends.
			UIBackButtonManager.Register(BackToBagDoctorMenu);
						
			return true;
		}
		return false;				
	}
	public override void UIModifyByResolution(SceneManager.ScreenType now_resolution)
	{
		// Only the TYPE_0_56 screen type moves the back bar, to the y that GetPositionByScreen
		// returns for bottom alignment with offset 10.
		if (now_resolution == SceneManager.ScreenType.TYPE_0_56 )
		{
			float y = SceneManager.instance.GetPositionByScreen(SceneManager.SceneVerticalAlign.Bottom, 10);
			GetObjectByPath("back_bar").SetPosition(0, y);				
		}			
	}
	
	public override void End()
	{
		UIBackButtonManager.UnRegister(BackToBagDoctorMenu);
		base.End();
	}
	
	/// <summary>
	/// Queues every suit file of this unit for loading and refills the page once ContentManager
	/// reports zero files remaining; with no suits it calls the progress handler directly with zero
	/// so the refill still happens.
	/// </summary>
	protected void LoadAllSuit()
	{
		bool bNeedDownloaded = false;
		
		UnitContent unit = (UnitContent)ContentManager.instance.findContent(unitData.id,ContentType.Unit);
		if ( unit != null )
		{
			List<uint> suits = unit.getAllSuit();
			
			//if the unit has any appearance suit, download all of them
			if( suits.Count > 0 )
			{
				bNeedDownloaded = true;
			}
			
			foreach(uint id in suits)
			{
				ContentManager.instance.addLoadFile(id, ContentType.Suit, true);
			}
		}
		

		
		if( bNeedDownloaded )
		{
			// Subscribed before loading starts; LoadAllSuitProgress removes itself when the count
			// reaches zero.
			ContentManager.notifyProgress += LoadAllSuitProgress;
			ContentManager.instance.load(true, true);
		}
		else
		{
			LoadAllSuitProgress(0, string.Empty);
		}
	}
	
	protected void LoadAllSuitProgress(int remainCount,string file)
	{
		// Reports with files still remaining are ignored; only the final report refills the page,
		// and the handler unsubscribes so later loads do not trigger another refill.
		if( remainCount == 0 )
		{		
			ContentManager.notifyProgress -= LoadAllSuitProgress;
			DebugUtils.Log( "load all suit complete" );
			
			InitDoctorInfo();
			InitNewLogo();
		}
	}

	
	public void InitDoctorInfo() 
	{
		intro_view = GetObjectByPath("doctor_intro");
		skill_view = GetObjectByPath("doctor_skill");
		UpdateDoctorInfo( unitData);
	}
	
	
	private void InitNewLogo()
	{
		UpdateNewLogo(unitData.new_logo_data.new_change_outfit);
	}
	
	
	/// <summary>
	/// Does nothing when the layout has no sprite named new_first.
	/// </summary>
	private void UpdateNewLogo(bool isVisible)
	{
		UISprite newLogo = GetObjectByName("new_first") as UISprite;

		if (newLogo != null)
		{
			newLogo.MakeVisible(isVisible);
		}
	}



	[UIMethod("BackToBagDoctorMenu")]
	public void BackToBagDoctorMenu(UIObject receiver)
	{
		// The new-outfit flag is cleared on every back press, even when the view does not switch.
		ClearChangeOutfitNew();

		if( m_Parent != null ){
			// Nothing happens while the tutorial state equals 5. If the sliding menu is showing,
			// back only hides it; otherwise the view switches to BagDoctorMenu for the same unit
			// with a right fade, and the sliding menu is hidden and re-enabled.
			if(UserData.Instance.data.UITutorialState != 5){  
				if(!UserData.Instance.isSlidingMenuHidden){
					m_Parent.HideSlidingMenu();
				}else{
					m_Parent.SwichViewAnimation = MainFrameScene.SwichViewAnimationType.TRANSLATE_ALPHA_RIGHT_FADE;
					MainFrameSceneSwitchToView(new BagDoctorMenu(m_Parent, unitData));
					parent.HideSlidingMenu();
					parent.EnableSlidingMenu(true);
					
				}
			}
		}
		
	}

	/// <summary>
	/// Replaces unitData with the given unit, then fills the name, profile list, character image
	/// and skill panel from its content entry.
	/// </summary>
	public void UpdateDoctorInfo(UnitData unit)
	{
		unitData = unit;
		UnitContent doctorInfo = (UnitContent)ContentManager.instance.findContent(unit.id,ContentType.Unit);
		UIText doctorInfoName = intro_view.GetObjectByPath("doctor_name") as UIText;
		doctorInfoName.Text = doctorInfo.name;
		
		// Must be set before LoadCharacterProfile, which creates its items through this list view.
		m_ProfileListView = GetObjectByName("intro_content") as UIListView;	
		
		
		LoadCharacterProfile(unitData);		
						
		UIText skill_name = skill_view.GetObjectByPath("skill_name") as UIText;
		UIText skill_content = skill_view.GetObjectByPath("skill_content") as UIText;
		UIText skill_2_content = skill_view.GetObjectByPath("second_skill_content") as UIText;

		UIText turns = skill_view.GetObjectByPath("turns") as UIText;
		UISprite skill_icon = skill_view.GetObjectByPath("skill_icon") as UISprite;
		// Hidden by default and shown again only if a second ability is found below.
		skill_2_content.isVisible = false;
		if (doctorInfo != null)
		{
			// The worn suit decides the image; when the suit has no content entry, the unit's own
			// image is loaded instead.
			m_CurrentClothes = unit.wear_suit;	
			SuitContent suitContent = (SuitContent)ContentManager.instance.findContent(m_CurrentClothes,ContentType.Suit);
			UISprite characterImg = GetObjectByPath("character_image.image") as UISprite;
			
			if (suitContent != null)
			{
				// The image is assigned in the load callback, and the height check runs only after
				// the new image is set.
				ResourceManager.instance.LoadResource( suitContent.getImageName(), delegate (BaseResource resource){
					characterImg.ImageSource = resource.Name;
					if(characterImg.Bound.height>Max_Height){
						characterImg.scale = 0.9f;
					}
				});
			}
			else
			{
				ResourceManager.instance.LoadResource( doctorInfo.getImageName() , delegate (BaseResource resource){
					characterImg.ImageSource = resource.Name;
					if(characterImg.Bound.height > Max_Height){
						characterImg.scale = 0.9f;
					}
				});
			}		

			// Set when the first period in skill_content's string form sits past index 52; the
			// second skill text is then placed at y 200 instead of 220, e.g. a period at index 60
			// gives y 200.
			bool displyTwoSkill = false;
			AbilityData ability;
			// Type 1 shows the first ability with its cooldown labelled by the combos string, plus
			// a second ability if one exists; type 2 labels the cooldown with the turns string and
			// shows only one ability; type 3 leaves the panel untouched; any other type gets
			// placeholder text and icon.
			if( doctorInfo.unit_type == 1)
			{
				if (doctorInfo.abilities != null && doctorInfo.abilities.abilities.Count >= 1)
				{
					ability = doctorInfo.abilities.abilities[0];       
					skill_name.Text = doctorInfo.getLocAbilityNameByObj(ability);
					const int skillWordWrapCharLimit = 52; // now we hard set it to show two line only
					skill_content.Text = GalriVo.Utility.Text.WordWrap.Wrap(doctorInfo.getLocAbilityDescByObj(ability), skillWordWrapCharLimit);
					
					int firstPeriodPos = skill_content.ToString().IndexOf(".");
					if( firstPeriodPos > skillWordWrapCharLimit )
					{
						displyTwoSkill =   true;				
					}
					turns.Text = Localization.GetString("id_common_string_combos") + ": "   +  ability.cd;
					string strSkillIcon = ability.getImageName();
					// An empty image name skips the icon load, leaving the sprite's previous icon
					// in place.
					if (string.Empty  != strSkillIcon)
					{
						ResourceManager.HelperLoadTexture(skill_icon, strSkillIcon);
					}
					else
					{
						DebugUtils.Log("no skill icon");
					}

				}
				else
				{
					skill_name.Text = "Doctor no skill";	           
					skill_content.Text = "Temp";
				}
				
				if (doctorInfo.abilities != null && doctorInfo.abilities.abilities.Count >= 2)
				{
					ability = doctorInfo.abilities.abilities[1];       
					skill_2_content.Text = doctorInfo.getLocAbilityDescByObj(ability);
					if (displyTwoSkill)
					{
						skill_2_content.SetPosition(64f, 200f);
					}
					else
					{
						skill_2_content.SetPosition(64f, 220f);
					}
					skill_2_content.isVisible = true;
				}	
			}
			else if(doctorInfo.unit_type == 2)
			{
				if (doctorInfo.abilities != null && doctorInfo.abilities.abilities.Count >= 1)
				{
					ability = doctorInfo.abilities.abilities[0];       
					skill_name.Text = doctorInfo.getLocAbilityNameByObj(ability);
					
					const int skillWordWrapCharLimit = 52; // now we hard set it to show two line only
					skill_content.Text = GalriVo.Utility.Text.WordWrap.Wrap(doctorInfo.getLocAbilityDescByObj(ability), skillWordWrapCharLimit);
					
					turns.Text = Localization.GetString("id_common_string_turns") + ": "   +  ability.cd;
					string strSkillIcon = ability.getImageName();
					if (string.Empty  != strSkillIcon)
					{
						ResourceManager.HelperLoadTexture(skill_icon, strSkillIcon);
					}
					else
					{
						DebugUtils.Log("no skill icon");
					}

				}
				else
				{
					skill_name.Text = "Invalid Character";	           
					skill_content.Text = "Invalid Character";
					turns.Text = "Invalid Character";
					skill_icon.ImageSource = "skill_temp_attack";

				}
			}
			else if(doctorInfo.unit_type != 3)
			{
				skill_name.Text = "Invalid Character";	           
				skill_content.Text = "Invalid Character";
				turns.Text = "Invalid Character";
				skill_icon.ImageSource = "icon_unknow";

			}
			
			
		}
	}

    /// <summary>
    /// Builds four sections, each a title item followed by its content, and falls back to the fixed
    /// no-data text when a field is null. A final call with an empty string adds trailing rows
    /// before the list is shown. The titles are fixed English strings and are not localized.
    /// </summary>
    public void LoadCharacterProfile(UnitData unit)
    {
        UnitContent doctorInfo = (UnitContent)ContentManager.instance.findContent(unit.id, ContentType.Unit);

        string raceTitle = "Race";
        string originTitle = "Origin";
        string firstEpisodeTitle = "First Episode";
        string notableAssociatesTitle = "Notable Associates";

        string noProfileString = "No Data Available.";

        // Race

        InitProfileTitle(raceTitle);
        if (doctorInfo.profile_race != null)
        {
            string raceString = doctorInfo.profile_race;
            InitProfileContent(raceString);
        }
        else
        {
            InitProfileContent(noProfileString);
        }

        // Origin
        InitProfileTitle(originTitle);
        if (doctorInfo.profile_origin != null)
        {
            string originString = doctorInfo.profile_origin;
            InitProfileContent(originString);
        }
        else
        {
            InitProfileContent(noProfileString);
        }

        //First Episode
        InitProfileTitle(firstEpisodeTitle);
        if (doctorInfo.profile_first_episode != null)
        {   
            string firstEpisodeString = doctorInfo.profile_first_episode;
            InitProfileContent(firstEpisodeString);
        }
        else
        {
            InitProfileContent(noProfileString);
        }               

        //Notable Associates
        InitProfileTitle(notableAssociatesTitle);
        if (doctorInfo.profile_notable_associates != null)
        {
            string associateString = doctorInfo.profile_notable_associates;
            InitProfileContent(associateString);
        }
        else
        {
            InitProfileContent(noProfileString);
        }

        //Blank line
        InitProfileContent(string.Empty);

        ShowListView();
    }

    /// <summary>
    /// Creates one list item marked as a title; ShowListView draws titles in green.
    /// </summary>
    public void InitProfileTitle(string titleText)
    {
        UIListItemData data = m_ProfileListView.CreateNewItemData();

        CharacterInfo isTitle = new CharacterInfo();
        isTitle.isTitle = true;
        isTitle.infoString = titleText;
        data.ItemObject = isTitle;
        
    }

    /// <summary>
    /// Turns a text into list rows. Each pass wraps the remaining text at 30 characters, keeps
    /// everything before the first line break as one item, and cuts that many characters off the
    /// front of the unwrapped text. When the wrapped text has no break, the loop ends by adding one
    /// item that holds a run of spaces.
    /// </summary>
    public void InitProfileContent(string contentText)
    {
        if (!string.IsNullOrEmpty(contentText))
        {
            contentText.Replace("\r", string.Empty);
            contentText.Replace("\n", Environment.NewLine);
        }
        
        string wordWrappedText = string.Empty;
        
        bool hasMoreContent = true;

        while (hasMoreContent)
        {

            int firstSpaceIndex = contentText.IndexOf(" ");

            // A single leading space left after a cut is dropped before wrapping again; only one
            // space is removed per pass.
            if ((firstSpaceIndex == 0) && (!string.IsNullOrEmpty(contentText)))
            {
                contentText = contentText.Remove(0, 1);
            }

            wordWrappedText = TextWordWrap(contentText);

            int firstEnterIndex = wordWrappedText.IndexOf(Environment.NewLine);            

            if ((firstEnterIndex >= 0) && (!string.IsNullOrEmpty(wordWrappedText)))
            {
                UIListItemData data = m_ProfileListView.CreateNewItemData();

                if (data != null)
                {
                    // Keeps only the first wrapped line, e.g. a break at index 12 keeps characters
                    // 0 to 11 as this row.
                    wordWrappedText = wordWrappedText.Remove(firstEnterIndex, wordWrappedText.Length - firstEnterIndex);



                    CharacterInfo contentInfo = new CharacterInfo();
                    contentInfo.isTitle = false;
                    contentInfo.infoString = wordWrappedText;
                    data.ItemObject = contentInfo;

                    // The same index is then cut from the unwrapped text, e.g. 12 characters, so
                    // the next pass starts where this row ended.
                    if (contentText.Length >= firstEnterIndex)
                    {
                        contentText = contentText.Remove(0, firstEnterIndex);                      
                    }
                    else
                    {
                        contentText = string.Empty;
                    }
                }
            }
            else
            {
                hasMoreContent = false;

                UIListItemData data = m_ProfileListView.CreateNewItemData();

                if (data != null)
                {
                    CharacterInfo contentInfo = new CharacterInfo();
                    contentInfo.isTitle = false;
                    contentInfo.infoString = "                         ";
                    data.ItemObject = contentInfo;
                }
            }
        }
    }


    /// <summary>
    /// Binds how each item is drawn and reset, ties the scroll indicator and the up and down
    /// buttons to the scroll ratio, and then shows the first page.
    /// </summary>
    public void ShowListView()
    {
        int itemIndex = 0;
        m_ProfileListView.SetOnDrawEachItem(
            delegate(GalriVo.UIFramework.UIObject item)
            {
                item.MakeVisible(true);
                UIListItemData infoData = item.CustomData as UIListItemData;
                if (infoData != null)
                {
                    CharacterInfo characterInfoData = infoData.ItemObject as CharacterInfo;

                    UIText characterInfoTextBox = item.GetObjectByPath("content") as UIText;

                    characterInfoTextBox.isVisible = true;

                    characterInfoTextBox.Text = characterInfoData.infoString;

                    if (characterInfoData.isTitle == true)
                    {
                        characterInfoTextBox.TextColor = Color.green;
                    }
                    else
                    {
                        characterInfoTextBox.TextColor = Color.white;
                    }

                    itemIndex++;
                }
            });

        m_ProfileListView.SetOnRestoreEachItem(
            delegate(GalriVo.UIFramework.UIObject item)
            {
                // Blanks the text when an item is restored, so old content does not stay on it.
                UIText cleanRedundantMachine = item.GetObjectByPath("content") as UIText;                        
                cleanRedundantMachine.Text = " ";
            });


        scroll = m_ProfileListView.GetObjectByName("scroll");
        scroll.isVisible = m_ProfileListView.ShouldDisplayScroll();

        UIButton upButton = GetObjectByPath("up") as UIButton;
        UIButton downButton = GetObjectByPath("down") as UIButton;
        if (m_ProfileListView.ShouldDisplayScroll())
        {
            downButton.isVisible = true;
        }


        // The indicator's starting position is captured once; the callback places it at y = (1 -
        // ratio) times that y, e.g. a start of 200 at ratio 0.25 gives 150, and ratio 1 gives 0.
        Vector2 dftPosition = scroll.GetPosition();
        Vector2 defaultPosition = new Vector2(dftPosition.x, dftPosition.y);

        m_ProfileListView.SetOnUpdateScroll(delegate(float ratio)
        {
            if (scroll != null)
            {
                scroll.SetPosition(defaultPosition.x, (1 - ratio) * defaultPosition.y);
            }

            if (upButton != null)
            {
                // Tolerances are used instead of exact float equality, so the up button hides at
                // the top and the down button hides at the bottom of the scroll range.
                if (ratio < 0.00001)
                {
                    upButton.isVisible = false;
                }
                else
                {
                    upButton.isVisible = true;
                }
            }

            if (downButton != null)
            {
                // When the list no longer needs scrolling, the indicator is hidden and the down
                // button keeps its state.
                if (!m_ProfileListView.ShouldDisplayScroll())
                {
                    scroll.isVisible = false;
                }
                else
                {
                    if (ratio > 0.99999)
                    {
                        downButton.isVisible = false;
                    }
                    else
                    {
                        downButton.isVisible = true;
                    }
                }
            }
        });

        m_ProfileListView.UpdatePage(0);
    }


	
	
	/// <summary>
	/// Clears and saves the flag only when it is set, so a back press with the flag already off
	/// does no save; the logo is then hidden.
	/// </summary>
	public void ClearChangeOutfitNew()
	{
		if (unitData.new_logo_data.new_change_outfit)
		{
			unitData.new_logo_data.new_change_outfit = false;
			UserData.Instance.Save();
			UpdateNewLogo(unitData.new_logo_data.new_change_outfit);
		}
	}

	
	[UIMethod("ScrollUp")]
	public void ScrollUp(UIObject receiver)
	{
		// Null until UpdateDoctorInfo has run.
		if ( m_ProfileListView != null )
			m_ProfileListView.PreviousPage();
	}
	
	[UIMethod("ScrollDown")]
	public void ScrollDown(UIObject receiver)
	{
		if ( m_ProfileListView != null )
			m_ProfileListView.NextPage();
	}



	
	[UIMethod("ChangeOutfit")]
	public void ChangeOutfit(UIObject receiver)
	{
		// The box is given this view; CallBackFromChangeOutfitBox is the method here that takes a
		// chosen suit id.
		BagChangeOutfitBox changeOutfitBox = new BagChangeOutfitBox(unitData ,this);
		changeOutfitBox.Start(false,false);
		// The new flag is cleared as soon as the box opens, whether or not a suit is then chosen.
		ClearChangeOutfitNew();
	}
	
	/// <summary>
	/// Stores and saves the chosen suit, then reloads the character image the same way
	/// UpdateDoctorInfo does, falling back to the unit's own image when the suit has no content
	/// entry; the profile and skill panel are left as they are.
	/// </summary>
	public void CallBackFromChangeOutfitBox(uint suitID)
	{
		UnitContent doctorInfo = (UnitContent)ContentManager.instance.findContent(unitData.id,ContentType.Unit);
		m_CurrentClothes = suitID;
		unitData.WearSuit = suitID;
		UserData.Instance.Save();
		
		SuitContent suitContent = (SuitContent)ContentManager.instance.findContent(unitData.wear_suit,ContentType.Suit);
		UISprite characterImg = GetObjectByPath("character_image.image") as UISprite;
		
		if (suitContent != null)
		{
			ResourceManager.instance.LoadResource( suitContent.getImageName(), delegate (BaseResource resource){
				characterImg.ImageSource = resource.Name;
				if(characterImg.Bound.height>Max_Height){
					characterImg.scale = 0.9f;
				}
			});
		}
		else
		{
			ResourceManager.instance.LoadResource( doctorInfo.getImageName() , delegate (BaseResource resource){
				characterImg.ImageSource = resource.Name;
				if(characterImg.Bound.height > Max_Height){
					characterImg.scale = 0.9f;
				}
			});
		}			
	}

    /// <summary>
    /// Profile rows wrap at 30 characters, narrower than the 52 used for the skill text.
    /// </summary>
    private string TextWordWrap(string text)
    {
        const int MaxWordInOneLine = 30;

        return GalriVo.Utility.Text.WordWrap.Wrap(text, MaxWordInOneLine);
    } 
}
