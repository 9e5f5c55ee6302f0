/*
 * A modal box that shows one ability's icon, name and wrapped description, with either a "use" or
 * a "prompt" button depending on how it was built. The caller creates it, attaches callbacks
 * through the SetOn methods and starts it. OnStart loads the layout, fills it through Initial and
 * attaches the box to the target container. Use and cancel run their callback and then destroy the
 * box, which detaches it from its container. Prompt only runs its callback, so the box stays open,
 * and ChangePromptBox can then rearrange that layout.
 */
using UnityEngine;

using GalriVo.UIFramework;
using GalriVo.CharacterFramework;
using GalriVo.Utility.Tools;
using GalriVo.Utility.Text;

public class AbilityUseBox : UIDialog {
	
	/// <summary>
	/// Callbacks the owner supplies; each one stays null, and is skipped, until its setter is given
	/// a non-null delegate.
	/// </summary>
	private System.Action<UIObject> DoUse;
	private System.Action<UIObject> DoCancel;
	private System.Action<UIObject> DoPrompt;
	private CharacterAbility.data ability_data;
	private FContainer m_TargetContainer;
	
	/// <summary>
	/// Read by Initial during OnStart, so setting it from outside only has an effect before the box
	/// is started.
	/// </summary>
	public bool isPromptBox;
	
    public AbilityUseBox(CharacterAbility.data ability, bool isSkillPrompt) {
		ability_data = ability;
		if(isSkillPrompt)
			isPromptBox = true;
		UIEventBinder.Register("AbilityUseBox", this);
		// Defaults to the stage; if TargetContainer is later set to null, OnStart still falls back
		// to the stage.
		m_TargetContainer = Futile.stage;
	}
	
    public FContainer TargetContainer {
        get {
			return m_TargetContainer;
        }
		set {
			if(m_TargetContainer != value) {
				m_TargetContainer = value;
			}
        }
    }

    /// <summary>
    /// A null argument is ignored, so once a callback is set it cannot be cleared through this
    /// setter.
    /// </summary>
    public void SetOnUse(System.Action<UIObject> delegator) {
		if(delegator != null) {
	        DoUse = delegator;	
		}
    }
	public override void HandleOnBackButtonUp ()
	{
		// The back button counts as a cancel, but it passes a null receiver instead of a UI
		// object.
		if (DoCancel != null)
			DoCancel(null);
		base.HandleOnBackButtonUp ();
	}
	
    public void SetOnCancel(System.Action<UIObject> delegator) {
		if(delegator != null) {
	        DoCancel = delegator;	
		}
    }
	
	public void SetOnPrompt(System.Action<UIObject> delegator) {
		if(delegator != null) {
			DoPrompt = delegator;
		}
	}
	 
	private void Initial() {
		// Exactly one of the two buttons is shown: for a prompt box the use button is hidden and
		// the prompt button is visible, and the reverse otherwise.
		UIButton use_btn = GetObjectByPath("ability_frame.use") as UIButton;
		UIButton prompt_btn = GetObjectByPath("ability_frame.prompt") as UIButton;
		
		if(isPromptBox) {
			use_btn.isVisible = false;
			prompt_btn.isVisible = true;
		}
		else {
			use_btn.isVisible = true;
			prompt_btn.isVisible = false;	
		}
		
		// Initial skill info
		UISprite skill_icon = GetObjectByPath("ability_frame.skill_name.icon") as UISprite;
		ResourceManager.HelperLoadTexture(skill_icon, ability_data.imagename);
		UIText skill_name = GetObjectByPath("ability_frame.skill_name.name") as UIText;	
		skill_name.Text = ability_data.name;
		UIText skill_desc = GetObjectByPath("ability_frame.skill_desc") as UIText;
		// The description is wrapped with a width argument of 32 before it is shown.
		skill_desc.Text = WordWrap.Wrap(ability_data.desc, 32);
	}
	 
	protected override void OnStart() {
		// Initial and the attach step run only if the layout loads; if it fails, the box is never
		// added to any container.
		if(LoadFromFile("UI/InformationSkillBox/AbilityUseBox", false)) {
			Initial();
			if(m_TargetContainer == null) {
				Futile.stage.AddChild(this);
			}
			else {
				m_TargetContainer.AddChild(this);	
			}
		}
	}
	
	[UIMethod("OnUse")]
	public void OnUse(UIObject receiver) {
		// While the tutorial state is 1, the back button is disabled before the callback runs.
		if(UserData.Instance.data.UITutorialState == 1) {
			UIBackButtonManager.EnableBackButton(false);
		}
			
		if(DoUse != null) {
			DoUse(receiver);
		}
			
		Destroy();
	}
	
	[UIMethod("OnCancel")]
	public void OnCancel(UIObject receiver) {
		if(DoCancel != null) {
			DoCancel(receiver);
		}
		Destroy();
	}
	
	[UIMethod("OnPrompt")]
	public void OnPrompt(UIObject receiver) {
		if(UserData.Instance.data.UITutorialState == 1) {
			UIBackButtonManager.EnableBackButton(false);
		}
		
		if(DoPrompt != null) {
			DoPrompt(receiver);	
		}
	}
	
	protected override void OnDestroy() {
		RemoveFromContainer();
	}
	
	/// <summary>
	/// Looks up nodes in the loaded layout, so it must be called after OnStart. It moves the frame,
	/// resizes the background and moves the cancel button, then hides the title and the prompt
	/// button.
	/// </summary>
	public void ChangePromptBox() {
		UIObject dialog_bg = GetObjectByPath("ability_frame");
		UISliceSprite dialog_bg_image = GetObjectByPath("ability_frame.bg_img") as UISliceSprite;
		UIText dialog_title = GetObjectByPath("ability_frame.text1") as UIText;
		UIButton dialog_cancel_btn = GetObjectByPath("ability_frame.cancel") as UIButton;
		UIButton dialog_prompt_btn = GetObjectByPath("ability_frame.prompt") as UIButton;
		
		dialog_bg.SetPosition(new Vector2(40f, 440f));
		dialog_bg_image.SetPosition(new Vector2(-40f, 96f));
		dialog_bg_image.SliceScaleCheck(new Vector2(640, 382));
		dialog_cancel_btn.SetPosition(new Vector2(140, 108));
		
		dialog_title.isVisible = false;
		dialog_prompt_btn.isVisible = false;
	}
}
