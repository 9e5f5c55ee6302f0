/*
 * Lets the player spend bonus points on a unit's attributes. The points on offer come from
 * complete sets of bag items listed in the Bonus_Point_info config event. OnStart parses that
 * event into item pairs, counts the sets held to get m_BountPoint, seeds the static counters of
 * BonusPointProperty and builds a one-row attribute list. DoAdd and DoSub change the row's pending
 * points, spread them over the item pairs in m_MateriaksList and redraw. OnConfirm commits the
 * row, deducts those items from the bag, reports the added points to the owning
 * UpgradeAttributeMenu and closes, and OnDestroy saves user data if a confirm happened.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using GalriVo.UIFramework;
using GalriVo.DebugExtension;
using GalriVo.Text;
using GalriVo.Utility.Tools;
using GalriVo.Utility.GoKitTween;

public class BonusPointBox : UIDialog
{
    /// <summary>
    /// Slot paths are built by appending the slot number, giving listitem01 and listitem02.
    /// </summary>
    private const string m_SearchPath = "detail_panel.upgrade_items.listitem0";

    private UnitData unitData;

    private UpgradeAttributeMenu info_view;

    private List<BonusPointItemPair> m_BonusPointItemPairList;

    /// <summary>
    /// Number of item slots in the layout; pairs beyond it are not drawn and add nothing to
    /// m_BountPoint.
    /// </summary>
    private int m_NumberOfBonusPointItemLimit = 2;

    /// <summary>
    /// Points on offer, recomputed by UpdateBonusPointItemUI from the bag counts of the drawn item
    /// pairs.
    /// </summary>
    private uint m_BountPoint;

    /// <summary>
    /// Maps an item id to the number of sets planned for consumption. CheckBonusPointItemPairList
    /// fills it, and the drawing and deducting code reads it.
    /// </summary>
    private Dictionary<uint, int> m_MateriaksList = new Dictionary<uint, int>();

    private UIListView m_AttributeListView;

    /// <summary>
    /// Set by OnConfirm so that OnDestroy saves user data once.
    /// </summary>
    private bool needsave;

    /// <summary>
    /// Row model for one attribute. Pending points, total base points, points left, the point
    /// total, the cap and the rank are static, so all rows and the dialog share one pending count
    /// and one pool.
    /// </summary>
    public class BonusPointProperty
    {
        private float m_BasePoint;
        private float m_GetPoint;
        private int m_AddedPoint;
        private static int m_TemporaryAddedPoint;
        private static float m_TotalBasePoint = 0;
        private int m_Type;
        private string m_TitleName;
        private string m_TitleIconImage;

        public static int m_PointsLeft;
        private static int m_TotalPoints;
        public static int m_PointsMaximum;
        public static int m_UnitRank;

        public BonusPointProperty(float getPoint, float basePoint, float totalBasePoint, int addedPoint, string titleIconImage, string titleName, int type)
        {
            this.m_GetPoint = getPoint;
            this.m_BasePoint = basePoint;
            m_TotalBasePoint = totalBasePoint;
            this.m_AddedPoint = addedPoint;
            // Creating a row resets the shared pending count and overwrites the shared total base.
            m_TemporaryAddedPoint = 0;
            this.m_Type = type;
            this.m_TitleName = titleName;
            this.m_TitleIconImage = titleIconImage;
        }

        public static float TotalBasePoint
        {
            // Includes pending points, so the maximum readout moves as the player adds, e.g. 20
            // committed plus 3 pending reads 23.
            get { return m_TotalBasePoint + m_TemporaryAddedPoint; }
        }
        /// <summary>
        /// Negative values are stored as 0.
        /// </summary>
        public float BasePoint { get { return m_BasePoint; } set { m_BasePoint = Math.Max(0.0f, value); } }
        public int TemporaryAddedPoint { get { return m_TemporaryAddedPoint; } }
        public string TitleName { get { return m_TitleName; } set { } }
        public static Color GrayColor
        {
            get { return new Color(0.76f, 0.76f, 0.76f); }
            set { }
        }

        public int TYPE { get { return m_Type; } set { } }

        public enum BonusType
        {
            BONUSITEM = 1,
        };

        /// <summary>
        /// Sets both counters equal, so IsPointChanged stays false until a point is added.
        /// </summary>
        public static void UpdatePoints(int points)
        {
            m_PointsLeft = points;
            m_TotalPoints = points;
        }

        public static void UpdateProperty(UnitContent unitContent)
        {
            // A null unit or a rank below 1 leaves the previous rank and maximum in place.
            if (unitContent == null || unitContent.rank < 1)
            {
                return;
            }
            m_UnitRank = unitContent.rank;
            // The cap on total base points is ten per rank, e.g. rank 3 allows 30.
            m_PointsMaximum = m_UnitRank * 10;
        }

        public static bool IsPointChanged()
        {
            // True while any point is pending, e.g. a total of 4 with 2 added leaves 2 and returns
            // true.
            return m_PointsLeft != m_TotalPoints;
        }

        public void IncrementPoint()
        {
            // Only points left are checked here; the per-rank cap is applied by disabling the add
            // button in Draw.
            if (m_PointsLeft > 0)
            {
                m_TemporaryAddedPoint++;
                m_PointsLeft--;
            }
        }

        public void DecrementPoint()
        {
            if (m_TemporaryAddedPoint > 0)
            {
                m_TemporaryAddedPoint--;
                m_PointsLeft++;
            }
        }

        public bool IsIncrementButtonEnabled()
        {
            // TotalBasePoint counts pending points, so the button turns off once committed plus
            // pending points reach the cap.
            return m_PointsLeft > 0 && TotalBasePoint < m_PointsMaximum;
        }

        public bool IsDecrementButtonEnabled()
        {
            return m_TemporaryAddedPoint > 0;
        }

        /// <summary>
        /// Moves pending points into m_AddedPoint and hands that sum to the callback. It then adds
        /// the sum to this row's base and to the shared total before clearing it, e.g. 3 pending on
        /// a base of 5 reports 3 and leaves 8.
        /// </summary>
        public void Confirm(Action<int> callback)
        {
            m_AddedPoint += m_TemporaryAddedPoint;
            m_TemporaryAddedPoint = 0;
            
            if (callback != null)
            {
                callback(m_AddedPoint);
            }

            m_BasePoint += m_AddedPoint;
            m_TotalBasePoint += m_AddedPoint;

            m_AddedPoint = 0;
        }

        /// <summary>
        /// Fills one list row from the layout paths below, skipping any missing child and hiding
        /// the icon when no image name is set. text1 shows get plus base points, and text2 shows
        /// committed plus pending added points.
        /// </summary>
        public virtual void Draw(UIObject uiObject)
        {
            if (uiObject != null)
            {
                UIText number = uiObject.GetObjectByPath("panel.point_nums.text_point_nums") as UIText;
                if (number != null)
                {
                    number.Text = m_TemporaryAddedPoint.ToString();
                }
                UISprite icon = uiObject.GetObjectByPath("title.icon_image") as UISprite;
                if (icon != null)
                {
                    if (!string.IsNullOrEmpty(m_TitleIconImage))
                    {
                        icon.ImageSource = m_TitleIconImage;
                        icon.MakeVisible(true);
                    }
                    else
                    {
                        icon.MakeVisible(false);
                    }
                }
                UIText title = uiObject.GetObjectByPath("title.text") as UIText;
                if (title != null && !string.IsNullOrEmpty(m_TitleName))
                {
                    title.Text = m_TitleName;
                }
                UIImageButton sub = uiObject.GetObjectByPath("panel.sub") as UIImageButton;
                if (sub != null)
                {
                    sub.isEnable = this.IsDecrementButtonEnabled();
                }
                UIImageButton add = uiObject.GetObjectByPath("panel.add") as UIImageButton;
                if (add != null)
                {
                    add.isEnable = IsIncrementButtonEnabled();
                }
                number = uiObject.GetObjectByPath("point.text1") as UIText;
                if (number != null)
                {
                    number.Text = (m_GetPoint + m_BasePoint).ToString();
                }
                number = uiObject.GetObjectByPath("point.text2") as UIText;
                if (number != null)
                {
                    number.Text = (m_AddedPoint + m_TemporaryAddedPoint).ToString();
                }
            }
        }
    };

    public BonusPointBox(UnitData unit, UpgradeAttributeMenu info)
    {
        unitData = unit;
        info_view = info;
        UIEventBinder.Register("BonusPointBox", this);
    }

    protected override void OnStart()
    {
        if (LoadFromFile("UI/BonusPointBox/BonusPointLayout", false))
        {
            // Puts the dialog on the Futile stage; OnDestroy removes it again.
            Futile.stage.AddChild(this);
            if (unitData != null)
            {
                UnitContent unitContent = (UnitContent)ContentManager.instance.findContent(unitData.id, ContentType.Unit);
                if (unitContent != null)
                {
                    // Sets rank and maximum from the unit's content before any row is drawn.
                    BonusPointProperty.UpdateProperty(unitContent);
                }
            }

            // The pairs must exist before InitializeAttributeUIMenu, which counts them into
            // m_BountPoint and passes that to UpdatePoints.
            ConfigContent config = (ConfigContent)ContentManager.instance.findContent(ContentType.Config);
            if (config != null)
            {
                ConfigContent.EventOf eventOf = config.getEventOfData("Bonus_Point_info");
                if (eventOf != null && eventOf.detail != null)
                {
                    UpdateBonusPointItemPair(eventOf);
                }
            }

            InitializeAttributeUIMenu();
            needsave = false;
        }
    }

    protected override void OnDestroy()
    {
        // The flag is cleared before saving, so one confirm leads to at most one save.
        if (needsave)
        {
            needsave = false;
            UserData.Instance.Save(true);
        }
        Futile.stage.RemoveChild(this);
    }

    //Attribute related start
    private void InitializeAttributeUIMenu()
    {
        // Counts the item sets first so that UpdatePoints below gets the current m_BountPoint.
        UpdateBonusPointItemUI();
        BonusPointProperty.UpdatePoints((int)m_BountPoint);
        // Without info_view no list row is built and the attribute texts are never drawn.
        if (info_view != null)
        {
            m_AttributeListView = GetObjectByPath("detail_panel.attribute_list") as UIListView;
            if (m_AttributeListView != null && unitData != null)
            {
                UIListItemData itemData = m_AttributeListView.CreateNewItemData();
                // The list holds a single row built from the unit's get point, bonus point and
                // total bonus points, with nothing added yet.
                itemData.ItemObject = new BonusPointProperty(unitData.get_point,unitData.get_bonus_point,unitData.get_total_bonus_points, (int)0, string.Empty, "Attributes Point", (int)BonusPointProperty.BonusType.BONUSITEM);
                m_AttributeListView.SetOnDrawEachItem(delegate(UIObject item)
                {
                    UIListItemData itemData2 = item.CustomData as UIListItemData;
                    if (itemData2 != null)
                    {
                        BonusPointProperty property = itemData2.ItemObject as BonusPointProperty;
                        if (property != null)
                        {
                            property.Draw(item);
                        }
                    }
                });

                UIObject scroll = m_AttributeListView.GetObjectByName("scroll");
                if (scroll != null)
                {
                    
                    // The scroll indicator stays hidden until the list scrolls; it is then shown
                    // at full alpha.
                    scroll.MakeVisible(false);

                    var defaultPosition = scroll.GetPosition();
                    defaultPosition = new Vector2(defaultPosition.x, defaultPosition.y);

                    float base_offset_y = 10f;

                    m_AttributeListView.SetOnUpdateScroll((float ratio) =>
                    {
                        scroll.SetAlpha(1.0f);
                        // Moves from the default y plus 10 at ratio 0 down to 10 at ratio 1, e.g.
                        // a default y of 100 at ratio 0.25 gives 85.
                        scroll.SetPosition(defaultPosition.x, (1.0f - ratio) * (defaultPosition.y) + base_offset_y);

                    });

                    m_AttributeListView.SetSlideMomentumTerminate((float obj) =>
                    {
                        // When sliding stops, a 0.1-second tween with Configs.Alpha2Zero is
                        // started on the indicator.
                        Factory.CreateGoTo(scroll, 0.1f, Configs.Alpha2Zero);
                    });
                }
                
            }
            // The first draw resets the list to page 0 instead of only invalidating it.
            UpdateAttributeUI(true);
        }
    }

    [UIMethod("DoAdd")]
    public void OnAddAttribute(UIObject receiver)
    {
        if (receiver != null)
        {
            // The add button sits in the row's panel, so its grandparent is the list row whose
            // CustomData carries the UIListItemData.
            UIObject parent = receiver.Parent as UIObject;
            if (parent != null)
            {
                UIObject parent2 = parent.Parent as UIObject;
                if (parent2 != null)
                {
                    UIListItemData itemData = parent2.CustomData as UIListItemData;
                    if (itemData != null)
                    {
                        BonusPointProperty property = itemData.ItemObject as BonusPointProperty;
                        if (property != null)
                        {
                            property.IncrementPoint();
                            // The shared pending count is spread over the item pairs, then the
                            // slot texts and the row are redrawn.
                            CheckBonusPointItemPairList(property.TemporaryAddedPoint);
                            UpdateBonusPointItemUI();
                            UpdateAttributeUI();
                        }
                    }
                }
            }
        }
    }

    [UIMethod("DoSub")]
    public void OnSubAttribute(UIObject receiver)
    {
        if (receiver != null)
        {
            UIObject parent = receiver.Parent as UIObject;
            if (parent != null)
            {
                UIObject parent2 = parent.Parent as UIObject;
                if (parent2 != null)
                {
                    UIListItemData itemData = parent2.CustomData as UIListItemData;
                    if (itemData != null)
                    {
                        BonusPointProperty property = itemData.ItemObject as BonusPointProperty;
                        if (property != null)
                        {
                            // Same lookup as OnAddAttribute; pending points never go below 0.
                            property.DecrementPoint();
                            CheckBonusPointItemPairList(property.TemporaryAddedPoint);
                            UpdateBonusPointItemUI();
                            UpdateAttributeUI();
                        }
                    }
                }
            }
        }
    }

    private void UpdateAttributeUI(bool resetListViewPage = false)
    {
        if (m_AttributeListView != null)
        {
            if (!resetListViewPage)
            {
                m_AttributeListView.Invalidate();
            }
            else
            {
                m_AttributeListView.UpdatePage(0);
            }
        }

        UIText confirmText = GetObjectByPath("confirm.text") as UIText;
        if (confirmText != null)
        {
            // Green while points are pending, gray otherwise.
            if (BonusPointProperty.IsPointChanged())
            {
                confirmText.TextColor = Color.green;
            }
            else
            {
                confirmText.TextColor = BonusPointProperty.GrayColor;
            }
        }

        UIText pointLeft = GetObjectByPath("detail_panel.attribute_list.point_left.text_points_left") as UIText;
        if (pointLeft != null)
        {
            pointLeft.Text = Localization.GetString("id_tardis_upgrade_bonus_points");
        }
        UIText pointLeftNum = GetObjectByPath("detail_panel.attribute_list.point_left.text_point_nums") as UIText;
        if (pointLeftNum != null)
        {
            pointLeftNum.Text = BonusPointProperty.m_PointsLeft.ToString();
        }

        UIText pointMaximum = GetObjectByPath("detail_panel.point_maximum.text_points_left") as UIText;
        if (pointMaximum != null)
        {
            pointMaximum.Text = String.Format(Localization.GetString("id_upgrade_bonus_point_maximum"), BonusPointProperty.m_UnitRank);
        }
        UIText pointMaximumNum = GetObjectByPath("detail_panel.point_maximum.text_point_nums") as UIText;
        if (pointMaximumNum != null)
        {
            // Shows the total base, pending points included, against the cap, e.g. 23 / 30.
            pointMaximumNum.Text = BonusPointProperty.TotalBasePoint.ToString() + " / " + BonusPointProperty.m_PointsMaximum.ToString();
        }

        if (pointMaximum != null && pointMaximumNum != null)
        {
            // If x is each text's center, this places the label to the left of the number with a
            // 13-unit gap between them.
            pointMaximum.x = pointMaximumNum.x - pointMaximum.Bound.width / 2 - pointMaximumNum.Bound.width / 2 - 13;
        }
    }

    [UIMethod("OnBack")]
    public void OnBack(UIObject receiver)
    {
        Destroy();
    }

    [UIMethod("OnConfirm")]
    public void OnConfirm(UIObject receiver)
    {
        // Nothing is committed or deducted unless points are pending.
        if (BonusPointProperty.IsPointChanged())
        {
            int addPoint = 0;
            if (unitData != null && m_AttributeListView != null)
            {
                foreach (UIListItemData itemData in m_AttributeListView.ItemDataList)
                {
                    BonusPointProperty property = itemData.ItemObject as BonusPointProperty;
                    if (property != null)
                    {
                        // Only rows of type BONUSITEM add to the total reported to info_view.
                        property.Confirm((int addedPoint) =>
                        {
                            if (property.TYPE == (int)BonusPointProperty.BonusType.BONUSITEM)
                            {
                                addPoint += addedPoint;
                            }
                        });
                    }
                }
            }

            // When no bag entry was reduced, 0 is reported to info_view.
            if (!DeductBonusPointMaterials())
            {
                addPoint = 0;
            }

            needsave = true;

            // Records the change time on the unit ahead of the save in OnDestroy.
            unitData.last_attribute_modified = DateTime.UtcNow;
            // Clearing the plan and recounting from the reduced bag counts resets m_BountPoint and
            // the shared points before the last redraw.
            m_MateriaksList.Clear();
            UpdateBonusPointItemUI();
            
            BonusPointProperty.UpdatePoints((int)m_BountPoint);
            UpdateAttributeUI();
            info_view.CallBackFromBonusPointBox(addPoint);

            Destroy();
        }
    }
    //Attribute related end

    private void UpdateBonusPointItemUI()
    {
        // Recounted from zero on each call; only pairs with enough items add to it.
        m_BountPoint = 0;
        if (m_BonusPointItemPairList == null)
        {
            // With no configured pairs, each slot shows an unknown icon and a question mark with
            // its highlight frames hidden, and no points are on offer.
            for (int i = 0; i < m_NumberOfBonusPointItemLimit; i++)
            {
                UIObject itemListItem = GetObjectByPath(m_SearchPath + (i+1).ToString());
                if (itemListItem != null)
                {
                    itemListItem.MakeVisible(true);
                    UISprite itemImage = itemListItem.GetObjectByName( "item_icon") as UISprite;
                    if (itemImage != null)
                    {
                        itemImage.ImageSource = "icon_unknow";
                    }
                    UIText itemText = itemListItem.GetObjectByName("text1") as UIText;
                    if (itemText != null)
                    {
                        itemText.Text = "?";
                    }
                    UISprite selectedImage = itemListItem.GetObjectByName("item_eff_g") as UISprite;
                    if (selectedImage != null)
                    {
                        selectedImage.MakeVisible(false);
                    }
                    selectedImage = itemListItem.GetObjectByName("item_eff_r") as UISprite;
                    if (selectedImage != null)
                    {
                        selectedImage.MakeVisible(false);
                    }
                    selectedImage = itemListItem.GetObjectByName("item_check_frame") as UISprite;
                    if (selectedImage != null)
                    {
                        selectedImage.MakeVisible(false);
                    }
                }
            }
        }
        else if (m_BonusPointItemPairList != null)
        {
            int counter = 0;
            foreach (BonusPointItemPair itemPair in m_BonusPointItemPairList)
            {
                UnitContent itemContent = ContentManager.instance.findContent(itemPair.item.id, ContentType.Unit) as UnitContent;
                if (itemContent != null)
                {
                    UIObject itemListItem = GetObjectByPath(m_SearchPath + (counter+1).ToString());
                    if ( itemListItem != null)
                    {
                        UISprite itemIcon = itemListItem.GetObjectByName("item_icon") as UISprite;
                        if (itemIcon != null)
                        {
                            ResourceManager.HelperLoadTexture(itemIcon, itemContent.getSquareIconName());
                        }
                        itemListItem.MakeVisible(true);

                        uint itemCount = 0;
                        if (itemPair.item != null)
                        {
                            itemCount = itemPair.item.count;
                        }
                        uint inBagItemCount = 0;
                        if (itemPair.bagItem != null)
                        {
                            inBagItemCount = (uint)itemPair.bagItem.count;
                        }

                        int numberToUseMaterials = 0;
                        if (m_MateriaksList != null)
                        {
                            m_MateriaksList.TryGetValue(itemPair.item.id, out numberToUseMaterials);
                        }

                        UIText itemText = itemListItem.GetObjectByName("text1") as UIText;
                        if (itemText != null)
                        {
                            // Fewer items than one set shows the bag count in red and adds no
                            // points.
                            if (inBagItemCount < itemCount)
                            {
                                string text = string.Format(@"<color:FF0000>{0}</color><space/><color:FFFFFF> of {1}</color>", inBagItemCount, itemCount);
                                itemText.Text = text;
                            }
                            else
                            {
                                // Shows the bag count minus the planned items, and each full set
                                // in the bag adds one point. For example, 7 held with a set size
                                // of 3 adds 2 and, with 1 set planned, reads 4 of 3.
                                itemText.Text = (inBagItemCount - numberToUseMaterials * itemCount).ToString() + " of " + itemCount.ToString();
                                m_BountPoint += inBagItemCount / itemCount;
                            }
                        }
                    }

                    counter++;

                    if (counter >= m_NumberOfBonusPointItemLimit)
                    {
                        break;
                    }
                }
            }
        }
    }

    /// <summary>
    /// Marks a slot with the check frame and green effect when the bag holds at least one set.
    /// Otherwise it shows the red effect and dims the slot to 0.75 alpha.
    /// </summary>
    private void CheckRecipeAndUpdateUI(UIObject obj, BonusPointItemPair itemPair)
    {
        if (obj != null && itemPair != null)
        {
            UISprite selected = obj.GetObjectByName("item_check_frame") as UISprite;
            UISprite effectGreen = obj.GetObjectByName("item_eff_g") as UISprite;
            UISprite effectRed = obj.GetObjectByName("item_eff_r") as UISprite;
            if (itemPair.bagItem != null && itemPair.item.count <= itemPair.bagItem.count)
            {
                selected.isVisible = true;
                effectGreen.isVisible = true;
                obj.alpha = 1.0f;
            }
            else
            {
                selected.isVisible = false;
                effectRed.isVisible = true;
                obj.alpha = 0.75f; 
            }
        }
    }

    /// <summary>
    /// Pairs a configured item id and its per-point count with the matching bag entry.
    /// </summary>
    private class BonusPointItemPair
    {
        public UnitContent.EvoItem item;
        public ItemData bagItem;
    };

    private void UpdateBonusPointItemPair(ConfigContent.EventOf eventOf)
    {
        if (eventOf != null && eventOf.detail != null)
        {
            if (m_BonusPointItemPairList == null)
            {
                m_BonusPointItemPairList = new List<BonusPointItemPair>(eventOf.detail.Count);
            }
            else
            {
                m_BonusPointItemPairList.Clear();
            }

            if (m_BonusPointItemPairList != null)
            {
                foreach (ConfigContent.EventOfDetail detail in eventOf.detail)
                {
                    // A detail named limit_drop_ratio_by_id_ followed by an id gives that id, and
                    // its value gives the count needed per point. Names without that text are
                    // skipped, and non-numeric parts make uint.Parse throw.
                    string[] tokens = detail.name.Split(new string[] { "limit_drop_ratio_by_id_" }, StringSplitOptions.None);
                    if (tokens.Length >= 2)
                    {
                        string unit_id = tokens[1];
                        UnitContent.EvoItem item = new UnitContent.EvoItem();
                        item.id = uint.Parse(unit_id);
                        item.count = uint.Parse(detail.value);
                        BonusPointItemPair itemPair = new BonusPointItemPair();
                        itemPair.item = item;
                        // ItemData is a reference type, so bagItem is the bag's own entry and
                        // DeductBonusPointMaterials changes the bag directly; an item not in the
                        // bag stays null.
                        itemPair.bagItem = GetItemInBag(item.id);
                        m_BonusPointItemPairList.Add(itemPair);
                    }
                }
            }
        }
        else
        {
            m_BonusPointItemPairList = null;
        }
    }

    private ItemData GetItemInBag(uint id)
    {
        ItemData data = null;
        // Returns the first entry with a matching id, or null.
        foreach (ItemData itemData in UserData.Instance.data.bag_data.ItemList)
        {
            if (itemData.id == id)
            {
                data = itemData;
                break;
            }
        }
        return data;
    }

    private void UpdateMateriaksList(uint id, int value)
    {
        if (m_MateriaksList == null)
        {
            return;
        }
        
        if (m_MateriaksList.ContainsKey(id))
        {
            m_MateriaksList[id] = value;
        }
        else
        {
            m_MateriaksList.Add(id, value);
        }
    }

    public void CheckBonusPointItemPairList(int point)
    {
        if (m_BonusPointItemPairList == null)
        {
            return;
        }

        // Fills pairs in list order, each taking at most as many points as it has full sets. For
        // example, 3 pending with capacities 2 and 4 plans 2 and 1, and a pair with no bag entry
        // takes 0.
        int newValue = point;
        foreach (BonusPointItemPair itemPair in m_BonusPointItemPairList)
        {
            int numberToUseMaterials = 0;
            if (itemPair.bagItem != null)
            {
                numberToUseMaterials = (int)(itemPair.bagItem.count / itemPair.item.count);
            }
            UpdateMateriaksList(itemPair.item.id, newValue > numberToUseMaterials ? numberToUseMaterials : newValue);
            newValue -= numberToUseMaterials;
            if (newValue < 0)
            {
                newValue = 0;
            }
        }
    }
    
    /// <summary>
    /// Takes planned sets times the set size from each bag entry that holds enough, and reports
    /// whether any entry changed; pairs with no plan are left alone.
    /// </summary>
    private bool DeductBonusPointMaterials()
    {
        bool isChanged = false;
        if (m_BonusPointItemPairList != null)
        {
            foreach (BonusPointItemPair itemPair in m_BonusPointItemPairList)
            {
                int numberToUseMaterials = 0;
                if (m_MateriaksList != null)
                {
                    m_MateriaksList.TryGetValue(itemPair.item.id, out numberToUseMaterials);
                }

                // e.g. 2 planned sets of 3 removes 6.
                int totalConsumedCount = (int)(numberToUseMaterials * itemPair.item.count);
                if (itemPair.bagItem != null && itemPair.bagItem.count >= totalConsumedCount && totalConsumedCount > 0)
                {
                    itemPair.bagItem.count -= totalConsumedCount;
                    isChanged = true;
                }
            }
        }

        return isChanged;
    }
}
