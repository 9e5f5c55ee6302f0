/*
 * Lets the player pick an outfit for one unit from a list of that unit's suits. OnStart loads the
 * layout and builds one list item per suit, marking the owned suits as selectable. It then queues
 * loading of the suit content and draws the list only after ContentManager reports zero remaining
 * loads. Tapping an item moves the focus there and clears its "new" mark. Confirming hands the
 * focused suit to the BagDoctorInfoView that opened the box.
 */
using UnityEngine;
using System.Collections.Generic;
using GalriVo.UIFramework;
using GalriVo.Utility.Tools;
using GalriVo.Utility;

/// <summary>
/// Per-item state stored in each list item's ItemObject and read by the draw callback.
/// </summary>
public class SuitData
{
	public bool isSelectable;
	public uint suitID;
	public bool isShowGreenFrame;
	public bool isShowNew;
		
	public  SuitData() {
	}
}

public class BagChangeOutfitBox : UIDialog
{
	/// <summary>
	/// Alpha values for the head icon: 1 for suits the player owns and 0.6 for suits they do not.
	/// </summary>
	private const float m_unableSelectedColor = 0.6f;
	private const float m_ableSelectedColor = 1f;
	private UnitData unitData;
	private UIListView m_SuitListView;
	private uint m_currentWearingSuit;
	private UIListItemData focus_unit;
	private BagDoctorInfoView info_view;
	/// <summary>
	/// The suit the green frame marks; it starts as the worn suit and changes on each valid tap.
	/// </summary>
	private uint m_FocusedSuit = 0;
	private UIText confirmText;
	/// <summary>
	/// Set while the list is built; confirming does nothing while it is false.
	/// </summary>
	private bool m_CanChangeSuit;
	
	public BagChangeOutfitBox(UnitData unit, BagDoctorInfoView info_view) {
		unitData = unit;
		this.info_view = info_view;
		UIEventBinder.Register("BagChangeOutfitBox", this);	
	}
	protected override void OnStart() {
		if(LoadFromFile("UI/BagMenu/BagChangeOutfitLayout", false)) {
			// Added directly to the stage, which is why OnDestroy removes it from the stage and
			// not from a container.
			Futile.stage.AddChild(this);
			
			m_SuitListView = GetObjectByName("suit_list") as UIListView;
			// show cards
			addAllSuitToListView();
			
			// The items already exist at this point, but they are only drawn after every suit has
			// finished loading.
			LoadAllSuit();
		}
	}
	
	protected override void OnDestroy() {
		Futile.stage.RemoveChild(this);
	}
	
	[UIMethod("ChooseNewOutfit")]
	public void ChooseNewOutfit(UIObject receiver) {
		if(!m_CanChangeSuit)
			return;
		// Clears the "new" mark on every owned suit of this unit, whether or not the player looked
		// at it.
		ClearSuitDataNew(true, 0);
		info_view.CallBackFromChangeOutfitBox(m_FocusedSuit);
		Destroy();
	}
	
	[UIMethod("CancelChangeOutfit")]
	public void CancelChangeOutfit(UIObject receiver) {
		ClearSuitDataNew(true, 0);
		Destroy();
	}
	
	protected void LoadAllSuit() {
		bool needLoadSuit = false;
		UnitContent content = ContentManager.instance.findContent(unitData.id, ContentType.Unit) as UnitContent;
		if(content != null) {
			List<uint> suit_list = content.getAllSuit();
			if(suit_list.Count > 0) {
				needLoadSuit = true;
			}
			// Queues each suit of the unit for loading. The loads only start at the load call
			// below.
			foreach(uint sid in suit_list) {
				ContentManager.instance.addLoadFile(sid, ContentType.Suit, true);					
			}
		}

		if(needLoadSuit) {
			// Subscribes before loading starts, so the final zero-remaining notification cannot be
			// missed.
			ContentManager.notifyProgress += LoadAllSuitProgress;
			ContentManager.instance.load(false, true);
		}
		else
			LoadAllSuitProgress(0, string.Empty);
	}
	
	protected void LoadAllSuitProgress(int remainCount, string file) {
		// Counts other than zero are ignored. At zero it unsubscribes, so later loads started by
		// other code do not redraw this box.
		if(remainCount == 0) {
			ContentManager.notifyProgress -= LoadAllSuitProgress;
			DebugUtils.Log("load all suit complete");
			ShowListViewSuits();
		}
	}
	
	/// <summary>
	/// Releases every loaded suit of this unit except its default suit.
	/// </summary>
	protected void ReleaseOtherSuits() {
		UnitContent content = ContentManager.instance.findContent(unitData.id, ContentType.Unit) as UnitContent;
		if(content != null) {
			List<uint> suit_list = content.getAllSuit();
			foreach(uint sid in suit_list) {
				if(sid != content.default_suit)
					ContentManager.instance.release(sid, ContentType.Suit);
			}
		}
	}

	void ShowListViewSuits()
	{
		m_SuitListView.SetOnDrawEachItem( (UIObject item) => {
			item.MakeVisible(true);
			m_SuitListView.isVisible = true;
			UISprite headImage = item.GetObjectByName("img_head") as UISprite;
			UISprite frame = item.GetObjectByName("img_focus") as UISprite;
			UISprite newImg = item.GetObjectByName("img_new") as UISprite;
			headImage.MakeVisible(true);
			frame.MakeVisible(true);
			UIListItemData data = item.CustomData as UIListItemData;
			if( data != null ) {
				SuitData suitData = data.ItemObject as SuitData;
				if( headImage != null ) {
					SuitContent suit = ContentManager.instance.findContent(suitData.suitID, ContentType.Suit) as SuitContent;
					if( suit != null ) {
						// The frame is shown for the focused suit, or when the flag was already
						// set. ResetUI clears the flag after each draw, so on the next redraw only
						// the focused suit keeps its frame.
						if( suitData.suitID == m_FocusedSuit )
							suitData.isShowGreenFrame = true;
						frame.isVisible = suitData.isShowGreenFrame ? true : false;
						if(suitData.isSelectable)
							headImage.alpha = m_ableSelectedColor;
						else
							headImage.alpha = m_unableSelectedColor;
						
						newImg.isVisible = suitData.isShowNew;
						
						// The icon arrives asynchronously; the rect size is applied again once the
						// texture resource is ready.
						ResourceManager.instance.LoadResource(suit.getSquareIconName(), (BaseResource resource) => {
							headImage.ImageSource = resource.Name;
							headImage.SetRectSize(0f,0f,100f,100f);
						});
					}
					else
					{
						// load fail!
						headImage.ImageSource = "item02_s_temp";
						headImage.SetRectSize(0f,0f,100f,100f);
					}
	
					ResetUI(suitData);
				}
			}
		});
		
		// Hides the item when the list view restores it, undoing what the draw callback made
		// visible.
		m_SuitListView.SetOnRestoreEachItem( (UIObject item) => {
			item.MakeVisible(false);
			UISprite frame = item.GetObjectByName("img_focus") as UISprite;
			frame.MakeVisible(false);
			UISprite headImage = item.GetObjectByName("img_head") as UISprite;
			if( headImage != null ) {
				headImage.MakeVisible(false);
			}
		});
		
		m_SuitListView.UpdatePage();
	}
	
	public void ResetUI(SuitData suitData)
	{
		suitData.isShowGreenFrame = false;
	}
	
	/// <summary>
	/// With isAll set, clears new_suit on every owned suit that belongs to this unit. Otherwise it
	/// clears only the entry whose id matches and stops at that entry. The user data is saved
	/// whenever the suit list exists, even if nothing changed.
	/// </summary>
	public void ClearSuitDataNew(bool isAll, uint id) {
		List<UserSuitData> suit = null;

		suit = UserData.Instance.data.bag_data.UserSuitList;
		UnitContent unit = ContentManager.instance.findContent(unitData.id, ContentType.Unit) as UnitContent;

		if( suit != null ) {
			foreach( UserSuitData u in suit ) {
				if(isAll) {
					if( unit.isMySuit(u.id) && u.new_suit ) {
						u.new_suit = false;
					}
				} else if ( id == u.id ) {
					if( unit.isMySuit(u.id) ) {
						if( u.new_suit )
							u.new_suit = false;
						break;
					}
				}
			}
			UserData.Instance.Save();
		}
	}
	
	// called when suitlistview's item is tapped
	[UIMethod("SelectSuitItem")]
	public void SelectSuitItem(UIObject receiver)
	{
		UIListItemData listItem = receiver.CustomData as UIListItemData;
		if( listItem.ItemObject != null ) {
			SuitData sitem = listItem.ItemObject as SuitData;
			// A tap on a suit the player does not own only redraws the page; the focus is kept.
			if(!sitem.isSelectable) {
				m_SuitListView.UpdatePage();
				return;	
			}
			
			m_FocusedSuit = sitem.suitID;

			if ( sitem.isShowNew ) {
				ClearSuitDataNew(false, sitem.suitID);
				sitem.isShowNew = false;
			}
			
		}
		m_SuitListView.UpdatePage();
	}
	
	public void addAllSuitToListView() {
		confirmText = GetObjectByPath("confirm.text") as UIText;
		
		UnitContent unitContent = ContentManager.instance.findContent(unitData.id, ContentType.Unit) as UnitContent;
		m_currentWearingSuit = unitData.wear_suit;
		// A worn suit id of 0 is treated as "wearing the default suit".
		if(m_currentWearingSuit == 0)
			m_currentWearingSuit = unitContent.default_suit;
		m_FocusedSuit =  m_currentWearingSuit;
		
		List<UserSuitData> mySuits = new List<UserSuitData>();
		mySuits = UserData.Instance.data.bag_data.UserSuitList;
		List<uint> tempList = unitContent.getAllSuit();
		foreach(uint suitID in tempList) {
			UIListItemData listItem = m_SuitListView.CreateNewItemData();
			SuitData sitem = new SuitData();
			sitem.isSelectable = false;
			// Reset for each suit, but the test below does not depend on that suit. It ends true
			// when the player owns any suit of this unit, and stays false when the unit has no
			// suits. For example, if the player owns one of three suits, every item gets the flag
			// true, but only the owned item becomes selectable.
			m_CanChangeSuit = false;
			foreach(UserSuitData suit in mySuits)
			{
				if(unitContent.isMySuit(suit.id)) {
					m_CanChangeSuit = true;
					// The confirm text turns green only when there is something the player can
					// choose.
					confirmText.TextColor = Color.green;
					if(suitID == suit.id) {
						sitem.isSelectable = true;
						sitem.isShowNew = suit.new_suit;
					}
				}
			}
			sitem.suitID = suitID;

			listItem.ItemObject = sitem;
		}
	}
					
}
