/*
 * Drives a unit's detail screen, which has two parts: an attribute list where the player spends
 * regular and bonus points on HP, ATK and HEAL, and an upgrade panel that evolves the unit to its
 * next rank by spending evolution materials or crystals. The attribute rows are AttributeProperty
 * objects whose static counters hold one shared pool of unspent points; the add and sub buttons
 * move points between that pool and a row's pending count, and OnConfirm folds pending points into
 * UnitData and saves. Start must run first: it loads the layout, caches the template that the
 * reset row draws from, then builds the upgrade panel and the attribute list. A rank-up runs as a
 * state machine in m_CurrentState, which Update polls; tween callbacks advance the state and clear
 * m_IsAnimating. Instant level-max and bonus-point grants count the shown point total upward by
 * tweening Ani_ValueVar, and Update copies that value into the labels.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Text;
using GalriVo;
using GalriVo.UIFramework;
using GalriVo.Text;
using GalriVo.Utility;
using GalriVo.GemFramework;
using GalriVo.DoctorWho.Config;
using GalriVo.FX.VertexSprite;
using GalriVo.GameHelper;
using GalriVo.IO;
using GalriVo.SceneFramework;
using GalriVo.UIFramework.Config;
using GalriVo.Utility.Algorithm;
using GalriVo.Utility.GoKitTween;
using GalriVo.Utility.Text;
using GalriVo.Utility.Tools;
using GalriVo.Effects;

/// <summary>
/// Most state is per instance, but m_CurrentState, m_LayoutObjectTemplate and the point counters
/// inside AttributeProperty are static, so every open instance of this menu shares them.
/// </summary>
public class UpgradeAttributeMenu : ContentView
{
	//////////////////////////////////////////////////////////////////////////
	#region Member variables

	private const int		m_ResetPointCost	= 1;

	/// <summary>
	/// Highest star index that HideRankUpUI resets in the fg_rank overlay, whose stars are named
	/// rank1 to rank6.
	/// </summary>
	private const int		MaxRank				= 6;

	/// <summary>
	/// Crystal price that OnInstantUpgrade charges when the instant button is in level-max mode
	/// instead of rank-up mode.
	/// </summary>
	private const int		CostLevelMaxCrystal = 2;

	/// <summary>
	/// unit_type value that CanUpgrade treats as a Doctor: such a unit may rank up below max_level,
	/// and its attribute rows are drawn gray with a hidden base value.
	/// </summary>
	private const int		DoctorUnitType		= 1;

	/// <summary>
	/// unit_type value for companions; only these get the level-max offer on the instant button in
	/// UpdateUpgradeUI.
	/// </summary>
	private const int		CompanionUnitType	= 2;

	// constants for character upgrade effect
	private const string	m_SearchPath		= "detail_panel.upgrade_items.listitem0";

	/// <summary>
	/// Minimum number of seconds between ShinyStar spawns in PlayShinningEffect, which Update calls
	/// on each pass while the state is PlayCharacterAndStarEffect.
	/// </summary>
	private const float		m_WaitTime			= 0.15f;
		
	/// <summary>
	/// Save-data record of the unit on screen; a rank-up rewrites its id, level and exp in place,
	/// and confirming attributes writes its add_* and point fields.
	/// </summary>
	private UnitData		m_UnitData			= null;
	/// <summary>
	/// Holds three attribute rows and the reset row; stays null if the layout has no attribute_list
	/// or the unit has no level data.
	/// </summary>
	private UIListView		m_AttributeListView = null;
	/// <summary>
	/// Label text for the points-left counter, read once in the constructor.
	/// </summary>
	private readonly string DEFINE_POINTS_LEFT;

    /// <summary>
    /// Which cost the pending rank-up uses, stored as the uint of an UpgradeState; the Yes
    /// callbacks set it just before EvolveNextRank, and PlayStarRankUpEffect reads it again to
    /// choose what to deduct.
    /// </summary>
    private uint m_UpgradeState = (uint)UpgradeState.Item;

	/// <summary>
	/// Steps of the rank-up animation in running order; the crystal path enters at
	/// StartCrystalRankUpEffect and so skips the material effects.
	/// </summary>
	public enum State
	{
		Idle,
		StartRankUpEffect,
		StartCrystalRankUpEffect,
		PlayStarRankUpEffect,
		PlayBrilliantEffect,
		PlayCharacterAndStarEffect,
		EndRankUpEffect
	};

	/// <summary>
	/// Static, so the current step is shared by all instances; Update acts on it only while
	/// m_IsAnimating is false, apart from the sparkle call.
	/// </summary>
	private static State		m_CurrentState		= State.Idle;
	/// <summary>
	/// Full-screen fg_color overlay, looked up on the first rank-up; it is made pickable while
	/// shown, so taps do not reach the controls beneath it.
	/// </summary>
	private UIColorSprite		m_FGSprite			= null;
	/// <summary>
	/// fg_brilliant overlay, looked up in PlayBrilliantEffect and hidden again with zero alpha by
	/// HideRankUpUI.
	/// </summary>
	private UIObject			m_FGBrilliant		= null;
	/// <summary>
	/// Sprite for the large character image shown in PlayCharacterAndStarEffect.
	/// </summary>
	private UISprite			m_FGCharacter		= null;
	/// <summary>
	/// Overlay row of rank stars that PlayCharacterAndStarEffect centres and blinks.
	/// </summary>
	private UIObject			m_FGRank			= null;
	/// <summary>
	/// Set when an effect step starts and cleared by that step's last tween callback, so Update
	/// starts each step once instead of on every pass.
	/// </summary>
	private bool				m_IsAnimating		= false;
	/// <summary>
	/// Pairs each evolution requirement of the current unit with the matching bag entry;
	/// UpdateUpgradeItemPair rebuilds it at start and after each rank-up.
	/// </summary>
	private List<UpgradeItemPair> 
								m_UpgradeItemPairList	= null;
                                
    /// <summary>
    /// Number of material slots in the layout; m_SearchPath plus 1, 2 or 3 gives the slot paths
    /// ending listitem01 to listitem03, and requirements past the third are neither shown nor
    /// animated.
    /// </summary>
    private int m_NumberOfEvoItemLimit = 3;
    /// <summary>
    /// CheckRecipeAndUpdateUI clears this when a shown slot is short, and UpdateUpgradeUI sets it
    /// back to true before it checks again; CanUpgrade needs it for the item path.
    /// </summary>
    private bool m_IsEvolveItemsReady = true;
    /// <summary>
    /// Unit the current one evolves into, found when an upgrade is requested; while it is null,
    /// PlayStarRankUpEffect changes no data.
    /// </summary>
    private UnitContent evo_target_unit = null;

    /// <summary>
    /// True when the instant button means a crystal rank-up, false when it means buying max level;
    /// UpdateUpgradeUI sets it, and OnInstantUpgrade and Update read it.
    /// </summary>
    private bool is_instant_upgrade = true;
    /// <summary>
    /// True while the counting animation comes from a bonus-point grant; it makes Update copy
    /// Ani_ValueVar and keeps the completion box from showing.
    /// </summary>
    private bool is_instant_addBonusPoint = false;
    private readonly string StrInstantUpgrade;
    private readonly string StrInstantLevelMax;
    private readonly string StrInstantLevelMaxMessage;
    private readonly string StrLevelMaxCompleteMessage;

    /// <summary>
    /// Guards the instant button against repeat clicks while a request is pending; calls with a
    /// null receiver, made by the load callback, pass the guard. Update also needs it set to copy
    /// the animated count.
    /// </summary>
    private bool m_IsInstantUpgradeButtonClicked = false;

    /// <summary>
    /// Same repeat-click guard for the upgrade button; the destroy callback of its confirmation box
    /// clears it.
    /// </summary>
    private bool m_IsOnUpgradeButtonClicked = false;
    
    // properties for character upgrade effect
	public int				Ani_ValueVar { get; set; }
	/// <summary>
	/// Time.time of the last sparkle spawn.
	/// </summary>
	private float			m_PreviousTime		= 0;

	// states for character upgrade effect
	public enum UpgradeState
	{ 
		/// <summary>
		/// Item spends the listed evolution materials; Crystal spends the unit's evo_crystal price.
		/// </summary>
		Item,
		Crystal
	};


	#endregion

	//////////////////////////////////////////////////////////////////////////
	#region Constructor
	
	public UpgradeAttributeMenu(MainFrameScene parent, UnitData unitData)
		: base(parent)
	{
		// Loading the unit's unspent points into the shared counters also resets the totals that
		// IsPointChanged compares against, so the new screen starts with no pending changes.
		m_UnitData = unitData;
		UpgradeAttributeMenu.AttributeProperty.UpdatePoints(m_UnitData.get_point, m_UnitData.get_bonus_point);
        StrInstantUpgrade = Localization.GetString("id_tardis_upgrade_instant");
        StrInstantLevelMax = Localization.GetString("id_tardis_inatant_max_button");
        StrInstantLevelMaxMessage = Localization.GetString("id_tardis_inatant_max_level");
        StrLevelMaxCompleteMessage = Localization.GetString("id_tardis_inatant_max_level_complete");
        DEFINE_POINTS_LEFT = Localization.GetString("id_tardis_upgrade_points");
        // Registers this instance by name with UIEventBinder; the public handlers below carry the
        // UIMethod names that layout buttons use.
        UIEventBinder.Register("UpgradeAttributeMenu", this);
    }
	
	#endregion		

	//////////////////////////////////////////////////////////////////////////
	#region Assisting functions for Attribute

	/// <summary>
	/// Attribute menu initializer.
	/// </summary>
	/// <returns>
	/// Returns true if achieving initialization.
	/// </returns>
	private bool InitializeAttributeUIMenu(UnitContent unit_content)
	{
		
		// Builds the attribute list from the level table entry for the unit's current level.
		// Returns false only when unit_content is null or the list view is missing; with no level
		// data it builds no rows and still returns true.
		if (unit_content != null)
		{
            // Static flag that every row's Draw reads, so it is set before any row is created or
            // drawn.
            UpgradeAttributeMenu.AttributeProperty.IsDoctorAttribute = unit_content.unit_type == DoctorUnitType;
            UnitContent.UnitLevel unitLevel = unit_content.getLevelProperty(m_UnitData.level);
            if (unitLevel != null)
            {
                m_AttributeListView = GetObjectByName("attribute_list") as UIListView;
                if (m_AttributeListView != null)
                {
                    // Four rows in a fixed order: HP, ATK and HEAL, each with a base value from
                    // the level table and committed points from save data, then the reset row. The
                    // last argument is the row's type number, which OnConfirm compares with the
                    // attribute types to pick the UnitData field.
                    UIListItemData itemData = m_AttributeListView.CreateNewItemData();
                    itemData.ItemObject = new AttributeProperty(unitLevel.hp, m_UnitData.add_hp, "bar_icon_hp", "HP", 1);
                    itemData = m_AttributeListView.CreateNewItemData();
                    itemData.ItemObject = new AttributeProperty(unitLevel.max_atk, m_UnitData.add_atk, "bar_icon_atk", "ATK", 2);
                    itemData = m_AttributeListView.CreateNewItemData();
                    itemData.ItemObject = new AttributeProperty(unitLevel.heal, m_UnitData.add_heal, "bar_icon_heal", "HEAL", 3);
                    itemData = m_AttributeListView.CreateNewItemData();
                    itemData.ItemObject = new ResetAttributeProperty(m_UnitData);
                } else
                {
                    return false;
                }

				// ResetAttributeProperty derives from AttributeProperty, so this one cast also
				// reaches the reset row and calls its Draw override.
				m_AttributeListView.SetOnDrawEachItem((UIObject item) =>
				{
					UIListItemData data = item.CustomData as UIListItemData;
					if (data != null)
					{
						AttributeProperty attr = data.ItemObject as AttributeProperty;
						if (attr != null)
							attr.Draw(item);
					}
				});
				// Restore dispatches the same way; the base rows do nothing, and the reset row
				// puts the ordinary item children back.
				m_AttributeListView.SetOnRestoreEachItem((UIObject item) =>
				{
					UIListItemData data = item.CustomData as UIListItemData;
					if (data != null)
					{
						AttributeProperty attr = data.ItemObject as AttributeProperty;
						if (attr != null)
							attr.Restore(item);
					}
				});

                // The scroll indicator's y follows the list as (1 - ratio) * default y + 10; with
                // a default y of 200 it sits at 210 at ratio 0, at 110 at 0.5 and at 10 at 1.
                UIObject scroll = m_AttributeListView.GetObjectByName("scroll");
                if (scroll != null)
				{
					Vector2 pos = scroll.GetPosition();
					// Captured once so the formula always starts from the layout position instead
					// of the last moved one.
					Vector2 defaultPosition = new Vector2(pos.x, pos.y);
					const float base_offset_y = 10;
					m_AttributeListView.SetOnUpdateScroll((float ratio) =>
					{
                        // Every scroll update shows the indicator again, and the momentum-end
                        // handler below fades it out over 0.1 s.
                        scroll.SetAlpha(1);
						scroll.SetPosition(defaultPosition.x, (1.0f - ratio) * defaultPosition.y + base_offset_y);
					});
					m_AttributeListView.SetSlideMomentumTerminate((float obj) =>
					{
						GalriVo.Utility.GoKitTween.Factory.CreateGoTo(scroll, 0.1f, GalriVo.Utility.GoKitTween.Configs.Alpha2Zero);
					});
				}
            }

			// For Doctor only
			if (UpgradeAttributeMenu.AttributeProperty.IsDoctorAttribute && m_AttributeListView != null)
			{
				// For Doctors a banner takes the place of the points counter: point_left and
				// bonus_point are hidden and the Doctor message is shown.
				m_AttributeListView.AddObject(m_LayoutObjectTemplate.CreateObject("doctor_attribute_banner"));

				UIObject point_left = m_AttributeListView.GetObjectByName("point_left");
				if (point_left != null)
					point_left.MakeVisible(false);

				point_left = m_AttributeListView.GetObjectByName("doctor_attribute_message");
				if (point_left != null)
					point_left.MakeVisible(true);

				point_left = m_AttributeListView.GetObjectByName("bonus_point");
				if (point_left != null)
					point_left.MakeVisible(false);
			}

			// Passing true sends the list back to page 0 instead of only redrawing it.
			UpdateAttributeUI(true);

            // Unregistered again in End.
            UIBackButtonManager.Register(OnBack);
			return true;
		}
		return false;
	}

	/// <summary>
	/// Returns all committed attribute points to the pool for m_ResetPointCost crystals. If the bag
	/// holds fewer than one of item 45, a Yes/No box offers the purchase page; otherwise a crystal
	/// box asks for consent and, on Yes, resets every row and lets ResetUnitData rewrite and save
	/// the unit's point fields.
	/// </summary>
	[UIMethod("DoResetPoints")]
	public void OnResetPoint(UIObject receiver)
	{	
        UIMessageBox uiMessage = null;

        ItemData crystalData = UserData.Instance.data.bag_data.GetItemByID(45);
        if(crystalData == null || crystalData.count < 1)
        {
            uiMessage = new UIMessageBox(String.Format(Localization.GetString("id_tardis_attribute_point_box2"), UpgradeAttributeMenu.m_ResetPointCost.ToString()), UIMessageBox.ShowButton.YesNo);
            uiMessage.SetOnYES((UIObject obj) =>
                               {
                // No switch happens when the purchase page is already the current view.
                if (m_Parent.GetContentViewType() != typeof(InAppPurchaseMenu))
                {
                    m_Parent.SwichViewAnimation = MainFrameScene.SwichViewAnimationType.TRANSLATE_ALPHA_RIGHT_FADE;
					MainFrameSceneSwitchToView(new InAppPurchaseMenu(m_Parent, InAppPurchaseMenu.IAP_PAGE.IAP_PAGE_CRYSTAL));
                    m_Parent.HideSlidingMenu();
                    m_Parent.EnableSlidingMenu(true);
                }
            });
        }
        else
        {
            uiMessage = new UICrystalMessageBox(String.Format(Localization.GetString("id_tardis_attribute_point_box"), UpgradeAttributeMenu.m_ResetPointCost.ToString()));
            uiMessage.SetOnYES((UIObject obj) =>
                {
                    if (m_AttributeListView != null)
                    {
                        foreach (UIListItemData itemData in m_AttributeListView.ItemDataList)
                        {
                            AttributeProperty attr = itemData.ItemObject as AttributeProperty;
                            if (attr != null)
                            {
                                // Row Reset also changes the shared counters, but ResetUnitData
                                // then overwrites them with UpdatePoints from the recomputed save
                                // data.
                                attr.Reset();
                            }
                        }

                        ResetUnitData();

                        // Goes back to page 0 and redraws, so the reset button turns itself off
                        // because no committed points remain.
                        UpdateAttributeUI(true);
                    }
                });
        }
        
		// Both branches leave a box here; nothing appears until Start is called on it.
		if (uiMessage != null)
        {
			uiMessage.Start();
        }
	}

	/// <summary>
	/// The button sits two levels below the list item (button, then its control panel, then the
	/// item), and the item's CustomData holds the row; if any link is missing, the click does
	/// nothing.
	/// </summary>
	[UIMethod("DoAdd")]
	public void OnAddAttribute(UIObject receiver)
	{
		if (receiver != null)
		{
			UIObject contNrolUI = receiver.Parent as UIObject;
			if (contNrolUI != null)
			{
				UIObject listItemUI = contNrolUI.Parent as UIObject;
				if (listItemUI != null)
				{
					UIListItemData itemData = listItemUI.CustomData as UIListItemData;
					if (itemData != null)
					{
						AttributeProperty attr = itemData.ItemObject as AttributeProperty;
						if (attr != null)
						{
							attr.IncrementPoint();
							// Every visible row is redrawn, because spending a point can empty the
							// shared pool and turn off all add buttons at once.
							UpdateAttributeUI();
						}
					}
				}
			}
		}	
	}
	
	/// <summary>
	/// Same walk up to the row as in OnAddAttribute; DecrementPoint refunds only points that are
	/// still pending.
	/// </summary>
	[UIMethod("DoSub")]
	public void OnSubAttribute(UIObject receiver)
	{
		if (receiver != null)
		{
			UIObject contNrolUI = receiver.Parent as UIObject;
			if (contNrolUI != null)
			{
				UIObject listItemUI = contNrolUI.Parent as UIObject;
				if (listItemUI != null)
				{
					UIListItemData itemData = listItemUI.CustomData as UIListItemData;
					if (itemData != null)
					{
						AttributeProperty attr = itemData.ItemObject as AttributeProperty;
						if (attr != null)
						{
							attr.DecrementPoint();
							UpdateAttributeUI();
						}
					}
				}
			}
		}
	}

	/// <summary>
	/// Invalidate redraws the current page; resetListViewPage moves the list to page 0. Afterwards
	/// the confirm text, the counter label and the counter value are refreshed from the shared
	/// counters.
	/// </summary>
	private void UpdateAttributeUI(bool resetListViewPage=false)
    {		
		if (m_AttributeListView != null)
		{
			if (!resetListViewPage)
			{
				m_AttributeListView.Invalidate();
			} else
			{
				m_AttributeListView.UpdatePage(0);
			}
		}

		UIText confirmBtnText = GetObjectByPath("more_bar.confirm.text") as UIText;
        if (confirmBtnText != null)
		{
			// Green marks uncommitted changes, gray means the counters match the last snapshot.
			if (UpgradeAttributeMenu.AttributeProperty.IsPointChanged())
			{
				confirmBtnText.TextColor = Color.green;
			} else
			{
				confirmBtnText.TextColor = UpgradeAttributeMenu.AttributeProperty.GrayColor;
			}
        }

        UIText textPointsLeft = GetObjectByPath("attribute_list.point_left.text_points_left") as UIText;
        if (textPointsLeft != null)
        {
            textPointsLeft.Text = DEFINE_POINTS_LEFT;
        }

        UIText textPointValue = GetObjectByPath("attribute_list.point_left.text_point_nums") as UIText;
        if (textPointValue != null)
        {
            // Shows regular and bonus points together.
            textPointValue.Text = UpgradeAttributeMenu.AttributeProperty.AllPoints.ToString();
        }

        if (textPointsLeft != null && textPointValue != null)
        {
            // Keeps the label's right edge 13 units left of the number's left edge, taking x as a
            // centre: with the number at x 200 and width 20 and a label width of 100, the label
            // goes to 200 - 50 - 10 - 13 = 127.
            textPointsLeft.x = textPointValue.x - textPointsLeft.Bound.width / 2 - textPointValue.Bound.width / 2 - 13.0f;
        }
    }

    /// <summary>
    /// Counts the shown point total up by extra_point while an input-blocking overlay is up, then
    /// refreshes base values and counters from save data. Callers change the save data first; the
    /// shared counters and the label still hold the old total until the completion handler runs.
    /// </summary>
    public void DoLevelMaxAnimation(int extra_point)
    {
        UIText textPointValue    = GetObjectByPath("attribute_list.point_left.text_point_nums") as UIText;
        UIText textPointAniValue = GetObjectByPath("attribute_list.point_left.ani_point_nums") as UIText;
        UIColorSprite mask       = GetObjectByName("fg_color") as UIColorSprite;
        if (textPointValue == null || textPointAniValue == null || mask == null)
            return;

        // Starts from the text of the counter label, which must parse as an integer, not from save
        // data.
        Ani_ValueVar = System.Convert.ToInt32(textPointValue.Text);
        textPointAniValue.MakeVisible(true);
        textPointAniValue.Text = Ani_ValueVar.ToString();

        // The transparent mask catches taps and the sliding menu stays off until the completion
        // handler runs.
        mask.MakeVisible(true);
        mask.alpha = 0;
        mask.IsPickable = true;
        m_Parent.HideSlidingMenu();
        m_Parent.EnableSlidingMenu(false);

        // Counting takes 0.1 s per point, so 8 points take 0.8 s; the fade and the scale start
        // when counting ends.
        float Ani_Duration = extra_point * 0.1f;

        GoTweenFlow FlowA = GalriVo.Utility.GoKitTween.Factory.CreateTweenFlow();
        FlowA.autoRemoveOnComplete = true;
        var valpop = GalriVo.Utility.GoKitTween.Factory.PopConfig();
        // Ani_ValueVar is tweened by its property name, so it must keep that name; Update copies
        // its value into both labels while m_IsInstantUpgradeButtonClicked is set.
        FlowA.insert(0, GalriVo.Utility.GoKitTween.Factory.CreateGoTo(this, Ani_Duration,
            valpop.intProp("Ani_ValueVar", Ani_ValueVar + extra_point).setEaseType(GoEaseType.SineOut)));
        // When counting ends, the overlay number fades out and grows to three times its size over
        // 0.5 s.
        FlowA.insert(Ani_Duration, GalriVo.Utility.GoKitTween.Factory.CreateGoTo(textPointAniValue, 0.5f, GalriVo.Utility.GoKitTween.Configs.Alpha2Zero));
        valpop = GalriVo.Utility.GoKitTween.Factory.Recycle(valpop);
        FlowA.insert(Ani_Duration, GalriVo.Utility.GoKitTween.Factory.CreateGoTo(textPointAniValue, 0.5f,
            valpop.floatProp("scale", 3.0f).setEaseType(GoEaseType.QuintOut)));
        valpop.returnToPool();
        FlowA.setOnCompleteHandler((AbstractGoTween obj) => 
            {
                // Puts the overlay number back to full alpha and normal scale so the next run
                // starts from a clean state.
                textPointAniValue.alpha = 1.0f;
                textPointAniValue.scale = 1.0f;
                textPointAniValue.MakeVisible(false);
                mask.MakeVisible(false);
                mask.IsPickable = false;
                m_Parent.EnableSlidingMenu(true);
                // Clearing this stops Update from writing Ani_ValueVar into the labels.
                m_IsInstantUpgradeButtonClicked = false;
                UpdateUpgradeUI();

                // Base values are read from the level table at the unit's new level and matched to
                // rows by title; the reset row has an empty title and matches no case.
                UnitContent nunit = ContentManager.instance.findContent(m_UnitData.id, ContentType.Unit) as UnitContent;
                UnitContent.UnitLevel unitLevel = nunit.getLevelProperty(m_UnitData.level);
                if (unitLevel != null)
                { 
                    foreach (UIListItemData itemData in m_AttributeListView.ItemDataList)
	                {
		                AttributeProperty attr = itemData.ItemObject as AttributeProperty;
		                if (attr != null)
		                {
                            switch (attr.TitleName)
                            {
                                case "HP":
                                    attr.BasePoint = unitLevel.hp;
                                    break;
                                case "ATK":
                                    attr.BasePoint = unitLevel.max_atk;
                                    break;
                                case "HEAL":
                                    attr.BasePoint = unitLevel.heal;
                                    break;
                            }
		                }
	                }
                }

                // Copies save data into the shared counters; this replaces the old total the label
                // showed during the count.
                UpgradeAttributeMenu.AttributeProperty.UpdatePoints(m_UnitData.get_point, m_UnitData.get_bonus_point);
                UpdateAttributeUI();
                // 選擇使用的瞬間不發出此訊息
                if (is_instant_addBonusPoint)
                {
                    // A bonus grant clears its flag here and shows no box; the level-max path
                    // shows StrLevelMaxCompleteMessage.
                    is_instant_addBonusPoint = false;
                }
                else
                { 
                    UIMessageBox messagebox = new UIMessageBox(StrLevelMaxCompleteMessage, UIMessageBox.ShowButton.Ok);
                    messagebox.Start();
                }
            });
        FlowA.play();
    }

    /// <summary>
    /// Passes this menu to BonusPointBox; CallBackFromBonusPointBox is the public method that
    /// applies a grant to this screen.
    /// </summary>
    [UIMethod("BonusPoint")]
    public void BonusPoint(UIObject receiver)
    {
        if (m_UnitData == null) return;
        BonusPointBox ipBonusPoint = new BonusPointBox(m_UnitData, this);
        ipBonusPoint.Start();
    }

	/// <summary>
	/// Does nothing while the bag doctor screen is already the current view.
	/// </summary>
	[UIMethod("OnBack")]
	public void OnBack(UIObject receiver)
	{
		if (m_Parent != null && m_Parent.GetContentViewType() != typeof(BagDoctorMenu)) 
		{
            // Back presses are ignored while UITutorialState is 4 or 5.
            if (UserData.Instance.data.UITutorialState == 4 || UserData.Instance.data.UITutorialState == 5)
                return;

            // When the sliding menu is hidden, back opens the bag doctor screen for this unit;
            // when it is showing, back only hides it.
            if(UserData.Instance.isSlidingMenuHidden)
            {
                m_Parent.SwichViewAnimation = MainFrameScene.SwichViewAnimationType.TRANSLATE_ALPHA_RIGHT_FADE;
				MainFrameSceneSwitchToView(new BagDoctorMenu(m_Parent, m_UnitData));
                m_Parent.HideSlidingMenu();
                m_Parent.EnableSlidingMenu(true);
            } else
            {
                m_Parent.HideSlidingMenu();
            }
		}
	}

	/// <summary>
	/// Handler: raise when confirm button clicked.
	/// </summary>
	/// <param name="receiver">
	/// Receiver.
	/// </param>
	[UIMethod("OnConfirm")]
	public void OnConfirm(UIObject receiver)
	{
 		// Runs only when IsPointChanged. Each row's Confirm moves its pending points into its
 		// committed total and reports that total, which goes into the UnitData field whose
 		// attribute type equals the row's type number.
 		if (UpgradeAttributeMenu.AttributeProperty.IsPointChanged())
		{
			if (m_UnitData != null && m_AttributeListView != null)
			{
				foreach (UIListItemData itemData in m_AttributeListView.ItemDataList)
				{
                    AttributeProperty property = itemData.ItemObject as AttributeProperty;
					if (property != null)
					{
                        property.Confirm((int addedPoint) =>
                        {
                            if (property.TYPE == (int)UnitAttributeFactor.AttributeType.AT_HP)
                            {
                                m_UnitData.add_hp = addedPoint;
                            }
                            else if (property.TYPE == (int)UnitAttributeFactor.AttributeType.AT_ATK)
                            {
                                m_UnitData.add_atk = addedPoint;
                            }
                            else if (property.TYPE == (int)UnitAttributeFactor.AttributeType.AT_HEAL)
                            {
                                m_UnitData.add_heal = addedPoint;   
							}
						});
					}
				}
			}
			// Saves the points still unspent; with 2 regular and 1 bonus point and three
			// increments, both saved values become 0.
			m_UnitData.get_point = UpgradeAttributeMenu.AttributeProperty.m_PointsLeft;
			m_UnitData.get_bonus_point = UpgradeAttributeMenu.AttributeProperty.m_BonusPointsLeft;

			// A new snapshot makes the totals equal the unspent counts, so IsPointChanged turns
			// false and the confirm text goes gray.
			UpgradeAttributeMenu.AttributeProperty.UpdatePoints(m_UnitData.get_point, m_UnitData.get_bonus_point);
			m_UnitData.last_attribute_modified = DateTime.UtcNow;
			UserData.Instance.Save();
			UpdateAttributeUI();

			SeedSoundManager.PlaySound("2");
		}
	}

	/// <summary>
	/// Resets the points
	/// </summary>
	private void ResetUnitData()
	{	
		// Sends all committed points back: spent bonus points return to the bonus pool and the
		// rest to regular points. With adds of 3, 2 and 1, get_point 0, total bonus 4 and bonus
		// left 0, get_point becomes 6 + 0 - 4 = 2 and bonus becomes 4.
		if (m_UnitData != null)
		{
			m_UnitData.get_point = m_UnitData.add_hp + m_UnitData.add_atk + m_UnitData.add_heal + m_UnitData.get_point - (m_UnitData.get_total_bonus_points - m_UnitData.get_bonus_point);
			m_UnitData.get_bonus_point = m_UnitData.get_total_bonus_points;
			m_UnitData.add_hp = 0;
			m_UnitData.add_atk = 0;
			m_UnitData.add_heal = 0;

			// Copies the new values into the shared counters, replacing whatever the rows' Reset
			// calls left in them.
			UpgradeAttributeMenu.AttributeProperty.UpdatePoints(m_UnitData.get_point, m_UnitData.get_bonus_point);
			m_UnitData.last_attribute_modified = DateTime.UtcNow;
            // Charges m_ResetPointCost only here, after OnResetPoint found at least one of item 45
            // in the bag.
            UserData.Instance.data.bag_data.ConsumeCrystal((uint)m_ResetPointCost, BagData.UseCrystalType.RESETPOINT);

            UserData.Instance.Save();
		}
	}
	
    /// <summary>
    /// Fourth list row, which shows the reset button instead of attribute values. Its counts are
    /// zero and its title and icon empty, and the base type gets RESET_ID as the type number; Reset
    /// on it moves no points, because UpdateAllPoint(0) changes nothing.
    /// </summary>
    public class ResetAttributeProperty : AttributeProperty
    {
		UnitData m_UnitData = null;
		private static int RESET_ID = 9999;

        public ResetAttributeProperty(UnitData unitData)
            : base(0, 0, string.Empty, string.Empty, RESET_ID)
        {
			m_UnitData = unitData;
        }

        public override void Draw(UIObject uiObject)
        {
			// Uses the outer class's static template, which Start sets and End clears; while it is
			// null the row draws nothing.
			if (m_LayoutObjectTemplate != null && uiObject != null)
			{
				uiObject.RemoveAllObject();
				UISimpleButton resetButton = m_LayoutObjectTemplate.CreateObject("reset_points") as UISimpleButton;
				if (resetButton != null)
				{
					// Enabled only when the unit has committed points in at least one attribute,
					// so a reset always has points to return.
					resetButton.isEnable = (m_UnitData != null && (m_UnitData.add_atk != 0 ||
					                                              m_UnitData.add_hp != 0 ||
					                                              m_UnitData.add_heal != 0));
					
					uiObject.AddObject(resetButton);
					// Applies the clipping shaders again because the item's children were just
					// replaced.
					uiObject.ApplyShader(UIClippingObject.ShaderDictionary);
				}
			}
		}

		public override void Restore(UIObject uiObject)
		{
			if (m_LayoutObjectTemplate != null && uiObject != null)
			{
				uiObject.RemoveAllObject();

				// A list item that held the reset row gets clones of the ordinary upgrade_item
				// children back before it is reused.
				UIObject resetButton = m_LayoutObjectTemplate.CreateObject("upgrade_item");
				foreach (KeyValuePair<string, UIObject> child in resetButton.ChildrenList)
				{
					uiObject.AddObject(child.Value.Clone());
				}

				uiObject.ApplyShader(UIClippingObject.ShaderDictionary);
			}
		}
    }
	
	/// <summary>
	/// Attribute property for resource management.
	/// </summary>
    public class AttributeProperty
    {
		//////////////////////////////////////////////////////////////////////////
		#region Member variables
		
		private	float					m_BasePoint			= 0;
		/// <summary>
		/// Points committed in save data for this attribute.
		/// </summary>
		private	int						m_AddedPoint		= 0;
		/// <summary>
		/// Points added since the last confirm; only these can be removed with the sub button.
		/// </summary>
		private	int						m_TemporaryAddedPoint;
		private	int						m_Type				= 0;
		private	string					m_TitleName			= null;
		private	string					m_TitleIconImage	= null;
		/// <summary>
		/// Text shown in place of the base value for Doctors.
		/// </summary>
		private const string			m_DoctorAttributeValue	= "????";
		
		/// <summary>
		/// Shared by all rows: regular and bonus points not yet spent. The m_Total* values hold the
		/// counts from the last UpdatePoints; IsPointChanged compares against them, and refunds go
		/// to bonus points only while bonus left is below its total.
		/// </summary>
		public	static	int				m_PointsLeft		= 0;
		private	static	int				m_TotalPoints		= 0;
		
		public	static	int				m_BonusPointsLeft		= 0;
		private	static	int				m_TotalBonusPoints		= 0;
        /// <summary>
        /// Static, set by InitializeAttributeUIMenu; when true, Draw grays the numbers and hides
        /// the base value.
        /// </summary>
        public static bool IsDoctorAttribute { get; set; }
		
		#endregion

		//////////////////////////////////////////////////////////////////////////
		#region Constructor
		
		/// <summary>
		/// Constructor for attribute.
		/// </summary>
		/// <param name="basePoint">
		/// Base point.
		/// </param>
		/// <param name="addedPoint">
		/// Added point.
		/// </param>
		/// <param name="titleIconImage">
		/// Title icon image.
		/// </param>
		/// <param name="titleName">
		/// Title name.
		/// </param>
		/// <param name="type">
		/// Type (hp, atk, heal).
		/// </param>
		public AttributeProperty(float basePoint, int addedPoint, string titleIconImage, string titleName, int type)
		{
			// Pending points start at zero, so a new row never carries uncommitted changes.
			m_BasePoint = basePoint;
			m_AddedPoint = addedPoint;
			m_TemporaryAddedPoint = 0;
			m_Type = type;
			m_TitleName = titleName;
			m_TitleIconImage = titleIconImage;
		}
		
		#endregion
		
		//////////////////////////////////////////////////////////////////////////
		#region Properties
		
		public float	BasePoint
		{
			// The setter clamps negative values to 0.
			get
			{
				return m_BasePoint;
			}
			
			set
			{
                m_BasePoint = Math.Max(0.0f, value);
			}
		}

        public string TitleName
        {
            get
            {
                return m_TitleName;
            }
            
			// The private setter ignores its value; the title is fixed at construction.
			private set
            {}
        }

        public static Color GrayColor
        {
            get
            {
                // Returns a new light gray on each read; the setter ignores assignments.
                return new Color(0.76f, 0.76f, 0.76f);
            }
        	set
            {}
        }

        public int TYPE
		{
			// Returns the type number given to the constructor; assignments are discarded.
			get { return m_Type; }
			set { }
		}

		public static int AllPoints
		{
			// Total spendable points; add buttons depend only on this sum.
			get { return m_BonusPointsLeft + m_PointsLeft; }
		}
		#endregion

		//////////////////////////////////////////////////////////////////////////
		#region operations

		public static void UpdatePoints(int points, int bonusPoints)
		{
            // Sets both the unspent and the total counters, which makes IsPointChanged false and
            // sets the cap for bonus refunds.
            m_BonusPointsLeft = bonusPoints;
			m_TotalBonusPoints = bonusPoints;
			
			m_PointsLeft = points;
			m_TotalPoints = points;	
		}

		/// <summary>
		/// Spending (negative) takes regular points first, then bonus; refunding (positive) fills
		/// bonus back up first, then regular. With 2 regular and 1 bonus, three spends give 1/1,
		/// 0/1, then 0/0; one refund then gives 0/1, because bonus 0 is below its total 1.
		/// </summary>
		private void UpdateAllPoint(int points)
		{
			if (points > 0)
			{
				if (m_BonusPointsLeft < m_TotalBonusPoints)
				{
					m_BonusPointsLeft += points;
				}else
				{
					m_PointsLeft += points;
				}
			} else
			{
				if (m_PointsLeft > 0)
				{
					m_PointsLeft += points;
				} else
				{
					m_BonusPointsLeft += points;
				}
			}
		}
		
		/// <summary>
		/// Determines whether this instance is point changed.
		/// </summary>
		/// <returns>
		/// <c>true</c> if this instance is point changed; otherwise, <c>false</c>.
		/// </returns>
		public static bool IsPointChanged()
		{
			// Compares counts only: spending one point and refunding it again restores the same
			// counts and gives false.
			if (m_PointsLeft != m_TotalPoints ||
			    m_BonusPointsLeft != m_TotalBonusPoints)
			{
				return true;
			}
			
			return false;
		}
		
		/// <summary>
		/// Increases pointsleft.
		/// </summary>
		public void IncrementPoint()
		{
			// Spends one point from the shared pool; when both counters are empty the click does
			// nothing.
			if (AllPoints > 0)
			{
				m_TemporaryAddedPoint++;
				UpdateAllPoint(-1);
			}
		}

		/// <summary>
		/// Descrease pointsleft.
		/// </summary>
		public void DecrementPoint()
		{
			// Only pending points can be refunded, so committed points need the reset row to come
			// back.
			if (m_TemporaryAddedPoint > 0)
			{
				m_TemporaryAddedPoint--;
				UpdateAllPoint(+1);
			}
		}

		/// <summary>
		/// Determines whether this instance is increment button enabled.
		/// </summary>
		/// <returns>
		/// <c>true</c> if this instance is increment button enabled; otherwise, <c>false</c>.
		/// </returns>
		public bool IsIncrementButtonEnabled()
		{
			// Reads only the shared pool, so every row's add button turns off together when the
			// pool is empty.
			return AllPoints > 0;
		}
		
		/// <summary>
		/// Determines whether this instance is decrement button enabled.
		/// </summary>
		/// <returns>
		/// <c>true</c> if this instance is decrement button enabled; otherwise, <c>false</c>.
		/// </returns>
		public bool IsDecrementButtonEnabled()
		{
			// Per row: enabled only while this row has pending points.
			return m_TemporaryAddedPoint > 0;
		}

		/// <summary>
		/// The callback gets the new committed total, not the change: 3 committed plus 2 pending
		/// reports 5.
		/// </summary>
		public void Confirm(Action<int> callback)
		{
			m_AddedPoint += m_TemporaryAddedPoint;
			m_TemporaryAddedPoint = 0;

			if (callback != null)
				callback(m_AddedPoint);
		}

		public void ResetTemporaryPoint()
		{
			// Refunds pending points with a positive amount through UpdateAllPoint. Point grants
			// call this first so that half-finished edits do not carry into the new totals.
			UpdateAllPoint(m_TemporaryAddedPoint);
			m_TemporaryAddedPoint = 0;
		}

		public void Reset()
		{
			// Sends committed points back into the shared counters in one positive call, which the
			// refund order places in bonus points while bonus left is below its total.
			UpdateAllPoint(m_AddedPoint);
			m_AddedPoint = 0;
			m_TemporaryAddedPoint = 0;
		}
		#endregion

		#region Draw & Restore

		/// <summary>
		/// Fills a list item from this row: value, icon, title, button states, base value and bonus
		/// value. With IsDoctorAttribute set, the numbers are gray and the base value is replaced
		/// by m_DoctorAttributeValue.
		/// </summary>
		public virtual void Draw(UIObject uiObject)
		{
			if (uiObject != null)
			{
				// update point value
				UIText textPointNum = uiObject.GetObjectByPath("panel.point_nums.text_point_nums") as UIText;
				if (textPointNum != null)
				{
					// Shows committed plus pending points: 3 committed and 2 pending shows 5.
					textPointNum.Text = (m_AddedPoint + m_TemporaryAddedPoint).ToString();
                    if (UpgradeAttributeMenu.AttributeProperty.IsDoctorAttribute)
                    {
						textPointNum.TextColor = GrayColor;
					}
				}

				// update title
				UISprite icon_image = uiObject.GetObjectByPath("title.icon_image") as UISprite;
				if (icon_image != null && !string.IsNullOrEmpty(m_TitleIconImage))
				{
					icon_image.ImageSource = m_TitleIconImage;
				}

				UIText title_text = uiObject.GetObjectByPath("title.text") as UIText;
				if (title_text != null && !string.IsNullOrEmpty(m_TitleName))
				{
					title_text.Text = m_TitleName;
				}

				UIImageButton sub = uiObject.GetObjectByPath("panel.sub") as UIImageButton;
				if (sub != null)
				{
					// Buttons are refreshed on every draw, so one row's change can turn on or off
					// the buttons of the rows drawn with it.
					sub.isEnable = IsDecrementButtonEnabled();
				}

				UIImageButton add = uiObject.GetObjectByPath("panel.add") as UIImageButton;
				if (add != null)
				{
					add.isEnable = IsIncrementButtonEnabled();
				}

				// update formula
				textPointNum = uiObject.GetObjectByPath("point.text1") as UIText;
				if (textPointNum != null)
				{
					// Base value from the level table, formatted as a float.
					textPointNum.Text = m_BasePoint.ToString();
                    if (UpgradeAttributeMenu.AttributeProperty.IsDoctorAttribute)
                    {
						textPointNum.TextColor = GrayColor;
					}
				}

                // For Doctor Only
                if (UpgradeAttributeMenu.AttributeProperty.IsDoctorAttribute)
				{
                    // For Doctors the base value written just above is replaced with the
                    // placeholder.
                    UIText text_1 = uiObject.GetObjectByPath("point.text1") as UIText;
                    if (text_1 != null)
                    {
                        text_1.Text = m_DoctorAttributeValue;
                    }
                    UIText point_sign_text = uiObject.GetObjectByPath("point.text_sign") as UIText;
                    if (point_sign_text != null)
                    {
                        point_sign_text.TextColor = GrayColor;
                    }
				}

                textPointNum = uiObject.GetObjectByPath("point.text2") as UIText;
				if (textPointNum != null)
				{
					UnitAttributeFactor.AttributeType type = (UnitAttributeFactor.AttributeType)m_Type;
					// MultFactor is applied to committed and pending points separately and the
					// results are added, not applied once to their sum.
					textPointNum.Text = (UnitAttributeFactor.MultFactor(type, (float)m_AddedPoint) +
                            UnitAttributeFactor.MultFactor(type, (float)m_TemporaryAddedPoint)).ToString();
                    if (UpgradeAttributeMenu.AttributeProperty.IsDoctorAttribute)
                    {
						textPointNum.TextColor = GrayColor;
					}
                }
			}
		}

		/// <summary>
		/// Ordinary rows keep the layout children as they are; only the reset row replaces them.
		/// </summary>
		public virtual void Restore(UIObject uiObject)
		{}
		
		#endregion
	}
	#endregion
	
	//////////////////////////////////////////////////////////////////////////
	#region Assisting functions

	private UIObject GetRankByID(UIObject ui_obj, int id)
	{
		// Star objects are named rank1, rank2 and so on; returns null when no child has that name.
		string n_id = "rank" + id;
		return ui_obj.GetObjectByPath(n_id);
	}
	
	/// <summary>
	/// Linear search over the bag; returns the first entry with this id, or null when there is
	/// none.
	/// </summary>
	private ItemData GetItemInBag(uint id)
	{
		ItemData retItem = null;
		foreach (ItemData item in UserData.Instance.data.bag_data.ItemList)
		{
			if (item.id == id)
			{
				retItem = item;
				break;
			}
		}
		return retItem;
	}

	//////////////////////////////////////////////////////////////////////////
    // update view for shaow image
    private void CheckRecipeAndUpdateUI(UIObject obj, UpgradeItemPair itemPair)
    {
        // item shadow image ui update
        if (obj != null && itemPair != null)
        {
            // A slot is ready when its bag entry exists and holds at least the required count.
            // Needing 3 and having 3 shows the green effect at full alpha; having 2, or no entry,
            // shows the red effect at 0.75 alpha and clears m_IsEvolveItemsReady, which only
            // UpdateUpgradeUI sets back to true.
            UISprite check_frame = obj.GetObjectByName("item_check_frame") as UISprite;
            UISprite effect_g = obj.GetObjectByName("item_eff_g") as UISprite;
            UISprite effect_r = obj.GetObjectByName("item_eff_r") as UISprite;

            // This item is enough for upgrading
			if (itemPair.bagItem != null && itemPair.item.count <= itemPair.bagItem.count)
            {
                check_frame.isVisible = true;
                effect_g.isVisible = true;
                obj.alpha = 1.0f;
            }
            // Not enough for evolving item
            else
            {
                check_frame.isVisible = false;
                effect_r.isVisible = true;
                obj.alpha = 0.75f;

                // check if all the materials required for evolving are available in bag
                m_IsEvolveItemsReady = false;
            }
        }
    }

	/// <summary>
	/// Starts a rank-up after the player said Yes. The back button is turned off here and turned on
	/// again when Update handles EndRankUpEffect.
	/// </summary>
	private void EvolveNextRank()
	{
        UIBackButtonManager.EnableBackButton(false);

        UnitContent unitContent = ContentManager.instance.findContent(m_UnitData.id, ContentType.Unit) as UnitContent;
        // CanUpgrade is checked again with the cost type that the Yes callback just stored.
        if (m_Parent != null && CanUpgrade(unitContent, m_UpgradeState))
		{
            if (m_UpgradeState == (uint)UpgradeState.Item)
            {
				m_CurrentState = State.StartRankUpEffect;
            }
            else if (m_UpgradeState == (uint)UpgradeState.Crystal)
            {
                m_CurrentState = State.StartCrystalRankUpEffect;
			}
		}
	}

    /// <summary>
    /// A rank-up needs a non-zero evo_target. Non-Doctors also need level at or above max_level,
    /// and the item path also needs m_IsEvolveItemsReady. Null content or an unknown state returns
    /// false.
    /// </summary>
    private bool CanUpgrade(UnitContent unitContent, uint upgradeState)
    {
        if (unitContent != null)
        {
            if (unitContent.unit_type == DoctorUnitType)
            {
                if (upgradeState == (uint)UpgradeState.Item)
                { 
                    return unitContent.evo_target != 0 && m_IsEvolveItemsReady;
                } 
                else if (upgradeState == (uint)UpgradeState.Crystal)
                {
                    return unitContent.evo_target != 0;
                }
            }
            else
            {
                if (upgradeState == (uint)UpgradeState.Item)
                {
                    return unitContent.evo_target != 0 &&
                           m_UnitData.level >= unitContent.max_level &&
                           m_IsEvolveItemsReady;
                }
                else if (upgradeState == (uint)UpgradeState.Crystal)
                {
                    return unitContent.evo_target != 0 &&
                           m_UnitData.level >= unitContent.max_level;
                }
            }
        }
        return false;
    }

    /// <summary>
    /// Sets the first attribute gem and shows it, and sets and shows the second gem only if a
    /// second attribute exists, else hides it; nothing changes if the unit has no attributes.
    /// </summary>
    private void SetUnitAttributeTypeImage(UnitContent unitContent, UIObject unitAttribute)
    {
        if (unitContent != null && unitAttribute != null && unitContent.unit_attribute.Count > 0)
        {
            UISprite first_attribute = unitAttribute.GetObjectByName("first_attribute") as UISprite;
            UISprite second_attribute = unitAttribute.GetObjectByName("two_attribute") as UISprite;
            if (first_attribute != null && second_attribute != null)
            {
                first_attribute.ImageSource = GemColorFunction.CheckAttribute(unitContent.unit_attribute[0],
                                                                              "portraitgem1_",
                                                                              string.Empty);
                first_attribute.isVisible = true;

                if (unitContent.unit_attribute.Count > 1)
                {
                    second_attribute.ImageSource = GemColorFunction.CheckAttribute(unitContent.unit_attribute[1],
                                                                                   "portraitgem2_",
                                                                                   string.Empty);
                    second_attribute.isVisible = true;
                }
                else
                {
                    second_attribute.isVisible = false;
                }
            }
        }
    }

    private void LoadingInstantUpgradeProgressCallBack(int remainCount, string file)
    {
        // Runs for each progress report; once the load queue is empty it unsubscribes and calls
        // the handler again with a null receiver, which passes the repeat-click guard.
        if (remainCount == 0)
        {
            ContentManager.notifyProgress -= this.LoadingInstantUpgradeProgressCallBack;
            OnInstantUpgrade(null);
        }
    }

    private void LoadingUpgradeProgressCallBack(int remainCount, string file)
    {
        // Same pattern for the item upgrade: it unsubscribes on the final report and calls
        // OnUpgrade again with a null receiver.
        if (remainCount == 0)
        {
            ContentManager.notifyProgress -= this.LoadingUpgradeProgressCallBack;
            OnUpgrade(null);
        }
    }
	#endregion

	//////////////////////////////////////////////////////////////////////////
	// update view accoring to state
	#region Update

	private void UpdateUpgradeUI()
	{
		// Refreshes the upgrade panel from m_UpgradeItemPairList and the unit content: material
		// slots, the readiness flag, gems, the two buttons and the rank stars. It needs the pair
		// list built first, as InitializeUpgradeUIMenu and UpdateCharacterInfo do.
		if (m_UnitData != null)
		{
			UnitContent unitContent = ContentManager.instance.findContent(m_UnitData.id,
			                                                              ContentType.Unit) as UnitContent;

			// No next rank: all three slots show the unknown icon and a "?", effects are hidden,
			// and the max-level message is shown.
			if (unitContent != null && unitContent.evo_target == 0)
			{
				for (int count= 0; count < m_NumberOfEvoItemLimit; count++)
				{
					UIObject obj = GetObjectByPath(m_SearchPath + (count + 1));
					if (obj != null)
					{
						// show item area
						obj.MakeVisible(true);
			
						// set icon
						UISprite icon = obj.GetObjectByName("item_icon") as UISprite;
						if (icon != null)
						{
							icon.ImageSource = "icon_unknow";
						}

						// set num:
						UIText numIcon = obj.GetObjectByName("text1") as UIText;
						if (numIcon != null)
						{
							numIcon.Text = "?";
						}

						// hide check frame and effects
						UISprite effect_g = obj.GetObjectByName("item_eff_g") as UISprite;
						if (effect_g != null)
						{
							effect_g.MakeVisible(false);
						}

						UISprite effect_r = obj.GetObjectByName("item_eff_r") as UISprite;
						if (effect_r != null)
						{
							effect_r.MakeVisible(false);
						}

						UISprite check_frame = obj.GetObjectByName("item_check_frame") as UISprite;
						if (check_frame != null)
						{
							check_frame.MakeVisible(false);
						}
					}
				}

				UIText textMessage = GetObjectByPath("detail_panel.upgrade_message") as UIText;
				if (textMessage != null)
				{
					textMessage.Text = Localization.GetString("id_upgrade_attribute_box_max_level");
				}
			} else if (m_UpgradeItemPairList != null)
			{
				// Set to true before the loop; any shown slot that is short clears it again.
				m_IsEvolveItemsReady = true;
				int count = 0;
				foreach (UpgradeItemPair itemPair in m_UpgradeItemPairList)
				{
					// Requirements are looked up as unit content; one without content takes no
					// slot and is not checked.
					UnitContent nextUnitContent = ContentManager.instance.findContent(itemPair.item.id,
					                                                                  ContentType.Unit) as UnitContent;
					if (nextUnitContent != null) {
						UIObject obj = GetObjectByPath(m_SearchPath + (count + 1));
						if (obj != null)
						{
							// set icon
							UISprite icon = obj.GetObjectByName("item_icon") as UISprite;
							if (icon != null)
							{
								ResourceManager.HelperLoadTexture(icon, nextUnitContent.getSquareIconName());
							}
							
							// show item area
							obj.MakeVisible(true);
							
							// hide check frame and effects
							CheckRecipeAndUpdateUI(obj, itemPair);
		
							uint maxnumber = 0;
							if (itemPair.item != null)
							{
								maxnumber = itemPair.item.count;
							}
							uint currnumber = 0;
							if (itemPair.bagItem != null)
							{
								currnumber = (uint)itemPair.bagItem.count;
							}
							
							// set num:			
							UIText numIcon = obj.GetObjectByName("text1") as UIText;
							if (numIcon != null)
							{
								// A short slot shows its count in red: having 1 of 3 gives a red
								// "1" followed by a white " of 3"; a slot with enough shows plain
								// "3 of 3".
								if (currnumber < maxnumber)
                                {
									string tempString = string.Format(
										                        "<color:FF0000>{0}</color><space/>" + 
										                        "<color:FFFFFF> of {1}</color>", 
										                        currnumber, 
										                        maxnumber);
									numIcon.Text = tempString;
								}
								else
                                { 
									numIcon.Text = currnumber.ToString() + " of " +
										maxnumber.ToString();
								}
							}
						}
						
						// Stops after the third filled slot; the loop below hides any slot left
						// unused.
						if (++count >= m_NumberOfEvoItemLimit)
						{
							break;
						}
					}
				}
				
				for (int num = count; num < m_NumberOfEvoItemLimit; num++)
				{
					UIObject obj = GetObjectByPath(m_SearchPath + (num + 1));
					if(obj != null)
					{
						obj.MakeVisible(false);
					}
				}
			}
			
			if (unitContent != null)
			{
				SetUnitAttributeTypeImage(unitContent,
				                          GetObjectByPath("detail_panel.doctor_head"));			      
			
				UISimpleButton instant_view = GetObjectByPath("detail_panel.instant_view.instant_upgrade") as UISimpleButton;
				if (instant_view != null)
                {
                    // Three modes: crystal rank-up when possible; level-max for companions below
                    // max_level; otherwise the rank-up text with the button turned off.
                    if (CanUpgrade(unitContent, (uint)UpgradeState.Crystal))
                    {
						instant_view.Text = StrInstantUpgrade;
                        instant_view.isEnable = true;
                        is_instant_upgrade = true;
                    } 
					else if (m_UnitData.level < unitContent.max_level &&
                        unitContent.unit_type == CompanionUnitType)
					{
						instant_view.Text = StrInstantLevelMax;
						instant_view.isEnable = true;
						is_instant_upgrade = false;
					} 
					else
                    { 
						instant_view.Text = StrInstantUpgrade;
                        instant_view.isEnable = false;
                        is_instant_upgrade = true;
					}
				}
			
				UISimpleButton upgrade = GetObjectByPath("detail_panel.instant_view.upgrade") as UISimpleButton;
				if (upgrade != null)
                {					
					// The item upgrade button follows CanUpgrade, including the readiness computed
					// above.
					upgrade.isEnable = CanUpgrade(unitContent, (uint)UpgradeState.Item);
				}

				UIObject rank = GetObjectByPath("detail_panel.rank");
				if (rank != null)
				{
					// Stars are only turned on here, up to the current rank; a rank-up adds one
					// more on the next refresh.
					for (int i = 0; i < unitContent.rank; i++)
					{
						UIObject each_rank = GetRankByID(rank, i + 1);
						if (each_rank != null)
						{
							each_rank.isVisible = true;
						}
					}
				}
			}
		}
	}

	/// <summary>
	/// Handler Update event.
	/// </summary>
	public override void Update()
	{
        // Advances the rank-up state machine. Each step method sets m_IsAnimating and a later
        // tween callback clears it and sets the next state, so each step starts once. After the
        // switch, the animated point count is copied into the labels.
        switch(m_CurrentState)
        {
            case State.Idle:
			break;
            case State.StartRankUpEffect:
			if (!m_IsAnimating)
	     	{
                StartRankUpEffect();
			}
			break;
            case State.StartCrystalRankUpEffect:
			if (!m_IsAnimating)
			{
                StartCrystalRankUpEffect();
			}
			break;
            case State.PlayStarRankUpEffect:
			if (!m_IsAnimating)
			{
                PlayStarRankUpEffect();
			}
			break;
            case State.PlayBrilliantEffect:
			if (!m_IsAnimating)
			{
                PlayBrilliantEffect();
			}
			break;
            case State.PlayCharacterAndStarEffect:
			// for special effect of fg_brilliant
			PlayShinningEffect();

			// Sparkles spawn on every pass in this state, limited by m_WaitTime, while the step
			// itself starts only once.
			if (!m_IsAnimating)
			{
                PlayCharacterAndStarEffect();
			}
			break;
            case State.EndRankUpEffect:
			if (!m_IsAnimating)
			{ 	
                // HideRankUpUI sets the state to Idle at once, so this branch runs a single time.
                HideRankUpUI();
                UIBackButtonManager.EnableBackButton(true);
			}
			break;
        }
		
        // Copies the count during a level-max animation (button in level-max mode) or a bonus
        // grant, and only while the click flag is still set.
        if (!is_instant_upgrade || is_instant_addBonusPoint)
        { 
            if (m_IsInstantUpgradeButtonClicked)
            {
                UIText textPointValue = GetObjectByPath("attribute_list.point_left.text_point_nums") as UIText;
                textPointValue.Text = Ani_ValueVar.ToString();
                UIText textPointAniValue = GetObjectByPath("attribute_list.point_left.ani_point_nums") as UIText;
                textPointAniValue.Text = Ani_ValueVar.ToString();
            }
        }
	}
	
	#endregion
	
	//////////////////////////////////////////////////////////////////////////
	// effect for upgrade when click on upgrade button
	#region Upgrade effect

	private void StartRankUpEffect()
	{
		// Item path, first step: it shows a clear overlay that blocks input, turns off the sliding
		// menu and, after 0.5 s, starts the material bursts and the character effect together.
		m_IsAnimating = true;
		// prepare for fade in/out
		if (m_FGSprite == null)
		{
			m_FGSprite = GetObjectByName("fg_color") as UIColorSprite;
		}
		if (m_FGSprite != null)
		{
			m_FGSprite.alpha = 0f;
			m_FGSprite.isVisible = true;
            m_FGSprite.IsPickable = true;
            m_Parent.HideSlidingMenu();
            m_Parent.EnableSlidingMenu(false);
		}

        GoTweenChain FlowA = GalriVo.Utility.GoKitTween.Factory.CreateTweenChain();
		FlowA.appendDelay(0.5f);
		FlowA.setOnCompleteHandler((AbstractGoTween tween) => {
			PlayDeductMaterialEffects();
			PlayCharacterRankUpEffect();
		});
		FlowA.play();

		// STEP 1: Play sound - rank up - item only
		SeedSoundManager.PlaySound("43");
	}

	/// <summary>
	/// Plays bursts over each shown material slot and advances to PlayStarRankUpEffect when they
	/// end. It runs for up to three pairs and reads each pair's bagItem for the colour.
	/// </summary>
	private void PlayDeductMaterialEffects()
	{
		m_IsAnimating = true;
		int count = 0;
		foreach (UpgradeItemPair itemPair in m_UpgradeItemPairList)
		{
			// Burst colour comes from the bag item's id through GemType.
			Color color = GemType.GetGemColorByType(itemPair.bagItem.id);
	

			UIObject obj = GetObjectByPath(m_SearchPath + (count + 1));
			if (obj != null)
			{
				// get icon
				UISprite ui_sprite = obj.GetObjectByName("item_icon") as UISprite;
				
				// create effects	
                ParticleEffect particle_effect = EffectManager.Instance.CreateEffectByName("Gems") as ParticleEffect;
                ParticleEffect gems_big_effect = EffectManager.Instance.CreateEffectByName("Gems_Big") as ParticleEffect;
				if (particle_effect != null && gems_big_effect != null && ui_sprite != null)
				{
					// Centre of the slot icon, shifted by sceneUIOffsetY so the particle lands on
					// the sprite.
					particle_effect.EffectPosition = new Vector2(ui_sprite.Bound.x + ui_sprite.Bound.width * 0.5f,
                                                                 ui_sprite.Bound.y + 
                                                                 ui_sprite.Bound.height * 0.5f +
                                                                 SceneManager.instance.sceneUIOffsetY);
					particle_effect.EffectColor = color;
					particle_effect.PlayEffect();

					// create burst effect such as flush on center, hide at last
					GoTweenChain FlowB = GalriVo.Utility.GoKitTween.Factory.CreateTweenChain();
					// Gems_Big starts as soon as the first burst's duration has passed.
					FlowB.appendDelay(particle_effect.EffectDuration);
					FlowB.setOnCompleteHandler((AbstractGoTween tween) => {
						if (gems_big_effect != null && ui_sprite != null)
						{
                            gems_big_effect.EffectPosition = 
                                new Vector2(ui_sprite.Bound.x + ui_sprite.Bound.width * 0.5f,
                                            ui_sprite.Bound.y + 
                                            ui_sprite.Bound.height * 0.5f +
                                            SceneManager.instance.sceneUIOffsetY);
							gems_big_effect.EffectColor = color;
							gems_big_effect.PlayEffect();
						}
					});
					FlowB.play();

                    GoTweenChain FlowD = GalriVo.Utility.GoKitTween.Factory.CreateTweenChain();
					// The flash fires after both durations; if Gems lasts 1.0 s and Gems_Big 0.5
					// s, that is 1.5 s. Each slot sets the same next state, and the first slot to
					// finish clears m_IsAnimating.
					FlowD.appendDelay(particle_effect.EffectDuration + gems_big_effect.EffectDuration);
					FlowD.setOnCompleteHandler((AbstractGoTween tween) => {
						if (ui_sprite != null && ui_sprite.Sprite != null)
						{
							EffectManager.Instance.PlayEffect("FragmentUsedFlash", ui_sprite.Sprite.GetPosition(), ui_sprite.Sprite);
							
							// from deducting action to rank-up effect action
							m_CurrentState = State.PlayStarRankUpEffect;	
						}
						m_IsAnimating = false;
					});
					FlowD.play();
				}

				if (++count >= m_NumberOfEvoItemLimit)
				{
					break;
				}
			}
		}
	}

	/// <summary>
	/// Plays CharRankUp at the head icon. It sets m_IsAnimating but leaves clearing it to the
	/// caller's tweens.
	/// </summary>
	private void PlayCharacterRankUpEffect()
	{		
		m_IsAnimating = true;
		UISprite doctor_icon = GetObjectByPath("detail_panel.doctor_head.head_icon") as UISprite;
		if (doctor_icon != null)
		{
            EffectManager.Instance.PlayEffect("CharRankUp", new Vector2(doctor_icon.Bound.x, doctor_icon.Bound.y), doctor_icon.Sprite);
		}
	}
	
	/// <summary>
	/// Crystal path, first step: same overlay setup but no material bursts; the character effect
	/// plays at once and the state moves on after 1.5 s.
	/// </summary>
	private void StartCrystalRankUpEffect()
	{
		m_IsAnimating = true;
		// prepare for fade in/out
		if (m_FGSprite == null)
		{
			m_FGSprite = GetObjectByName("fg_color") as UIColorSprite;
		}
		if (m_FGSprite != null)
		{
			m_FGSprite.alpha = 0f;
			m_FGSprite.isVisible = true;
			m_FGSprite.IsPickable = true;
			m_Parent.HideSlidingMenu ();
			m_Parent.EnableSlidingMenu (false);
		}

        PlayCharacterRankUpEffect();
		
        GoTweenChain FlowA = GalriVo.Utility.GoKitTween.Factory.CreateTweenChain();
        FlowA.appendDelay(1.5f);
        FlowA.setOnCompleteHandler((AbstractGoTween tween) => 
            {
                m_CurrentState = State.PlayStarRankUpEffect;
                m_IsAnimating = false;
            });
		FlowA.play();
		
		// STEP 1: Play sound - rank up - crystal
		SeedSoundManager.PlaySound("43");
	}

	/// <summary>
	/// Runs two timers. At 1.5 s the cost is deducted, the unit data switches to the evolved unit,
	/// the panel refreshes, the new star flashes and the data is saved; at 3.2 s the state moves to
	/// PlayBrilliantEffect.
	/// </summary>
	private void PlayStarRankUpEffect()
	{
		m_IsAnimating = true;
		// STEP 3: laucn focus effect and new star effect
			
        GoTweenChain FlowA = GalriVo.Utility.GoKitTween.Factory.CreateTweenChain();
        FlowA.appendDelay(1.5f);

        FlowA.setOnCompleteHandler((AbstractGoTween tween) => 
            {
            if (evo_target_unit != null)
            {
                // Deduction runs before UpdateCharacterInfo, so it still uses the old unit's pair
                // list and id, and through them the old unit's materials and evo_crystal price.
                if (m_UpgradeState == (uint)UpgradeState.Item)
                {
                    // deduct materials
                    DeductRankUpMaterials();
                }
                else if (m_UpgradeState == (uint)UpgradeState.Crystal)
                {
                    // deduct crystal
                    DeductRankUpCrystal();
                }
                
                UpdateCharacterInfo();

                UpdateUpgradeUI();

                UIObject rank = GetObjectByPath("detail_panel.rank");

                UnitContent unitContent = ContentManager.instance.findContent(m_UnitData.id,
                                                                              ContentType.Unit) as UnitContent;
                if (unitContent != null)
                {
                    // After the switch, the rank is the new one, so with rank 4 the flash lands on
                    // rank4.
                    UISprite each_rank = GetRankByID(rank, unitContent.rank) as UISprite;
                    if (each_rank != null)
                    {
                        EffectManager.Instance.PlayEffect("StarFlash",
                                                          new Vector2(each_rank.Bound.x, each_rank.Bound.y),
                                                          each_rank.Sprite);
                    }
                }
                
                // SaveCharacterInfo also sets the state to Idle; FlowB then replaces it with
                // PlayBrilliantEffect at 3.2 s, and Idle does nothing in Update during the gap.
                SaveCharacterInfo();
			}});
		FlowA.play();

        GoTweenChain FlowB = GalriVo.Utility.GoKitTween.Factory.CreateTweenChain();
        FlowB.appendDelay(3.2f);
        FlowB.setOnCompleteHandler((AbstractGoTween tween) => 
            {
                m_CurrentState = State.PlayBrilliantEffect;
                m_IsAnimating = false;
            });
        FlowB.play();
	}
	
	/// <summary>
	/// Dims the screen with the overlay at 0.75 alpha, fades in fg_brilliant from the begin
	/// handler, and after 0.5 s moves to PlayCharacterAndStarEffect.
	/// </summary>
	private void PlayBrilliantEffect()
    {
        if (m_FGBrilliant == null)
        {
			m_FGBrilliant = GetObjectByName("fg_brilliant");
        }
        if (m_FGSprite != null)
        {
            m_FGSprite.alpha = 0.75f;
            m_FGSprite.isVisible = true;
        }
		
        m_IsAnimating = true;

		// STEP 4: Show bbrilliant sprite and fade in/out
        GoTweenChain FlowA = GalriVo.Utility.GoKitTween.Factory.CreateTweenChain();
        FlowA.appendDelay(0.5f);

        FlowA.setOnBeginHandler((AbstractGoTween tween) => 
            {
                if (m_FGBrilliant != null)
                {
                    m_FGBrilliant.isVisible = true;
                    GalriVo.Utility.GoKitTween.Factory.CreateGoTo(m_FGBrilliant, 0.5f, GalriVo.Utility.GoKitTween.Configs.Alpha2One);
                }
            });
        FlowA.setOnCompleteHandler((AbstractGoTween tween) => 
            {
                m_IsAnimating = false;
                m_CurrentState = State.PlayCharacterAndStarEffect;	
            });
		FlowA.play();
	}
	
	private void PlayShinningEffect()
	{
		// Spawns one ShinyStar at a random point inside fg_brilliant, at most once per m_WaitTime
		// (0.15 s).
		if (Time.time - m_PreviousTime > m_WaitTime)
		{
			m_PreviousTime = Time.time;
			if (m_FGBrilliant != null)
			{
                EffectManager.Instance.PlayEffectRandomInRect("ShinyStar", m_FGBrilliant.Bound, Color.white);
			}
		}
	}

	/// <summary>
	/// Shows the evolved unit's full image and its new star row, then ends the sequence after 2 +
	/// rank seconds.
	/// </summary>
	private void PlayCharacterAndStarEffect()
    {
        if (m_FGCharacter == null)
        {
			m_FGCharacter = GetObjectByName("fg_character") as UISprite;
        }

		if (m_FGRank == null)
        {
            m_FGRank = GetObjectByName("fg_rank");
        }
        
        m_IsAnimating = true;
        
        // STEP 5: Play character upgrade effect (1) Sprite, ugly, weird ... (2) Scaling
        // STEP 6: Show new rank

		float numberOfRank = 0;
        UnitContent nUnitContent = ContentManager.instance.findContent(m_UnitData.id,
                                                                       ContentType.Unit) as UnitContent;
        if (nUnitContent != null)
        {
            numberOfRank = nUnitContent.rank;

			if (m_FGCharacter != null)
			{
                // The suit image takes priority over the unit image; it loads asynchronously and
                // fades in over 0.5 s when ready.
                SuitContent suit = ContentManager.instance.findContent(m_UnitData.wear_suit,
                                                                              ContentType.Suit) as SuitContent;
                if (suit != null)
                {
                    // Load Resource
				    ResourceManager.instance.LoadResource(suit.getImageName(), (BaseResource resource) => 
				        {
                            m_FGCharacter.isVisible = true;
                            m_FGCharacter.ImageSource = resource.Name;
                            
                            // Fade in
                            GalriVo.Utility.GoKitTween.Factory.CreateGoTo(m_FGCharacter, 0.5f, GalriVo.Utility.GoKitTween.Configs.Alpha2One);
				        });
                } else
                {
                    ResourceManager.instance.LoadResource(nUnitContent.getImageName(), (BaseResource resource) => 
                        {
                            m_FGCharacter.isVisible = true;
                            m_FGCharacter.ImageSource = resource.Name;

                            // Fade in
                            GalriVo.Utility.GoKitTween.Factory.CreateGoTo(m_FGCharacter, 0.5f, GalriVo.Utility.GoKitTween.Configs.Alpha2One);
                        });
                }
			}

			if (m_FGRank != null)
            {
                m_FGRank.isVisible = true;
                Vector2 pos = m_FGRank.GetPosition();
                // Centres the star row on 320 with 35 units per star: rank 3 puts it at 320 - 2 *
                // 35 = 250.
                m_FGRank.SetPosition(320 - (nUnitContent.rank - 1) * 35, pos.y);

                for (int i = 0; i < nUnitContent.rank; i++)
                {
                    UISprite each_rank = m_FGRank.GetObjectByName("rank" + (i + 1)) as UISprite;
                    if (each_rank != null)
                    {
                        GoTweenChain FlowB = GalriVo.Utility.GoKitTween.Factory.CreateTweenChain();
                        // Star i appears i + 1 seconds in (rank1 at 1 s, rank2 at 2 s).
                        FlowB.appendDelay(i + 1.0f);
                        FlowB.setOnCompleteHandler((AbstractGoTween tween) => 
                            {
                                if (each_rank != null)
                                {
                                    each_rank.isVisible = true;
                                    var valpop3 = GalriVo.Utility.GoKitTween.Factory.PopConfig();
                                    GalriVo.Utility.GoKitTween.Factory.CreateGoTo(each_rank, 0.333f, 
                                        valpop3.floatProp("alpha", 1.0f).setIterations(3, GoLoopType.PingPong));
                                    valpop3.returnToPool();
                                }
                            });
                        FlowB.play();
                    }
                }
            
                // play trigger sound
                GoTweenChain FlowC = GalriVo.Utility.GoKitTween.Factory.CreateTweenChain();
                // Sound 53 is tied to the begin handler of a chain delayed by rank + 1 seconds.
                FlowC.appendDelay(nUnitContent.rank + 1);
                FlowC.setOnBeginHandler((AbstractGoTween tween) => 
                    {
                        SeedSoundManager.PlaySound("53");
                    });
                FlowC.play();
            }
        }
        
        // STEP 7: Finish the rank-up effect
        GoTweenChain FlowD = GalriVo.Utility.GoKitTween.Factory.CreateTweenChain();
        // Rank 3 ends at 5 s, one second after the last star has appeared; if the content is
        // missing, numberOfRank stays 0 and the wait is 2 s.
        FlowD.appendDelay(2.0f + numberOfRank);
        FlowD.setOnCompleteHandler((AbstractGoTween tween) => 
            {
                m_IsAnimating = false;
                m_CurrentState = State.EndRankUpEffect;
            });
        FlowD.play();
        
    }

	/// <summary>
	/// Sets the state to Idle at once, then after 1 s hides and resets every overlay, turns the
	/// sliding menu back on and shows the perk notice box.
	/// </summary>
	private void HideRankUpUI()
	{
        GoTweenChain FlowA = GalriVo.Utility.GoKitTween.Factory.CreateTweenChain();
        FlowA.appendDelay(1.0f);
		FlowA.setOnCompleteHandler((AbstractGoTween tween) => {
			if (m_FGSprite != null)
			{
				m_FGSprite.isVisible = false;
				m_FGSprite.IsPickable = false;
				m_Parent.EnableSlidingMenu (true);
			}
			if (m_FGBrilliant != null)
			{
				m_FGBrilliant.isVisible = false;
				m_FGBrilliant.alpha = 0f;
			}
			if (m_FGCharacter != null)
			{
				m_FGCharacter.isVisible = false;
				m_FGCharacter.alpha = 0f;
			}
			if (m_FGRank != null)
			{
				m_FGRank.isVisible = false;
				// Resets all MaxRank stars, not only the current rank, so a lower rank shown next
				// time has no leftover stars.
				for (int i = 0; i < MaxRank; i++)
				{
					UISprite each_rank = m_FGRank.GetObjectByName("rank" + (i + 1)) as UISprite;
					if (each_rank != null)
					{
						each_rank.isVisible = false;
						each_rank.alpha = 0f;
					} else
					{
						each_rank.alpha = 1.0f;
					}
				}
			}
			// Shows the perk notice box with the count returned by CalculateUnlockNormalNumber.
			UserData.Instance.data.ChosePerk.ShowNoticeBox(UserData.Instance.data.ChosePerk.CalculateUnlockNormalNumber());
		});
		FlowA.play();
		
		m_CurrentState = State.Idle;
	}

	/// <summary>
	/// Switches the save data to the evolved unit: the team entry first, while the old id is still
	/// known, then id, the target's initial level, zero exp and the new pair list.
	/// </summary>
	private void UpdateCharacterInfo()
	{
		if (m_UnitData != null && evo_target_unit != null)
		{
            UserData.Instance.data.team_data.ReplaceUnitID(m_UnitData.id, evo_target_unit.id);
			m_UnitData.id = evo_target_unit.id;
			m_UnitData.level = evo_target_unit.init_level;
			m_UnitData.exp = 0;
			
			UpdateUpgradeItemPair(evo_target_unit);
		}
	}

	/// <summary>
	/// Reuses the list and pairs each evolution requirement with its bag entry, which can be null;
	/// null content sets the list to null.
	/// </summary>
	private void UpdateUpgradeItemPair(UnitContent unitContent)
	{
		if (unitContent != null)
		{
			if (m_UpgradeItemPairList == null) {
				// Capacity equals the number of requirements, since each one adds exactly one
				// pair.
				m_UpgradeItemPairList = new List<UpgradeItemPair>(unitContent.evo_items.Count);
			} else {
				m_UpgradeItemPairList.Clear ();
			}
			
			if (m_UpgradeItemPairList != null) {
				foreach (UnitContent.EvoItem evoItem in unitContent.evo_items)
				{
					UpgradeItemPair itemPair = new UpgradeItemPair();
					if (itemPair != null)
					{
						itemPair.item = evoItem;
						itemPair.bagItem = GetItemInBag(evoItem.id);
			
						m_UpgradeItemPairList.Add(itemPair);
					}
				}
			}
		} else {
			m_UpgradeItemPairList = null;
		}
	}
	
	/// <summary>
	/// Sets the state to Idle, saves and logs UnlockNextRank with the new rank and unit id, for the
	/// evolved unit found through the updated id.
	/// </summary>
	private void SaveCharacterInfo()
	{
		m_CurrentState = State.Idle;
		UnitContent unitContent = ContentManager.instance.findContent(m_UnitData.id,
			                                                          ContentType.Unit) as UnitContent;
		if (unitContent != null)
		{
            UserData.Instance.Save();
            FlurryBindings.LogEventParams("UnlockNextRank", unitContent.rank + ",Rank," + m_UnitData.id + ",UnitId");
        }
	}
	
	/// <summary>
	/// Subtracts each required count from its bag entry, including requirements past the three
	/// shown slots: having 5 and needing 3 leaves 2.
	/// </summary>
	private void DeductRankUpMaterials()
	{
		// dec the number of materials according to evolution formula
		foreach (UpgradeItemPair itemPair in m_UpgradeItemPairList)
		{
			itemPair.bagItem.count -= (int)itemPair.item.count;
		}
	}

	private void DeductRankUpCrystal()
	{
        // Looked up before UpdateCharacterInfo changes the id, so the price is the old unit's
        // evo_crystal.
        UnitContent unitContent = ContentManager.instance.findContent(m_UnitData.id, ContentType.Unit) as UnitContent;
		if (unitContent != null)
		{
            UserData.Instance.data.bag_data.ConsumeCrystal((uint)unitContent.evo_crystal,
                                                           BagData.UseCrystalType.UPGRADE);
        }
	}

	#endregion

	/// <summary>
	/// One evolution requirement and its bag entry; bagItem is null when the bag has none of that
	/// item.
	/// </summary>
	private class UpgradeItemPair
	{
		public UnitContent.EvoItem item;
		public ItemData bagItem;
	}

    /// <summary>
    /// Applies a bonus-point grant: adds it to both the total and the unspent bonus in save data,
    /// refunds all pending row points, then animates the counter and saves.
    /// </summary>
    public void CallBackFromBonusPointBox(int add_bonus_point)
    {
	    m_IsInstantUpgradeButtonClicked = true;
	    
		int extra_point = add_bonus_point;
		// Raising the total as well keeps the unspent bonus within its total after a later
		// ResetUnitData.
		m_UnitData.get_total_bonus_points += extra_point;
	    m_UnitData.get_bonus_point += extra_point;
        foreach (UIListItemData itemData in m_AttributeListView.ItemDataList)
	    {
            AttributeProperty attr = itemData.ItemObject as AttributeProperty;
		    if (attr != null)
		    {
                // Refunds go into the shared counters, which the animation's completion handler
                // overwrites from save data anyway.
                attr.ResetTemporaryPoint();
            }
        }
	    // Set before the animation starts, so Update copies the count and the completion handler
	    // skips the box.
	    is_instant_addBonusPoint = true;
	    UpdateAttributeUI();
	    DoLevelMaxAnimation(extra_point);
	    UserData.Instance.Save();
        FlurryBindings.LogEventParams("AddBonusPoint", m_UnitData.id + ",UnitId" + add_bonus_point + ",AddBonusPoint");
    }

    /// <summary>
    /// Loads the layout without async loading, then builds the upgrade panel before the attribute
    /// list; returns false if the layout fails to load or either builder fails.
    /// </summary>
    public override bool Start()
	{
        // load layout with un-ascyn mode, if finish, goto following code, or exit
        if (LoadFromFile("UI/UpgradeAttributeMenu/UpgradeAttributeMenuLayout",
                         false))
		{
            base.Start();
			// Cached in a static field so the nested reset row can create its button from the
			// template.
			m_LayoutObjectTemplate = UIObjectTemplate.ActiveTemplate;
			UnitContent unit_content = (UnitContent)ContentManager.instance.findContent(
				m_UnitData.id,
				ContentType.Unit);
			// init upgrade menu
			if (!InitializeUpgradeUIMenu(unit_content))
	        {
	            return false;
	        }
			// init attribute menu
	        if (!InitializeAttributeUIMenu(unit_content))
	        {
	            return false;
	        }
            return true;
        }
        else
        {
            return false;
        }
    }

	/// <summary>
	/// Static and shared; Start sets it and End clears it, and ResetAttributeProperty reads it
	/// through the outer class.
	/// </summary>
	private static UIObjectTemplate m_LayoutObjectTemplate = null;
	
	public override void UIModifyByResolution(SceneManager.ScreenType now_resolution)
	{
		// Only the TYPE_0_56 screen moves more_bar to 10 units above the bottom edge.
		if (now_resolution == SceneManager.ScreenType.TYPE_0_56)
		{
			float offset_y = SceneManager.instance.GetPositionByScreen(SceneManager.SceneVerticalAlign.Bottom, 10.0f);
            GetObjectByPath("more_bar").SetPosition(0, offset_y);
        }
	}

	public override void End()
	{
		// Clearing the template makes reset rows of this screen draw nothing after it ends.
		m_LayoutObjectTemplate = null;
		UIBackButtonManager.UnRegister(OnBack);
		base.End();
	}
	
	/// <summary>
	/// Init upgrade ui.
	/// </summary>
	/// <returns>
	/// The upgrade ui menu.
	/// </returns>
	/// <param name='unitContent'>
	/// Unit content.
	/// </param>
	private bool InitializeUpgradeUIMenu(UnitContent unitContent)
	{
		// Fills the detail panel from the unit content: name, head icon (suit icon if a suit is
		// worn), background by first attribute, then the pair list and a full panel refresh.
		// Returns false only for null content.
		if (unitContent != null) {

			UIText characterTitle = GetObjectByPath("detail_panel.character_name") as UIText;
			if (characterTitle != null)
			{
				characterTitle.Text = unitContent.name;
			}

            SuitContent suitContent = ContentManager.instance.findContent(m_UnitData.wear_suit,
                                                                          ContentType.Suit) as SuitContent;
            UISprite doctorHead = GetObjectByPath("detail_panel.doctor_head.head_icon") as UISprite;
            if (suitContent != null){                
                ResourceManager.HelperLoadTexture(doctorHead, suitContent.getIconName());
            }
            else{
                ResourceManager.HelperLoadTexture(doctorHead, unitContent.getIconName());
            }
			
			if (unitContent.unit_attribute.Count > 0)
			{
				UISprite doctorProfileBackgroundEffect = GetObjectByPath("detail_panel.doctor_head.head_bg") as UISprite;
				if (doctorProfileBackgroundEffect != null){
					doctorProfileBackgroundEffect.ImageSource = GemColorFunction.CheckAttribute
						(unitContent.unit_attribute[0],
						 "portraitbg_",
						 string.Empty);
				}
			} else {
				DebugUtils.Log("Unit No Attribute");
			}

            // The pair list must exist before UpdateUpgradeUI, which reads it for slots and
            // readiness.
            UpdateUpgradeItemPair(unitContent);

            // update view for item shadow image
            UpdateUpgradeUI();
			return true;
		}
		return false;
	}

    /// <summary>
    /// Spends crystals for either a rank-up or a level-max, depending on is_instant_upgrade. Too
    /// few crystals opens the purchase offer. A rank-up may first load the target unit and call
    /// this method again; a level-max raises the level, credits the new points and animates them.
    /// </summary>
    [UIMethod("OnInstantUpgrade")]
	public void OnInstantUpgrade(UIObject receiver)
	{
        UnitContent pre_unit = ContentManager.instance.findContent(m_UnitData.id, ContentType.Unit) as UnitContent;
        if (pre_unit == null)
            return;

		// The count of bag item 45 is compared with the price chosen below.
		ItemData itemData = UserData.Instance.data.bag_data.GetItemByID(45);
        int cost_crystal;
        // A rank-up costs the current unit's evo_crystal; a level-max always costs
        // CostLevelMaxCrystal.
        if (is_instant_upgrade)
            cost_crystal = pre_unit.evo_crystal;
        else
			cost_crystal = CostLevelMaxCrystal;

		if (itemData == null || itemData.count < cost_crystal)
		{
			UIMessageBox uiMessage = new UIMessageBox(String.Format(Localization.GetString("id_tardis_attribute_point_box2"),
			                                                        cost_crystal.ToString()),
			                                          UIMessageBox.ShowButton.YesNo);
			uiMessage.SetOnYES((UIObject obj) =>
			                   {
				if (m_Parent.GetContentViewType() != typeof(InAppPurchaseMenu))
				{
					m_Parent.SwichViewAnimation = MainFrameScene.SwichViewAnimationType.TRANSLATE_ALPHA_RIGHT_FADE;
                    MainFrameSceneSwitchToView(new InAppPurchaseMenu(m_Parent, InAppPurchaseMenu.IAP_PAGE.IAP_PAGE_CRYSTAL));
					m_Parent.HideSlidingMenu();
					m_Parent.EnableSlidingMenu(true);
				}
			});
			uiMessage.Start();
        } else
        {
            // Ignores repeat clicks while a request is pending; the load callback's null receiver
            // passes this check.
            if (m_IsInstantUpgradeButtonClicked && receiver != null)
                return;

            if (is_instant_upgrade)
            { 
				m_IsInstantUpgradeButtonClicked = true;
                if (CanUpgrade(pre_unit, (uint)UpgradeState.Crystal))
                {
					// A target not yet loaded is queued for loading, and
					// LoadingInstantUpgradeProgressCallBack calls this method again once loading
					// is done.
					evo_target_unit = ContentManager.instance.findContent(pre_unit.evo_target,
				                                                          ContentType.Unit) as UnitContent;
					if (evo_target_unit == null)
					{
						// Preload evo_target's icons
						ContentManager.instance.addLoadFile(pre_unit.evo_target, ContentType.Unit, true);
						ContentManager.instance.load(true, true);
						ContentManager.notifyProgress += LoadingInstantUpgradeProgressCallBack;
					} else
					{
						string message;
                        if (evo_target_unit.unit_type == DoctorUnitType)
                        {
                            message = Localization.GetString("id_tardis_upgrade_box_doctor");
                        }
                        else
                        {
                            message = Localization.GetString("id_tardis_upgrade_box_companion");
                        }
						
						string RealMessage = String.Format(message, cost_crystal.ToString());
                        UICrystalMessageBox uiMessage = new UICrystalMessageBox(RealMessage);
						uiMessage.SetOnYES((UIObject obj) =>
						                   {
	                        m_UpgradeState = (uint)UpgradeState.Crystal;
	                        EvolveNextRank();
                        });
                        // The flag is cleared however the box closes; after a Yes, EvolveNextRank
                        // has already started the sequence.
                        uiMessage.SetOnDestoryCallback(()=> {
                            m_IsInstantUpgradeButtonClicked = false;
                        });
                        uiMessage.Start();
					}
                }
            }
            else
            { 
                UICrystalMessageBox uiMessage = new UICrystalMessageBox(String.Format(StrInstantLevelMaxMessage, cost_crystal.ToString()));
                uiMessage.SetOnYES((UIObject obj) =>
        					   {   
            				        m_IsInstantUpgradeButtonClicked = true;
                                    
                                    UserData.Instance.data.bag_data.ConsumeCrystal((uint)cost_crystal, BagData.UseCrystalType.LEVELMAX);

                                    // Points come from the level gap: level 42 with max_level 50
                                    // gives 8 extra points, which also means a 0.8 s count.
                                    int extra_point = pre_unit.max_level - m_UnitData.level;
            					    m_UnitData.level = pre_unit.max_level;
                                    m_UnitData.get_point += extra_point;
                                    UserData.Instance.Save();
                                    FlurryBindings.LogEventParams("UnlockNextLevel", m_UnitData.level + ",MaxLevel," + m_UnitData.id + ",UnitId");
                                    // Pending edits are refunded before the count, so the label
                                    // starts from the full old total.
                                    foreach (UIListItemData itemData in m_AttributeListView.ItemDataList)
    					            {
        						        AttributeProperty attr = itemData.ItemObject as AttributeProperty;
        						        if (attr != null)
        						        {
                                            attr.ResetTemporaryPoint();
        						        }
	                                }
            					    UpdateAttributeUI();
            					    DoLevelMaxAnimation(extra_point);
						        });
                uiMessage.Start();
            }
        }
    }

	/// <summary>
	/// Starts an item-cost rank-up behind a Yes/No box, loading the target unit first if needed;
	/// without the requirements it shows the cannot-upgrade message.
	/// </summary>
	[UIMethod("OnUpgrade")]
	public void OnUpgrade(UIObject receiver)
	{
		if (m_IsOnUpgradeButtonClicked && receiver != null)
			return;

		m_IsOnUpgradeButtonClicked = true;

		UnitContent pre_unit = ContentManager.instance.findContent(m_UnitData.id, ContentType.Unit) as UnitContent;
        if (CanUpgrade(pre_unit, (uint)UpgradeState.Item))
        {
            // An unloaded target is queued for loading, and LoadingUpgradeProgressCallBack calls
            // this method again with a null receiver.
            evo_target_unit = ContentManager.instance.findContent(pre_unit.evo_target,
			                                                          ContentType.Unit) as UnitContent;
			if (evo_target_unit == null)
			{
                // Preload evo_target's icons
				ContentManager.instance.addLoadFile(pre_unit.evo_target, ContentType.Unit, true);
				ContentManager.instance.load(true, true);
				ContentManager.notifyProgress += LoadingUpgradeProgressCallBack;
			} else
			{
                UIMessageBox uiMessage = new UIMessageBox(Localization.GetString("id_tardis_upgrade_box"),
				                                          UIMessageBox.ShowButton.YesNo);
                uiMessage.SetOnYES((UIObject obj) =>
                                   {
	                    m_UpgradeState = (uint)UpgradeState.Item;
	                    EvolveNextRank();
                    });
                uiMessage.SetOnDestoryCallback(()=> {
                    m_IsOnUpgradeButtonClicked = false;
                });
                uiMessage.Start();
			}
		} else
		{
			string message = Localization.GetString("id_upgrade_cant_upgrade_message");
			// The message is wrapped at 40 characters before it is shown.
			UIMessageBox uiMessage = new UIMessageBox(WordWrap.Wrap(message, 40),UIMessageBox.ShowButton.Ok);
			uiMessage.Start();
		}
    }
}
