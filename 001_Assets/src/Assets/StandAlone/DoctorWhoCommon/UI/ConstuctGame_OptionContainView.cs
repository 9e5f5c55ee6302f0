/*
 * Builds one panel of the options menu, picked by the type given to the constructor: support
 * links, promotion code entry, app info with account and cloud save controls, or game settings.
 * Start loads the matching layout and runs the app-info or settings initializer. Most other
 * methods are UI handlers tagged with UIMethod names; they read and write UserData and refresh
 * widgets found by dotted paths. Settings hold volume as whole steps in fields and write them back
 * to UserData, and a flag makes HandleRemovedFromStage save. Cloud sync is a chain: a patch check,
 * then a Google Play Games save and load polled on each Futile update, then a reload of user data
 * and content and a rebuild of the drop lists. Pause sets a flag that stops the save and load
 * polls.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using GalriVo;
using GalriVo.UIFramework;
using GalriVo.Utility;
using GalriVo.Utility.Tools;
using GalriVo.DoctorWho.Config;
using Text = GalriVo.Text;
using DoctorWho = GalriVo.DoctorWho;

/// <summary>
/// Each UIMethod handler takes a widget as receiver. The volume and switch handlers use the Name of
/// receiver.Parent to tell which field was clicked, so they depend on the layout's parent names,
/// not on the button's own name.
/// </summary>
public class OptionContainView : ContentView, IOptionContainView
{
    //=========================================================================================================
	public enum OptionContainType
	{
		/// <summary>
		/// Each value selects one layout file in Start. Only APPINFO and SETTING also run an
		/// initializer; SUPPORT and PROMOTION are just loaded.
		/// </summary>
		SUPPORT,
		PROMOTION,
		APPINFO,
		SETTING,
	}
    
    //=========================================================================================================
    private const int SETTING_MUSIC_COUNT = 10;
    /// <summary>
    /// Number of volume steps and of bar sprites in each field. now_music and now_effect run from 0
    /// to these counts, and a step is stored as step / count, so step 7 of 10 is saved as 0.7.
    /// </summary>
    private const int SETTING_EFFECT_COUNT = 10;

    //=========================================================================================================
    private GalriVo.UIFramework.UIObject ui_music;
    /// <summary>
    /// Both fields are set only by InitializeSettingView, so the volume handlers and
    /// UpdateVoiceBar/UpdateVoiceButton work only in the SETTING view.
    /// </summary>
    private GalriVo.UIFramework.UIObject ui_effect;
    /// <summary>
    /// Current volume steps, kept in the range 0 to the matching count by the add and sub handlers.
    /// </summary>
    private int now_music;
    private int now_effect;
    /// <summary>
    /// Only SaveSettings sets this flag, and HandleRemovedFromStage saves UserData when it is true
    /// in the SETTING view. The switch and gem skin handlers change UserData without setting it.
    /// </summary>
    private bool need_to_save;
    /// <summary>
    /// Fixed at construction; Start and HandleRemovedFromStage branch on it.
    /// </summary>
    private OptionContainType view_type;

#region Facebook
    /// <summary>
    /// Each readonly link below is passed unchanged to SSToolkit.OpenURL by its Choose or Follow
    /// handler, except the mail link, which ChooseContactUs extends with a query.
    /// </summary>
    private readonly string m_LikeUsOnFacebook = "https://social.example/gamepage";
#endregion

#region email
    /// <summary>
    /// Base of the mail link; ChooseContactUs appends "?subject=" and sometimes "&amp;body=" to it.
    /// </summary>
    private readonly string m_ContactUs = "mailto:support@studio.example";
#endregion
    
#region Terms of Use
    private readonly string m_TermsOfUse = "https://policy.example/terms";
#endregion

#region Twitter
    private readonly string m_Twitter = "https://microblog.example/gameaccount";
#endregion

#region Support
    private readonly string m_KnowledgeBase = "https://help.studio.example/";

#endregion

#region sync
    /// <summary>
    /// Set by Pause and cleared when a cloud save starts. WaitGoogleLoading and
    /// WaitGoogleLoadingThenSave check it on each update to stop polling.
    /// </summary>
    bool cancelSync = false;
#endregion

    private readonly Printable printable;

    public OptionContainView(MainFrameScene parent, OptionContainType view_type) : base(parent)
    {
        printable = new Printable(this.GetType().Name);

        this.view_type = view_type;

        // Registers this instance with the event binder under the key "OptionContainView". The
        // handlers below are tagged with UIMethod names.
        UIEventBinder.Register("OptionContainView", this);
    }

    /// <summary>
    /// Sets the same visibility on every listed path and skips any path that resolves to no object.
    /// </summary>
    private void MakeVisible(bool isVisible, string[] objectNames)
    {
        for (int i=0;i<objectNames.Length;i++)
        {
            UIObject uiobj = GetObjectByPath(objectNames[i]);

            if (uiobj != null)
            {
                uiobj.isVisible = isVisible;
            }

        }
    }
    
    public override bool Start()
    {
        bool success = false;
		// Each type maps to one layout file. success stays false if the type matches no case or if
		// LoadFromFile fails.
		switch (view_type)
		{
		    case OptionContainType.PROMOTION://促銷碼
                success = LoadFromFile("UI/OptionsMenu/OptionPromotionView");
			break;

		    case OptionContainType.SUPPORT://客服
                success = LoadFromFile("UI/OptionsMenu/OptionSupportView");
			break;


		    case OptionContainType.APPINFO://服務條款
                success = LoadFromFile("UI/OptionsMenu/OptionAppInfoView");
			break;

            case OptionContainType.SETTING://設定
            {
                success = LoadFromFile("UI/OptionsMenu/OptionSettingView");
                break;
            }
		}
		
        // Initializers run only after a successful load, because they look up widgets that exist
        // only in the loaded layout.
        if (success)
		{
			switch (view_type)
			{
                case OptionContainType.APPINFO:
					InitializeAppInfoView();
                    break;
                case OptionContainType.SETTING:
                {
                    InitializeSettingView();
                    break;
                }
			}
		}
		
		return success;
	}

    public override void HandleAddedToStage()
    {
        base.HandleAddedToStage();
    }

    public override void HandleRemovedFromStage()
    {
        // UserData is written here, once when the settings panel leaves the stage, instead of on
        // every volume click.
        if (view_type == OptionContainType.SETTING)
        {
            if (need_to_save)
            {
                UserData.Instance.Save();
            }
        }

        base.HandleRemovedFromStage();
    }

    public override void HandleRemovedFromContainer()
    {
       // Closes the on-screen keyboard that a promo code textbox may have opened before the view
       // is removed.
       HideKeyboard();

        base.HandleRemovedFromContainer();
    }

    /// <summary>
    /// No per-frame work here. Waiting on login, cloud save and loading is done by methods added to
    /// Futile.instance.SignalUpdate, each of which removes itself when it ends.
    /// </summary>
    public override void Update()
    {
    }

    private void InitializeAppInfoView()
    {
        // Fills the player id if one is already known. It runs again after SetupButtons and in the
        // login callbacks, because the id may arrive only after PerformLogin succeeds.
        refreshPlayerId();
        
        UIText uiText = GetObjectByPath("tab_view_appinfo.text_appversion") as UIText;

        if (uiText != null)
        {
            // The localized format string takes the bundle version as {0} and its extra info as
            // {1}.
            uiText.Text = string.Format(Text.Localization.GetString("id_show_version"),
                                        CurrentBundleVersion.Version, 
                                        CurrentBundleVersion.VersionInfo);
        }

        UIObject restore_purchased_level = GetObjectByPath("tab_view_appinfo.restore_purchased_level") as UIObject;
        if(restore_purchased_level != null)
        {
            // Restore button visibility comes only from
            // InAppPurcahseHelper.IsRestorePurchaseAvailable. SetupButtons sets it again in the
            // authenticated branch and hides it in the unauthenticated branch when the sign-in
            // button exists.
            restore_purchased_level.isVisible = InAppPurcahseHelper.IsRestorePurchaseAvailable;
        }

        SetupButtons();

        refreshPlayerId();
        RefreshSocialIDView();

        // Without a login, a waiting box blocks the panel while PerformLogin runs. Both the
        // success and the failure callback close it before doing anything else.
        if (!LoginManager.Instance.DidLogin)
        {
            UIWaitingMessageBox.instance.Open(string.Empty);

            LoginManager.Instance.PerformLogin(delegate
            {
                UIWaitingMessageBox.instance.Close();
                refreshPlayerId();
                RefreshSocialIDView();
            },
            delegate
            {
                UIWaitingMessageBox.instance.Close();

                var displayMsg = Text.Localization.GetString("id_msgbox_could_not_go_online");
                var errorCode = LoginManager.Instance.GetLastErrorString();

                // The last login error is appended only when it is not empty; for example error
                // "E1" shows the localized text followed by a new line and "Code:E1".
                if (!string.IsNullOrEmpty(errorCode))
                {
                    displayMsg += "\nCode:" + errorCode;
                }

                var messageBox = new UIMessageBox(displayMsg, UIMessageBox.ShowButton.Ok);
                messageBox.Start();
            });
        }
    }

    private void InitializeSettingView()
    {
        // Use voice music and voice effect
        ui_music = GetObjectByPath("setting_field.voice_field.music");
        ui_effect = GetObjectByPath("setting_field.voice_field.effect");

        // Steps are read from UserData before the bars and buttons are drawn from them. The gem
        // skin is drawn without animation because the base widgets start empty.
        LoadSettings();
        UpdateVoiceBar();
        UpdateVoiceButton();
        UpdateSwitchButtonState();
        UpdateChooseUISetting(false);
    }

    /// <summary>
    /// True while the gem skin swap animation runs; DoPrevious and DoNext ignore clicks until the
    /// completion handler clears it.
    /// </summary>
    private bool play_chose_button;
    /// <summary>
    /// Shows the skin at UserData gemSkinIndex. With animation it writes into the "ani_" widgets,
    /// which DoChooseButtonAnimation fades in and then copies to the base widgets. Without
    /// animation it writes straight into the base widgets.
    /// </summary>
    void UpdateChooseUISetting(bool do_animation = true)
    {
        // Get gem configure
        GemsConfigContent content = ContentManager.instance.findContent(ContentType.GemsConfig) as GemsConfigContent;
        UISprite ui_icon;
        UIText ui_type;
        if (do_animation)
        {
            ui_icon = GetObjectByPath("setting_field.gem_type_field.ani_icon") as UISprite;
            ui_type = GetObjectByPath("setting_field.gem_type_field.ani_type") as UIText;
        }
        else
        {
            ui_icon = GetObjectByPath("setting_field.gem_type_field.icon") as UISprite;
            ui_type = GetObjectByPath("setting_field.gem_type_field.type") as UIText;
        }

        uint now_index = UserData.Instance.data.gemSkinIndex;
        // Update gem ui data
        if (content != null && ui_icon != null && ui_type != null)
        {
            // Wraps an index past the last skin back to 0 and stores that. For example, with 4
            // skins DoNext from 3 gives 4, and 4 >= 4 resets it to 0. This happens only when the
            // content and both widgets were found.
            if (content.skins.Count <= now_index)
            {
                now_index = 0;
                UserData.Instance.data.gemSkinIndex = 0;
            }
            GemsConfigContent.Skin skin = content.skins[ (int)now_index ];
            ResourceManager.HelperLoadTexture(ui_icon, content.getResourceName("gem" + skin.gem_id + ".png"));
            ui_type.Text = skin.title;
            // The selected skin's gem list is copied into UserData together with the index, so the
            // two stay matched whenever this block runs.
            UserData.Instance.data.gemSkinData = content.skins[ (int)now_index ].gems;
        }

        // Do animation
        if(do_animation)
        {
            DoChooseButtonAnimation(GetObjectByPath("setting_field.gem_type_field"));
        }
    }

    void UpdateVoiceBar()
    {
        // All bar sprites are shown first, then the first now_music (or now_effect) are hidden.
        // With now_music 4, blank00 to blank03 are hidden and blank04 to blank09 stay shown. Each
        // sprite is used without a null check, so every index below the count must exist in both
        // fields.
        for(int i=0; i < SETTING_MUSIC_COUNT; ++i)
        {
            GetVoiceBarSpriteByIndex(ui_music, i).isVisible = true;
        }
        for (int i = 0; i < SETTING_EFFECT_COUNT; ++i)
        {
            GetVoiceBarSpriteByIndex(ui_effect, i).isVisible = true;
        }
        for(int i = 0; i < now_music; ++i)
        {
            GetVoiceBarSpriteByIndex(ui_music, i).isVisible = false;
        }
        for (int i = 0; i < now_effect; ++i)
        {
            GetVoiceBarSpriteByIndex(ui_effect, i).isVisible = false;
        }
    }

    void UpdateVoiceButton()
    {
        // Sub is enabled only above step 0 and add only below the count, so at 0 only add works
        // and at 10 only sub works. OnAdd and OnSub also clamp on their own.
        UIImageButton ui_sub_music = ui_music.GetObjectByPath("sub") as UIImageButton;
        if(ui_sub_music != null)
        {
            ui_sub_music.isEnable = now_music > 0;
        }
        UIImageButton ui_add_music = ui_music.GetObjectByPath("add") as UIImageButton;
        if (ui_add_music != null)
        {
            ui_add_music.isEnable = now_music < SETTING_MUSIC_COUNT;
        }
        UIImageButton ui_sub_effect = ui_effect.GetObjectByPath("sub") as UIImageButton;
        if (ui_sub_effect != null)
        {
            ui_sub_effect.isEnable = now_effect > 0;
        }
        UIImageButton ui_add_effect = ui_effect.GetObjectByPath("add") as UIImageButton;
        if (ui_add_effect != null)
        {
            ui_add_effect.isEnable = now_effect < SETTING_EFFECT_COUNT;
        }
    }

    void LoadSettings()
    {
        // Stored volumes are converted to steps by rounding down. For example, 0.75 × 10 = 7.5
        // becomes step 7, which SaveSettings later writes back as 0.7.
        now_music = Mathf.FloorToInt(UserData.Instance.data.gameSettings.MusicVolume * SETTING_MUSIC_COUNT);
        now_effect = Mathf.FloorToInt(UserData.Instance.data.gameSettings.SfxVolume * SETTING_EFFECT_COUNT);

        // The stored volumes are pushed to the sound manager as they are, not the rounded step
        // values.
        SeedSoundManager.GlobalMusicVolume = UserData.Instance.data.gameSettings.MusicVolume;
        SeedSoundManager.GlobalSfxVolume = UserData.Instance.data.gameSettings.SfxVolume;
    }

    void SaveSettings()
    {
        // Converts steps back to volumes in the 0 to 1 range, for example 3 / 10 = 0.3, before
        // ApplyVolumeSettings runs on the stored values.
        UserData.Instance.data.gameSettings.MusicVolume = now_music / (float)SETTING_MUSIC_COUNT;
        UserData.Instance.data.gameSettings.SfxVolume = now_effect / (float)SETTING_EFFECT_COUNT;
        UserData.Instance.data.gameSettings.ApplyVolumeSettings();

        need_to_save = true;
    }

    UISprite GetVoiceBarSpriteByIndex(UIObject u_obj, int i)
    {
        // Paths are "blank_list.blank0" plus the index, so index 3 gives "blank_list.blank03".
        // With counts of 10, the indices 0 to 9 are all one digit.
        return u_obj.GetObjectByPath("blank_list.blank0" + i.ToString()) as UISprite;
    }

    void DoChooseButtonAnimation(UIObject ui_obj)
    {
        if (ui_obj != null)
        {
            // Does nothing unless the field object and all four of its image and text children are
            // found. In that case the flag is never raised and choosing is not blocked.
            GoTweenFlow flow = GoKitTween.Factory.CreateTweenFlow();

            UISprite post_img = ui_obj.GetObjectByPath("ani_icon") as UISprite;
            UISprite pre_img = ui_obj.GetObjectByPath("icon") as UISprite;

            UIText post_text = ui_obj.GetObjectByPath("ani_type") as UIText;
            UIText pre_text = ui_obj.GetObjectByPath("type") as UIText;

            if (post_img != null && pre_img != null && post_text != null && pre_text != null)
            {
                // All six tweens are inserted at time 0 with 0.3 seconds each, so they run
                // together. The old icon fades out while the new one fades in, and the old text
                // shrinks to scaleY 0 and fades while the new text grows to scaleY 1 and appears.
                GoTweenConfig tweenConfig = GoKitTween.Factory.PopConfig();

                flow.insert(0, GoKitTween.Factory.CreateGoTo(pre_img, 0.3f, tweenConfig.floatProp("alpha", 0).setEaseType(GoEaseType.CubicOut)));
                // The single config variable is passed through Recycle between tweens and returned
                // to the pool with returnToPool after the sixth tween.
                tweenConfig = GoKitTween.Factory.Recycle(tweenConfig);

                flow.insert(0, GoKitTween.Factory.CreateGoTo(post_img, 0.3f, tweenConfig.floatProp("alpha", 1).setEaseType(GoEaseType.CubicIn)));
                tweenConfig = GoKitTween.Factory.Recycle(tweenConfig);

                flow.insert(0, GoKitTween.Factory.CreateGoTo(post_text, 0.3f, tweenConfig.floatProp("scaleY", 1).setEaseType(GoEaseType.CubicIn)));
                tweenConfig = GoKitTween.Factory.Recycle(tweenConfig);

                flow.insert(0, GoKitTween.Factory.CreateGoTo(pre_text, 0.3f, tweenConfig.floatProp("scaleY", 0).setEaseType(GoEaseType.CubicIn)));
                tweenConfig = GoKitTween.Factory.Recycle(tweenConfig);

                flow.insert(0, GoKitTween.Factory.CreateGoTo(post_text, 0.3f, tweenConfig.floatProp("alpha", 1).setEaseType(GoEaseType.CubicIn)));
                tweenConfig = GoKitTween.Factory.Recycle(tweenConfig);

                flow.insert(0, GoKitTween.Factory.CreateGoTo(pre_text, 0.3f, tweenConfig.floatProp("alpha", 0).setEaseType(GoEaseType.CubicIn)));
                tweenConfig.returnToPool();

                flow.setOnCompleteHandler(delegate(AbstractGoTween obj)
                {
                    // After the swap, the new image and text are copied into the base widgets and
                    // every alpha and scale is reset. The base pair is shown in full and the
                    // "ani_" pair is hidden at alpha 0 and scaleY 0, which is the start state for
                    // the next swap.
                    pre_img.ImageSource = post_img.ImageSource;
                    pre_img.alpha = 1;
                    post_img.alpha = 0;
                    pre_text.Text = post_text.Text;
                    pre_text.alpha = 1;
                    pre_text.scaleY = 1;
                    post_text.alpha = 0;
                    post_text.scaleY = 0;

                    play_chose_button = false;

                });

                flow.play();
                // The flag is raised after play() and cleared only by the completion handler
                // above.
                play_chose_button = true;

            }
        }
    }

    [UIMethod("DoPrevious")]
    public void DoPrevious(UIObject receiver)
    {
        if(play_chose_button)
        {
             return;   
        }
        
        // Going back from index 0 wraps to the last skin; for example, with 5 skins 0 becomes 4.
        // If the gem content is missing, the index stays 0. With 0 skins, (uint)(-1) wraps to
        // uint.MaxValue, and UpdateChooseUISetting then resets it to 0.
        if(UserData.Instance.data.gemSkinIndex == 0)
        {
            GemsConfigContent content = ContentManager.instance.findContent(ContentType.GemsConfig) as GemsConfigContent;
            if(content != null)
            {
                UserData.Instance.data.gemSkinIndex = (uint)(content.skins.Count - 1);
            }
        }
        else
        {
            UserData.Instance.data.gemSkinIndex--;
        }

        UpdateChooseUISetting();
        
    }
    
    [UIMethod("DoNext")]
    public void DoNext(UIObject receiver)
    {
        if(play_chose_button)
        {
            return;   
        }

        // Only increments; the wrap past the last skin is done in UpdateChooseUISetting.
        UserData.Instance.data.gemSkinIndex++;

        UpdateChooseUISetting();
    }

    [UIMethod("DoAdd")]
    public void OnAdd(UIObject receiver)
    {
        bool play_effect = false;
        // The add and sub buttons are children of the music or effect field (UpdateVoiceButton
        // finds them there), so the parent's Name tells which volume to change.
        UIObject ui_root = receiver.Parent as UIObject;
        if(ui_root.Name == ui_music.Name)
        {
            if (now_music < SETTING_MUSIC_COUNT)
            {
                now_music += 1;
            }
        }
        else if (ui_root.Name == ui_effect.Name)
        {
            if (now_effect < SETTING_EFFECT_COUNT)
            {
                now_effect += 1;
                play_effect = true;
            }
        }

        UpdateVoiceBar();
        UpdateVoiceButton();
        // Runs even when the step was already at the limit and did not change, so need_to_save is
        // still set.
        SaveSettings();
        if(play_effect)
        {
            // The sample sound plays only when the effect step actually changed, and after
            // SaveSettings has stored the new level.
            SeedSoundManager.PlaySound("21", 1f);
        }
    }

    [UIMethod("DoSub")]
    public void OnSub(UIObject receiver)
    {
        bool play_effect = false;
        // Same as OnAdd but lowers the step, with 0 as the floor.
        UIObject ui_root = receiver.Parent as UIObject;
        if (ui_root.Name == ui_music.Name)
        {
            if (now_music > 0)
            {
                now_music -= 1;
            }
        }
        else if (ui_root.Name == ui_effect.Name)
        {
            if (now_effect > 0)
            {
                now_effect -= 1;
                play_effect = true;
            }
        }

        UpdateVoiceBar();
        UpdateVoiceButton();
        SaveSettings();
        if (play_effect)
        {
            SeedSoundManager.PlaySound("21", 1f);
        }
    }

    void UpdateSwitchButtonState()
    {
        // Each switch field has an on and an off background. A true setting shows the on
        // background green and the off background grey, and false swaps them. A field is skipped
        // if either sprite is missing.
        UISprite uiObj = GetObjectByPath("setting_field.cut_in_field.on.on_bg") as UISprite;
        UISprite off_uiObj = GetObjectByPath("setting_field.cut_in_field.off.off_bg") as UISprite;
        if (uiObj != null && off_uiObj != null)
        {
            if (UserData.Instance.data.gameSettings.CutInAnimation)
            {
                uiObj.ImageSource = "animation_button_green";
                off_uiObj.ImageSource = "animation_button_grey";
            }
            else
            {
                uiObj.ImageSource = "animation_button_grey";
                off_uiObj.ImageSource = "animation_button_green";
            }
        }

        uiObj = GetObjectByPath("setting_field.otb_field.on.on_bg") as UISprite;
        off_uiObj = GetObjectByPath("setting_field.otb_field.off.off_bg") as UISprite;
        if (uiObj != null && off_uiObj != null)
        {
            if (UserData.Instance.data.gameSettings.ActiveOTB)
            {
                uiObj.ImageSource = "animation_button_green";
                off_uiObj.ImageSource = "animation_button_grey";
            }
            else
            {
                uiObj.ImageSource = "animation_button_grey";
                off_uiObj.ImageSource = "animation_button_green";
            }
        }

        UIObject adsFieldObj = GetObjectByPath("setting_field.ads_field");
        if( adsFieldObj != null )
        {
            // The ads field is shown only while IsFanAreaLocked is false. Its sprites are still
            // updated when it is hidden.
            adsFieldObj.MakeVisible(!UserData.Instance.data.IsFanAreaLocked);

            uiObj = GetObjectByPath("setting_field.ads_field.on.on_bg") as UISprite;
            off_uiObj = GetObjectByPath("setting_field.ads_field.off.off_bg") as UISprite;
            if (uiObj != null && off_uiObj != null)
            {
                if (UserData.Instance.data.gameSettings.AdsDisplay)
                {
                    uiObj.ImageSource = "animation_button_green";
                    off_uiObj.ImageSource = "animation_button_grey";
                }
                else
                {
                    uiObj.ImageSource = "animation_button_grey";
                    off_uiObj.ImageSource = "animation_button_green";
                }
            }
        }
    }

    [UIMethod("OnONButton")]
    public void OnONButton(UIObject receiver)
    {
        if (receiver == null)
        {
            return;
        }

        UIObject uiObj = receiver.Parent as UIObject;
        if( uiObj == null )
        {
            return;
        }

        // The parent field's name picks which setting to turn on. Any other name changes nothing
        // and does not redraw.
        if( uiObj.Name.CompareTo("cut_in_field") == 0 )
        {
            UserData.Instance.data.gameSettings.CutInAnimation = true;

            UpdateSwitchButtonState();
        }
        else if (uiObj.Name.CompareTo("otb_field") == 0)
        {
            UserData.Instance.data.gameSettings.ActiveOTB = true;

            UpdateSwitchButtonState();
        }
        else if (uiObj.Name.CompareTo("ads_field") == 0)
        {
            UserData.Instance.data.gameSettings.AdsDisplay = true;

            UpdateSwitchButtonState();
        }
    }

    [UIMethod("OnOFFButton")]
    public void OnOFFButton(UIObject receiver)
    {
        if (receiver == null)
        {
            return;
        }

        UIObject uiObj = receiver.Parent as UIObject;
        if (uiObj == null)
        {
            return;
        }

        // Mirror of OnONButton that sets the matching setting to false.
        if (uiObj.Name.CompareTo("cut_in_field") == 0)
        {
            UserData.Instance.data.gameSettings.CutInAnimation = false;

            UpdateSwitchButtonState();
        }
        else if (uiObj.Name.CompareTo("otb_field") == 0)
        {
            UserData.Instance.data.gameSettings.ActiveOTB = false;

            UpdateSwitchButtonState();
        }
        else if (uiObj.Name.CompareTo("ads_field") == 0)
        {
            UserData.Instance.data.gameSettings.AdsDisplay = false;

            UpdateSwitchButtonState();
        }
        
    }

    [UIMethod("ChooseLikeUsOnFacebook")]
    public void ChooseLikeUsOnFacebook( UIObject receiver )
    {
        SSToolkit.OpenURL(m_LikeUsOnFacebook);
    }

    [UIMethod("ChooseContactUs")]
    public void ChooseContactUs(UIObject receiver)
    {
        // Builds a subject such as "Android_Ver_1.2.0b5" from the platform, "_Ver_", the version
        // and the version info. The subject is appended without escaping.
        string addtional = AppInformation.ClientPlatform+"_Ver_";

        string subject = addtional + CurrentBundleVersion.Version + CurrentBundleVersion.VersionInfo;
        string url = m_ContactUs + "?subject=" + subject;
        if( UserData.Instance.data.loginData != null && UserData.Instance.data.loginData.HasPlayerId() )
        {
            // split like this, do not do combine
            url += "&body=" + WWW.EscapeURL("\n\nPlayerId: " + UserData.Instance.data.loginData.PlayerId + "{" + UserData.Instance.data.crystalPurchased+"}");
        }
        SSToolkit.OpenURL(url);
    }

    [UIMethod("ChooseTermsOfUse")]
    public void ChooseTermsOfUse(UIObject receiver)
    {
        SSToolkit.OpenURL(m_TermsOfUse);
    }

    [UIMethod("ChooseKnowledge")]
    public void ChooseKnowledgeBase(UIObject receiver)
    {
        SSToolkit.OpenURL(m_KnowledgeBase);
    }

    [UIMethod("FollowTwitter")]
    public void FollowTwitter(UIObject receiver)
    {
        SSToolkit.OpenURL(m_Twitter);
    }

    [UIMethod("SendPromoCode")]
    public void SendPromoCode(UIObject receiver)
    {
        UITextbox ui_codebox0 = GetObjectByPath("tab_view_promocode.codeboxes.codebox0") as UITextbox;
        UITextbox ui_codebox1 = GetObjectByPath("tab_view_promocode.codeboxes.codebox1") as UITextbox;
        UITextbox ui_codebox2 = GetObjectByPath("tab_view_promocode.codeboxes.codebox2") as UITextbox;
        UITextbox ui_codebox3 = GetObjectByPath("tab_view_promocode.codeboxes.codebox3") as UITextbox;
        // All four boxes must be filled. If any is empty, a message is shown and no request is
        // sent.
        if (string.IsNullOrEmpty(ui_codebox0.Text) || string.IsNullOrEmpty(ui_codebox1.Text) || string.IsNullOrEmpty(ui_codebox2.Text) || string.IsNullOrEmpty(ui_codebox3.Text))
        {
            UIMessageBox msgBox = new UIMessageBox(Text.Localization.GetString("id_promo_code_incomplete"), UIMessageBox.ShowButton.Ok);
            msgBox.Start();
            return;
        }

        

        // The parts are joined in box order, in upper case, with dashes; for example "ab12",
        // "cd34", "ef56", "gh78" becomes "AB12-CD34-EF56-GH78".
        Promotion.SendPromotionRequest(ui_codebox0.Text.ToUpper() + "-" + ui_codebox1.Text.ToUpper() + "-" + ui_codebox2.Text.ToUpper() + "-" + ui_codebox3.Text.ToUpper(), true);

        HideKeyboard();
    }

    void HideKeyboard()
    {
        // SeedKeyboard is static and may be null when no textbox has opened it.
        if (UITextbox.SeedKeyboard != null)
        {
            UITextbox.SeedKeyboard.SetVisible(false);
        }
    }

    [UIMethod("GetPlayerId")]
    public void GetPlayerId(UIObject receiver)
    {
        // With an id already present, no login is needed and the label is just refreshed.
        if (UserData.Instance.data.loginData != null && UserData.Instance.data.loginData.HasPlayerId())
        {
            refreshPlayerId();
            return;
        }

        UIMessageBox msg = new UIMessageBox(Text.Localization.GetString("id_options_msgbox_get_player_id"), UIMessageBox.ShowButton.YesNo);
        msg.SetOnYES(delegate
        {
            // Confirming adds TryLogin2 to the update signal, so the login starts on a later
            // update instead of inside the dialog callback.
            Futile.instance.SignalUpdate += new Futile.FutileUpdateDelegate(TryLogin2);

        });
        msg.Start();
    }

    public void TryLogin2()
    {
        // Removing a new delegate for the same method and instance detaches the earlier one,
        // because delegates compare equal by target and method. This makes TryLogin2 run only once
        // per subscription.
        Futile.instance.SignalUpdate -= new Futile.FutileUpdateDelegate(TryLogin2);
        
        UIWaitingMessageBox.instance.Open(string.Empty);

        LoginManager.Instance.PerformLogin(delegate
        {
            UIWaitingMessageBox.instance.Close();
            refreshPlayerId();
        },
        delegate
        {
            UIWaitingMessageBox.instance.Close();
            UIMessageBox msg = new UIMessageBox(Text.Localization.GetString("id_options_msgbox_no_internet"), UIMessageBox.ShowButton.Ok);
            msg.Start();
        });
    }

    [UIMethod("ChooseCredits")]
    public void ChooseCredits(UIObject receiver)
    {
        // The switch animation is set before switching so that the move to the credits menu fades
        // instead of sliding.
        m_Parent.SwichViewAnimation = MainFrameScene.SwichViewAnimationType.ALPHA_FADE; // 不用位移式切
        MainFrameSceneSwitchToView(new CreditsMenu(m_Parent));
        if (m_Parent != null)
        {
            m_Parent.HideSlidingMenu();
            m_Parent.EnableSlidingMenu(true);
        }
    }

    InAppPurcahseHelper m_IAPHelper;
    InAppPurcahseHelper IAPHelper
    {
        get
        {
            // Created on first use and then reused, so the restore callbacks set below always go
            // to the same helper.
            if (m_IAPHelper == null)
            {
                m_IAPHelper = InAppPurcahseHelper.CreateHelper();
            }
            return m_IAPHelper;
        }
    }

    [UIMethod("ChooseDisplaySecret")]
    public void ChooseDisplaySecret(UIObject receiver)
    {
        UIMessageBox msg = new UIMessageBox(Text.Localization.GetString("id_options_choose_display_secret"), UIMessageBox.ShowButton.YesNo);
        msg.SetOnYES(delegate
        {
            // The key is shown at once if loginData already holds one. Otherwise
            // PerformLoginForSecretKey is deferred to the next update through the update signal.
            if (UserData.Instance.data.loginData.HasSecretKey())
            {
                NotificationManager.Instance.QueueNotification(string.Format(Text.Localization.GetString("id_options_show_secret_key"), UserData.Instance.data.loginData.SecretKey));
            }
            else
            {
                Futile.instance.SignalUpdate += new Futile.FutileUpdateDelegate(PerformLoginForSecretKey);
            }
        });
        msg.Start();
    }

    [UIMethod("ChooseRestorePurchasedLevel")]
    public void ChooseRestorePurchasedLevel(UIObject receiver)
    {
        // With no network, a message is shown and the helper is never started.
        if(Application.internetReachability == NetworkReachability.NotReachable)
        {
            UIMessageBox msg2 = new UIMessageBox(Text.Localization.GetString("id_options_msgbox_no_internet"), UIMessageBox.ShowButton.Ok);
            msg2.Start();
            return;
        }
        // Updates are started and both callbacks set before RestorePurchase runs.
        // OnRestoreCompleted and OnRestoreFailed each end by calling StopUpdate.
        IAPHelper.StartUpdate();
        IAPHelper.DoOnRestoreCompleted = OnRestoreCompleted;
        IAPHelper.DoOnRestoreFailed = OnRestoreFailed;
        // true means the request was sent, and the waiting box stays open until a callback closes
        // it. false shows the failure message at once.
        if (IAPHelper.RestorePurchase(  ) == true)
        {
            UIWaitingMessageBox.instance.PostOpen();
        }
        else
        {
            UIMessageBox msg = new UIMessageBox( Text.Localization.GetString( "id_option_contain_view_restorepurchasedlevelfailed" ), UIMessageBox.ShowButton.Ok );
            msg.Start();
            msg.SetButtonText( UIMessageBox.Button.Ok, "OK" );
        }
    }

    void OnRestoreCompleted(Dictionary<string, List<string>> purchases)
    {
        bool restored = false;
        // Only the list under "success" is used. Each id in it unlocks its paid level pack; for
        // example ["a", "b"] unlocks two packs and shows one success message.
        if (purchases.ContainsKey("success") && purchases["success"] != null && purchases["success"].Count > 0)
        {
            for (int i = 0; i < purchases["success"].Count; ++i)
            {
                UserData.UnlockPaidLevelPack(purchases["success"][i]);

                restored = true;
            }
        }

        // If nothing was restored, no message is shown; the waiting box just closes.
        if(restored)
        {
            UIMessageBox msg = new UIMessageBox(Text.Localization.GetString("id_option_contain_view_restorepurchasedlevelsuccess"), UIMessageBox.ShowButton.Ok);
            msg.Start();
            msg.SetButtonText(UIMessageBox.Button.Ok, "OK");
        }

        UIWaitingMessageBox.instance.Close();
        IAPHelper.StopUpdate(); 
    }

    void OnRestoreFailed(string result)
    {
        UIMessageBox msg = new UIMessageBox(Text.Localization.GetString("id_option_contain_view_restorepurchasedlevelfailed"), UIMessageBox.ShowButton.Ok);
        msg.Start();
        msg.SetButtonText(UIMessageBox.Button.Ok, "OK");
        UIWaitingMessageBox.instance.Close();
        IAPHelper.StopUpdate();
    }
    
    public void PerformLoginForSecretKey()
    {
        // Removes itself first so the login runs once per subscription from ChooseDisplaySecret.
        Futile.instance.SignalUpdate -= new Futile.FutileUpdateDelegate(PerformLoginForSecretKey);
        UIWaitingMessageBox.instance.Open(string.Empty);

        LoginManager.Instance.PerformLogin(delegate
        {
            // On success, user data is saved and the id labels are refreshed before the key or an
            // error is shown.
            UserData.Instance.Save();
            refreshPlayerId();
            RefreshSocialIDView();
            UIWaitingMessageBox.instance.Close();

            // A successful login with still no secret key is reported as a failure to reach the
            // server.
            if (UserData.Instance.data.loginData.HasSecretKey())
            {
                NotificationManager.Instance.QueueNotification(string.Format(Text.Localization.GetString("id_options_show_secret_key"), UserData.Instance.data.loginData.SecretKey));
            }
            else
            {
                UIMessageBox msg2 = new UIMessageBox(Text.Localization.GetString("id_can_not_connect_to_server"), UIMessageBox.ShowButton.Ok);
                msg2.Start();
            }
        },
        delegate
        {
            UIWaitingMessageBox.instance.Close();
            UIMessageBox msg = new UIMessageBox(Text.Localization.GetString("id_can_not_connect_to_server"), UIMessageBox.ShowButton.Ok);
            msg.Start();
        });
    }

    private void refreshPlayerId()
    {
        // With no login data or no player id, the label and button are left unchanged.
        if (UserData.Instance.data.loginData == null || !UserData.Instance.data.loginData.HasPlayerId())
        {
            return;
        }

        UIText uiText = GetObjectByPath("tab_view_appinfo.text_playerid") as UIText;
        if (uiText != null)
        {
            uiText.Text = UserData.Instance.data.loginData.PlayerId;
            uiText.isVisible = true;

            // The get-id button is hidden only when the id text widget was found and filled.
            UISimpleButton button = GetObjectByPath("tab_view_appinfo.getplayerid") as UISimpleButton;
            if (button != null)
            {
                button.isVisible = false;
            }
        }
    }

    private void SetSocialUserId(string socialId)
    {
        UIObject uiObj = GetObjectByPath("tab_view_appinfo.text_facebook_user_id_heading");
        if(uiObj != null)
        {
            // An empty id hides both the heading and the text. "Not Authenticated" is not empty,
            // so it is shown with its heading.
            uiObj.isVisible = (socialId.Length>0)?true:false;
        }

        UIText uiText = GetObjectByPath("tab_view_appinfo.text_user_id") as UIText;
        if(uiText != null)
        {
            uiText.Text = socialId;
            uiText.isVisible = (socialId.Length>0)?true:false;
        }
    }

    private void CheckPatchSucceeded(bool needPatch)
    {
        // Both handlers are removed when either result arrives, so one check delivers one result.
        // DoPatchSync adds them again for the next sync.
        SSCloudSavingHelper.CheckPatchSucceeded -= CheckPatchSucceeded;
        SSCloudSavingHelper.CheckPatchFailed -= CheckPatchFailed;

        if (needPatch)
        {
            // A needed patch marks the data as not latest, turns on force patch mode and saves. OK
            // then leaves for EntryScene, and no cloud save is started.
            UserData.Instance.isLatestVersion = false;
            UserData.Instance.data.ForcePatchMode = true;
            UserData.Instance.Save(true);

            UIMessageBox messageBox2 = new UIMessageBox(Text.Localization.GetString("id_msgbox_cloud_save_need_patch"), UIMessageBox.ShowButton.Ok);
            messageBox2.SetOnOK(delegate(UIObject obj)
            {
                SceneManager.instance.goScene(new EntryScene());
            });

            messageBox2.Start();
        }
        else
        {
            UserData.Instance.isLatestVersion = true;

            // With no patch needed, the cloud save chain starts.
            StartGoogleSave();
        }
    }

    private void CheckPatchFailed(string error)
    {
        UIMessageBox messageBox2 = new UIMessageBox(Text.Localization.GetString("id_msgbox_cloud_save_connect_fail"), UIMessageBox.ShowButton.YesNo);
        // After a failure both handlers stay attached, so choosing Yes reruns the check with the
        // same handlers.
        messageBox2.SetOnYES(delegate(UIObject obj)
        {
            SSCloudSavingHelper.CheckPatchVersion();
        });

        // Choosing No detaches both handlers and ends the sync.
        messageBox2.SetOnNO(delegate(UIObject obj)
        {
            SSCloudSavingHelper.CheckPatchSucceeded -= CheckPatchSucceeded;
            SSCloudSavingHelper.CheckPatchFailed -= CheckPatchFailed;
        });

        messageBox2.Start();
    }

    [UIMethod("ChooseSync")]
    public void ChooseSync(UIObject receiver)
    {
        // The notice is shown once: pressing OK clears the flag and then starts the sync, so later
        // syncs go straight to DoPatchSync.
        if (UserData.Instance.data.TipDailyBonusAboutCloud)
        {
            UIMessageBox loginMessage = new UIMessageBox(Text.Localization.GetString("id_daily_bonus_cloud_notice"), UIMessageBox.ShowButton.Ok);
            loginMessage.SetOnOK(delegate(UIObject a)
            {
                UserData.Instance.data.TipDailyBonusAboutCloud = false;
                DoPatchSync();
            });
            loginMessage.Start(false, true);
        }
        else
        {
            DoPatchSync();
        }
    }

    private void DoPatchSync()
    {
        // check patch
        SSCloudSavingHelper.CheckPatchSucceeded += CheckPatchSucceeded;
        SSCloudSavingHelper.CheckPatchFailed += CheckPatchFailed;
        // Both handlers are attached before the check starts, so the result has listeners even if
        // it comes back at once.
        SSCloudSavingHelper.CheckPatchVersion();
    }

    protected void LoadResources()
    {
        // Subscribes before queuing and loading so the progress callback sees the final count of
        // 0.
        ContentManager.notifyProgress += LoadingProgressCallBack;
        // For each doctor and companion unit, the unit and the suit it wears are queued by id.
        for (int i = 0; i < UserData.Instance.data.bag_data.DoctorUnit.Count; i++)
        {
            UnitData unit = UserData.Instance.data.bag_data.DoctorUnit[i];
            ContentManager.instance.addLoadFile(unit.id, ContentType.Unit, true);

            uint suit_id = unit.wear_suit;
            ContentManager.instance.addLoadFile(suit_id, ContentType.Suit, true);
        }
        for (int i = 0; i < UserData.Instance.data.bag_data.CompanionUnit.Count; i++)
        {
            UnitData unit = UserData.Instance.data.bag_data.CompanionUnit[i];
            ContentManager.instance.addLoadFile(unit.id, ContentType.Unit, true);

            uint suit_id = unit.wear_suit;
            ContentManager.instance.addLoadFile(suit_id, ContentType.Suit, true);
        }

        ContentManager.instance.load(false, true);
    }

    protected void LoadingProgressCallBack(int remainCount, string file)
    {
        // Only the final report, with 0 files remaining, does any work. It also unsubscribes, so
        // this rebuild runs once per LoadResources call.
        if (remainCount == 0)
        {
            // load finished
            ContentManager.notifyProgress -= LoadingProgressCallBack;

            // re-init drop group
            UserData.Instance.droppableList = new Dictionary<string, DroppableLists>();
            {
                // level drop
                DroppableLists ld = new DroppableLists();
                // The level drop pool starts with every entry in ingameDict under the same key,
                // with its id, main type and info.
                ld.enableList = new Dictionary<string, DropContentInfo>();
                ld.disableList = new Dictionary<string, DropContentInfo>();
                foreach (KeyValuePair<string, InGameContentInfo> kvp in ContentManager.instance.ingameDict)
                {
                    DropContentInfo drop_info = new DropContentInfo();
                    drop_info.id = kvp.Value.id;
                    drop_info.type = kvp.Value.mainType;
                    drop_info.info = kvp.Value;
                    ld.enableList.Add(kvp.Key, drop_info);
                }

                // remove disable pool
                List<string> removeProp = new List<string>();
                foreach (KeyValuePair<string, DropContentInfo> kvp in ld.enableList)
                {
                    // Items are kept only if they are a power spring, bomb or gem, or have the
                    // gold item id. Suits are kept, and every other main type is removed. For
                    // example, a gem stays while a unit entry is removed.
                    bool remove = false;

                    // check weapon drop condition
                    if (kvp.Value.info.mainType == (uint)ClientConst.CONTENT_MAIN_TYPE.ITEM)
                    {
                        if (kvp.Value.info.subType == (uint)ClientConst.CONTENT_SUB_TYPE.ITEM_POWER_SPRING
                            || kvp.Value.info.subType == (uint)ClientConst.CONTENT_SUB_TYPE.ITEM_BOMB)
                        {
                            // do not remove
                        }
                        else if (kvp.Value.info.subType == (uint)ClientConst.CONTENT_SUB_TYPE.ITEM_GEM)
                        {
                            // do not remove
                        }
                        else if (kvp.Value.info.id != ClientConst.ConstGoldItemId)
                        {
                            remove = true;
                        }
                    }
                    else if (kvp.Value.info.mainType != (uint)ClientConst.CONTENT_MAIN_TYPE.SUIT)
                    {
                        remove = true;
                    }

                    if (remove == true)
                    {
                        // Entries removed by type skip the later checks. A kept entry is also
                        // removed when the bag cannot hold more. A suit that cannot be obtained is
                        // removed and also recorded in disableList.
                        removeProp.Add(kvp.Key);
                    }
                    else if (!UserData.Instance.data.bag_data.canPutInBagMore(kvp.Value.info.id, kvp.Value.info.mainType))
                    {
                        // check bag available
                        removeProp.Add(kvp.Key);
                    }
                    else if (kvp.Value.info.mainType == (uint)ClientConst.CONTENT_MAIN_TYPE.SUIT
                        && !UserData.Instance.data.bag_data.canGetSuit(kvp.Value.info.id))
                    {
                        removeProp.Add(kvp.Key);

                        // add to disableList for get progress
                        ld.disableList.Add(kvp.Key, kvp.Value);
                    }
                }
                // Removal happens after the loop because changing a Dictionary during foreach
                // throws InvalidOperationException.
                for (int i = 0; i < removeProp.Count; i++)
                {
                    ld.enableList.Remove(removeProp[i]);
                }
                // The level pool is stored under the key "LevelDrop" in a dictionary built fresh
                // above.
                UserData.Instance.droppableList.Add("LevelDrop", ld);
            }

            SeasonConfigContent seasonConfigContent = ContentManager.instance.findContent(ContentType.SeasonConfig) as SeasonConfigContent;
            // Each season's roll data is expanded into drop info lists and then into a dictionary
            // of content entries.
            foreach (SeasonConfigContent.Season season in seasonConfigContent.season_data)
            {
                List<List<DropData.DropInfo>> drop_data_list = new List<List<DropData.DropInfo>>();

                season.roll_data.getDropInfoList(drop_data_list, null);

                Dictionary<string, DropContentInfo> drop_list = new Dictionary<string, DropContentInfo>();

                ContentRule.getDropContentsInfo(drop_data_list, drop_list);

                // Seasons whose drop list comes out empty get no entry in droppableList.
                if (drop_list != null && drop_list.Count > 0)
                {
                    DroppableLists dl = new DroppableLists();
                    // enableList is the same dictionary as drop_list, so removing from drop_list
                    // below also removes from enableList.
                    dl.enableList = drop_list;
                    dl.disableList = new Dictionary<string, DropContentInfo>();
                    // remove disable pool
                    List<string> removeProp = new List<string>();
                    foreach (KeyValuePair<string, DropContentInfo> kvp in drop_list)
                    {
                        // Same bag and suit checks as the level pool, with no type filter.
                        // Unobtainable suits go to disableList.
                        if (!(UserData.Instance.data.bag_data.canPutInBagMore(kvp.Value.info.id, kvp.Value.info.mainType)))
                        {
                            // check bag available
                            removeProp.Add(kvp.Key);
                        }
                        else if (kvp.Value.info.mainType == (uint)ClientConst.CONTENT_MAIN_TYPE.SUIT
                            && !UserData.Instance.data.bag_data.canGetSuit(kvp.Value.info.id))
                        {
                            removeProp.Add(kvp.Key);

                            // add to disableList for get progress
                            dl.disableList.Add(kvp.Key, kvp.Value);
                        }
                    }
                    foreach (string propKey in removeProp)
                    {
                        drop_list.Remove(propKey);
                    }

                    // Keyed by bind_season. Dictionary.Add throws ArgumentException if two seasons
                    // share a key or one equals "LevelDrop".
                    UserData.Instance.droppableList.Add(season.bind_season, dl);
                }
            }
        }
    }

    [UIMethod("ChooseAchievement")]
    public void ChooseAchievement(GalriVo.UIFramework.UIObject receiver)
    {
        // Authenticates first if needed. A failure shows a message that names the achievement
        // platform, and success opens the achievement UI.
        if (!DoctorWho.GameAchievement.IsAuthenticated)
        {
            DoctorWho.GameAchievement.Authenticate((bool success) =>
                {
                    if (!success)
                    {
                        new UIMessageBox(string.Format(Text.Localization.GetString("id_msgbox_not_logged_into_achievement_system"), DoctorWho.GameAchievement.GetPlatform()), UIMessageBox.ShowButton.Ok).Start();
                        return;
                    }

                    DoctorWho.GameAchievement.ShowAchievementUI();
                });
        }
        else
        {
            DoctorWho.GameAchievement.ShowAchievementUI();
        }
    }

    /// <summary>
    /// With Conditional, calls to this method are compiled only when SEED_ENABLE_DEBUG_MENU is
    /// defined. The method itself is still compiled.
    /// </summary>
    [System.Diagnostics.Conditional("SEED_ENABLE_DEBUG_MENU")]
    [UIMethod("ResetAchievement")]
    public void ResetAchievement(GalriVo.UIFramework.UIObject receiver)
    {
        DoctorWho.GameAchievement.ResetAchievements((bool resetResult) =>
            {
                new UIMessageBox(resetResult ? "Reset done" : "Reset Failed", UIMessageBox.ShowButton.Ok).Start();
            });
    }

    /// <summary>
    /// A success opens the achievements UI through Social. A failure queues an authentication
    /// failure notice with code "600".
    /// </summary>
    public void ContinueAchievement(bool success)
    {
        if (success)
        {
            Social.ShowAchievementsUI();
        }
        else
        {
            NotificationManager.Instance.QueueNotificationWithCode(Text.Localization.GetString("id_msgbox_authentication_fail"), "600");
        }
    }

    public override void Pause()
    {
        // Pausing cancels any pending save or load poll. That poll closes the waiting box and
        // reports a sync failure on its next update.
        cancelSync = true;
        base.Pause();
    }

    [UIMethod("GoogleSignInPressed")]
    public void GoogleSignInPressed(GalriVo.UIFramework.UIObject receiver)
    {
        UIMessageBox msg = new UIMessageBox(Text.Localization.GetString("id_msgbox_confirm_google_signin"), UIMessageBox.ShowButton.YesNo);
        msg.SetOnYES(delegate
        {
            DoGoogleSignIn();
        });
        msg.Start();
    }

    [UIMethod("GoogleSignOutPressed")]
    public void GoogleSignOutPressed(GalriVo.UIFramework.UIObject received)
    {
        UIMessageBox msg = new UIMessageBox(Text.Localization.GetString("id_msgbox_confirm_google_signout"), UIMessageBox.ShowButton.YesNo);
        msg.SetOnYES(delegate
        {
            DoGoogleSignOut();
        });
        msg.Start();
    }

    private void SetupButtons()
    {
        // Signed out: the sign-in button is shown, and the sync, sign-out, achievement and restore
        // widgets are hidden, but only when the sign-in button exists.
        if (!Social.localUser.authenticated)
        {
            // A direct cast, unlike "as", throws InvalidCastException if the object at this path
            // is of another type.
            UISimpleButton btn = (UISimpleButton)GetObjectByPath("tab_view_appinfo.google_signin");
            if (btn != null)
            {
                btn.isVisible = true;
                MakeVisible(false, new string[] { "tab_view_appinfo.sync", "tab_view_appinfo.google_signout", "tab_view_appinfo.achievement", "tab_view_appinfo.ios_achievement", "tab_view_appinfo.img_achievement", "tab_view_appinfo.restore_purchased_level" }); 
            }
        }
        else
        {
            // support google
            UISimpleButton btn = (UISimpleButton)GetObjectByPath("tab_view_appinfo.sync");
            if (btn != null)
            {
                bool hasSaved = false;
                // A stored value of 2 is written by StartGoogleSave after the first cloud save.
                // Until then the sync button shows the enable label instead.
                if (PlayerPrefs.HasKey("EnableGoogleCloudSave"))
                {
                    hasSaved = PlayerPrefs.GetInt("EnableGoogleCloudSave") == 2;
                }

                if (!hasSaved)
                {
                    btn.Text = Text.Localization.GetString("id_options_appinfoview_enable_google_cloud");
                }

                btn.isVisible = true;
                UIObject reObj = GetObjectByPath("tab_view_appinfo.google_signin");
                if (reObj != null)
                {
                    reObj.isVisible = false;
                }

                reObj = GetObjectByPath("tab_view_appinfo.google_signout");
                if (reObj != null)
                {
                    reObj.isVisible = true;
                }

            }
            // When signed in, the general achievement button is shown and the iOS one is hidden.
            UISimpleButton btn2 = (UISimpleButton)GetObjectByPath("tab_view_appinfo.achievement");
            if (btn2 != null)
            {
                btn2.isVisible = true;
            }
            btn2 = GetObjectByPath("tab_view_appinfo.ios_achievement") as UISimpleButton;
            if (btn2 != null)
            {
                btn2.isVisible = false;
            }

            UIObject reObj2 = GetObjectByPath("tab_view_appinfo.img_achievement");
            if (reObj2 != null)
            {
                reObj2.MakeVisible(true);
            }

            reObj2 = GetObjectByPath("tab_view_appinfo.restore_purchased_level");
            if(reObj2 != null)
            {
                reObj2.isVisible = InAppPurcahseHelper.IsRestorePurchaseAvailable;
            }
        }
    }

    private void RefreshSocialIDView()
    {
        if (Social.localUser.authenticated)
        {
            // The direct cast requires Social.localUser to be a PlayGamesLocalUser. The label
            // shows a hash of the id, not the id itself.
            string socialId = ((GooglePlayGames.PlayGamesLocalUser)Social.localUser).id.ToString();
            // encodedId starts empty, and += with a null hash still gives a string, so
            // SetSocialUserId never receives null from here.
            string encodedId = string.Empty;
            encodedId += SSToolkit.Hash(socialId);
            SetSocialUserId(encodedId);
        }
        else
        {
            SetSocialUserId("Not Authenticated");
        }
    }

    private void StartGoogleSave()
    {
        bool hasSaved = false;
        if (PlayerPrefs.HasKey("EnableGoogleCloudSave"))    
        {
            hasSaved = PlayerPrefs.GetInt("EnableGoogleCloudSave") == 2;
        }

        if (!hasSaved)
        {
            // Marks cloud save as enabled (value 2) and switches the sync button to its sync
            // label. SetupButtons reads the same key.
            PlayerPrefs.SetInt("EnableGoogleCloudSave", 2);

            UISimpleButton btn = (UISimpleButton)GetObjectByPath("tab_view_appinfo.sync");
            if (btn != null)
            {
                btn.Text = Text.Localization.GetString("id_options_appinfoview_sync");
            }
        }

        if (Social.localUser.authenticated)
        {
            cancelSync = false;
            UIWaitingMessageBox.instance.Open(string.Empty);

            // With SyncWithCloud set, the chain saves first and WaitGoogleLoading waits for it.
            // Otherwise the cloud state is loaded first, an analytics event is logged, and
            // WaitGoogleLoadingThenSave saves after the load.
            if (SSCloudSavingGoogle.Instance.SyncWithCloud)
            {
                Futile.instance.SignalUpdate += new Futile.FutileUpdateDelegate(WaitGoogleLoading);
                SSCloudSavingGoogle.Instance.SaveState(false);
            }
            else
            {
                FlurryBindings.LogEventParams("TrySaveWithoutLoad", "Option, Type");
                SSCloudSavingGoogle.Instance.LoadState();
                Futile.instance.SignalUpdate += new Futile.FutileUpdateDelegate(WaitGoogleLoadingThenSave);
            }
        }
        else
        {
            // If not signed in, authentication runs first and OnAuthenticateFinished continues the
            // same chain.
            Social.localUser.Authenticate((success) =>
                {
                    OnAuthenticateFinished(success);
                });
        }
    }

    public void WaitGoogleLoadingThenSave()
    {
        // Runs on each update until cancelled or loaded. A cancel removes the poll, closes the
        // waiting box and reports sync failure with code "100".
        if (cancelSync)
        {
            Futile.instance.SignalUpdate -= new Futile.FutileUpdateDelegate(WaitGoogleLoadingThenSave);
            UIWaitingMessageBox.instance.Close();
            NotificationManager.Instance.QueueNotificationWithCode(Text.Localization.GetString("id_msgbox_sync_fail"), "100");
            return;
        }
        else if (!SSCloudSavingGoogle.Instance.FinishLoading)
        {
            // Keeps polling until the load has finished.
            return;
        }

        Futile.instance.SignalUpdate -= new Futile.FutileUpdateDelegate(WaitGoogleLoadingThenSave);

        // A failed load ends the chain with the helper's error code after "110:". A successful
        // load starts SaveState(true) and hands off to WaitGoogleLoading.
        if (!SSCloudSavingGoogle.Instance.IsLoadSuccess)
        {
            UIWaitingMessageBox.instance.Close();
            NotificationManager.Instance.QueueNotificationWithCode(Text.Localization.GetString("id_msgbox_sync_fail"), "110:" + SSCloudSavingGoogle.Instance.ErrorCode);
        }
        else
        {
            SSCloudSavingGoogle.Instance.SaveState(true);
            Futile.instance.SignalUpdate += new Futile.FutileUpdateDelegate(WaitGoogleLoading);
        }
    }

    public void OnAuthenticateFinished(bool success)
    {
        // Continues only when both the platform and the cloud helper report authentication. It
        // then takes the same two branches as StartGoogleSave, but the save-first branch calls
        // SaveState(true).
        if (success && SSCloudSavingGoogle.Instance.IsAuthenticated)
        {
            cancelSync = false;

            UIWaitingMessageBox.instance.Open(string.Empty);

            if (SSCloudSavingGoogle.Instance.SyncWithCloud)
            {
                SSCloudSavingGoogle.Instance.SaveState(true);
                Futile.instance.SignalUpdate += new Futile.FutileUpdateDelegate(WaitGoogleLoading);
            }
            else
            {
                FlurryBindings.LogEventParams("TrySaveWithoutLoad", "Option, Type");
                SSCloudSavingGoogle.Instance.LoadState();
                Futile.instance.SignalUpdate += new Futile.FutileUpdateDelegate(WaitGoogleLoadingThenSave);
            }
        }
        else
        {
            // A failed authentication reports "200:" followed by the helper's error code.
            NotificationManager.Instance.QueueNotificationWithCode(Text.Localization.GetString("id_msgbox_authentication_fail"), "200:" + SSCloudSavingGoogle.Instance.ErrorCode);
        }
    }

    private void DoGoogleSignIn()
    {
        // Already signed in: nothing to do, and no waiting box is opened.
        if (Social.localUser.authenticated)
        {
            return;
        }

        UIWaitingMessageBox.instance.Open(string.Empty);
        Main.scheduler.StartCoroutine(DoGoogleSignInCoroutine());
    }

    private IEnumerator DoGoogleSignInCoroutine()
    {
        // Waits one frame after the waiting box opens before calling Authenticate.
        yield return 0;

        Social.localUser.Authenticate((success) =>
        {
            if (success)
            {
                UIMessageBox msgbox = new UIMessageBox(Text.Localization.GetString("id_msgbox_google_signin_success"), UIMessageBox.ShowButton.Ok);
                msgbox.Start();
            }
            else
            {
                // On failure, Yes retries through DoGoogleSignIn, which opens a new waiting box.
                // No does nothing.
                UIMessageBox messageBox2 = new UIMessageBox(Text.Localization.GetString("id_msgbox_authentication_fail2"), UIMessageBox.ShowButton.YesNo);
                messageBox2.SetOnYES(delegate(UIObject obj)
                {
                    DoGoogleSignIn();
                });

                messageBox2.SetOnNO(delegate(UIObject obj)
                {
                });
                messageBox2.Start();
            }

            // Runs after either result: the buttons and social id are redrawn, the pref is set to
            // 0 and the waiting box is closed.
            SetupButtons();
            RefreshSocialIDView();
            PlayerPrefs.SetInt("google_pgp_dont_ask_again", 0);
            UIWaitingMessageBox.instance.Close();
        });
    }

    void DoGoogleSignOut()
    {
        UIWaitingMessageBox.instance.Open(string.Empty);
        Main.scheduler.StartCoroutine(DoGoogleSignOutCoroutine());
    }

    IEnumerator DoGoogleSignOutCoroutine()
    {
        // Waits one frame after the waiting box opens. It signs out only when authenticated, but
        // always redraws the buttons and the id.
        yield return 0;

        if (Social.localUser.authenticated)
        {
            ((GooglePlayGames.PlayGamesPlatform)Social.Active).SignOut();
        }
        // Sign-out stores 1 under the key that a sign-in attempt sets to 0.
        PlayerPrefs.SetInt("google_pgp_dont_ask_again", 1);
        SetupButtons();
        RefreshSocialIDView();
        UIWaitingMessageBox.instance.Close();
    }

    private void WaitGoogleLoading()
    {
        // Polls the save. A cancel removes the poll, closes the waiting box and reports code
        // "500".
        if (cancelSync)
        {
            Futile.instance.SignalUpdate -= new Futile.FutileUpdateDelegate(WaitGoogleLoading);
            UIWaitingMessageBox.instance.Close();
            NotificationManager.Instance.QueueNotificationWithCode(Text.Localization.GetString("id_msgbox_sync_fail"), "500");
            return;
        }
        else if (!SSCloudSavingGoogle.Instance.FinishedSaving)
        {
            return;
        }

        Futile.instance.SignalUpdate -= new Futile.FutileUpdateDelegate(WaitGoogleLoading);

        // When the save finishes, IsLoadSuccess decides the path: false reports "510:" plus the
        // error code, and true reloads the cloud state.
        if (!SSCloudSavingGoogle.Instance.IsLoadSuccess)
        {
            UIWaitingMessageBox.instance.Close();
            NotificationManager.Instance.QueueNotificationWithCode(Text.Localization.GetString("id_msgbox_sync_fail"), "510:" + SSCloudSavingGoogle.Instance.ErrorCode);
        }
        else
        {
            // The poll is attached before LoadState starts.
            Futile.instance.SignalUpdate += new Futile.FutileUpdateDelegate(WaitForLoadStateFinished);
            SSCloudSavingGoogle.Instance.LoadState();
        }
    }

    public void WaitForLoadStateFinished()
    {
        // Does not check cancelSync; it waits only for FinishLoading.
        if (!SSCloudSavingGoogle.Instance.FinishLoading)
        {
            return;
        }
        Futile.instance.SignalUpdate -= new Futile.FutileUpdateDelegate(WaitForLoadStateFinished);

        // Reloads UserData from the loaded state before content loading, so LoadResources queues
        // the units and suits of the reloaded bags.
        UserData.Instance.Load();

        // Subscribes before LoadResources starts loading. LoadingProgressCallBack and
        // LoadResourcesComplete both come from this one load.
        ContentManager.notifyComplete += LoadResourcesComplete;
        LoadResources();        
    }

    public void LoadResourcesComplete(Dictionary<string, ErrorContentInfo> errors)
    {
        ContentManager.notifyComplete -= LoadResourcesComplete;

        // Unsubscribes first so this runs once per sync, then validates the reloaded bag data
        // before the waiting box closes and success is reported.
        UserData.Instance.ValidateBagData();

        UIWaitingMessageBox.instance.Close();

        NotificationManager.Instance.QueueNotification(Text.Localization.GetString("id_msgbox_sync_succeed"));
    }
}
