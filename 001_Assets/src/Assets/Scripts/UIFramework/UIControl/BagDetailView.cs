/*
 * A bag content view that shows one unit's portrait, attribute gems, name, rank stars and first
 * skill. For companions it also shows stats and experience. Start picks the doctor or companion
 * layout and caches the shared "doctor_detail" node, and UpdateDetail fills that node from the
 * unit and suit content. UpdateDetail only turns stars and skills on, so ResetDetailView hides
 * them again between units. The upgrade handler and the two effect methods use the unit passed to
 * the last UpdateDetail call.
 */
using UnityEngine;
using GalriVo.UIFramework;
using GalriVo.Utility.Tools;
using GalriVo.DoctorWho.Config;
using GalriVo.Effects;

public class BagDetailView : ContentView {
	public enum BagDetailType {
		DOCTOR,
		COMPANION,
	}
	
	//field
	private BagDetailType detail_type;
	
	private UIObject detail_view;
	private UnitData now_unit;
	
	public bool IsEnable;
	
	//construct
	public BagDetailView(MainFrameScene parent, BagDetailType type) : base(parent) {
		IsEnable = false;
		
		detail_type = type;
		
		UIEventBinder.Register("BagDetailView", this);
		
		m_AutoDestroyAnimation = false;
	}
	

	
	//property
	public BagDetailType DetailType {
		get { return detail_type; }
		private set { }
	}
	
	
	// init.. show data..
	public override bool Start() {
		// Both layouts are expected to contain a "doctor_detail" node, so both cases use the same
		// lookup. If the layout fails to load, Start returns false and detail_view stays unset.
		switch(detail_type) {
			case BagDetailType.DOCTOR:
				if(LoadFromFile("UI/BagMenu/BagDoctorDetailView", false)) {
					InitDoctorDetail();
					return true;
				}
				break;
			
			case BagDetailType.COMPANION:
				if(LoadFromFile("UI/BagMenu/BagCompanionDetailView", false)) {
					InitDoctorDetail();
					return true;
				}
				break;
			
			default:
				return false;
		}
		return false;
	}
	
	public void InitDoctorDetail() {
		detail_view = GetObjectByPath("doctor_detail");
	}
	
	public void UpdateDetail(UnitData unit) {
		// Remembered for ShowExp and for the upgrade and star-effect methods.
		now_unit = unit;
		
		UnitContent unit_content = ContentManager.instance.findContent(unit.id, ContentType.Unit) as UnitContent;
		SuitContent suit_content = ContentManager.instance.findContent(unit.wear_suit, ContentType.Suit) as SuitContent;
		// icon
		UISprite unit_icon = detail_view.GetObjectByPath("doctor_head.head_icon") as UISprite;
		// A worn suit takes priority for the portrait; if it has no content, for example when
		// wear_suit is 0 and nothing matches, the unit's own icon is used.
		if(suit_content != null)
			ResourceManager.HelperLoadTexture(unit_icon, suit_content.getIconName());
		else
			ResourceManager.HelperLoadTexture(unit_icon, unit_content.getIconName());
		
		// The first attribute picks the portrait background, and the gems are set from the same
		// list; a unit with no attributes keeps whatever was shown before.
		if(unit_content.unit_attribute.Count != 0) {
			UISprite icon_bg = detail_view.GetObjectByPath("doctor_head.head_bg") as UISprite;
			// icon bg
			icon_bg.ImageSource = GemColorFunction.CheckAttribute(unit_content.unit_attribute[0], "portraitbg_");

			// gems
			SetUnitAttributeTypeImage(unit_content, detail_view.GetObjectByPath("doctor_head"));
		}
		else {
			GalriVo.Utility.DebugUtils.Log("Unit No Attribute");
		}
		
		// name
		UIText unit_name = detail_view.GetObjectByPath("doctor_name") as UIText;
		unit_name.Text = unit_content.name;
		UITextLabel.SetUITextLabel(unit_name, 0);
		
		// rank
		UIObject rank = detail_view.GetObjectByPath("rank");
		// Shows stars "rank1" up to "rank<rank>"; for example, rank 3 turns on rank1, rank2 and
		// rank3. Stars above that are not touched here.
		for(int i=0; i<unit_content.rank; ++i) {
			UIObject rank_star = GetRankByID(rank, i+1);
			rank_star.isVisible = true;
		}
		
		// skill
		UIObject skill_1 = GetSkillByID(detail_view, 1);
		skill_1.isVisible = true;
		UISprite skill_icon = skill_1.GetObjectByPath("skill_icon") as UISprite;
		UIText skill_name = skill_1.GetObjectByPath("skill_name") as UIText;
		if(unit_content != null) {
			// Doctors and props read the same first ability but style its name with different
			// label types. Either type falls back to placeholder text and icon when it has no
			// ability.
			if(unit_content.unit_type == (int)CharacterConstant.Unit.Unit_Type.DOCTOR) {
				if( unit_content.abilities != null && unit_content.abilities.abilities.Count >= 1 ) {
					var ability = unit_content.abilities.abilities[0];

					skill_name.Text = unit_content.getLocAbilityNameByIndex(0);
					
					UITextLabel.SetUITextLabel(skill_name, (uint)UITextLabel.UITextType.ABILITY_NAME);

					
					ResourceManager.HelperLoadTexture(skill_icon, ability.getImageName());
				}
				else {
					skill_name.Text = "invaild doctor skill name";
					skill_icon.ImageSource = "skill_temp_attack";
				}
			}
			else if(unit_content.unit_type == (int)CharacterConstant.Unit.Unit_Type.PROP) {
				if( unit_content.abilities != null && unit_content.abilities.abilities.Count >= 1 ) {
					var ability = unit_content.abilities.abilities[0];
					skill_name.Text = unit_content.getLocAbilityNameByIndex(0);

					
					UITextLabel.SetUITextLabel(skill_name, (uint)UITextLabel.UITextType.COMPANION_SKILL_NAME);
					
					ResourceManager.HelperLoadTexture(skill_icon, ability.getImageName());
				}
				else {
					skill_name.Text = "invaild ally's skill name";
					skill_icon.ImageSource = "skill_temp_attack";
				}
			}
			else if(unit_content.unit_type == (int)CharacterConstant.Unit.Unit_Type.MONSTER) {
				// now no monster can be preview. maybe if it appear in futrue, add a case for it.
			}
		}
		
		// EXP
		if(detail_type == BagDetailType.COMPANION)
			ShowUnitAttribute(unit);
		
		// Companion only: stats are drawn above and experience here, both from the same unit.
		if(detail_type == BagDetailType.COMPANION)
			ShowExp(now_unit);
	}
	
	public void VisiableUpgrade(bool b) {
		UIButton upgrade_btn = GetObjectByPath("upgrade") as UIButton;
		upgrade_btn.isVisible = b;
	}
	 
       
	private void ShowExp(UnitData unit) {
		UnitContent unit_content = ContentManager.instance.findContent(unit.id, ContentType.Unit) as UnitContent;
		
        UIText lv_text = detail_view.GetObjectByPath("exp_frame.lv") as UIText;
        // The shown level adds the content's add_dr_level to the stored level, while the bar below
        // uses the stored level alone.
        lv_text.Text = (unit.level+unit_content.add_dr_level).ToString();

        float exp = 0;
		// At the maximum level the bar is full. Otherwise it shows the fraction of the next
		// level's requirement: for example, 50 experience out of 200 gives a scaleX of 0.25 and
		// the text "25%".
		if(unit_content.max_level == unit.level) {
			exp = 1f;
		}
		else {
			exp = ((float)unit.exp) / ((float) unit_content.getExpTable().getNextLevelExp(unit.level));	
		}
        
        UISprite exp_bar = detail_view.GetObjectByPath("exp_frame.exp.bar") as UISprite;
        if(exp_bar != null)
            exp_bar.scaleX = exp;
        
        
        
        UIText exp_text = detail_view.GetObjectByPath("exp_frame.exp.percentage") as UIText;
        exp_text.Text = ((int)(exp * 100)).ToString()+"%";
    }
	
	private void ShowUnitAttribute(UnitData unit) {
		UnitContent unit_content = ContentManager.instance.findContent(unit.id, ContentType.Unit) as UnitContent;
		UnitContent.UnitLevel unit_level = unit_content.getLevelProperty(unit.level);
		
		// Looked up from the whole view rather than from detail_view, so the layout must have
		// "unit_attribute" at its root.
		UIObject attribute_view = GetObjectByPath("unit_attribute");
		
		UIText hp = attribute_view.GetObjectByPath("hp_att.att_value") as UIText;
		// Each stat is its level base value plus a scaled bonus from the unit's added points.
		hp.Text = (unit_level.hp+UnitAttributeFactor.MultFactor(UnitAttributeFactor.AttributeType.HP, unit.add_hp)).ToString();

		UIText atk = attribute_view.GetObjectByPath("atk_att.att_value") as UIText;
		float attack = unit_level.max_atk+UnitAttributeFactor.MultFactor(UnitAttributeFactor.AttributeType.ATK, unit.add_atk);
		atk.Text = attack.ToString();
		 
		UIText heal = attribute_view.GetObjectByPath("heal_att.att_value") as UIText;
		heal.Text = (unit_level.heal+UnitAttributeFactor.MultFactor(UnitAttributeFactor.AttributeType.HEAL, unit.add_heal)).ToString();
		
		// A second attack row appears only for two-attribute units. Its value is the first attack
		// times a config factor, picked by whether both attributes are equal, and rounded down:
		// for example, an attack of 125 with a factor of 0.5 shows "62".
		if(unit_content.unit_attribute.Count > 1) {
			attribute_view.GetObjectByPath("atk_att_2").MakeVisible(true);
			atk = attribute_view.GetObjectByPath("atk_att_2.att_name") as UIText;
			atk.Text = GalriVo.Text.Localization.GetString("id_common_string_atk") + "2";
			
			atk = attribute_view.GetObjectByPath("atk_att_2.att_value") as UIText;
			ConfigContent config_content = ContentManager.instance.findContent(ContentType.Config) as ConfigContent;
			// Without config content, the row is shown but its value text is left as it was.
			if(config_content != null) {
				float factor = 0;
				if(unit_content.unit_attribute[0] == unit_content.unit_attribute[1]) {
					factor = config_content.getArgumentWithFloat("dual_color_same");
				}
				else {
					factor = config_content.getArgumentWithFloat("dual_color_different");
				}
				atk.Text = Mathf.Floor((factor*attack)).ToString();
			}
		}
		else {
			attribute_view.GetObjectByPath("atk_att_2").MakeVisible(false);
		}
	}
	
	private void SetUnitAttributeTypeImage(UnitContent unitContent, UIObject unitAttribute) {
		if (unitContent != null && unitAttribute != null && unitContent.unit_attribute.Count != 0) {
			UISprite first_attribute = unitAttribute.GetObjectByName("first_attribute") as UISprite;
			UISprite two_attribute = unitAttribute.GetObjectByName("two_attribute") as UISprite;
						
			// Both gem sprites must exist. A one-attribute unit hides the second gem, so an old
			// gem from a previous unit does not stay on screen.
			if( first_attribute != null && two_attribute != null)
			{
				first_attribute.ImageSource = GemColorFunction.CheckAttribute(unitContent.unit_attribute[0], "portraitgem1_");
				first_attribute.isVisible = true;
				if(unitContent.unit_attribute.Count > 1) {
					two_attribute.ImageSource = GemColorFunction.CheckAttribute(unitContent.unit_attribute[1], "portraitgem2_");
					two_attribute.isVisible = true;
				}
				else 
					two_attribute.isVisible = false;
			}
		}
	}
	
	// reset the detail info
	public void ResetDetailView() {
		// rank.. hide all stars
		UIObject rank = detail_view.GetObjectByPath("rank");
		// Hides one star per child of the rank node, looked up by name from "rank1" upward.
		for(int i=0; i<rank.ChildrenList.Count; ++i) {
			UIObject rank_star = GetRankByID(rank, i+1);
			rank_star.isVisible = false;
		}
		
		// skill
		UIObject skill_1 = GetSkillByID(detail_view, 1);
		skill_1.isVisible = false;
		UIObject skill_2 = GetSkillByID(detail_view, 2);
		skill_2.isVisible = false;
	}
	
	private UIObject GetRankByID(UIObject ui_obj, int id) {
		// Builds the child name from the number; for example, id 2 gives "rank2".
		string path = "rank"+id.ToString();
		return ui_obj.GetObjectByPath(path);
	}
	
	private UIObject GetSkillByID(UIObject ui_obj, int id) {
		string path = "skill_"+id.ToString();
		return ui_obj.GetObjectByPath(path);
	}
	
	[UIMethod("ChangeViewToUpgrade")]
	public void ChangeViewToUpgrade(UIObject receiver) {
		// Switches only if the upgrade layout is not already showing. The animation type must be
		// set before the switch to take effect on it.
		if(m_Parent.GetContentViewType() != typeof(BagUnitBackgroundLayout)) {
			m_Parent.SwichViewAnimation = MainFrameScene.SwichViewAnimationType.TRANSLATE_ALPHA_RIGHT_FADE;
			MainFrameSceneSwitchToView(new BagUnitBackgroundLayout(m_Parent, now_unit));
			m_Parent.HideSlidingMenu();
			m_Parent.EnableSlidingMenu(true);
		}
	}
	
	public void PlayCharacterRankUpAnimation() {
		UISprite icon = GetObjectByPath("doctor_detail.doctor_head.head_icon") as UISprite;
		if(icon != null){
			EffectManager.Instance.PlayEffect("CharRankUp", 
				new Vector2(icon.Bound.x, icon.Bound.y),
				icon.Sprite
			);				
		}
	}
	
	public void PlayStarRankUpAnimation() {
		if(now_unit != null){
			UIObject rank = detail_view.GetObjectByPath("rank");
			UnitContent unit_content = ContentManager.instance.findContent(now_unit.id, ContentType.Unit) as UnitContent;
			if(unit_content != null){
				// Plays the effect on the star that matches the unit's current rank, which is the
				// highest star UpdateDetail turned on.
				UISprite star = GetRankByID(rank, unit_content.rank) as UISprite;
				if(star != null){
					EffectManager.Instance.PlayEffect("StarFlash", 
						new Vector2(star.Bound.x, star.Bound.y),
						star.Sprite
					);	
				}
			}
		}
	}
	
}
