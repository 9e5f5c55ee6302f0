using UnityEngine;
using GalriVo;
using GalriVo.EventFramework;
using GalriVo.CharacterFramework;
using GalriVo.Utility.Tools;
using GalriVo.Utility.GoKitTween;
using JsonFx.Json;
using GalriVo.Utility;
using GalriVo.UIFramework;
using GalriVo.Text;
using GalriVo.DoctorWho.Config;

// Character Skill UIBox;
public class SkillStateBox : UIFrame{
	/// <summary>
	/// At most one box exists. Show does nothing until the fade-out completion handler clears this
	/// field.
	/// </summary>
	private static SkillStateBox skill_state;
	private FContainer skill_container;
	private UIObject box_frame;
	private UIObject box_turn;
	private UIObject box_combo;
	private CharacterAbility unit_skill;
	
	
	/// <summary>  <para> UNIT STATE BOX. </para>
	/// UNIT STATE BOX::UNIT STATE BOX:(target_container)
	/// </summary>
	/// <param name="FContainer">
	/// FContainer target_container:arrange UnitState_BOX container for you wish;
	/// </param>
	private SkillStateBox( FContainer target_container, CharacterAbility unit_skill ){
		if( target_container != null ){
			skill_container = target_container;}
		else{
			// With no container, the box is added to the stage.
			skill_container = Futile.stage;}

		this.unit_skill = unit_skill;

		// If the layout fails to load, the box is never added to a container. skill_state still
		// holds it, though, so Show stays blocked until Destory runs.
		Start();
	}

	/// <summary>  <para> GET TAOR SET BOX HAVE INSTANCE. </para>
	/// GET TAOR SET BOX HAVE INSTANCE::GET TAOR SET BOX HAVE INSTANCE:(get)
	/// </summary>
	public static bool IsHaveInstance{
		get{
			if( skill_state == null )
				return false;
			else
				return true;}
		private set{}
	}

	/// <summary>  <para> SHOW UNIT STATE BOX. </para>
	/// SHOW UNIT STATE BOX::SHOW UNIT STATE BOX:(target_container)
	/// </summary>
	/// <param name="FContainer">
	/// FContainer target_container:arrange UnitState_BOX container for you wish;
	/// </param>
	public static void Show( FContainer target_container, CharacterAbility unit_skill){
		if( skill_state == null ){
			skill_state = new SkillStateBox( target_container, unit_skill);}
	}

	/// <summary>  <para> SKILLSTATEBOX START. </para>
	/// SKILLSTATEBOX START::SKILLSTATEBOX START:(file);
	/// </summary>
	/// <returns>true: layout loaded;
	/// false: layout failed to load. </returns>	
	private bool Start(){
		if( LoadFromFile( "UI/InformationSkillBox/SkillStateBox", false ) == false ){
			return false;}
		
		box_frame = this.GetObjectByPath("skill_state");
        box_turn = box_frame.GetObjectByPath("skill_turn");
        box_combo = box_frame.GetObjectByPath("skill_combos");

        ModifyPosition( );
		
		InitialBox();

		// Starts transparent before being added, then fades in over 0.1s.
		alpha = 0.0f;
		skill_container.AddChild(this);
		Factory.CreateGoTo ( this, 0.1f, Configs.Alpha2One );
		
		return true;
	}

    void ModifyPosition( ){
		Vector2 position = box_frame.GetPosition();
		if(SceneManager.instance.DeviceType == SceneManager.ScreenType.TYPE_0_56 ){
			box_frame.SetPosition(new Vector2( position.x , position.y + 70 ));
		}
		
	}

	private void InitialBox(){
		
		// Two or more abilities use the combo view with two counters. Only the first two are
		// shown.
		if( unit_skill.datas.Count >= 2 ){
			box_combo.isVisible = true;
			box_turn.isVisible = false;
		}
		else{
			box_combo.isVisible = false;
			box_turn.isVisible = true;
		}

		DoUpdate();
	}

	/// <summary>
	/// Requires at least one ability in datas.
	/// </summary>
	public void DoUpdate(){

		UISprite sprite = box_frame.GetObjectByName("skill_icon") as UISprite;
		ResourceManager.HelperLoadTexture( sprite, unit_skill.datas[0].imagename );

		UIText text = box_frame.GetObjectByName("skill_name") as UIText;
		text.Text = unit_skill.datas[0].name;

		int value;
		
		if( unit_skill.datas.Count >= 2 ){

			// Rounds left = MaxRound - NowRound, and 0 shows "READY". For example, 5 - 3 shows
			// "2".
			value = unit_skill.datas[0].MaxRound - unit_skill.datas[0].NowRound;
			UIText view_1 = box_combo.GetObjectByName("num_1") as UIText;
			view_1.Text = value ==0 ? "READY" : value.ToString();

			value = unit_skill.datas[1].MaxRound - unit_skill.datas[1].NowRound;
			UIText view_2 = box_combo.GetObjectByName("num_2") as UIText;
			view_2.Text = value ==0 ? "READY" : value.ToString();


		}else{
			value = unit_skill.datas[0].MaxRound - unit_skill.datas[0].NowRound;
			UIText view = box_turn.GetObjectByName("num") as UIText;
			view.Text = value ==0 ? "READY" : value.ToString();
		}

	}

	public void DoDestory(){
		GoTweenConfig config = Factory.PopConfig();
		// The instance is cleared only once the tween completes.
		Factory.CreateGoTo(this, 0.1f, config.floatProp("alpha", 1.0f, false)).setOnCompleteHandler( (Tween)=>{
			skill_state.RemoveFromContainer();
			skill_state = null;
		});
		config.returnToPool();
	}
	
	public static void Destory(){
		if( skill_state != null )
			skill_state.DoDestory();
	}

}
