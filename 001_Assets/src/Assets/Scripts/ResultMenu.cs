/*
 * Runs the result screen shown after a stage as a per-frame state machine over Phase. It gives the
 * stage's earned experience to each team unit and animates their experience bars, numbers and
 * levels. It then plays a full-screen showcase for units that levelled up, fades the unit list out
 * and hands the dropped gifts to a ResultDropMenu. Start picks the first phase, Update advances it
 * each frame, and tween callbacks and DoConfirm also write currentPhase. The shared static
 * ProcessAnimation.runningAnims list is how Update tells that the bar animations have stopped.
 * DoResult is also subscribed to each bar animation's ResultEvent, so a gain can go on past the
 * first bar fill.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using ICSharpCode.SharpZipLib.GZip;
using System.Text;
using GalriVo;
using GalriVo.Text;
using GalriVo.MonkeyFramework;
using GalriVo.Utility.GoKitTween;
using GalriVo.UIFramework;
using GalriVo.DropFramework;
using GalriVo.Utility.Tools;
using GalriVo.Utility.Animation;
using GalriVo.Utility;
using GalriVo.Effects;
using UnityEngine.Advertisements;


public class ResultMenu : ContentView
{
    /// <summary>
    /// Stages of the screen in the order Update walks them. Start begins at ShowPlayerXPSetup, or
    /// at ShowDroppedGiftsSetup for a RestraintTeam, which skips the experience part entirely.
    /// </summary>
    public enum Phase
    {
        Idle,
        ShowPlayerXPSetup,
        ShowPlayerXP,
        ShowPlayerLevelUp,
        ShowPlayer,
        ShowDroppedGiftsSetup,
        ShowDroppedGifts,
        Finished
    }

    /// <summary>
    /// Timings in seconds. The experience bar and the number counter share ProgressBarAnimTime, so
    /// both finish together. XpBeepFrequency is the smallest gap between two progress beeps.
    /// </summary>
    static class Config
    {
        public static float ProgressBarAnimTime = 1.0f;
        public static float HeadFlashTime = 0.5f;
        public static float XpBeepFrequency = 0.1f;
    }

    private const float FadeOutDuration = 0.5f;

    public Phase currentPhase;
    private bool xpBeepEnabled;
    /// <summary>
    /// Deadline for leaving ShowPlayerXP. While any bar animation runs, Update pushes it one second
    /// past the current time, so the phase changes only after a full second with no running bar.
    /// </summary>
    private float XpToNextStateCheckTime = (Time.time + 1);
    /// <summary>
    /// Starts at -1 so the first beep plays on the first frame that allows one.
    /// </summary>
    private float nextBeepTime = -1;

    /// <summary>
    /// Count of head-flash chains in flight: DoResult increments it when a chain starts and the
    /// chain's completion handler decrements it.
    /// </summary>
    private int processAnimCount = 0;
    /// <summary>
    /// Guards ShowDroppedGiftsSetup. Update runs every frame while that phase lasts, but the
    /// delayed chain must be built only once; the chain's handler clears the flag again.
    /// </summary>
    private bool IsAlreadyTween = false;

    /// <summary>
    /// Every experience number animation created by DoResult. A level-up flash pauses and resumes
    /// all tweens that target these, so the counters freeze together with the bars.
    /// </summary>
    private List<NumberAnimation> numberAnims = new List<NumberAnimation>();

    /// <summary>
    /// Indexed directly by unit_attribute values to build sprite names, for example 2 gives "blue".
    /// A value outside 0 to 6 throws IndexOutOfRangeException.
    /// </summary>
    private static readonly string[] UnitType = { "unknown", "orange", "blue", "yellow", "green", "black", "pink" };
    /// <summary>
    /// Row counter for SetUnitPosition; each placed unit moves one row of 140 down.
    /// </summary>
    protected int CurrentPositionIndex = 0;

    /// <summary>
    /// Units that levelled up during this screen, without duplicates. It is filled by the
    /// UpdateUnitLevel callback, drives the showcase in ShowPlayerLevelUp and is cleared at the
    /// start of ShowUnitWithExp.
    /// </summary>
    protected List<UnitContent> LevelUpCharacterList = new List<UnitContent>();
    /// <summary>
    /// The three showcase overlay objects are looked up lazily on the first ShowPlayerLevelUp and
    /// are hidden again by HideLevelUpUI.
    /// </summary>
    protected UIColorSprite FGSprite;
    protected UIObject FGText;
    protected UISprite FGCharacter;
    /// <summary>
    /// True from the start of the showcase until its final tween begins. It keeps Update from
    /// building the showcase again on every frame of ShowPlayerLevelUp.
    /// </summary>
    protected bool IsInAnimating = false;
    /// <summary>
    /// Which entry of LevelUpCharacterList FGCharacter currently shows; each character chain's
    /// completion handler advances it.
    /// </summary>
    protected int CurrentCharacterIndex = 0;
    /// <summary>
    /// Time of the last sparkle. The showcase sets it two seconds ahead, so sparkles start only
    /// once the overlay has faded in.
    /// </summary>
    protected float LastShinyTime = 0.0f;
    /// <summary>
    /// Listener volume saved when an ad starts, restored in UnityAdsResultCallback.
    /// </summary>
    private float volumeBeforeAd = 0.0f;

    public ResultMenu(MainFrameScene parent)
        : base(parent)
    {
        UIEventBinder.Register("ResultMenu", this);
    }

    public override bool Start()
    {
        // If the layout fails to load, the screen reports failure before base.Start runs.
        if (LoadFromFile("UI/ResultMenu/ResultMenuLayout") == false)
            return false;

        base.Start();

        if (UserData.Instance.data.gameSettings.ActiveOTB == true)
        {
            UserData.Instance.OTB.GetRandBuff();
        }

        // runningAnims is static and outlives screens. Clearing it keeps leftover entries from
        // holding the ShowPlayerXP phase open, since Update waits for the list to empty.
        ProcessAnimation.runningAnims.Clear();
        // The sliding menu stays disabled until DoConfirm's tutorial branch or
        // SwitchToTeamSelectionMenu enables it again.
        m_Parent.EnableSlidingMenu(false);

        // A RestraintTeam result has no experience display, so the confirm bar is shown at once
        // and the gifts phase starts directly.
        if (UserData.Instance.data.team_data.UseWhichTeam == TeamData.TeamType.RestraintTeam)
        {
            currentPhase = Phase.ShowDroppedGiftsSetup;
            SetConfirmBarVisible(true);
        }
        else
        {
            currentPhase = Phase.ShowPlayerXPSetup;
        }

        // Setup Title text
        LevelContent levelContent = (LevelContent)ContentManager.instance.findContent(UserData.Instance.data.currentLevel, ContentType.Level);
        if (levelContent != null)
        {
            UIText nameText= GetObjectByPath("title_name.title_string") as UIText;
            if (nameText != null)
            {
                nameText.Text = levelContent.name;
            }
        }

        // load drop resource
        foreach (Gift gift in UserData.Instance.data.giftdatalist)
        {
            if (gift.GiftInfo == null)
            {
                continue;
            }
            ContentManager.instance.addLoadFile(gift.GiftInfo.id, gift.GiftInfo.mainType);
        }
        ContentManager.instance.load(true);

        return true;
    }

    /// <summary>
    /// Only the TYPE_0_56 screen type is adjusted: the team title is pinned 49 units below the top
    /// edge and the confirm bar 10 units above the bottom. Other types keep the positions from the
    /// layout file.
    /// </summary>
    public override void UIModifyByResolution(SceneManager.ScreenType now_resolution)
    {
        if (now_resolution == SceneManager.ScreenType.TYPE_0_56)
        {
            float pos_y = SceneManager.instance.GetPositionByScreen(SceneManager.SceneVerticalAlign.Bottom, 10.0f);

            float pos_up_y = SceneManager.instance.GetPositionByScreen(SceneManager.SceneVerticalAlign.Top, -49.0f);

            GetObjectByPath("team_title").SetPosition(250, pos_up_y);

            GetObjectByPath("confirm_bar").SetPosition(0, pos_y);
        }
    }

    public override void Update()
    {
        switch (currentPhase)
        {
            // Runs once: it sets up all unit rows and starts their animations, then moves straight
            // on to watching them.
            case Phase.ShowPlayerXPSetup:
                ShowUnitWithExp();

                currentPhase = Phase.ShowPlayerXP;
                break;
            case Phase.ShowPlayerXP:

                // Beeps while bars are filling, at most once per XpBeepFrequency (0.1 s, so about
                // ten per second). xpBeepEnabled is off during a level-up flash, which silences
                // the beeps while the bars are paused.
                if (xpBeepEnabled && ProcessAnimation.runningAnims.Count > 0 && Time.time > nextBeepTime)
                {
                    SeedSoundManager.PlaySound("21", 1.0f);
                    nextBeepTime = Time.time + Config.XpBeepFrequency;
                }

                if (ProcessAnimation.runningAnims.Count > 0)
                {
                    XpToNextStateCheckTime = Time.time + 1;
                }

                if (XpToNextStateCheckTime < Time.time)
                {
                    currentPhase = Phase.ShowPlayerLevelUp;
                }

                break;
            case Phase.ShowPlayerLevelUp:
                {
                    // ShowPlayerLevelUp runs only while no showcase is active. With an empty list
                    // it sets ShowPlayer at once, so the phase lasts a single frame.
                    if (IsInAnimating == false)
                    {
                        ShowPlayerLevelUp();
                    }

                    PlayShinningEffect();
                }
                break;
            case Phase.ShowPlayer:

                // The screen now waits for Confirm, which in this phase only advances to the
                // gifts. With MonkeyController enabled, the confirm is made automatically.
                SetConfirmBarVisible(true);

                if (MonkeyController.IsEnabled)
                {
                    DoConfirm(null);
                }
                break;
            case Phase.ShowDroppedGiftsSetup:
                {
                    // Hide some UIObject like we did in other menus
                    if (IsAlreadyTween == false)
                    {
                        IsAlreadyTween = true;

                        HidePlayerXP();

                        // The 0.5 s delay matches the 0.5 s fade of the unit list started by
                        // HidePlayerXP, so the gifts appear only after the list is gone.
                        GoTweenChain chain = Factory.CreateTweenChain();
                        chain.appendDelay(0.5f);
                        chain.setOnCompleteHandler((tween) =>
                        {
                            ShowDroppedGifts();

                            currentPhase = Phase.ShowDroppedGifts;
                            IsAlreadyTween = false;

                            // Clearing happens after ShowDroppedGifts has built the drop menu, so
                            // the same gifts are not kept for a later result.
                            UserData.Instance.data.giftdatalist.Clear();

                        });

                        chain.play();
                    }
                    break;
                }

            case Phase.ShowDroppedGifts:
                {
                    // With MonkeyController enabled, the screen leaves for EpisodeMenu right away.
                    // Either way the state machine drops to Idle after this single frame, and
                    // leaving then depends on DoConfirm.
                    if (MonkeyController.IsEnabled)
                    {
                        MainFrameSceneSwitchToView(new EpisodeMenu(m_Parent));

                    }

                    currentPhase = Phase.Idle;
                    break;
                }
            default:
                break;
        }
    }

    public override void End()
    {
        base.End();
    }

    /// <summary>
    /// Awards the stage experience and builds every unit row. stageEarnedExp is read and zeroed in
    /// one step, so a second call would award nothing. The confirm bar stays hidden until the
    /// ShowPlayer phase shows it.
    /// </summary>
    void ShowUnitWithExp()
    {
        LevelUpCharacterList.Clear();
        int earned_exp = UserData.Instance.data.stageEarnedExp;
        UserData.Instance.data.stageEarnedExp = 0;

        SetConfirmBarVisible(false);

        UIText up_line_text = GetObjectByPath("result_list.up_line.text") as UIText;
        up_line_text.Text = Localization.GetString("id_result_exp_earned") + earned_exp.ToString();

        uint[] usedTeamUnitIds;

        if (UserData.Instance.data.team_data.UseWhichTeam == TeamData.TeamType.SpecialTeam)
        {
            usedTeamUnitIds = UserData.Instance.data.team_data.SpecialTeam;
        }
        else
        {
            usedTeamUnitIds = UserData.Instance.data.teamUnitIds;
        }

        // Starts at index 1: element 0 of the team array is not shown. Array index n fills the
        // layout item named "unit" + n.
        for (uint index = 1; index < usedTeamUnitIds.Length; ++index)
        {
            SetListUnitWithID(index, usedTeamUnitIds[index], earned_exp);
        }

        // Saves once, after every unit has been updated.
        UserData.Instance.Save(true);
    }

    /// <summary>
    /// Does nothing when the layout has no confirm_bar.
    /// </summary>
    private void SetConfirmBarVisible(bool isVisible)
    {
        UIObject confirmBar = GetObjectByPath("confirm_bar");
        if (confirmBar != null)
        {
            confirmBar.isVisible = isVisible;
        }
    }

    /// <summary>
    /// Hides the experience header at once and fades the unit list to alpha 0 over 0.5 s, hiding it
    /// when the fade completes. The tween config is popped from the Factory pool and pushed back
    /// after use, the same pairing used elsewhere in this class.
    /// </summary>
    void HidePlayerXP()
    {
        // hide the titile text
        UIObject up_line = GetObjectByPath("result_list.up_line");
        if (up_line != null)
        {
            up_line.isVisible = false;
        }

        UIObject unit_list = GetObjectByPath("result_list.unit_list");
        if (unit_list != null)
        {
            GoTweenConfig hideConfigs = Factory.PopConfig();
            Factory.CreateGoTo(unit_list, 0.5f, hideConfigs
                                .floatProp("alpha", 0.0f)
                                .onComplete((tween) =>
                                {
                                    if (unit_list != null)
                                    {
                                        unit_list.isVisible = false;
                                    }
                                }));

            Factory.PushConfig(hideConfigs);
        }
    }

    void ShowDroppedGifts()
    {
        ResultDropMenu tmp_dm = new ResultDropMenu(this);
        tmp_dm.ComposeMenu();
    }

    /// <summary>
    /// Places the picture of a dropped unit into its gift slot. It returns quietly unless the
    /// gift's mainType is 21 and the unit content, the slot and the "drop_unit" template clone all
    /// exist.
    /// </summary>
    void ShowDroppedUnit(uint giftIndex, Gift gift, int ani_during, int ani_delay)
    {
        if (gift.GiftInfo.mainType != 21)
        {
            return;
        }
        UnitContent unitContent = (UnitContent)ContentManager.instance.findContent(gift.GiftInfo.id, ContentType.Unit);
        if (unitContent == null)
        {
            return;
        }

        UIObject gift_item = GetGiftItemByIndex(giftIndex);
        if (gift_item == null)
        {
            return;
        }

        UIObject tmp_unit_item = CloneObjectByNameFromTemplate("drop_unit");
        if (tmp_unit_item == null)
        {
            return;
        }

        SetupUnitBackGroundTypeImage(unitContent, tmp_unit_item);
        SetUnitAttributeTypeImage(unitContent, tmp_unit_item.GetObjectByName("unit_attribute"));

        // assign character pic
        UISprite img_head = tmp_unit_item.GetObjectByName("img_head") as UISprite;
        UISprite img_bg = tmp_unit_item.GetObjectByName("img_bg") as UISprite;
        UISprite secondary_attribute = tmp_unit_item.GetObjectByPath("unit_attribute.secondary_attribute") as UISprite;
        UISprite primary_attribute = tmp_unit_item.GetObjectByPath("unit_attribute.primary_attribute") as UISprite;
        UISprite img_new = tmp_unit_item.GetObjectByName("img_new100") as UISprite;

        ItemAnimation animation = new ItemAnimation(ani_during, ani_delay);
        ItemAnimation animation_img_bg = new ItemAnimation(ani_during, ani_delay);
        ItemAnimation animation_primary_attribute = new ItemAnimation(ani_during, ani_delay);
        ItemAnimation animation_secondary_attribute = new ItemAnimation(ani_during, ani_delay);
        ItemAnimation animation_img_new = new ItemAnimation(ani_during, ani_delay);
        if (img_head != null)
        {
            UnitContent unitContentOrigin = (UnitContent)ContentManager.instance.findContent(unitContent.id, ContentType.Unit);
            if (unitContentOrigin != null)
            {
                ResourceManager.HelperLoadTexture(img_head, unitContentOrigin.getSquareIconName());
            }
            img_head.SetRectSize(0, 0, 100, 100);

            animation.SetItemNeedInfo(img_head.Sprite);

            animation_img_bg.SetItemNeedInfo(img_bg.Sprite);

            animation_img_bg.SetItemNeedInfo(secondary_attribute.Sprite);
            animation_img_bg.SetItemNeedInfo(primary_attribute.Sprite);

            animation_img_new.SetItemNeedInfo(img_new.Sprite);
        }

        gift_item.AddObject(tmp_unit_item);

        // Announces the new unit only when its head animation completes. The unit's name is
        // formatted into the localized message.
        animation.Play().setOnCompleteHandler(twn =>
        {
            NotificationManager.Instance.QueueNotification(string.Format(Localization.GetString("id_common_string_located_unit"), unitContent.name));
        });

        animation_primary_attribute.Play();
        animation_secondary_attribute.Play();
        animation_img_new.Play();
    }

    /// <summary>
    /// Same flow as ShowDroppedUnit, but it uses the "drop_fragment" template and shows only the
    /// unit's square icon, with no notification.
    /// </summary>
    void ShowDroppedFragment(uint giftIndex, Gift gift, int ani_during, int ani_delay)
    {
        if (gift.GiftInfo.mainType != 21)
        {
            return;
        }

        UIObject gift_item = GetGiftItemByIndex(giftIndex);
        if (gift_item == null)
        {
            return;
        }

        UIObject tmp_fragment_item = CloneObjectByNameFromTemplate("drop_fragment");
        if (tmp_fragment_item == null)
        {
            return;
        }

        UISprite img_head = tmp_fragment_item.GetObjectByName("img_fragment") as UISprite;
        ItemAnimation animation = new ItemAnimation(ani_during, ani_delay);
        if (img_head != null)
        {
            UnitContent unitContent = (UnitContent)ContentManager.instance.findContent(gift.GiftInfo.id, ContentType.Unit);
            if (unitContent != null)
            {
                ResourceManager.HelperLoadTexture(img_head, unitContent.getSquareIconName());
            }
            animation.SetItemNeedInfo(img_head.Sprite);
        }

        gift_item.AddObject(tmp_fragment_item);

        animation.Play();
    }

    /// <summary>
    /// Returns the slot for a gift index, creating it under drop_gifts when the layout lacks it.
    /// Indices above 20 give null. New slots form a four-column grid: for index 6, (5 % 4) * 120 +
    /// 50 = 170 for x and (5 / 4) * -135 = -135 for y, so it is the second cell of the second row.
    /// </summary>
    UIObject GetGiftItemByIndex(uint giftIndex)
    {
        if (giftIndex > 20)
            return null;

        string gift_item_name = "result_list.drop_frame.drop_gifts.gift" + giftIndex;
        UIObject gift_item = GetObjectByPath(gift_item_name);
        if (gift_item == null)
        {
            UIObject drop_gifts = GetObjectByPath("result_list.drop_frame.drop_gifts");
            gift_item = new UIObject();
            gift_item.Name = "gift" + giftIndex.ToString();
            drop_gifts.AddChild(gift_item);
            gift_item.SetPosition((giftIndex - 1) % 4 * 120 + 50, (giftIndex - 1) / 4 * (-135));
        }

        return gift_item;
    }

    /// <summary>
    /// Keeps the item's x and stacks rows down from y = 610. The third unit placed (index 2) lands
    /// at 610 - 280 = 330.
    /// </summary>
    void SetUnitPosition(UIObject uiObject)
    {
        Vector2 position = uiObject.GetPosition();
        uiObject.SetPosition(position.x, 610 - CurrentPositionIndex * 140);
        CurrentPositionIndex++;
    }

    /// <summary>
    /// Builds one unit row and starts its experience animation. The row returns early when the unit
    /// content or the layout item is missing. A unit with no player data still shows its icon and
    /// name, but gets no rank, experience or level.
    /// </summary>
    void SetListUnitWithID(uint unitIndex, uint id, int earn_exp)
    {
        UnitContent unitContent = (UnitContent)ContentManager.instance.findContent(id, ContentType.Unit);
        if (unitContent == null)
        {
            return;
        }

        UIObject uiObject = GetUnitItemByIndex(unitIndex);
        if (uiObject == null)
        {
            return;
        }

        SetUnitPosition(uiObject);
        uiObject.MakeVisible(true);


        // Get current unit data
        var unitdata = UserData.Instance.getUnitByID(id);
        SuitContent suitContent = null;
        if (unitdata != null)
        {
            suitContent = (SuitContent)ContentManager.instance.findContent(unitdata.wear_suit, ContentType.Suit);
        }

        // Setup unit item
        SetupUnitBackGroundTypeImage(unitContent, uiObject);
        SetUnitAttributeTypeImage(unitContent, uiObject.GetObjectByName("unit_attribute"));

        // assign character pic
        UISprite img_head = uiObject.GetObjectByName("img_head") as UISprite;
        if (img_head != null)
        {
            // A worn suit's icon takes priority over the unit's own icon, both here and for the
            // flash overlay below.
            if (suitContent != null)
                ResourceManager.HelperLoadTexture(img_head, suitContent.getSquareIconName());
            else
                ResourceManager.HelperLoadTexture(img_head, unitContent.getSquareIconName());
            img_head.SetRectSize(0, 0, 100, 100);
        }

        UISprite img_head_flash = uiObject.GetObjectByName("img_head_flash") as UISprite;
        if (img_head_flash != null)
        {
            // The flash copy is drawn additively and starts fully transparent. DoResult later sets
            // it to alpha 1 and fades it out to make a level-up flash.
            img_head_flash.Sprite.shader = FShader.AdditiveColor;
            img_head_flash.alpha = 0.0f;
            if (suitContent != null)
                ResourceManager.HelperLoadTexture(img_head_flash, suitContent.getSquareIconName());
            else
                ResourceManager.HelperLoadTexture(img_head_flash, unitContent.getSquareIconName());
        }

        //character_name
        UIText txt_character_name = uiObject.GetObjectByName("character_name") as UIText;
        if (txt_character_name != null)
        {
            txt_character_name.Text = unitContent.name;
            UITextLabel.SetUITextLabel(txt_character_name);
        }

        if (unitdata == null)
        {
            return;
        }

        //assign exp, level, processAnim
        int now_exp = UserData.Instance.getUnitByID(id).exp;
        int now_lv = UserData.Instance.getUnitByID(id).level;
        UnitContent get_unit_content = (UnitContent)ContentManager.instance.findContent(id, ContentType.Unit);

        int rank = unitContent.rank;
        // Shows the star objects rank1 to rankN. Objects for higher ranks keep their layout
        // visibility.
        for (int i = 0; i < rank; ++i)
        {
            UIObject rank_img_obj = uiObject.GetObjectByName("rank" + (i + 1).ToString());
            if (rank_img_obj != null)
            {
                rank_img_obj.isVisible = true;
            }
        }

        // The callback adds each levelled unit to the showcase list only once. It also preloads
        // that unit's full image, using the worn suit's image when there is one, so the showcase
        // can show it.
        UnitPropertyComposor.UpdateUnitLevel(id, earn_exp, delegate(UnitContent unit_content)
        {
            if (LevelUpCharacterList.Contains(unit_content) == false)
            {
                // If this an unit with a costume, we load their costume
                if (unitdata != null)
                {
                    var costumeContent = (SuitContent)ContentManager.instance.findContent(unitdata.wear_suit, ContentType.Suit);
                    if (costumeContent != null)
                    {
                        ResourceManager.instance.LoadResource(costumeContent.getImageName());
                    }
                    else
                    {
                        ResourceManager.instance.LoadResource(unit_content.getImageName());
                    }
                }

                LevelUpCharacterList.Add(unit_content);
            }
        });

        DoResult(now_exp, now_lv, earn_exp, get_unit_content, false, uiObject);
    }

    /// <summary>
    /// Applies an experience gain level by level and stores the result. Example: 80 exp plus 50,
    /// with 100 needed, gives 130, one level and 30 carried toward the next threshold. Each level
    /// gained adds one get_point and stamps last_attribute_modified. At max_level the remaining
    /// experience is set to 0.
    /// </summary>
    void DoCalculateLevelUp(int now_exp, int now_lv, int get_exp, UnitContent unit_content, uint unitIndex)
    {
        int next_want_exp = unit_content.getExpTable().getNextLevelExp(now_lv);
        int unit_exp = now_exp + get_exp;
        while (unit_exp >= next_want_exp)
        {
            if (now_lv < unit_content.max_level)
            {
                UserData.Instance.getUnitByID(unit_content.id).get_point += 1;
                UserData.Instance.getUnitByID(unit_content.id).last_attribute_modified = DateTime.UtcNow;
                // Level Up!
                now_lv++;
                unit_exp -= next_want_exp;
                next_want_exp = unit_content.getExpTable().getNextLevelExp(now_lv);
                if (LevelUpCharacterList.Contains(unit_content) == false)
                {
                    LevelUpCharacterList.Add(unit_content);
                }
            }
            else
            {
                unit_exp = 0;
                break;
            }
        }

        UserData.Instance.getUnitByID(unit_content.id).exp = unit_exp;
        UserData.Instance.getUnitByID(unit_content.id).level = now_lv;

        UserData.Instance.Save(false);
    }

    /// <summary>
    /// Drives one unit row's experience display. Example: 40 exp plus 30 with 100 needed gives
    /// unit_exp 70, display_exp 30 still missing, next_exp 0 carried, and a bar animating from 0.4
    /// to 0.7. With 80 plus 50, next_exp becomes 30, display_exp becomes 0 and the bar fills to
    /// 1.0. The first call from SetListUnitWithID passes lvup_visible false; only the ResultEvent
    /// path can start the level-up flash.
    /// </summary>
    void DoResult(int now_exp, int now_lv, int get_exp, UnitContent unit_content, bool lvup_visible, UIObject unitItem)
    {
        bool is_full_lv = false;
        if (now_lv >= unit_content.max_level)
        {
            is_full_lv = true;
        }

        // Exp bar
        int next_want_exp = unit_content.getExpTable().getNextLevelExp(now_lv);
        int unit_exp = now_exp + get_exp;
        // next_exp is the overflow past this level's threshold, handed to the bar animation as the
        // amount to carry on with.
        int next_exp = unit_exp - next_want_exp;
        if (next_exp < 0)
        {
            next_exp = 0;
        }

        UIText exp_label = unitItem.GetObjectByPath("exp_frame.exp_text") as UIText;
        if (exp_label != null)
        {
            int display_exp = next_want_exp - unit_exp;
            // for those who are max level
            if (display_exp < 0)
            {
                display_exp = 0;
            }

            // At max level there is no counter, no flash and no bar animation, only the max-level
            // localized texts.
            if (!is_full_lv)
            {
                NumberAnimation nAnim = new NumberAnimation(exp_label, Config.ProgressBarAnimTime, next_want_exp, display_exp);

                nAnim.PreString = Localization.GetString("id_result_exp");

                nAnim.Play();

                numberAnims.Add(nAnim);
                if (lvup_visible)
                {
                    UISprite img_head_flash = unitItem.GetObjectByPath("img_head_flash") as UISprite;
                    if (img_head_flash != null)
                    {
                        img_head_flash.alpha = 1.0f;
                        // Stops any earlier flash on this sprite, so a second level-up restarts it
                        // from full brightness.
                        Go.killAllTweensWithTarget(img_head_flash);
                        GoTweenChain chain0 = Factory.CreateTweenChain();

                        // While the flash plays, the row shows its level_up_frame in place of
                        // exp_frame. Every bar animation and number tween is paused and beeping
                        // stops. The completion handler undoes each of these.
                        chain0.setOnBeginHandler((twn) =>
                        {
                            SeedSoundManager.PlaySound("22", 1.0f);

                            UIObject tmp_obj = unitItem.GetObjectByName("exp_frame");
                            if (tmp_obj != null)
                                tmp_obj.isVisible = false;
                            tmp_obj = unitItem.GetObjectByName("level_up_frame");
                            if (tmp_obj != null)
                                tmp_obj.isVisible = true;

                            ProcessAnimation.Pause();
                            numberAnims.ForEach(na => Go.tweensWithTarget(na, false).ForEach(tn =>
                            {
                                tn.pause();
                            }));

                            xpBeepEnabled = false;
                        });

                        chain0.setOnCompleteHandler((twn) =>
                        {
                            UIObject tmp_obj = unitItem.GetObjectByName("exp_frame");
                            if (tmp_obj != null)
                                tmp_obj.isVisible = true;

                            tmp_obj = unitItem.GetObjectByName("level_up_frame");
                            if (tmp_obj != null)
                                tmp_obj.isVisible = false;

                            ProcessAnimation.Unpause();

                            numberAnims.ForEach(na => Go.tweensWithTarget(na, false).ForEach(tn =>
                            {
                                tn.play();
                            }));

                            xpBeepEnabled = true;
                            processAnimCount--;
                        });

                        // The flash fades from alpha 1 to 0 over HeadFlashTime, then holds for 0.5
                        // s before the chain completes and the animations resume.
                        GoTweenConfig config0 = Factory.PopConfig();
                        GoTween headFlashTween = Factory.CreateTween(img_head_flash, Config.HeadFlashTime, config0.floatProp("alpha", 0));
                        chain0.append(headFlashTween);
                        chain0.appendDelay(0.5f);
                        chain0.play();

                        Factory.PushConfig(config0);

                        processAnimCount++;
                    }
                }
            }
            else
            {
                exp_label.LocID = "id_result_max_level";
            }
        }

        UIText lv_label = unitItem.GetObjectByPath("exp_frame.lv") as UIText;
        if (lv_label != null)
        {
            if (is_full_lv)
            {
                lv_label.LocID = "id_common_string_max_uppercase";
            }
            else
            {
                // The shown level adds the content's add_dr_level offset to the stored level.
                lv_label.Text = (now_lv + unit_content.add_dr_level).ToString();
            }
        }

        // process anim
        float endValue;
        // The bar fraction is capped at a full bar. For example, 130 of 100 fills to 1.0 and
        // leaves the 30 overflow to next_exp.
        if (unit_exp >= next_want_exp)
        {
            unit_exp = next_want_exp;
            endValue = 1.0f;
        }
        else
        {
            endValue = (1.0f * unit_exp) / next_want_exp;
        }

        UIText exp_percentage = unitItem.GetObjectByPath("exp_frame.exp.percentage") as UIText;
        if (exp_percentage != null && !is_full_lv)
        {
            exp_percentage.isVisible = false;
        }

        UISprite slow_exp_bar = unitItem.GetObjectByPath("exp_frame.exp.bar") as UISprite;
        if (slow_exp_bar != null && !is_full_lv)
        {
            // Animates the bar's X scale at a base size of 150 by 12, from the old fraction
            // (NowProcess) to endValue. It carries the data for the follow-up DoResult call
            // through ResultEvent. Adding it to runningAnims holds the ShowPlayerXP phase open
            // until it finishes.
            ProcessAnimation play = new ProcessAnimation(slow_exp_bar.Sprite, Config.ProgressBarAnimTime, endValue, new Vector2(150, 12), ProcessAnimationType.SCALE_X);
            play.NowProcess = (1.0f * now_exp) / next_want_exp;
            play.SetResultNeedInfo(unit_exp, now_lv, next_exp, unit_content, unitItem);
            play.ResultEvent += DoResult;
            play.DoResultEvent = true;
            play.Play();
            xpBeepEnabled = true;
            ProcessAnimation.runningAnims.Add(play);
        }
    }

    /// <summary>
    /// Confirm needs two steps after the showcase. In ShowPlayer the first press only starts the
    /// gifts phase, and a later press leaves the screen.
    /// </summary>
    [UIMethod("Confirm")]
    public void DoConfirm(UIObject receiver)
    {
        if (currentPhase == Phase.ShowPlayer)
        {
            currentPhase = Phase.ShowDroppedGiftsSetup;
            return;
        }

        PopupMessageManager.instance.Update("ResultMenu");

        if (m_Parent != null)
        {

            // When UITutorialState is 2, the screen opens NewsMenu, restores the sliding menu and
            // activates the UI tutorial instead of showing ads or the rate dialog.
            if (UserData.Instance.data.UITutorialState == 2)
            {
                if (m_Parent != null)
                {
                    MainFrameSceneSwitchToView(new NewsMenu(m_Parent));

                    m_Parent.HideSlidingMenu();
                    m_Parent.EnableSlidingMenu(true);
                    m_Parent.IsInGameTutorialEnd = false;
                    m_Parent.UITutorialContext.ActiveTutorial();
                }
            }
            else if (UserData.ShouldDisplayAds())
            {
                // Records whether an ad was started, so the rate dialog is shown only when no ad
                // played.
                bool isFinalExecutionPending = false;

                if (!isFinalExecutionPending && UnityEngine.Advertisements.Advertisement.IsReady())
                {
                    ShowOptions showOptions = new ShowOptions { resultCallback = UnityAdsResultCallback };
                    Advertisement.Show(null, showOptions);
                    isFinalExecutionPending = true;
                    // The volume is saved here and put back in UnityAdsResultCallback once the ad
                    // ends.
                    volumeBeforeAd = AudioListener.volume;
                }

                if (!isFinalExecutionPending)
                {
                    AppRateBox.ShowRateDialog();
                }

                // The switch away is registered with the parent to run later, whether or not an ad
                // or the rate dialog is showing.
                m_Parent.RegisterPostponedExecution(SwitchToTeamSelectionMenu);
            }
            else
            {
                AppRateBox.ShowRateDialog();
                m_Parent.RegisterPostponedExecution(SwitchToTeamSelectionMenu);
            }
        }
    }

    /// <summary>
    /// Leaves for EpisodeMenu and re-enables the sliding menu. It unregisters itself from the
    /// parent so the switch runs only once.
    /// </summary>
    public void SwitchToTeamSelectionMenu(UIFrame frame)
    {
        MainFrameSceneSwitchToView(new EpisodeMenu((MainFrameScene)m_Parent));

        if (m_Parent != null)
        {
            m_Parent.HideSlidingMenu();
            m_Parent.EnableSlidingMenu(true);
            m_Parent.UnRegisterPostponedExecution(SwitchToTeamSelectionMenu);
        }
    }

    /// <summary>
    /// Restores the volume saved before the ad. Only a finished ad resets DelayBeforeNextAd to its
    /// default; skipped and failed ads leave it unchanged.
    /// </summary>
    void UnityAdsResultCallback (ShowResult result) 
    {
	    AudioListener.volume = volumeBeforeAd;
		switch (result) 
		{
		    case ShowResult.Finished:
                UserData.DelayBeforeNextAd = UserData.DefaultDelayBeforeNextAd;
			    break;
		    case ShowResult.Skipped:
			    break;
		    case ShowResult.Failed:
			    break;
        }
    }

    /// <summary>
    /// Returns null when the layout has no item with that number; SetListUnitWithID then skips the
    /// unit.
    /// </summary>
    UIObject GetUnitItemByIndex(uint index)
    {
        string unit_item_name = "result_list.unit_list.unit" + index;
        UIObject uiObject = GetObjectByPath(unit_item_name);

        return uiObject;
    }

    /// <summary>
    /// Sets the primary and secondary gem sprites from the first two attribute values. Attributes
    /// [2, 4] give "portraitgem1_blue_s" and "portraitgem2_green_s". With one attribute the
    /// secondary gem is hidden; with none, or when a gem sprite is missing, nothing changes.
    /// </summary>
    public void SetUnitAttributeTypeImage(UnitContent unitContent, UIObject unitAttribute)
    {
        if (unitContent == null || unitAttribute == null || unitContent.unit_attribute.Count <= 0)
            return;

        UISprite unit_primary_attribute = unitAttribute.GetObjectByName("primary_attribute") as UISprite;
        UISprite unit_secondary_attribute = unitAttribute.GetObjectByName("secondary_attribute") as UISprite;

        if (unit_primary_attribute == null || unit_secondary_attribute == null)
            return;

        string type_name = UnitType[unitContent.unit_attribute[0]];
        unit_primary_attribute.ImageSource = "portraitgem1_" + type_name + "_s";
        unit_primary_attribute.isVisible = true;
        unit_primary_attribute.SetRectSize(0, 0, 100, 100);

        if (unitContent.unit_attribute.Count > 1)
        {
            type_name = UnitType[unitContent.unit_attribute[1]];
            unit_secondary_attribute.ImageSource = "portraitgem2_" + type_name + "_s";
            unit_secondary_attribute.isVisible = true;
            unit_secondary_attribute.SetRectSize(0, 0, 100, 100);
        }
        else
        {
            unit_secondary_attribute.isVisible = false;
        }
    }

    /// <summary>
    /// The background uses the first attribute, except that "black" maps to a gray image. Attribute
    /// 5 gives "portraitbg_gray_s".
    /// </summary>
    public void SetupUnitBackGroundTypeImage(UnitContent unitContent, UIObject uiObject)
    {
        if (unitContent == null || uiObject == null || unitContent.unit_attribute.Count <= 0)
            return;

        UISprite unit_background = uiObject.GetObjectByName("img_bg") as UISprite;
        if (unit_background != null)
        {
            string type_name = UnitType[unitContent.unit_attribute[0]];
            if (type_name == "black") type_name = "gray";
            unit_background.ImageSource = "portraitbg_" + type_name + "_s";
            unit_background.SetRectSize(0, 0, 100, 100);
            unit_background.MakeVisible(true);
        }
    }

    /// <summary>
    /// Plays the level-up showcase on a timeline. The overlay fades to 0.75 at 1 s and the text
    /// fades in at 1.5 s. Character i fades in after 2.0 + 1.6 × i s, holds for 1.3 s and fades
    /// out. At 2.2 + 1.6 × count s (5.4 s for two units) the last tween's onBegin sets ShowPlayer
    /// and hides the overlay.
    /// </summary>
    protected void ShowPlayerLevelUp()
    {
        if (LevelUpCharacterList.Count > 0)
        {
            IsInAnimating = true;
            if (FGSprite == null)
            {
                FGSprite = GetObjectByName("fg_color") as UIColorSprite;
            }

            if (FGText == null)
            {
                FGText = GetObjectByName("fg_text");
            }

            if (FGCharacter == null)
            {
                FGCharacter = GetObjectByName("fg_character") as UISprite;
            }

            GoTweenConfig configs = Factory.PopConfig();
            GoTweenFlow flow = Factory.CreateTweenFlow();

            // Don't forget this flag on complete
            flow.autoRemoveOnComplete = true;
            // FGSprite show
            if (FGSprite != null)
            {
                GoTween fadeTween = Factory.CreateGoTo(FGSprite, 0.3f, configs.floatProp("alpha", 0.75f).onBegin((tween) =>
                {
                    if (FGSprite != null)
                    {
                        FGSprite.isVisible = true;
                    }
                }));
                flow.insert(1, fadeTween);
            }

            // FGText show
            configs = Factory.Recycle(configs);

            if (FGText != null)
            {
                GoTween fadeText = Factory.CreateGoTo(FGText, 0.5f, configs.floatProp("alpha", 1.0f).onBegin((tween) =>
                {
                    if (FGText != null)
                    {
                        FGText.isVisible = true;
                    }
                }));
                flow.insert(1.5f, fadeText);
            }

            // Puts LastShinyTime two seconds ahead, so PlayShinningEffect produces no sparkles
            // until the text has appeared.
            LastShinyTime = Time.time + 2.0f;

            int index = 0;
            CurrentCharacterIndex = 0;
            // Iterate character show up
            for (int i = 0; i < LevelUpCharacterList.Count; ++i)
            {
                // Update character sprite at the begining
                if (index == 0)
                {
                    var userdata = UserData.Instance.getUnitByID(LevelUpCharacterList[CurrentCharacterIndex].id);
                    if (userdata != null)
                    {
                        string suit_image_name = string.Empty;
                        var tmpSuitContent = (SuitContent)ContentManager.instance.findContent(userdata.wear_suit, ContentType.Suit);
                        if (tmpSuitContent != null)
                        {
                            suit_image_name = tmpSuitContent.getImageName();
                        }
                        else
                        {
                            suit_image_name = LevelUpCharacterList[CurrentCharacterIndex].getImageName();
                        }
                        ResourceManager.instance.LoadResource(suit_image_name, resource =>
                        {
                            FGCharacter.ImageSource = resource.Name;
                            FGCharacter.isVisible = true;
                        });
                    }

                }
                GoTweenChain characterSeq = Factory.CreateTweenChain();

                characterSeq.appendDelay(2.0f + (1.6f * index));
                characterSeq.append(Factory.CreateGoTo(FGCharacter, 0.3f, Configs.Alpha2One));
                characterSeq.appendDelay(1.3f);
                characterSeq.append(Factory.CreateGoTo(FGCharacter, 0.2f, Configs.Alpha2Zero));
                characterSeq.setOnCompleteHandler((tween) =>
                {
                    CurrentCharacterIndex++;
                    if (CurrentCharacterIndex < LevelUpCharacterList.Count)
                    {
                        var userdata = UserData.Instance.getUnitByID(LevelUpCharacterList[CurrentCharacterIndex].id);
                        if (userdata != null)
                        {
                            string suit_image_name = string.Empty;
                            var tmpSuitContent = (SuitContent)ContentManager.instance.findContent(userdata.wear_suit, ContentType.Suit);
                            if (tmpSuitContent != null)
                            {
                                suit_image_name = tmpSuitContent.getImageName();
                            }
                            else
                            {
                                suit_image_name = LevelUpCharacterList[CurrentCharacterIndex].getImageName();
                            }
                            ResourceManager.HelperLoadTexture(FGCharacter, suit_image_name);
                        }
                    }
                });
                characterSeq.play();

                index++;
            }

            // FGSprite hide
            configs = Factory.Recycle(configs);
            flow.insert(2.2f + (1.6f * LevelUpCharacterList.Count), Factory.CreateGoTo(FGSprite, 0.3f, configs.floatProp("alpha", 0.75f).onBegin((tween) =>
            {
                // Enter the state of show character
                currentPhase = Phase.ShowPlayer;
                IsInAnimating = false;

                HideLevelUpUI();
            })));
            flow.play();
        }
        else
        {
            // No character need to be shown
            currentPhase = Phase.ShowPlayer;
        }
    }

    /// <summary>
    /// Spawns a yellow sparkle inside the level-up text's bounds at most every 0.15 s. If the
    /// showcase starts at t = 10, LastShinyTime becomes 12 and the first sparkle comes just after t
    /// = 12.15.
    /// </summary>
    protected void PlayShinningEffect()
    {
        if (Time.time - LastShinyTime > 0.15f)
        {
            LastShinyTime = Time.time;

            if (FGText != null)
            {
                EffectManager.Instance.PlayEffectRandomInRect("ShinyStar", FGText.Bound, Color.yellow);
            }
        }
    }

    /// <summary>
    /// Hides the overlay after 0.25 s and resets the text and character to alpha 0, so their
    /// fade-ins in a later showcase start from transparent.
    /// </summary>
    protected void HideLevelUpUI()
    {
        GoTweenChain seq = Factory.CreateTweenChain();

        seq.appendDelay(0.25f);

        seq.setOnCompleteHandler((tween) =>
        {
            if (FGSprite != null)
            {
                FGSprite.isVisible = false;
            }

            if (FGText != null)
            {
                FGText.isVisible = false;
                FGText.alpha = 0.0f;
            }

            if (FGCharacter != null)
            {
                FGCharacter.isVisible = false;
                FGCharacter.alpha = 0.0f;
            }
        });

        seq.play();

    }
}
