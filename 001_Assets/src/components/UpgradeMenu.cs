/*
 * Runs the upgrade screen for one unit: Start loads the layout, builds a detail view, and fills up
 * to six material slots by comparing each required evolve item count with the bag. It also fills
 * the skill panel and sets the instant-upgrade button. OnConfirm and OnInstantUpgrade check
 * CanUpgrade, load the evolve target's content if it is missing, and re-enter themselves from a
 * progress callback once loading finishes. A YES in the message box calls EvolveNextRank, which
 * sets the static CurrentState. From then on, Update starts each stage only while IsAnimating is
 * false, and each stage's tween handlers clear IsAnimating and move to the next stage until the
 * sequence returns to Idle. Midway through, the star stage deducts materials or crystals, swaps
 * the unit id for the evolve target, refreshes the UI and saves user data.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using GalriVo;
using GalriVo.UIFramework;

using GalriVo.GemFramework;
using GalriVo.LevelControl;
using GalriVo.Effects;
using GalriVo.Text;
using GalriVo.Utility;
using ICSharpCode.SharpZipLib.Zip;
using GalriVo.Utility.Tools;
using GalriVo.Core;
using GalriVo.Utility.Text;

/// <summary>
/// Screen content view that owns both the upgrade UI and the frame-driven rank-up animation
/// sequence.
/// </summary>
public class UpgradeMenu : ContentView
{
	/// <summary>
	/// Picks which cost path an upgrade uses. It is cast to uint for CanUpgrade, where Item is 0
	/// and Crystal is 1.
	/// </summary>
	public enum UpgradeState
	{
		Item,
		Crystal,
	}

	/// <summary>
	/// Stages of the rank-up sequence polled by Update. Idle means no stage is running.
	/// </summary>
	public enum State
	{
		Idle,
		StartRankUpEffect,
		StartCrystalRankUpEffect,
		PlayStarRankUpEffect,
		PlayBrilliantEffect,
		PlayCharacterAndStarEffect,
		EndRankUpEffect,
	}
	
    /// <summary>
    /// Minimum number of seconds between two ShinyStar spawns in PlayShinningEffect.
    /// </summary>
    private const float WaitTime = 0.15f;

    /// <summary>
    /// The unit being upgraded. After a rank up, UpdateCharacterInfo rewrites its id to the evolve
    /// target, so every later lookup by m_UnitData.id finds the new unit.
    /// </summary>
    private UnitData m_UnitData = new UnitData();

    /// <summary>
    /// UpdateItems sets this to true at the start of each pass, and any slot whose bag count is
    /// short of the requirement clears it. CanUpgrade reads it only for the Item path.
    /// </summary>
    private bool isEvolveItemsReady = true;
    /// <summary>
    /// Holds a pair only for slots that have both a requirement and a bag entry. The deduction
    /// effects and DeductRankUpMaterials read it, and it is cleared after deducting.
    /// </summary>
    private List<UpgradeItemPair> m_UpgradeItemPairList = new List<UpgradeItemPair>();

    /// <summary>
    /// Content of the unit this one evolves into, set by OnConfirm or OnInstantUpgrade. While it is
    /// null, the star stage skips the data update.
    /// </summary>
    private UnitContent evo_target_unit;
    private BagDetailView now_detail;

    private BagDetailView.BagDetailType detail_type;

    private MainFrameScene parent;

    /// <summary>
    /// Required count for the current slot, written as a side effect of GetEvoItem. A slot that
    /// ends with 0 is dimmed.
    /// </summary>
    private uint recipeNeedsCount = 0;

    /// <summary>
    /// Time.time of the last ShinyStar spawn, compared against WaitTime.
    /// </summary>
    private float PreviousTime;
	
    public UpgradeMenu(MainFrameScene parent, UnitData unit)
        : base(parent)
    {
        this.parent = parent;
        UIEventBinder.Register("UpgradeMenu", this);

		m_UnitData = unit;
    }

    /// <summary>
    /// Starts from the default UnitData with id 17 instead of a supplied unit.
    /// </summary>
    public UpgradeMenu(MainFrameScene parent)
        : base(parent)
    {
        UIEventBinder.Register("UpgradeMenu", this);
        m_UnitData.id = 17u;
    }
	
	/// <summary>
	/// Static, so every UpgradeMenu instance shares it. SaveCharacterInfo and HideRankUpUI set it
	/// back to Idle.
	/// </summary>
	public static State CurrentState = State.Idle;

    /// <summary>
    /// Tears down the embedded detail view's animations before the base view's.
    /// </summary>
    public override void DestroyAnimation()
    {
        if (now_detail != null)
        {
            now_detail.DestroyAnimation();
        }

        base.DestroyAnimation();
    }

    /// <summary>
    /// Returns false if the layout fails to load or no unit content exists for m_UnitData.id.
    /// Otherwise it fills the detail view, item slots, skills and instant button, then registers
    /// OnBack with the back button manager; End unregisters it.
    /// </summary>
    public override bool Start()
    {
        if (LoadFromFile("UI/UpgradeMenu/UpgradeMenuLayout"))
        {
            DebugUtils.Log("UpgradeMenu Start!");

            UnitContent unit_content = ContentManager.instance.findContent(m_UnitData.id, ContentType.Unit) as UnitContent;

            // Data Error
            if (m_UnitData == null || unit_content == null)
            {
                return false;
            }

            InitDetailField(unit_content);
            UpdateItems(unit_content);
            UpdateSkillInfo(unit_content);
            UpdateInstantUpgrade();

            m_UpgradeState = UpgradeState.Item;

            UIBackButtonManager.Register(OnBack);

            return true;
        }
        return false;
    }

	public override void End()
	{
		UIBackButtonManager.UnRegister(OnBack);
		base.End();
	}
	
	/// <summary>
	/// This method is invoked when the view is added to the stage.
	/// </summary>
	public override void HandleAddedToStage()
	{
		Futile.instance.SignalUpdate -= Update;
		base.HandleAddedToStage();
	}

	/// <summary>
	/// This method is invoked when the view is removed from the stage.
	/// </summary>
	public override void HandleRemovedFromStage()
	{
		Futile.instance.SignalUpdate -= Update;
		base.HandleRemovedFromStage();
	}
	
    /// <summary>
    /// Per-frame stage driver. Each stage sets IsAnimating to true when it begins, so the
    /// !IsAnimating guards stop a stage from being restarted on later frames while its tweens run.
    /// </summary>
    public override void Update()
    {
        switch(CurrentState)
        {
            case State.Idle:
                break;
				
			case State.StartRankUpEffect:
				if (!IsAnimating)
				{
					StartRankUpEffect();
				}
				break;
				
			case State.StartCrystalRankUpEffect:
				if (!IsAnimating)
				{
					StartCrystalRankUpEffect();
				}
				break;
			
			case State.PlayStarRankUpEffect:
				if (!IsAnimating)
				{
					PlayStarRankUpEffect();
				}
				break;
				
			case State.PlayBrilliantEffect:
				if (!IsAnimating)
				{
					PlayBrilliantEffect();
				}
				break;
				
			case State.PlayCharacterAndStarEffect:
				// Runs every frame in this state, whether or not an animation is in progress. Its
				// own WaitTime check throttles the stars.
				PlayShinningEffect();
				if (!IsAnimating)
				{
					PlayCharacterAndStarEffect();
				}
				break;
				
			case State.EndRankUpEffect:
				if (!IsAnimating)
				{
					// HideRankUpUI sets CurrentState to Idle at once, so this branch runs a single
					// time. It re-enables the back button that EvolveNextRank disabled.
					HideRankUpUI();
					UIBackButtonManager.EnableBackButton(true);
				}
				break;
        }
    }

    /// <summary>
    /// Uses the DOCTOR detail layout for PIGMI units and COMPANION for every other type. The view
    /// is filled from m_UnitData, placed under doctor_detail with its upgrade controls hidden, and
    /// kept in now_detail for the rank-up animations.
    /// </summary>
    public void InitDetailField(UnitContent unit_content)
    {
        if (unit_content.unit_type == (int)UnitType.PIGMI)
        {
            detail_type = BagDetailView.BagDetailType.DOCTOR;
        }
        else
        {
            detail_type = BagDetailView.BagDetailType.COMPANION;
        }

        now_detail = new BagDetailView(parent, detail_type);
        now_detail.Start();
        now_detail.UpdateDetail(m_UnitData);
        UIObject detail_field = GetObjectByPath("doctor_detail");
        detail_field.AddObject(now_detail);

        now_detail.VisiableUpgrade(false);
    }

    /// <summary>
    /// Rebuilds readiness and the pair list from scratch. For ids 37 to 42, any id without unit
    /// content is skipped; each remaining slot gets its icon, requirement, bag entry, check frame
    /// and "bag of need" label. It always returns true.
    /// </summary>
    public bool UpdateItems(UnitContent content_unit)
    {
        isEvolveItemsReady = true;
        m_UpgradeItemPairList.Clear();

		for (uint i = 37u; i < 43u; i++)
		{
			UnitContent unit = ContentManager.instance.findContent(i, ContentType.Unit) as UnitContent;

			if (unit == null) continue;

			// The slot suffix is the id minus 36, so id 37 maps to listitem01 and id 42 to
			// listitem06.
			UIObject obj = GetObjectByPath("item_list.listview_item.listitem0" + (i - 36u));

			if (obj != null)
			{
				UISprite item_icom = obj.GetObjectByName("item_icom") as UISprite;

				if (item_icom != null)
				{
					ResourceManager.HelperLoadTexture(item_icom, unit.getSquareIconName());
                }

                // Reset before each slot so that an id missing from evo_items leaves 0, which
                // makes GetEvoItem dim the slot.
                recipeNeedsCount = 0;

                UnitContent.EvoItem evoItem = null;
                evoItem = GetEvoItem(content_unit, obj, i);

                ItemData data = null;
                data = GetItemInBag(obj, i);

                CheckRecipeAndUpdateUI(obj, evoItem, data);

                string needsText = "0";
                if (evoItem != null)
                    needsText = evoItem.count.ToString();

                string bagText = "0";
                if (data != null)
                    bagText = data.count.ToString();

                // With 3 in the bag and 5 needed, the label reads "3 of 5". A missing requirement
                // or bag entry shows as 0.
                if (obj.GetObjectByName("text1") is UIText)
                {
                    ((UIText)obj.GetObjectByName("text1")).Text = bagText + " of " + needsText;
                }

                // A requirement with no bag entry gets no pair, so it is never deducted. It has
                // already cleared isEvolveItemsReady in CheckRecipeAndUpdateUI, though, which
                // blocks the Item path.
                if (evoItem != null && data != null)
                {
                    UpgradeItemPair pair = new UpgradeItemPair();
                    if (pair != null)
                    {
                        pair.item = evoItem;
                        pair.bagItem = data;
                        m_UpgradeItemPairList.Add(pair);
                    }
                }
			}
		}

		// Greys the upgrade button text when the Item path is unavailable. Nothing in this method
		// sets the colour back.
		if (!CanUpgrade(content_unit, (uint)UpgradeState.Item))
        {
            if (GetObjectByPath("more_bar.button.text") is UIText)
            {
                ((UIText)GetObjectByPath("more_bar.button.text")).TextColor = new UnityEngine.Color(0.61f, 0.61f, 0.61f);
            }
        }

        return true;
    }

    /// <summary>
    /// Acts only on slots that have a requirement. If the bag holds enough, the slot gets the check
    /// frame, the green effect and full alpha. If it is short or absent, the slot gets the red
    /// effect, alpha 0.75, and readiness is cleared; for example, needing 5 with 4 in the bag turns
    /// the slot red.
    /// </summary>
    private void CheckRecipeAndUpdateUI(UIObject obj, UnitContent.EvoItem evoItem, ItemData data)
    {
        if (obj != null)
        {
            UISprite item_check = obj.GetObjectByName("item_check_frame") as UISprite;
            UISprite item_eff_g = obj.GetObjectByName("item_eff_g") as UISprite;
            UISprite item_eff_r = obj.GetObjectByName("item_eff_r") as UISprite;

            if (evoItem != null)
            {
                if (data != null && evoItem.count <= data.count)
                {
                    item_check.isVisible = true;
                    item_eff_g.isVisible = true;
                    obj.alpha = 1.0f;
                }
                else
                {
                    item_check.isVisible = false;
                    item_eff_r.isVisible = true;
                    obj.alpha = 0.75f;

                    isEvolveItemsReady = false;
                }
            }
        }
    }

    /// <summary>
    /// Enables the instant button whenever the Crystal path passes CanUpgrade. The crystal count
    /// itself is checked only later, in OnInstantUpgrade.
    /// </summary>
    public void UpdateInstantUpgrade()
    {
        if (GetObjectByPath("item_list.instant_view.instant_upgrade") is UISimpleButton)
        {
            UnitContent unit_content = ContentManager.instance.findContent(m_UnitData.id, ContentType.Unit) as UnitContent;
            if (CanUpgrade(unit_content, (uint)UpgradeState.Crystal))
            {
                ((UISimpleButton)GetObjectByPath("item_list.instant_view.instant_upgrade")).isEnable = true;
            }
            else
            {
                ((UISimpleButton)GetObjectByPath("item_list.instant_view.instant_upgrade")).isEnable = false;
            }
        }
    }

    /// <summary>
    /// Returns the first evolve item whose id matches, or null. As a side effect it stores the
    /// item's count in recipeNeedsCount and sets the slot's alpha to 0.4 when that count is still
    /// 0.
    /// </summary>
    private UnitContent.EvoItem GetEvoItem(UnitContent content_unit, UIObject obj, uint unit_id)
    {
        UnitContent.EvoItem result = null;

        foreach (UnitContent.EvoItem item in content_unit.evo_items)
        {
            if (item.id == unit_id)
            {
                result = item;
                recipeNeedsCount = item.count;
                break;
            }
        }

        if (recipeNeedsCount == 0)
        {
            obj.alpha = 0.4f;
        }
        
        return result;
    }

    /// <summary>
    /// Returns the first bag entry with the given id, or null.
    /// </summary>
    private ItemData GetItemInBag(UIObject obj, uint unit_id)
    {
        ItemData result = null;

        List<ItemData> data_list = UserData.Instance.data.bag_data.ItemList;
        foreach (ItemData item in data_list)
        {
            if (item.id == unit_id)
            {
                result = item;
                break;
            }
        }

        return result;
    }

    /// <summary>
    /// Fills skill_1 from the first ability and hides second_skill_content by default. For PIGMI
    /// units, the second ability's description is shown below it. Companions get a turns label, and
    /// their second text stays hidden. Units of any other type leave the first skill's texts as
    /// they were.
    /// </summary>
    private void UpdateSkillInfo(UnitContent unit_content)
    {
        UIObject field = GetObjectByPath("skill_info");

        // first skill set to visible
        UIObject first_skill = GetSkillByID(field, 1);
        first_skill.isVisible = true;

        // get object first
        UISprite skill_icon = first_skill.GetObjectByPath("skill_icon") as UISprite;
        UIText skill_name = first_skill.GetObjectByPath("skill_name") as UIText;
        UIText skill_description = first_skill.GetObjectByName("skill_description") as UIText;
        UIText turns = first_skill.GetObjectByName("turns") as UIText;
        UIText second_skill_content = first_skill.GetObjectByName("second_skill_content") as UIText;
        second_skill_content.isVisible = false;

        if (unit_content != null)
        {
            // doctor
            if (unit_content.unit_type == (int)UnitType.PIGMI)
            {
                bool isDoctorDescDoubleLine = false;
                if (unit_content.abilities != null && unit_content.abilities.abilities.Count >= 1)
                {
                    AbilityData ability_data = unit_content.abilities.abilities[0];

                    skill_name.Text = unit_content.getLocAbilityNameByObj(ability_data);
                    ResourceManager.HelperLoadTexture(skill_icon, ability_data.getImageName());

                    // Wraps the first ability's description at 50 characters.
                    int length = 50;
                    string abilityDesc = unit_content.getLocAbilityDescByObj(ability_data);
                    skill_description.Text = WordWrap.Wrap(abilityDesc, length);
                    // If the first period in skill_description.ToString() falls past index 50, the
                    // description is treated as two lines long.
                    int index = skill_description.ToString().IndexOf(".");
                    if (index > length)
                    {
                        isDoctorDescDoubleLine = true;
                    }
                    // Doctor skills label their cooldown with the combos string; companions use
                    // the turns string.
                    turns.Text = Localization.GetString("id_common_string_combos") + ": " + ability_data.cd;
                }
                else
                {
                    skill_name.Text = "invaild doctor skill name";
                    skill_icon.ImageSource = "skill_temp_attack";
                    skill_description.Text = " invaild desc";
                }

                if (unit_content.abilities != null && unit_content.abilities.abilities.Count >= 2)
                {
                    AbilityData ability_data = unit_content.abilities.abilities[1];
                    second_skill_content.Text = unit_content.getLocAbilityDescByObj(ability_data);

                    // A two-line first description moves the second text up to y 40 instead of 60.
                    if (isDoctorDescDoubleLine)
                    {
                        second_skill_content.SetPosition(-76, 40);
                    }
                    else
                    {
                        second_skill_content.SetPosition(-76, 60);
                    }
                    second_skill_content.isVisible = true;
                }
                else
                {
                    second_skill_content.Text = "invaild doctor second skill name";
                }
            }
            // companion
            else if (unit_content.unit_type == (int)UnitType.COMPANION)
            {
                if (unit_content.abilities != null && unit_content.abilities.abilities.Count >= 1)
                {
                    AbilityData ability_data = unit_content.abilities.abilities[0];

                    skill_name.Text = unit_content.getLocAbilityNameByObj(ability_data);
                    ResourceManager.HelperLoadTexture(skill_icon, ability_data.getImageName());

                    int length = 50;
                    string abilityDesc = unit_content.getLocAbilityDescByObj(ability_data);
                    skill_description.Text = WordWrap.Wrap(abilityDesc, length);
                    turns.Text = Localization.GetString("id_common_string_turns") + ": " + ability_data.cd;
                }
                else
                {
                    skill_name.Text = "invaild ally's skill name";
                    skill_icon.ImageSource = "skill_temp_attack";
                    skill_description.Text = " invaild desc";
                }
            }
        }
    }

    /// <summary>
    /// Builds the child path from the id, so 1 gives "skill_1".
    /// </summary>
    private UIObject GetSkillByID(UIObject ui_obj, int id)
    {
        string skill_num = "skill_" + id.ToString();

        return ui_obj.GetObjectByPath(skill_num);
    }

    /// <summary>
    /// Wraps text at 21 characters.
    /// </summary>
    private string TextWordWrap(string text)
    {
        Debug.Log("TextWordWrap");

        int number = 21;

        return GalriVo.Utility.Text.WordWrap.Wrap(text, number);
    }

    /// <summary>
    /// PIGMI units need only a non-zero evo_target; other units also need m_UnitData.level to be at
    /// least max_level. The Item path additionally needs isEvolveItemsReady from the last
    /// UpdateItems, and any unknown state returns false. For example, a companion at level 29 with
    /// max_level 30 fails both paths.
    /// </summary>
    private bool CanUpgrade(UnitContent content_unit, uint upgrade_state)
    {
        if (content_unit.unit_type == (int)UnitType.PIGMI)
        {
            if (upgrade_state == (uint)UpgradeState.Item)
            {
                return content_unit != null && content_unit.evo_target != 0 && isEvolveItemsReady == true;
            }
            else if (upgrade_state == (uint)UpgradeState.Crystal)
            {
                return content_unit != null && content_unit.evo_target != 0;
            }
       }
        else
        {
            if (upgrade_state == (uint)UpgradeState.Item)
            {
                return content_unit != null && content_unit.evo_target != 0 && m_UnitData.level >= content_unit.max_level && isEvolveItemsReady == true;
            }
            else if (upgrade_state == (uint)UpgradeState.Crystal)
            {
                return content_unit != null && content_unit.evo_target != 0 && m_UnitData.level >= content_unit.max_level;
            }
        }

        return false;
    }

    /// <summary>
    /// Goes back only when m_Parent is set.
    /// </summary>
    [GalriVo.Utility.Tools.UIMethod("OnBack")]
    public void OnBack(UIObject receiver)
    {
        if (m_Parent != null)
        {
            SwitchToTeamSelectionMenu(null);
        }
    }

    /// <summary>
    /// Stops repeated confirm taps while the message box is open, and the box's destroy callback
    /// clears it. A call with a null receiver, from the loading callback, gets past the guard.
    /// </summary>
    bool isOnConfirmButtonClicked = false;
    [GalriVo.Utility.Tools.UIMethod("OnConfirm")]
    public void OnConfirm(UIObject receiver)
    {
        if (isOnConfirmButtonClicked && receiver != null)
        {
            return;
        }
        isOnConfirmButtonClicked = true;

        UnitContent unit_content = ContentManager.instance.findContent(m_UnitData.id, ContentType.Unit) as UnitContent;

        if (CanUpgrade(unit_content, (uint)UpgradeState.Item))
        {
            // When the target content is missing, it is queued and loaded, and this method runs
            // again with null from LoadingProgressCallBack. The second pass finds the target and
            // shows the box.
            evo_target_unit = ContentManager.instance.findContent(unit_content.evo_target, ContentType.Unit) as UnitContent;

            if (evo_target_unit == null)
            {
                ContentManager.instance.addLoadFile(unit_content.evo_target, ContentType.Unit, true);
                ContentManager.instance.load(true, true);
                ContentManager.notifyProgress += LoadingProgressCallBack;
            }
            else
            {
				UIMessageBox msg = new UIMessageBox(Localization.GetString("id_tardis_upgrade_box"), UIMessageBox.ShowButton.YesNo);
				// YES selects the Item path and starts the sequence through EvolveNextRank.
				msg.SetOnYES((UIObject obj) =>
				{
					m_UpgradeState = UpgradeState.Item;
					EvolveNextRank();
				});

				msg.SetOnDestoryCallback(() =>
				{
					isOnConfirmButtonClicked = false;
				});

				msg.Start(false, false);

            }
        }
        else
        {
            string message = Localization.GetString("id_upgrade_cant_upgrade_message");

            // Wraps the refusal message at 40 characters.
            UIMessageBox msg = new UIMessageBox(WordWrap.Wrap(message, 40), UIMessageBox.ShowButton.Ok);
            msg.Start(false, false);
        }
    }

    /// <summary>
    /// Unsubscribes before re-entering, so the callback fires once per load. It passes null so the
    /// click guard does not block the retry.
    /// </summary>
    private void LoadingProgressCallBack(int remainCount, string file)
    {
        if (remainCount == 0)
        {
            ContentManager.notifyProgress -= LoadingProgressCallBack;
            OnConfirm(null);
        }
    }

    bool isInstantUpgradeButtonClicked = false;
    [GalriVo.Utility.Tools.UIMethod("OnInstantUpgrade")]
    public void OnInstantUpgrade(UIObject receiver)
    {
        UnitContent unit_content = ContentManager.instance.findContent(m_UnitData.id, ContentType.Unit) as UnitContent;

        if (unit_content == null) return;

        // Compares the bag's item 45 count with the unit's evo_crystal cost. This check runs
        // before the click guard, so a shortfall offers the purchase menu's crystal page on every
        // tap, unless that menu is already the current view.
        ItemData crystalItemData = UserData.Instance.data.bag_data.GetItemByID(45u);

        if (crystalItemData == null || crystalItemData.count < unit_content.evo_crystal)
        {
            string strText = string.Format(Localization.GetString("id_tardis_attribute_point_box2"), unit_content.evo_crystal.ToString());

            UIMessageBox msgGetCrystal = new UIMessageBox(strText, UIMessageBox.ShowButton.YesNo);
            msgGetCrystal.SetOnYES((UIObject obj) =>
            {
                if (this.m_Parent.GetContentViewType() != typeof(InAppPurchaseMenu))
                {
                    m_Parent.SwichViewAnimation = MainFrameScene.SwichViewAnimationType.TRANSLATE_ALPHA_RIGHT_FADE;
                    MainFrameSceneSwitchToView(new InAppPurchaseMenu(m_Parent, InAppPurchaseMenu.IAP_PAGE.IAP_PAGE_CRYSTAL));
                    m_Parent.HideSlidingMenu();
                    m_Parent.EnableSlidingMenu(true);
                }
            });
            msgGetCrystal.Start(false, false);
        }
        else
        {
            if (isInstantUpgradeButtonClicked && receiver != null)
            {
                return;
            }
            isInstantUpgradeButtonClicked = true;

            // The same load-then-retry pattern as OnConfirm, using
            // LoadingInstantUpgradeProgressCallBack.
            if (CanUpgrade(unit_content, (uint)UpgradeState.Crystal))
            {
                evo_target_unit = ContentManager.instance.findContent(unit_content.evo_target, ContentType.Unit) as UnitContent;

                if (evo_target_unit == null)
                {
                    ContentManager.instance.addLoadFile(unit_content.evo_target, ContentType.Unit, true);
                    ContentManager.instance.load(true, true);
                    ContentManager.notifyProgress += LoadingInstantUpgradeProgressCallBack;
                }
                else
                {
                    string txt;
                    // The prompt text depends on the target unit's type, and the crystal cost is
                    // formatted into it.
                    if (evo_target_unit.unit_type == (int)UnitType.PIGMI)
                    {
                        txt = Localization.GetString("id_tardis_upgrade_box_doctor");
                    }
                    else
                    {
                        txt = Localization.GetString("id_tardis_upgrade_box_companion");
                    }

                    string message = string.Format(txt, unit_content.evo_crystal.ToString());
                    UICrystalMessageBox msgBox = new UICrystalMessageBox(message);
                    msgBox.SetOnYES((UIObject obj) =>
                    {
                        // YES selects the Crystal path before starting the sequence.
                        m_UpgradeState = UpgradeState.Crystal;
                        EvolveNextRank();
                    });

                    msgBox.SetOnDestoryCallback(() =>
                    {
                        isInstantUpgradeButtonClicked = false;
                    });

                    msgBox.Start(false, false);
                }
            }
        }
    }

    /// <summary>
    /// Works like LoadingProgressCallBack, but re-enters OnInstantUpgrade instead.
    /// </summary>
    private void LoadingInstantUpgradeProgressCallBack(int remainCount, string file)
    {
        if (remainCount == 0)
        {
            ContentManager.notifyProgress -= LoadingInstantUpgradeProgressCallBack;
            OnInstantUpgrade(null);
        }
    }

    /// <summary>
    /// Disables the back button first. It then sets the first stage only when m_Parent exists and
    /// CanUpgrade still passes for the stored m_UpgradeState.
    /// </summary>
    public void EvolveNextRank()
    {
		UIBackButtonManager.EnableBackButton(false);
		UnitContent unit_content = ContentManager.instance.findContent(m_UnitData.id, ContentType.Unit) as UnitContent;

        if (m_Parent != null && CanUpgrade(unit_content, (uint)m_UpgradeState))
        {
            if (m_UpgradeState == UpgradeState.Item)
            {
				CurrentState = State.StartRankUpEffect;
            }
            else if (m_UpgradeState == UpgradeState.Crystal)
            {
				CurrentState = State.StartCrystalRankUpEffect;
            }
        }
    }

    /// <summary>
    /// Switches to BagDoctorMenu with the current unit data unless that menu is already the current
    /// view. If the sliding menu is showing, this call only hides it.
    /// </summary>
    public void SwitchToTeamSelectionMenu(UIFrame frame)
    {
        if (m_Parent != null && m_Parent.GetContentViewType() != typeof(BagDoctorMenu))
        {
            if (!UserData.Instance.isSlidingMenuHidden)
            {
                m_Parent.HideSlidingMenu();
            }
            else
            {
                m_Parent.SwichViewAnimation = MainFrameScene.SwichViewAnimationType.TRANSLATE_ALPHA_RIGHT_FADE;
                MainFrameSceneSwitchToView(new BagDoctorMenu(m_Parent, m_UnitData));
                m_Parent.HideSlidingMenu();
                m_Parent.EnableSlidingMenu(true);
                // Removes any postponed execution of this method that the parent still holds.
                m_Parent.UnRegisterPostponedExecution(SwitchToTeamSelectionMenu);
            }
        }
    }


    
	/// <summary>
	/// True while a stage's tweens are running. Update starts no new stage while it is set.
	/// </summary>
	private bool IsAnimating = false;

	/// <summary>
	/// Overlay objects, looked up by name on first use and cached for later stages and
	/// HideRankUpUI.
	/// </summary>
	private UIColorSprite FGSprite;
	private UIObject FGBrilliant;
	private UISprite FGCharacter;
	private UIObject FGRank;
	
	/// <summary>
	/// Cost path for the running sequence. The YES callbacks set it before EvolveNextRank, and
	/// CanUpgrade, EvolveNextRank and PlayStarRankUpEffect read it.
	/// </summary>
	private UpgradeState m_UpgradeState = UpgradeState.Item;
	
	/// <summary>
	/// Item-path start: shows the overlay at alpha 0 but pickable, then hides and disables the
	/// sliding menu. After 0.5 s it starts the character animation and the material effects, and
	/// PlayDeductMaterialEffects advances the state from there.
	/// </summary>
	protected void StartRankUpEffect()
	{
		IsAnimating = true;
		
		if (FGSprite == null)
		{
			FGSprite = GetObjectByName("fg_color") as UIColorSprite;
		}
		
		if (FGSprite != null)
		{
			FGSprite.alpha = 0.0f;
			FGSprite.isVisible = true;
			FGSprite.IsPickable = true;
			m_Parent.HideSlidingMenu();
			m_Parent.EnableSlidingMenu(false);
		}
		
		GoTweenChain tweenChain1 = GoKitTween.Factory.CreateTweenChain();
		tweenChain1.appendDelay(0.5f);
		tweenChain1.setOnCompleteHandler((tween) =>
		{
            PlayCharacterRankUpEffect();
			PlayDeductMaterialEffects();
	    });
		tweenChain1.play();

        SeedSoundManager.PlaySound("43", 1.0f);
	}
	
	/// <summary>
	/// Crystal-path start: sets the same overlay, but plays the character animation at once and has
	/// no material effects. After 1.5 s it moves straight to PlayStarRankUpEffect.
	/// </summary>
	protected void StartCrystalRankUpEffect()
	{
		IsAnimating = true;
		
		if (FGSprite == null)
		{
			FGSprite = GetObjectByName("fg_color") as UIColorSprite;
		}
		
		if (FGSprite != null)
		{
			FGSprite.alpha = 0.0f;
			FGSprite.isVisible = true;
			FGSprite.IsPickable = true;
			m_Parent.HideSlidingMenu();
			m_Parent.EnableSlidingMenu(false);
		}
		
		PlayCharacterRankUpEffect();
		
		GoTweenChain tweenChain1 = GoKitTween.Factory.CreateTweenChain();
		tweenChain1.appendDelay(1.5f);
		tweenChain1.setOnCompleteHandler((tween) =>
        {

			CurrentState = State.PlayStarRankUpEffect;
			IsAnimating = false;
	    });
		tweenChain1.play();

        SeedSoundManager.PlaySound("43", 1.0f);
	}
	
	/// <summary>
	/// For each pair, plays a Gems effect at the icon centre, then Gems_Big once the first effect's
	/// duration has passed, then a flash after both durations. With several pairs, whichever second
	/// chain finishes first clears IsAnimating and lets Update advance. An empty list advances at
	/// once.
	/// </summary>
	protected void PlayDeductMaterialEffects()
	{
		IsAnimating = true;

		if (m_UpgradeItemPairList.Count == 0)
		{
			CurrentState = State.PlayStarRankUpEffect;
			IsAnimating = false;
			return;
		}
	
		foreach (UpgradeItemPair item in m_UpgradeItemPairList)
		{
			// The gem colour comes from the bag item's id.
			Color gemColor = GemType.GetGemColorByType((int)item.bagItem.id);
		
			UIObject uiObject = GetObjectByPath("item_list.listview_item.listitem0" + (item.bagItem.id - 36u).ToString());
			
			if (uiObject != null)
			{
				UISprite ui_sprite = uiObject.GetObjectByName("item_icom") as UISprite;
				
				ParticleEffect effect = (ParticleEffect)EffectManager.Instance.CreateEffectByName("Gems");
				ParticleEffect effect2 = (ParticleEffect)EffectManager.Instance.CreateEffectByName("Gems_Big");
			
				if (effect != null && effect2 != null && ui_sprite != null)
				{
					// The icon's bounds centre plus the scene UI Y offset; for example, x 100 with
					// width 40 gives x 120.
					effect.EffectPosition = new Vector2(ui_sprite.Bound.x + ui_sprite.Bound.width * 0.5f, ui_sprite.Bound.y + ui_sprite.Bound.height * 0.5f + SceneManager.instance.sceneUIOffsetY);
					effect.EffectColor = gemColor;
					effect.PlayEffect();
					
					GoTweenChain tweenChain1 = GoKitTween.Factory.CreateTweenChain();
					tweenChain1.appendDelay(effect.EffectDuration);
					tweenChain1.setOnCompleteHandler((tween) =>
			        {
						if (effect2 != null && ui_sprite != null)
						{
							effect2.EffectPosition = new Vector2(ui_sprite.Bound.x + ui_sprite.Bound.width * 0.5f, ui_sprite.Bound.y + ui_sprite.Bound.height * 0.5f + SceneManager.instance.sceneUIOffsetY);
							effect2.EffectColor = gemColor;
							effect2.PlayEffect();
						}
				    });
					tweenChain1.play();
					
					GoTweenChain tweenChain2 = GoKitTween.Factory.CreateTweenChain();
					// With durations of 0.8 and 1.2, the flash starts at 2.0 s, right after
					// Gems_Big ends.
					tweenChain2.appendDelay(effect.EffectDuration + effect2.EffectDuration);
					tweenChain2.setOnCompleteHandler((tween) =>
			        {
						if (ui_sprite != null && ui_sprite.Sprite != null)
						{
							EffectManager.Instance.PlayEffect("FragmentUsedFlash", ui_sprite.Sprite.GetPosition(), ui_sprite.Sprite);
							// The state advances only when the sprite exists, but IsAnimating is
							// cleared either way.
							CurrentState = State.PlayStarRankUpEffect;
						}
						IsAnimating = false;
				    });
					tweenChain2.play();
				}
				
			}
		}
	}
	
	/// <summary>
	/// Subtracts each requirement from its bag entry; for example, 7 in the bag with 5 needed
	/// leaves 2. The Item path requires isEvolveItemsReady, which means every requirement fit its
	/// bag count. Clearing the list afterwards makes a second call deduct nothing.
	/// </summary>
	protected void DeductRankUpMaterials()
	{
		foreach (UpgradeItemPair item in m_UpgradeItemPairList)
		{
			item.bagItem.count -= (int)item.item.count;
		}

        m_UpgradeItemPairList.Clear();
	}
	
	/// <summary>
	/// Looks up the cost by the current m_UnitData.id, so it must run before UpdateCharacterInfo
	/// replaces the id. PlayStarRankUpEffect calls them in that order.
	/// </summary>
	protected void DeductRankUpCrystal()
	{
		UnitContent unitContent = ContentManager.instance.findContent(m_UnitData.id, ContentType.Unit) as UnitContent;
		
		if (unitContent != null)
		{
			UserData.Instance.data.bag_data.ConsumeCrystal((uint)unitContent.evo_crystal, BagData.UseCrystalType.UPGRADE, string.Empty);
		}
	}
	
	/// <summary>
	/// Sets IsAnimating to true, but nothing here clears it; the callers' tweens do that.
	/// </summary>
	protected void PlayCharacterRankUpEffect()
	{
		IsAnimating = true;
		
		if (now_detail != null)
		{
			now_detail.PlayCharacterRankUpAnimation();
		}
	}
	
	/// <summary>
	/// Starts two independent chains. At 1.5 s it deducts the cost, swaps the unit, refreshes the
	/// detail view, plays the star animation and saves. At 3.2 s it moves to PlayBrilliantEffect.
	/// If now_detail or evo_target_unit is null, the data step is skipped, but the 3.2 s chain
	/// still advances.
	/// </summary>
	protected void PlayStarRankUpEffect()
	{
		IsAnimating = true;
		
		GoTweenChain tweenChain1 = GoKitTween.Factory.CreateTweenChain();
		tweenChain1.appendDelay(1.5f);
		tweenChain1.setOnCompleteHandler((tween) =>
        {
            if (now_detail != null && evo_target_unit != null)
			{
				if(m_UpgradeState == UpgradeState.Item)
                {
                    // Deducting has to happen before UpdateCharacterInfo, because
                    // DeductRankUpCrystal looks up the cost by the old unit id.
                    DeductRankUpMaterials();
                }
				else if(m_UpgradeState == UpgradeState.Crystal)
				{
					DeductRankUpCrystal();
				}
				
				UpdateCharacterInfo();
                now_detail.UpdateDetail(m_UnitData);
				now_detail.PlayStarRankUpAnimation();
				
				// SaveCharacterInfo sets the state to Idle, which leaves Update idle until the 3.2
				// s chain below sets PlayBrilliantEffect.
				SaveCharacterInfo();
			}
        });
		tweenChain1.play();
		
		GoTweenChain tweenChain2 = GoKitTween.Factory.CreateTweenChain();
		tweenChain2.appendDelay(3.2f);
		tweenChain2.setOnCompleteHandler((tween) =>
        {
			CurrentState = State.PlayBrilliantEffect;
			IsAnimating = false;
		});
		tweenChain2.play();
	}
	
	/// <summary>
	/// Raises the overlay to alpha 0.75. When the chain begins, it shows fg_brilliant and fades it
	/// to full alpha over 0.5 s, then moves to PlayCharacterAndStarEffect after the 0.5 s delay.
	/// </summary>
	protected void PlayBrilliantEffect()
	{
		if (FGBrilliant == null)
		{
			FGBrilliant = GetObjectByName("fg_brilliant");
		}
		
		if (FGSprite != null)
		{
			FGSprite.alpha = 0.75f;
			FGSprite.isVisible = true;
		}

		IsAnimating = true;

		GoTweenChain tweenChain1 = GoKitTween.Factory.CreateTweenChain();
		tweenChain1.appendDelay(0.5f);
		tweenChain1.setOnBeginHandler((tween) =>
        {
			if (FGBrilliant != null)
			{
				FGBrilliant.isVisible = true;
				GoKitTween.Factory.CreateGoTo(FGBrilliant, 0.50f, GoKitTween.Configs.Alpha2One);
			}
		});
		tweenChain1.setOnCompleteHandler((tween) =>
        {
			IsAnimating = false;
			CurrentState = State.PlayCharacterAndStarEffect;
		});
		tweenChain1.play();
	}
	
	/// <summary>
	/// Spawns at most one ShinyStar at a random point in FGBrilliant's bounds for each WaitTime
	/// that passes. At 60 fps the 0.15 s gap must be exceeded, so a star spawns about every tenth
	/// frame.
	/// </summary>
	protected void PlayShinningEffect()
	{
        if (Time.time - PreviousTime > WaitTime)
	    {
            PreviousTime = Time.time;
    
			if(FGBrilliant != null)
			{
				EffectManager.Instance.PlayEffectRandomInRect("ShinyStar", FGBrilliant.Bound, UnityEngine.Color.white);
			}
        }
	}
	
	/// <summary>
	/// Runs after the id swap, so unitContent is the evolved unit. The character image comes from
	/// the worn suit when that content exists and from the unit otherwise; it loads asynchronously
	/// and fades in over 0.5 s. The stage ends after 2 s plus the rank in seconds.
	/// </summary>
	protected void PlayCharacterAndStarEffect()
	{
		if (FGCharacter == null)
		{
			FGCharacter = GetObjectByName("fg_character") as UISprite;
		}
		
		if (FGRank == null)
		{
			FGRank = GetObjectByName("fg_rank");
		}

		IsAnimating = true;
		
		float finalDelaySeconds = 0.0f;
		
		UnitContent unitContent = ContentManager.instance.findContent(m_UnitData.id, ContentType.Unit) as UnitContent;
		
		if (unitContent != null)
		{
			// With rank 3, the closing chain below fires at 5 s and moves to EndRankUpEffect.
			finalDelaySeconds = unitContent.rank;

			if (FGCharacter != null)
			{
                SuitContent suit = (SuitContent)ContentManager.instance.findContent(m_UnitData.wear_suit, ContentType.Suit);
                if (suit != null)
                {
                    ResourceManager.instance.LoadResource(suit.getImageName(), (resource) =>
                    {
                        FGCharacter.isVisible = true;
                        FGCharacter.ImageSource = resource.Name;

                        GoKitTween.Factory.CreateGoTo(FGCharacter, 0.50f, GoKitTween.Configs.Alpha2One);
                    });
                }
                else
                {
                    ResourceManager.instance.LoadResource(unitContent.getImageName(), (resource) =>
                    {
                        FGCharacter.isVisible = true;
                        FGCharacter.ImageSource = resource.Name;

                        GoKitTween.Factory.CreateGoTo(FGCharacter, 0.50f, GoKitTween.Configs.Alpha2One);
                    });
                }
			}

            //rank star
            if (FGRank != null)
            {
                FGRank.isVisible = true;

                Vector2 fgRankPosition = FGRank.GetPosition();
                // Shifts the star row left by 35 for each star beyond the first, starting from x
                // 320, so rank 3 puts it at x 250.
                FGRank.SetPosition(320f - (unitContent.rank - 1) * 35f, fgRankPosition.y);
                for (int i = 0; i < unitContent.rank; i++)
                {
					UISprite item = FGRank.GetObjectByName("rank" + (i + 1).ToString()) as UISprite;
                    if (item != null)
                    {
                    	GoTweenChain rankTweenChain = GoKitTween.Factory.CreateTweenChain();
						// Star i appears after i+1 seconds and pulses its alpha through three
						// ping-pong iterations of 0.333 s each.
						rankTweenChain.appendDelay((float)(i + 1));
						rankTweenChain.setOnCompleteHandler((tween) =>
				        {
							if (item != null)
							{
                            	item.isVisible = true;
								GoTweenConfig tweenConfig = GoKitTween.Factory.PopConfig();
								GoKitTween.Factory.CreateGoTo(item, 0.333f, tweenConfig.floatProp("alpha", 1f).setIterations(3, GoLoopType.PingPong));
								// The config comes from a pool and is returned there once the
								// tween has been created.
								tweenConfig.returnToPool();
							}
				        });
						rankTweenChain.play();
                    }
                }

                GoTweenChain tweenChain2 = GoKitTween.Factory.CreateTweenChain();
				// The rank-up sound is tied to the begin handler of a chain lasting rank+1
				// seconds.
				tweenChain2.appendDelay((float)(unitContent.rank + 1));
				tweenChain2.setOnBeginHandler((tween) =>
		        {
					SeedSoundManager.PlaySound("53", 1.0f);
		        });
				tweenChain2.play();
            }
		}
		
		GoTweenChain tweenChain1 = GoKitTween.Factory.CreateTweenChain();
		tweenChain1.appendDelay(2.0f + finalDelaySeconds);
		tweenChain1.setOnCompleteHandler((tween) =>
        {
			IsAnimating = false;
			CurrentState = State.EndRankUpEffect;
		});
		tweenChain1.play();
	}
	
	/// <summary>
	/// Sets the state to Idle at once, so Update calls this a single time. The overlays are hidden
	/// after 1 s, and only the first four star sprites are reset. The sliding menu is re-enabled
	/// only if FGSprite was found.
	/// </summary>
	protected void HideRankUpUI()
	{
		GoTweenChain tweenChain1 = GoKitTween.Factory.CreateTweenChain();
		tweenChain1.appendDelay(1.0f);
		tweenChain1.setOnCompleteHandler((tween) =>
        {
			if (FGSprite != null)
			{
				FGSprite.isVisible = false;
				FGSprite.IsPickable = false;
				m_Parent.EnableSlidingMenu(true);
			}

			if (FGBrilliant != null)
			{
				FGBrilliant.isVisible = false;
				FGBrilliant.alpha = 0.0f;
			}

			if (FGCharacter != null)
			{
				FGCharacter.isVisible = false;
				FGCharacter.alpha = 0.0f;
			}
			
			if (FGRank != null)
			{
				FGRank.isVisible = false;

				for (int i = 0; i < 4; i++)
				{
					UISprite item = FGRank.GetObjectByName("rank" + (i + 1).ToString()) as UISprite;

					if (item != null)
					{
						item.isVisible = false;
						item.alpha = 0.0f;
					}
				}
			}
		});
		tweenChain1.play();
		
		CurrentState = State.Idle;
	}
	
	/// <summary>
	/// Refreshes the item slots, skills and instant button for the new unit, saves, and logs the
	/// event. For example, rank 3 and id 52 give "3,Rank,52,UnitId".
	/// </summary>
	protected void SaveCharacterInfo()
    {
        CurrentState = State.Idle;

        UnitContent unitContent = ContentManager.instance.findContent(m_UnitData.id, ContentType.Unit) as UnitContent;

            if (unitContent != null)
        {
            UpdateItems(unitContent);
            UpdateSkillInfo(unitContent);
            UpdateInstantUpgrade();

            // save everything
            UserData.Instance.Save(true);
            FlurryBindings.LogEventParams("UnlockNextRank", unitContent.rank + ",Rank," + m_UnitData.id + ",UnitId");
        }
    }
	
	/// <summary>
	/// Replaces the unit id in team data and in m_UnitData, and resets level to the target's
	/// init_level and exp to 0. Every later lookup by m_UnitData.id then resolves to the evolved
	/// unit.
	/// </summary>
	protected void UpdateCharacterInfo()
	{
		if (evo_target_unit != null)
		{
			UserData.Instance.data.team_data.ReplaceUnitID(m_UnitData.id, evo_target_unit.id);
			m_UnitData.id = evo_target_unit.id;
			m_UnitData.level = evo_target_unit.init_level;
		    m_UnitData.exp = 0;
		}
	}

    /// <summary>
    /// Links one evolve requirement to the bag entry that gets deducted for it.
    /// </summary>
    private class UpgradeItemPair
    {
        public UnitContent.EvoItem item;
        
        public ItemData bagItem;
    }
}
