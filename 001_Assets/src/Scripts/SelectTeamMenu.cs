/*
 * Runs the team-selection screen. Start loads the layout, resets the team type to the normal team,
 * adds a tab for each stored team, fills the unit and suit slots for the selected team, totals the
 * team's stats and then sets the tab arrows. That order matters: the tab is assigned in SetUpTab,
 * and UpdateTabStatus dereferences it. Tab button presses go to ChangeTeamDelegator, which stores
 * the new index and reruns ShowCharacters and UpdateTeamDetails. The stat totals are kept in
 * m_TeamSumUpPropertyList between refreshes, and ShowTeamProperty turns them into text.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using GalriVo;
using GalriVo.DoctorWho;
using GalriVo.DoctorWho.Config;
using GalriVo.UIFramework;
using GalriVo.Utility.Tools;
using GalriVo.Utility.GoKitTween;
using GalriVo.Text;


public class SelectTeamMenu : ContentView
{
	/// <summary>
	/// Assigned in SetUpTab; the tab handlers and UpdateTabStatus use it without a null check, so
	/// they rely on Start having run.
	/// </summary>
	private UITab tab;
	/// <summary>
	/// Captured right after the layout loads and used by SetUpTab to clone extra "tab" objects; End
	/// clears it.
	/// </summary>
	private UIObjectTemplate m_SelectTeamObjectTemplate;
	/// <summary>
	/// Keyed by "hp" and by every UnitType colour except "unknown"; created on first use and zeroed
	/// on later refreshes.
	/// </summary>
	private Dictionary<string, TeamSumUpProperty> m_TeamSumUpPropertyList;
	/// <summary>
	/// origin is the base level stat, extra is the bonus from added points, and otb is the buff
	/// share computed from origin plus extra; the shown total casts origin and otb to int.
	/// </summary>
	private class TeamSumUpProperty
	{
		public float origin;
		public int	 extra;
		public float otb;
	}
	
	public SelectTeamMenu(MainFrameScene parent) : base(parent)
	{
		// Registers this instance with UIEventBinder under the name "SelectTeamMenu"; the handlers
		// below carry UIMethod names.
		UIEventBinder.Register("SelectTeamMenu", this);
	}
	
	/// <summary>
	/// Indexed by a unit_attribute value, so values above 6 throw IndexOutOfRangeException. Index 0
	/// is left out of the totals, and index 6 also serves as the heal entry.
	/// </summary>
	private static readonly string[] UnitType = {
													"unknown",
													"orange",
													"blue",
													"yellow",
													"green",
													"black",
													"pink",
												};
	
	// Use this for initialization
	public override bool Start()
	{
		SceneManager.instance.setSceneAlign(SceneManager.SceneHorizonalAlign.Center, SceneManager.SceneVerticalAlign.Center);
		
		// On failure this returns before base.Start, so nothing below is set up.
		if (LoadFromFile("UI/TeamMenu/SelectTeamMenuLayout", false) == false) return false;
		
		base.Start();
		
		// Every time the screen opens, the team type is forced back to the normal team.
		UserData.Instance.data.team_data.UseWhichTeam = TeamData.TeamType.NormalTeam;
		
		// This must be read before SetUpTab, or no new tabs can be cloned.
		m_SelectTeamObjectTemplate = UIObjectTemplate.ActiveTemplate;
		
		// setup tab
		SetUpTab();
		
		// setup team data
		ShowCharacters();
		
		// update team details
		UpdateTeamDetails();
		
		// Paired with UnRegister in End so the back handler does not outlive the view.
		UIBackButtonManager.Register(BackDelegator);

		UpdateTabStatus();
		
		return true;
	}
	
	public override void UIModifyByResolution(SceneManager.ScreenType now_resolution)
	{
		// Only TYPE_0_56 screens move the title and play bar; other resolutions keep the layout
		// positions.
		if(now_resolution == SceneManager.ScreenType.TYPE_0_56){
			float play_bar_y = SceneManager.instance.GetPositionByScreen(SceneManager.SceneVerticalAlign.Bottom, 10);
			float title_y = SceneManager.instance.GetPositionByScreen(SceneManager.SceneVerticalAlign.Top, -49);
			
			GetObjectByPath("team_title").SetPosition(250, title_y);
			GetObjectByPath("play_bar").SetPosition(0, play_bar_y);
			
			return;
		}
	}
	
	public override void End()
	{
		m_SelectTeamObjectTemplate = null;
		
		UIBackButtonManager.UnRegister(BackDelegator);
		
		base.End();
	}

	void SetUpTab()
	{
		// If "tab_list" is not a UITab, tab is null and the next line throws.
		tab = GetObjectByPath("tab_list") as UITab;
		// The default (unfocused) and effect (focused) attribute lists differ only in the
		// background image, "tag_off_bg" versus "tag_on_bg".
		tab.DefaultButton.Add(new UITab.UITabElementAttribute(false, true, "tag_bg", "tag_off_bg", new Color(1f, 1f, 1f), string.Empty, -1));
		tab.DefaultButton.Add(new UITab.UITabElementAttribute(true, false, "tag_text", string.Empty, new Color(1f, 1f, 1f, 1f), "FontNicotine40", -1));
		tab.EffectButton.Add(new UITab.UITabElementAttribute(false, true, "tag_bg", "tag_on_bg", new Color(1f, 1f, 1f), string.Empty, -1));
		tab.EffectButton.Add(new UITab.UITabElementAttribute(true, false, "tag_text", string.Empty, new Color(1f, 1f, 1f, 1f), "FontNicotine40", -1));
		
		// create the new tab
		if(UserData.Instance.data.team_data.TeamUnit.Count > tab.ChildrenList.Count)
		{
			// If there are more stored teams than tabs in the layout, the missing tabs are cloned.
			// Example: 5 teams and 3 tabs give diff 2. Each clone is labelled tab.ElementCount +
			// 1, so the labels read 4 then 5 provided AddNewTab raises ElementCount.
			int diff = UserData.Instance.data.team_data.TeamUnit.Count - tab.ChildrenList.Count;
			for(int i=0;i<diff;i++)
			{
				// With no template the loop runs but adds no tabs.
				if(m_SelectTeamObjectTemplate != null)
				{
					UIObject new_tab = m_SelectTeamObjectTemplate.CreateObject("tab");
					if(new_tab != null)
					{
						UIText text = new_tab.GetObjectByName("tag_text") as UIText;
						if(text != null)
						{
							text.Text = (tab.ElementCount + 1).ToString();
						}
						tab.AddNewTab(new_tab);
					}
				}
			}
		}

		// Focuses the tab at the stored team index.
		tab.InitialFocusTab(UserData.Instance.data.team_data.Index);
	}
	
	void ShowCharacters()
	{
		// Slots are 1-based and match layout names such as "unit1" and "suit1".
		uint unit_index = 1;
		//set unit
		UserData.Instance.data.teamUnitIds = UserData.Instance.data.team_data.GetSelectTeam();
		
		// Slot n takes the nth id; an id of 0 becomes an empty slot in SetTeamUnitWithID.
		foreach(uint id in UserData.Instance.data.teamUnitIds)
		{
			UIObject eachUnitSuit = GetUnitSuitByIndex(unit_index);
			
			UISprite suitImage = eachUnitSuit.GetObjectByName("suit_image") as UISprite;
			// Starts the suit hidden so showAnimation can fade it in.
			suitImage.alpha = 0f;
			showAnimation(unit_index, 0.2f);
			
			SetTeamUnitWithID(unit_index, id);
			unit_index++;
		}
	}
	
	/// <summary>
	/// Shows or hides the level badge and its text together.
	/// </summary>
	void ShowUnitLevel(bool is_visible, uint index)
	{
		UIObject eachUnit = GetTeamUnitByIndex(index);
		eachUnit.GetObjectByName("img_level").MakeVisible(is_visible);
		eachUnit.GetObjectByName("img_text").MakeVisible(is_visible);
	}
	
	/// <summary>
	/// Fills the unit slot and its matching suit slot. A nonzero id is shown only if it resolves to
	/// UnitContent; id 0 shows a placeholder.
	/// </summary>
	private void SetTeamUnitWithID(uint teamIndex, uint id)
	{
		UIObject eachUnit = GetTeamUnitByIndex(teamIndex);
		UIObject eachUnitSuit = GetUnitSuitByIndex(teamIndex);
		
		if(eachUnit != null)
		{
			if(id != 0)
			{
				UnitContent unitContent = (UnitContent)ContentManager.instance.findContent(id, ContentType.Unit);
				if(unitContent != null)
				{
					UnitData u = UserData.Instance.getUnitByID(id);
					// The worn suit's icon and image take the place of the unit's own when the
					// suit is found.
					SuitContent suitContent = (SuitContent)ContentManager.instance.findContent(u.wear_suit, ContentType.Suit);
					
					SetupUnitBackGroundTypeImage(unitContent, eachUnit, false);
					SetUnitAttributeTypeImage(unitContent, eachUnit.GetObjectByName("unit_attribute"), false);
					UISprite headImage = eachUnit.GetObjectByName("img_head") as UISprite;
					UISprite suitImage = eachUnitSuit.GetObjectByName("suit_image") as UISprite;
					suitImage.scale = 0.5f;
					suitImage.isVisible = true;
					
					// Both textures load only when the head sprite exists.
					if(headImage != null){
						if(suitContent != null){
							ResourceManager.HelperLoadTexture(headImage, suitContent.getIconName());
							ResourceManager.HelperLoadTexture(suitImage, suitContent.getImageName());
						}
						else{
							ResourceManager.HelperLoadTexture(headImage, unitContent.getIconName());
							ResourceManager.HelperLoadTexture(suitImage, unitContent.getImageName());
						}
					}
					
					UIText lv = eachUnit.GetObjectByName("img_text") as UIText;
					if(lv != null)
					{
						// Slot 1 always shows the localized doctor label. Other slots show the Lv
						// string plus level plus add_dr_level; for example, level 12 with
						// add_dr_level 3 shows 15.
						if (teamIndex == 1) // DoctorWho;
						{
							lv.LocID = "id_common_string_doctor";
							lv.scale = 0.9f;
						}
						else
						{
							lv.Text = Localization.GetString ("id_common_string_lv") + " " + (u.level + unitContent.add_dr_level).ToString();
						}
					}
					
					// Keeps the UnitData on the slot object for later lookups.
					eachUnit.CustomData = (System.Object)u;
					
					ShowUnitLevel(true, teamIndex);
				}
			}
			else
			{
				
				// An empty slot hides the background and both gem sprites, shows placeholder
				// images with "?", and hides the level.
				UIObject frameBG = eachUnit.GetObjectByName("img_bg");
				if(frameBG != null){frameBG.MakeVisible(false);}
				
				frameBG = eachUnit.GetObjectByPath("unit_attribute.secondary_attribute");
				if(frameBG != null){frameBG.MakeVisible(false);}
				
				frameBG = eachUnit.GetObjectByPath("unit_attribute.primary_attribute");
				if(frameBG != null){frameBG.MakeVisible(false);}
				
				UISprite headImage = eachUnit.GetObjectByName("img_head") as UISprite;
				UISprite suitImage = eachUnitSuit.GetObjectByName("suit_image") as UISprite;
				suitImage.isVisible = false;
				if(headImage != null){
					headImage.ImageSource = "item02_temp";
					suitImage.ImageSource = "icon_unknow";
				}
				
				UIText lv = eachUnit.GetObjectByName("img_text") as UIText;
				if(lv != null)
				{
					lv.Text = "?";
				}
				
				ShowUnitLevel(false, teamIndex);
			}
		}
	}

	[UIMethod("Play")]
	public void PlayDelegator(UIObject receiver)
	{
		// Clears the new-level and daily-mission markers for the selected season and current
		// level, then sets bottom alignment before switching to LevelScene.
		UserData.Instance.RemoveNewLevelByID( UserData.Instance.data.selectedSeason, UserData.Instance.data.currentLevel.ToString() );
		UserData.Instance.RemoveDailyMissionLevelByID( UserData.Instance.data.selectedSeason, UserData.Instance.data.currentLevel.ToString() );
		
		SceneManager.instance.setSceneAlign (SceneManager.SceneHorizonalAlign.Center, 
											 SceneManager.SceneVerticalAlign.Bottom);
		SceneManager.instance.goScene(new LevelScene());
		SeedSoundManager.FadeOut( SeedSoundManager.ChooseRandomInGameMusic(), SeedSoundManager.DefaultFadeOutTime, UserData.Instance.data.gameSettings.MusicVolume, true );
		
		SeedSoundManager.PlaySound("30", 1.0f);
	}

	[UIMethod("OnBack")]
	public void BackDelegator(UIObject receiver)
	{
		// Tutorial state 3 blocks back navigation entirely.
		if(UserData.Instance.data.UITutorialState == 3) // loc_tutorial;
		{
			return;
		}

		// The first back press only closes an open sliding menu; a second one navigates to
		// EpisodeMenu.
		if(!UserData.Instance.isSlidingMenuHidden)
		{
			m_Parent.HideSlidingMenu();
			return;
		}

		m_Parent.SwichViewAnimation = MainFrameScene.SwichViewAnimationType.TRANSLATE_ALPHA_RIGHT_FADE;
		MainFrameSceneSwitchToView(new EpisodeMenu(m_Parent));

		m_Parent.HideSlidingMenu();
		m_Parent.EnableSlidingMenu(true);
	}

	[UIMethod("ChangeViewToSummary")]
	public void ChangeViewToSummary(UIObject receiver)
	{
		m_Parent.SwichViewAnimation = MainFrameScene.SwichViewAnimationType.TRANSLATE_ALPHA_RIGHT_FADE;
		MainFrameSceneSwitchToView(new PerkSummaryMenu(m_Parent, this.GetType()));
		
		m_Parent.HideSlidingMenu();
		m_Parent.EnableSlidingMenu(true);
	}

	[UIMethod("ChangeTeam")]
	public void ChangeTeamDelegator(UIObject receiver)
	{
		UIButton btn = receiver as UIButton;
		if(btn != null)
		{
			// Button names are "tab_page" plus a number, so "tab_page2" gives 2.
			int index = (int)ExtractButtonID(btn.Name, "tab_page");
			// State and display change only when the tab accepts the focus.
			if(tab.FocusOn(index))
			{
				UserData.Instance.data.team_data.Index = index;
				UserData.Instance.data.teamUnitIds = UserData.Instance.data.team_data.GetSelectTeam();
				
				ShowCharacters();
				
				//update team information
				UpdateTeamDetails();
			}
		}
	}

	UInt32 ExtractButtonID(string textValue, string key)
	{
		// Strips key.Length characters without checking that the prefix matches; a non-numeric
		// remainder makes Convert.ToUInt32 throw FormatException.
		string id = textValue.Remove(0, key.Length);
		return Convert.ToUInt32(id);
	}
	
	UIObject GetTeamUnitByIndex(uint index)
	{
		// Index 3 gives "team_unit_list.unit3"; GetUnitSuitByIndex builds "suit_list.suitN" the
		// same way.
		string path = "team_unit_list.unit" + index;
		UIObject uiObject = GetObjectByPath(path);
		return uiObject;
	}
	
	UIObject GetUnitSuitByIndex(uint index)
	{
		string path = "suit_list.suit" + index;
		UIObject uiObject = GetObjectByPath(path);
		return uiObject;
	}

	/// <summary>
	/// Uses the first attribute's colour for "portraitbg_&lt;colour&gt;", adding "_s" when isItem
	/// is set; both callers here pass false.
	/// </summary>
	void SetupUnitBackGroundTypeImage(UnitContent unitContent, UIObject uiObject, bool isItem)
	{
		if(unitContent != null && uiObject != null && unitContent.unit_attribute.Count > 0)
		{
			UISprite attrBg = uiObject.GetObjectByName("img_bg") as UISprite;
			if(attrBg != null){
				string backgroundBottom = UnitType[unitContent.unit_attribute[0]];
				if(backgroundBottom == "black")
					backgroundBottom = "black";
				
				if(isItem){
					attrBg.ImageSource = "portraitbg_" + backgroundBottom + "_s";
				}
				else{
					attrBg.ImageSource = "portraitbg_" + backgroundBottom;
				}
				
				attrBg.MakeVisible(true);
			}
		}
	}

	/// <summary>
	/// The first and second attributes pick the gem images; for example, attributes [2,4] give
	/// "portraitgem1_blue" and "portraitgem2_green". A single attribute hides the second gem.
	/// </summary>
	void SetUnitAttributeTypeImage(UnitContent unitContent, UIObject unitAttribute, bool isItem)
	{
		if(unitContent != null && unitAttribute != null && unitContent.unit_attribute.Count > 0)
		{
			UISprite primaryAttr = unitAttribute.GetObjectByName("primary_attribute") as UISprite;
			UISprite secondAttr = unitAttribute.GetObjectByName("secondary_attribute") as UISprite;
			if(primaryAttr != null && secondAttr != null)
			{
				string backgroundBottom = UnitType[unitContent.unit_attribute[0]];
				string imagename = "portraitgem1_" + backgroundBottom;
				if(isItem)
				{ 
					imagename += "_s"; 
				}
				primaryAttr.ImageSource = imagename;
				primaryAttr.isVisible = true;
				
				if(unitContent.unit_attribute.Count > 1)
				{
					backgroundBottom = UnitType[unitContent.unit_attribute[1]];
					imagename = "portraitgem2_" + backgroundBottom;
					if(isItem)
					{ 
						imagename += "_s"; 
					}
					secondAttr.ImageSource = imagename;
					secondAttr.isVisible = true;
				}
				else
				{
					secondAttr.isVisible = false;
				}
			}
		}
	}
	
	#region tween animation
	
	void showAnimation(uint teamIndex, float time)
	{
		UIObject eachUnitSuit = GetUnitSuitByIndex(teamIndex);
		UISprite suitImage = eachUnitSuit.GetObjectByPath("suit_image") as UISprite;
		// Kills existing tweens first so repeated tab switches do not stack fades on the same
		// sprite.
		Go.killAllTweensWithTarget(suitImage);
		if(suitImage != null)
		{
			GoTweenFlow flow = Factory.CreateTweenFlow();
			flow.autoRemoveOnComplete = true;
			GoTween tweenFadeIn = Factory.CreateTween(suitImage,0.3f,Configs.Alpha2One);
			GoTween tweenFadeOut = Factory.CreateTween(suitImage,0.1f,Configs.Alpha2Zero);
			// The fade-out starts at 0 and takes 0.1s; the fade-in starts at time and takes 0.3s.
			// With time 0.2 the sprite is fully visible at about 0.5s.
			flow.insert(0, tweenFadeOut).insert(time,tweenFadeIn).play();
		}
		else
		{
			// With no sprite, the suit container is simply made opaque.
			eachUnitSuit.alpha = 1;
		}
	}

	#endregion

	#region team data details 
	void InitSumUpPropertyList()
	{
		if(m_TeamSumUpPropertyList == null)
		{
			// Built once; later calls zero the same objects in place so the keys stay fixed.
			m_TeamSumUpPropertyList = new Dictionary<string, TeamSumUpProperty>();
			m_TeamSumUpPropertyList.Add("hp", new TeamSumUpProperty());
			for(int i=1;i<UnitType.Length;i++)
			{
				m_TeamSumUpPropertyList.Add(UnitType[i], new TeamSumUpProperty());
			}
		}
		else
		{
			foreach(var pair in m_TeamSumUpPropertyList)
			{
				pair.Value.origin = 0f;
				pair.Value.extra = 0;
				pair.Value.otb = 0f;
			}
		}
	}

	void UpdateTeamDetails()
	{
		#region team data
		InitSumUpPropertyList();
		foreach(var teamOfUnitID in UserData.Instance.data.teamUnitIds)
		{
			var unitContent = ContentManager.instance.findContent(teamOfUnitID, ContentType.Unit) as UnitContent;
			if(unitContent != null)
			{
				var currentUnitData = UserData.Instance.data.bag_data.GetUnitByID(teamOfUnitID);
				UnitContent.UnitLevel unitLevel = null;
				// Type 2 units use their own level and type 1 uses the computed doctor level; any
				// other type gets no level data and adds nothing.
				if(unitContent.unit_type == 2){
					unitLevel = unitContent.getLevelProperty(currentUnitData.level);
				}
				else if(unitContent.unit_type == 1){
					unitLevel = unitContent.getLevelProperty(UnitPropertyComposor.ComputeDoctorLevel());
				}
				if(unitLevel != null && currentUnitData != null)
				{
					TeamSumUpProperty TS;

					if(m_TeamSumUpPropertyList.TryGetValue("hp", out TS))
					{
						TS.origin += unitLevel.hp;
						TS.extra += GalriVo.DoctorWho.Config.UnitAttributeFactor.MultFactor(UnitAttributeFactor.AttributeType.HP, currentUnitData.add_hp);
						
						if(UserData.Instance.OTB.ContainBuff(OTBSystem.OTBBuffType.HP)){
							// otb is overwritten, not added, from the running origin plus extra,
							// so after the loop it reflects the whole team's total times the buff
							// factor.
							TS.otb = (TS.origin + TS.extra) * UserData.Instance.OTB.BuffTypeList[OTBSystem.OTBBuffType.HP];
						}
					}
					
					// UnitType[6] doubles as the heal entry.
					if(m_TeamSumUpPropertyList.TryGetValue(UnitType[6], out TS))
					{
						TS.origin += unitLevel.heal;
						TS.extra += GalriVo.DoctorWho.Config.UnitAttributeFactor.MultFactor(UnitAttributeFactor.AttributeType.HEAL, currentUnitData.add_heal);

						if(UserData.Instance.OTB.ContainBuff(OTBSystem.OTBBuffType.HEAL)){
							TS.otb = (TS.origin + TS.extra) * UserData.Instance.OTB.BuffTypeList[OTBSystem.OTBBuffType.HEAL];
						}
					}
					
					// Attack goes to the entry for the unit's first attribute colour.
					if(m_TeamSumUpPropertyList.TryGetValue(UnitType[unitContent.unit_attribute[0]], out TS))
					{
						TS.origin += unitLevel.max_atk;
						TS.extra += GalriVo.DoctorWho.Config.UnitAttributeFactor.MultFactor(UnitAttributeFactor.AttributeType.ATK, currentUnitData.add_atk);

						if(UserData.Instance.OTB.ContainBuff(OTBSystem.OTBBuffType.ATK)){
							TS.otb = (TS.origin + TS.extra) * UserData.Instance.OTB.BuffTypeList[OTBSystem.OTBBuffType.ATK];
						}
					}
					
					if(unitContent.unit_attribute.Count > 1)
					{
						ConfigContent configContent = (ConfigContent)ContentManager.instance.findContent(ContentType.Config);
						
						if(m_TeamSumUpPropertyList.TryGetValue(UnitType[unitContent.unit_attribute[1]], out TS))
						{
							float multiple = 0f;
							// The secondary colour gets a config factor times attack, with a
							// different factor for same and different colours. Example: factor
							// 0.5, max_atk 100 and bonus 21 give floor(60.5) = 60 added to origin,
							// not to extra.
							if(unitContent.unit_attribute[1] == unitContent.unit_attribute[0])
							{
								multiple = configContent.getArgumentWithFloat("dual_color_same");
							}
							else
							{
								multiple = configContent.getArgumentWithFloat("dual_color_different");
							}
							multiple = Mathf.Floor(multiple * (unitLevel.max_atk + GalriVo.DoctorWho.Config.UnitAttributeFactor.MultFactor(UnitAttributeFactor.AttributeType.ATK, currentUnitData.add_atk)));
							TS.origin += multiple;

							if(UserData.Instance.OTB.ContainBuff(OTBSystem.OTBBuffType.ATK)){
								TS.otb = (TS.origin + TS.extra) * UserData.Instance.OTB.BuffTypeList[OTBSystem.OTBBuffType.ATK];
							}
						}
					}
				}
			}
		}
		#endregion

		#region ui management
		UIObject uiTeamDetail = GetObjectByName("team_detail");
		if(uiTeamDetail != null)
		{
            // star to show team data
			TeamSumUpProperty TS = null;
			TeamSumUpProperty atk = new TeamSumUpProperty();

			// Shows each colour, and sums every colour except index 6 into the atk total. Each
			// colour's origin and otb are cast to int before summing.
			for(int i = 1; i <UnitType.Length;i++)
			{
				if(m_TeamSumUpPropertyList.TryGetValue(UnitType[i], out TS) == false)
				{
					TS = null;
				}
				ShowTeamProperty(uiTeamDetail, UnitType[i], TS);
				
				if(i != 6 && TS != null) 
				{
					atk.origin += (int)TS.origin;
					atk.extra += TS.extra;
					atk.otb += (int)TS.otb;
				}
			}
			
			if(m_TeamSumUpPropertyList.TryGetValue("hp", out TS) == false)
			{
				TS = null;
			}

            ShowTeamProperty(uiTeamDetail, "hp",  TS);
            ShowTeamProperty(uiTeamDetail, "atk", atk);
			
			if(m_TeamSumUpPropertyList.TryGetValue(UnitType[6], out TS) == false)
			{
				TS = null;
			}
            // The heal row reads the UnitType[6] entry.
            ShowTeamProperty(uiTeamDetail, "heal",  TS);
		}
		#endregion
	}
	void ShowTeamProperty(UIObject uiTeamDetail, string key, TeamSumUpProperty property)
	{
		if(uiTeamDetail != null && !string.IsNullOrEmpty(key))
		{
			UIObject uiKeyAttribute = uiTeamDetail.GetObjectByName(key);
			if(uiKeyAttribute != null)
			{
				UIText uiText = uiKeyAttribute.GetObjectByName("origin") as UIText;
				if(uiText != null)
				{
					if(property != null)
					{
						// Example: origin 120.0, extra 15 and otb 13.5 show 148, in green because
						// otb is nonzero.
						string sum = ((int)property.origin + property.extra + (int)property.otb).ToString();
						uiText.Text = sum;
						if(property.otb != 0f)
						{
							uiText.TextColor = Color.green;
						}
						else
						{
							uiText.TextColor = Color.white;
						}
					}
					else
					{
						// A missing entry shows a white "0".
						uiText.Text = "0";
						uiText.TextColor = Color.white;
					}
				}
			}
		}
	}
	#endregion
	
	#region handle tab
	[UIMethod("OnPreviousTab")]
	public void OnPreviousTab(UIObject receiver)
	{
		// After moving, UpdateTabStatus hides any arrow that has reached its end.
		tab.Previous();
		UpdateTabStatus();
	}
	
	[UIMethod("OnNextTab")]
	public void OnNextTab(UIObject receiver)
	{
		tab.Next();
		UpdateTabStatus();
	}
	
	/// <summary>
	/// invalidateTab defaults to false, and the callers here do not pass it.
	/// </summary>
	void UpdateTabStatus(bool invalidateTab = false)
	{
		if(invalidateTab && tab != null)
		{
			tab.Invalidate();
		}

		UIObject previousButton = GetObjectByName("previous_tab");
		if(previousButton != null)
		{
			previousButton.MakeVisible(!tab.ReachedFront);
		}
		
		UIObject nextButton = GetObjectByName("next_tab");
		if(nextButton != null)
		{
			nextButton.MakeVisible(!tab.ReachedEnd);
		}
	}
	#endregion
}
