using UnityEngine;
using System.Collections.Generic;

using GalriVo;
using GalriVo.UIFramework;

using GalriVo.Utility;
using GalriVo.Utility.Tools;

using GalriVo.DoctorWho.Config;
using GalriVo.InAppPurchase;

using GalriVo.Utility.GoKitTween;
using GalriVo.Text;

using GalriVo.Effects;

using System;

public class InAppPurchaseMenu : ContentView
{
	/// <summary>
	/// Values are the tab indices passed to UITab.FocusOn and read back from _tab.Index.
	/// </summary>
	public enum IAP_PAGE
	{
		IAP_PAGE_CHARACTER			= 0,	
		IAP_PAGE_SETS				= 1,	
        IAP_PAGE_CRYSTAL			= 2,	
	};

	/// <summary>
	/// Indices into one "##" record, matching the field order written by OnRequestComplete.
	/// </summary>
	private static class IAPFields
	{
		public const int SKU			= 0;
		public const int Title			= 1;
		public const int Description	= 2;
		public const int Price			= 3;
	}

	private const uint				ITEM_ID_CRYSTAL				= 45;											//crystal item id in the bag
	private const uint				ITEM_TYPE_UNIT				= 21;											//unit/character item type
	private const uint				ITEM_TYPE_SUIT				= 25;											//suit item type
	private const uint				UNIT_SUBTYPE_ATTACK			= 1;
	private const uint				UNIT_SUBTYPE_DEFENCE		= 2;
	private const uint				UNIT_SUBTYPE_STOCK			= 3;
	private const uint				UNIT_ID_EXPAND_SLOTS		= 251;
	private const int				COMPANION_BAG_MAX			= 8;
	private const string			SFX_PURCHASE				= "35";
	private const string			SFX_BIG_BUTTON_ACTIVATE		= "60";
	private const string			TARDIS_PREFAB_PATH			= "Tardis/Tardis";

	private IAPItem[]				iapItems		 = null;														//list of purchaseable IAPs

	private UITab 					_tab;																		//the tab component object
	private bool 					_isInTardis 	 = false;													//flag for tardis process
	private bool					_isSlide 		 = false;													//flag for checking whether the user is sliding the list view or just pressing the item

	private IAP_PAGE				_startUpPage;																//the starting page
	
	private readonly Color			_LockedColor = new Color(0.5f, 0.5f, 0.5f, 1f);								//color for locked items

	/// <summary>
	/// Overwritten by OnSeasonClicked before each roll.
	/// </summary>
	private uint					_crystalCost = 4;															//default crystal cost
	private bool isPurchasing = false;
	/// <summary>
	/// Holds the item whose content load is pending until LoadingProgressCallBack re-enters
	/// PrepareAndShowResult.
	/// </summary>
	private InGameContentInfo		_inGameItemInfo;															//item preserved for delayed loading
	private string[]				IAPEndDelimeter  			 = { "^^" };									//purchase string delimeter
	private string[]				IAPItemDelimeter			 = { "##" };									//item string delimeter

    /// <summary>
    /// One entry of the cumulative distribution built by GenerateRandomList. chance is the running
    /// total, normalized so that the last entry is 1.
    /// </summary>
    private class ChanceItem
    {
        public double chance
        {
            get;
            set;
        }
        public InGameContentInfo item
        {
            get;
            set;
        }
    }


	public InAppPurchaseMenu(MainFrameScene parent, IAP_PAGE page = IAP_PAGE.IAP_PAGE_CHARACTER) : base(parent) 
	{
		_startUpPage = page;
		
		UIEventBinder.Register("InAppPurchaseMenu", this);
    }

    private static readonly string[] purchaseItems = new string[]
    {
        "android_dwlegacy_crystalpack_100",
        "android_dwlegacy_crystalpack_200",
        "android_dwlegacy_crystalpack_300",
        "android_dwlegacy_crystalpack_400",
        "android_dwlegacy_crystalpack_500",
        "android_dwlegacy_crystalpack_600"
    };

    private static System.Random random = new System.Random();

    public override bool Start()
	{
		if(LoadFromFile("UI/InAppPurchaseMenu/InAppPurchaseMenu" ) == false)
			return false;
		
		base.Start();
		UIBackButtonManager.Register(GoBack);
        IAPBindingsAndroid.PlayerId = UserData.Instance.data.loginData.PlayerId;
        IAPBindingsAndroid.ServiceServerIP = global::GalriVo.DoctorWho.Config.AppInformation.SERVICE_SERVER_IP;
        // Every handler added here is removed in End. The two lists must stay in step, or a closed
        // menu keeps receiving store callbacks.
        IAPBindingsAndroid.OnRequestComplete += OnRequestComplete;
        IAPBindingsAndroid.OnPurchaseComplete += OnPurchaseComplete;
        IAPBindingsAndroid.OnPurchaseFailed += OnPurchaseFailed;
        IAPBindingsAndroid.OnPurchaseVerifyComplete += OnPurchaseVerifyComplete;
        IAPBindingsAndroid.OnRequestFail += OnRequestFail;
        IAPBindingsAndroid.OnPurchaseVerifyFailed += OnPurchaseVerifyFailed;
        // The same SKU list is passed again to RequestIAPItems.
        IAPBindingsAndroid.SetPurchaseItems(purchaseItems);
        IAPBindingsAndroid.StartUpdate();

        UIListView list = GetObjectByPath("tab_view_crystals.result_list") as UIListView;
		if(list != null)																		//get the result list reference
		{
			list.SetOnDrawEachItem((UIObject item) => {												//register custom list function
				item.MakeVisible(true);																//force object to be visible
				item.alpha = 1.0f;																	//force alpha to be 1.0f
 				
                UIListItemData data = item.CustomData as UIListItemData;							
                if(data != null)																	//retrieving item data
				{
					IAPItem iapItem = data.ItemObject as IAPItem;									//get item class from data
					if(iapItem != null)								
					{
						UIText title = item.GetObjectByName("product_title") as UIText;				//set title text
						if(title != null)
							title.Text = iapItem.Title;
						
						UIText desc = item.GetObjectByName("product_desc") as UIText;				//set description text
						if(desc != null)
							desc.Text = iapItem.Description;

						UIText price = item.GetObjectByName("product_price") as UIText;				//set price
						if(price != null)
							price.Text = iapItem.Price;

						UIText quantity = item.GetObjectByName("product_quantity") as UIText;		//set quantity
						if(quantity != null)
							quantity.Text = iapItem.Quantity.ToString();
					}
				}
			});
			
			list.SetOnRestoreEachItem((UIObject item) => {												//register cleansing function (for when the object is actually NOT being used)
                item.MakeVisible(false);                                                            //force object to be invisible
                item.alpha = 0.0f;																	//force alpha to be 0.0f
			});

			// All three lists drive the same listview_frame.scroll sprite, each from the default
			// position captured when it is set up.
			UISprite scroll = GetObjectByPath("listview_frame.scroll") as UISprite;					//if thee is scroll object
			if(scroll != null)
			{
				Vector2 defaultPosition = scroll.GetPosition();										//get scroll defauls position
				
				float base_offset_y = 10.0f;														//offset position, not to overlay with the slider
				list.SetOnUpdateScroll((ratio) =>{													//register updating of scroll function
					scroll.SetAlpha(1.0f);															//show scroll, to the oppsite of it's hide
					// The marker moves from default y + 10 at ratio 0 down to 10 at ratio 1. With
					// a default y of 300, ratio 0.5 puts it at 160.
					scroll.SetPosition(defaultPosition.x, (1.0f - ratio) * defaultPosition.y + base_offset_y);
				});
				
				list.SetSlideMomentumTerminate((obj) => {											//register hiding scroll function when the list view slide momentum finished
					// Fades the marker out over 0.1 s once momentum stops. The next scroll update
					// sets alpha back to 1.
					Factory.CreateGoTo(scroll, 0.1f, Configs.Alpha2Zero);							//hide the scroll
				});
            }

        }
        UIListView season = GetObjectByPath("tab_view_characters.season_list") as UIListView;

		if(season != null)																		//get the season list reference
		{
			season.SetOnDrawEachItem((UIObject item) => {											//register custom list function
				// Unlike the crystal list, the item is made visible only when its image has
				// loaded.
				item.alpha = 1.0f;																	//force alpha to be 1.0f
				UIListItemData data = item.CustomData as UIListItemData;
				if(data != null)
				{
					SeasonItem seasonItem = data.ItemObject as SeasonItem;
					if(seasonItem != null)
					{
						UIText title = item.GetObjectByName("season_title") as UIText;				//set season title text
						if(title != null)
							title.Text = seasonItem.Title;

						UIText cost = item.GetObjectByName("cost") as UIText;						//set cost text
						if(cost != null)
						{
							cost.Text = seasonItem.Cost.ToString();
							cost.isVisible = !seasonItem.Locked;
						}

						UISprite image = item.GetObjectByName("img_item") as UISprite;				//get season image reference
						if(image != null)
						{
							ResourceManager.instance.LoadResource(seasonItem.ItemImage, (resource) => {												//load the image resource on runtime
								item.MakeVisible(true);																//force display
								
								float x = image.Sprite.x;															//preserve the original position values
								float y = image.Sprite.y;
								float width = image.Sprite.width;
								float height = image.Sprite.height;
								image.ImageSource = resource.Name;													//set the loaded texture to image component
								image.SetRectSize(x, y, width, height);												//reset the original position back
								
								if(seasonItem.Locked)																//if the object is locked
									image.color = _LockedColor;															//set the image color as defined
								else																				//otherwise
									image.color = Color.white;															//set the image color back to white
									
							});
						}
						
						UIText lockText = item.GetObjectByName("lock_text") as UIText;								//get the lock text reference
						if(lockText != null)																		//set lock text display
							lockText.isVisible = seasonItem.Locked;
						
						UISprite crystal = item.GetObjectByName("crystal") as UISprite;								//get the crystal sprite reference
						if(crystal != null)																			//set crystal display
							crystal.isVisible = !seasonItem.Locked;
					}
				}
			});
			
			season.SetOnRestoreEachItem((UIObject item) => {											//register cleansing function (for when the object is actually NOT being used)
                item.MakeVisible(false);                                                            //force object to be invisible
				item.alpha = 0.0f;																	//force alpha to be 0.0f
			});
			
			UISprite scroll = GetObjectByPath("listview_frame.scroll") as UISprite;					//if thee is scroll object
			if(scroll != null)
			{
				Vector2 defaultPosition = scroll.GetPosition();										//get scroll defauls position
				
				float base_offset_y = 10.0f;														//offset position, not to overlay with the slider
				season.SetOnUpdateScroll((ratio) =>{												//register updating of scroll function
					scroll.SetAlpha(1.0f);															//show scroll, to the oppsite of it's hide
					scroll.SetPosition(defaultPosition.x, (1.0f - ratio) * defaultPosition.y + base_offset_y);
				});
				
				season.SetSlideMomentumTerminate((obj) => {											//register hiding scroll function when the list view slide momentum finished
					Factory.CreateGoTo(scroll, 0.1f, Configs.Alpha2Zero);							//hide the scroll
				});
			}
		}

		UIListView set = GetObjectByPath("tab_view_sets.set_list") as UIListView;

		if(set != null)																			//get the set list reference
		{
			set.SetOnDrawEachItem((UIObject item) => {												//register custom list function
				item.alpha = 1.0f;																	//force alpha to be 1.0f

				UIListItemData data = item.CustomData as UIListItemData;
				if(data != null)
				{
					PackContent setItem = data.ItemObject as PackContent;
					if(setItem != null)
					{
						UIText title = item.GetObjectByName("set_title") as UIText;					//set title text
						if(title != null)
							title.Text = setItem.pack_title;

						UIText cost = item.GetObjectByName("cost") as UIText;						//set cost text
						if(cost != null)
							cost.Text = setItem.crystal.ToString();

						UISprite image = item.GetObjectByName("img_item") as UISprite;				//get season image reference
						if(image != null)
						{
							ResourceManager.instance.LoadResource(setItem.getImageName(), (resource) => {												//load the image resource on runtime
								item.MakeVisible(true);																//force display
								
								float x = image.Sprite.x;															//preserve the original position values
								float y = image.Sprite.y;
								float width = image.Sprite.width;
								float height = image.Sprite.height;
								
								image.ImageSource = resource.Name;													//set the loaded texture to image component
								image.SetRectSize(x, y, width, height);												//reset the original position back
							});
						}

						UISprite onSale = item.GetObjectByName("onsale") as UISprite;												//get the onsale sprite reference
						if(onSale != null)
							onSale.isVisible = setItem.onsale;																		//set the display of onsale sprite
					}
				}
			});
			
			set.SetOnRestoreEachItem((UIObject item) => {												//register cleansing function (for when the object is actually NOT being used)
				item.MakeVisible(false);																//force object to be invisible
				item.alpha = 0.0f;																		//force alpha to be 0.0f
			});

			UISprite scroll = GetObjectByPath("listview_frame.scroll") as UISprite;						//if thee is scroll object
			if(scroll != null)
			{
				Vector2 defaultPosition = scroll.GetPosition();											//get scroll defauls position
				
				// The set list uses no offset, so its marker ends at 0 at ratio 1.
				float base_offset_y = 0.0f;															//offset position, not to overlay with the slider
				set.SetOnUpdateScroll((ratio) =>{													//register updating of scroll function
					scroll.SetAlpha(1.0f);															//show scroll, to the oppsite of it's hide
					scroll.SetPosition(defaultPosition.x, (1.0f - ratio) * defaultPosition.y + base_offset_y);
				});
				
				set.SetSlideMomentumTerminate((obj) => {											//register hiding scroll function when the list view slide momentum finished
					Factory.CreateGoTo(scroll, 0.1f, Configs.Alpha2Zero);							//hide the scroll
				});
			}
		}

		SetupTabs();																			//setup the tab, putting proper button flag and registering the result view switching function
        SwitchToTab(_startUpPage);

        return true;
	}

	public override void UIModifyByResolution(SceneManager.ScreenType now_resolution)				//modify UI position/components by resolution change callback
	{
		if(now_resolution == SceneManager.ScreenType.TYPE_0_56)										//if it's 16:9 resolution
		{
			float bottomPosition = SceneManager.instance.GetPositionByScreen(SceneManager.SceneVerticalAlign.Bottom, 10.0f);	//calculate clean position for confirm bar
			float titlePosition = SceneManager.instance.GetPositionByScreen(SceneManager.SceneVerticalAlign.Top, -25.0f);		//calculate cledan position for title
			
			GetObjectByPath("menu_title").SetPosition(320.0f, titlePosition);														//set new position for title
			GetObjectByPath("confirm_bar").SetPosition(0.0f, bottomPosition);														//set new position for confirm bar
			GetObjectByPath("roll_result.confirm_bar").SetPosition(0.0f, bottomPosition);											//set new position for second confirm bar
		}
	}

	public override void End()
	{
        IAPBindingsAndroid.OnRequestComplete -= OnRequestComplete;
        IAPBindingsAndroid.OnPurchaseComplete -= OnPurchaseComplete;
        IAPBindingsAndroid.OnPurchaseFailed -= OnPurchaseFailed;
        IAPBindingsAndroid.OnPurchaseVerifyComplete -= OnPurchaseVerifyComplete;
        IAPBindingsAndroid.OnRequestFail -= OnRequestFail;
        IAPBindingsAndroid.OnPurchaseVerifyFailed -= OnPurchaseVerifyFailed;
        IAPBindingsAndroid.StopUpdate();
        UIBackButtonManager.UnRegister(GoBack);

        base.End();
	}

	private void SetupTabs()
	{
		_tab = GetObjectByPath("menu_option") as UITab;											//get the tab component

		_tab.DefaultButton.Add(new UITab.UITabElementAttribute(false, true, "tag_bg", "tag_off_bg", new Color(1.0f, 1.0f, 1.0f)));	//set element attribute for default state of the tab
		_tab.DefaultButton.Add(new UITab.UITabElementAttribute(true, false, "tag_text", string.Empty, new Color(1.0f, 1.0f, 1.0f, 1.0f), "FontNicotine40"));
		
		_tab.EffectButton.Add(new UITab.UITabElementAttribute(false, true, "tag_bg", "tag_on_bg", new Color(1.0f, 1.0f, 1.0f)));				//set element attribute for focus state of the tab
		_tab.EffectButton.Add(new UITab.UITabElementAttribute(true, false, "tag_text", string.Empty, new Color(1.0f, 1.0f, 1.0f, 1.0f), "FontNicotine40"));
		
		// Index 1 is IAP_PAGE_SETS. Start switches to the startup page right after this call.
		_tab.FocusOn(1);																		//focus on certain tab
	}

	/// <summary>
	/// Hides the no-item notice while the request runs. The waiting box opens only when the request
	/// was accepted, and OnRequestComplete or OnRequestFail closes it.
	/// </summary>
	[UIMethod("RequestIAPItems")]															//UI framework callback: request iap items of selected key
	public void RequestIAPItems(UIObject receiver)
	{
        DebugUtils.Log("Requesting IAP Items....");
        UIText no_item = GetObjectByPath("tab_view_crystals.no_item") as UIText;
        if(no_item != null)
            no_item.isVisible = false;

        bool status = IAPBindingsAndroid.RequestIAPItems(purchaseItems);
		if(status == false)
		{
            FlurryBindings.LogError("IAPError", "RequestIAPItemsFailed");
            LogData.LogMessageKVP("IAPError", "RequestIAPItemsFailed");
            DebugUtils.Log("FAILED to RequestIAPItems!!");
		}
		else
		{
			UIWaitingMessageBox.instance.PostOpen();
		}
	}

    /// <summary>
    /// Flattens the store reply into records of the form "sku##title##description##price", each
    /// ended by "^^", in the order of IAPFields, and then parses that string. One product gives
    /// "a##b##c##1.00^^". A title or description that contains either delimiter shifts or splits
    /// the fields.
    /// </summary>
    public void OnRequestComplete(List<ProductInfo> productInfo)
    {
        DebugUtils.LogAlways("[IAP.OnRequestComplete] Callback with product info: " + productInfo);
        string result = string.Empty;
        for (int i = 0; i < productInfo.Count; i++)
        {
            result += string.Format("{0}##{1}##{2}##{3}^^", productInfo[i].productIdentifier, productInfo[i].title, productInfo[i].localizedDescription, productInfo[i].formattedPrice);
        }
        DebugUtils.Log("[IAP.OnRequestComplete] Parsing: " + result);
        OnRequestComplete(result);
    }

    /// <summary>
    /// The waiting box opened by RequestIAPItems is closed before parsing. Pending or reserved
    /// receipts are verified only after the list is shown.
    /// </summary>
    public void OnRequestComplete(string result)
    {
        UIWaitingMessageBox.instance.Close();
        ProcessIAPItems(result);
        RefreshIAPView();
		
        // Verify purchases for pending/reserved
        IAPBindingsAndroid.VerifyAllPurchaseReceipts();
    }
    
    /// <summary>
    /// In the WaitPurchaseComplete state the purchase is only passed on for consumption, and the
    /// method returns before the crystal check. In any other state a non-empty result is handed to
    /// Promotion as the SKU to grant.
    /// </summary>
    public void OnPurchaseComplete(string result)
    {
        DebugUtils.Log("InAppPurchaseMenu.OnPurchaseComplete --> " + result);
		// The crystal count is taken before the grant so that a grant which adds nothing can be
		// detected below. A missing crystal item counts as 0.
		ItemData crystalItem = UserData.Instance.data.bag_data.GetItemByID(ITEM_ID_CRYSTAL);
		int oldCrystalAmount = crystalItem == null ? 0 : crystalItem.count;

		UIWaitingMessageBox.instance.Close();
        isPurchasing = false;
        if(IAPBindingsAndroid.CurrentState == IAPBindings.State.WaitPurchaseComplete)
        {
            // Consume purchase
            IAPBindingsAndroid.ConsumeProduct(result);
            return;
        }
        else if(!string.IsNullOrEmpty(result))
        {
            Promotion.PerformPromotion(result);
        }
        else
        {
            FlurryBindings.LogError("CreditError-003", "NoSkuId");
            LogData.LogMessageKVP("CreditError-003", "NoSkuId");
        }
		
		crystalItem = UserData.Instance.data.bag_data.GetItemByID(ITEM_ID_CRYSTAL);
		int newCrystalAmount = crystalItem == null ? 0 : crystalItem.count;
		// An unchanged count is logged with the player id, or "NoID" when there is none. User data
		// is saved only when the count changed.
		if(newCrystalAmount == oldCrystalAmount)
		{
			string playerIDstr = UserData.Instance.data.loginData.HasPlayerId() ? UserData.Instance.data.loginData.PlayerId : "NoID";
			FlurryBindings.LogEventParams("CrystalNotGiven", playerIDstr + ",PlayerID," + oldCrystalAmount + ",CrystalNow");
		}
		else
		{
			UserData.Instance.Save(true);
		}
		
    }

    public void OnPurchaseFailed(string result)
    {
        UIWaitingMessageBox.instance.Close();
        isPurchasing = false;
        string msg_res = Localization.GetString("id_iap_msgbox_purchase_fail");
        string msg = string.Format(msg_res, result);
        UIMessageBox msgbox = new UIMessageBox(msg, UIMessageBox.ShowButton.Ok);
        msgbox.Start();
    }

    public void OnPurchaseVerifyComplete(string result)
    {
        DebugUtils.Log("Purchase verify completed! --> " + result);
    }
    
    /// <summary>
    /// Clears the item list so that the crystal tab shows its no-item notice.
    /// </summary>
    public void OnRequestFail(string result)
    {
        UIWaitingMessageBox.instance.Close();
        DebugUtils.Log("Request Failed! --> " + result);
        iapItems = null;
        RefreshIAPView();
    }

    public void OnPurchaseVerifyFailed(string result)
    {
        DebugUtils.Log("Purchase verify Failed! --> " + result);
    }

    /// <summary>
    /// Rebuilds iapItems from the flattened store reply, and records with fewer than four fields
    /// are dropped. A SKU found in the config product list takes its description and quantity from
    /// the config. Otherwise it is kept only if Promotion.defaultSku knows it, and then it keeps
    /// the store description. Any other SKU is not listed.
    /// </summary>
    public void ProcessIAPItems(string reply)
    {
        if (string.IsNullOrEmpty(reply))
        {
            DebugUtils.LogWarning("IAP empty string returned -- No items to display");
        }
        // RemoveEmptyEntries drops the empty piece after the trailing "^^". An empty reply
        // therefore leaves iapItems null.
        string[] products = reply.Split(IAPEndDelimeter, System.StringSplitOptions.RemoveEmptyEntries);
        if (products.Length <= 0)
        {
            DebugUtils.LogWarning("IAP contained no split data");
            iapItems = null;
            return;
        }

        ConfigContent configContent = ContentManager.instance.findContent(ContentType.Config) as ConfigContent;
        List<IAPItem> iapItemData = new List<IAPItem>();

        foreach (string iapItem in products)
        {
            // Fields are split without removing empty entries, so an empty title or description
            // keeps the later fields at their IAPFields index.
            string[] item = iapItem.Split(IAPItemDelimeter, System.StringSplitOptions.None);									//parse the iapItem string

            if (item.Length > IAPFields.Price)
            {
                bool needFromConfig = false;
                if (configContent != null && configContent.product_list.Count > 0)
                {
                    foreach (ConfigContent.Product productInfo in configContent.product_list)
                    {
                        // Only the first config product with a matching id is used.
                        if (string.Compare(item[IAPFields.SKU], productInfo.android_product_id) == 0)
                        {
                            //Create a dummy object to fill in the tableview
                            IAPItem priceInfo = new IAPItem();
                            priceInfo.SKU = item[IAPFields.SKU];
                            priceInfo.Title = item[IAPFields.Title];
                            priceInfo.Description = string.Format(Localization.GetString("id_iap_purchase_item_description"), productInfo.crystal);
                            priceInfo.Price = item[IAPFields.Price];
                            priceInfo.Quantity = productInfo.crystal;
                            iapItemData.Add(priceInfo);
                            needFromConfig = true;
                            break;
                        }
                    }
                }

				//if no definition in the config, check whether it is promotion available id
				if(needFromConfig == false)
				{
                    if (Promotion.defaultSku.ContainsKey(item[IAPFields.SKU]))
                    {
						IAPItem priceInfo 	= new IAPItem();
                        priceInfo.SKU = item[IAPFields.SKU];
                        priceInfo.Title = item[IAPFields.Title];
                        priceInfo.Description = item[IAPFields.Description];
                        priceInfo.Price = item[IAPFields.Price];
                        priceInfo.Quantity = Promotion.defaultSku[item[IAPFields.SKU]];
			            iapItemData.Add(priceInfo);
                    }
				}
            }
        }
        // Becomes an empty array, not null, when the reply had records but none of them matched.
        iapItems = iapItemData.ToArray();
    }

	[UIMethod("DeleteUnverifiedFile")]														//for testing purposes
	public void DeleteUnverifiedFile(UIObject receiver)
	{
		IAPBindingsAndroid.DeleteUnverifiedPurchaseFile();
		DebugUtils.Log("Deleting unverified purchase file.");
	}

	[UIMethod("VerifyPurchases")]															//for testing purposes
	public void VerifyPurchases(UIObject receiver)
	{
        IAPBindingsAndroid.VerifyAllPurchaseReceipts();
	}

	[UIMethod("ButtonPush")]																//any button push callback
	public void ButtonPush(UIObject receiver)
	{
		if(receiver == null)
			return;

		// The button name must be the decimal index into iapItems. An index outside the array, or
		// a null list, does nothing.
		int selectedIAP = int.Parse(receiver.Name);											//will parse any integer string 
		if(iapItems == null || selectedIAP < 0 || selectedIAP >= iapItems.Length)
			return;
	
        IAPBindingsAndroid.BuyProduct(iapItems[selectedIAP].SKU);
		DebugUtils.Log("Button push --> " + receiver.Name);
	}

	public void RefreshIAPView()
	{
        bool noItem = true;
		UIListView list = GetObjectByPath("tab_view_crystals.result_list") as UIListView;		//get list view object
		if(list != null)
		{
			list.RemoveAllItemData();															//remove all item data for the list view
			if(iapItems != null)
			{
				foreach(IAPItem item in iapItems)
				{
					UIListItemData data = list.CreateNewItemData();									//create new list item data
					data.ItemObject = item;															//attach item's custom data to list item		
                    noItem = false;
				}
			}
			
			list.UpdatePage();																	//update the list (paging to 0)
			
			UISprite scroll = GetObjectByPath("listview_frame.scroll") as UISprite;				//get scroll object
			if(scroll != null)
				scroll.isVisible = list.ShouldDisplayScroll();									//set display property of scroll object depending on the different
		}

        UIText noResult = GetObjectByPath("tab_view_crystals.no_item") as UIText;
        if(noResult != null)
           noResult.isVisible = noItem;
    }

    void RefreshSeasonView()
    {
		UIListView season = GetObjectByPath("tab_view_characters.season_list") as UIListView;	//get list view object
		if(season != null)
		{
			season.RemoveAllItemData();															//remove all item data for the list view
			List<string> passedSeasons = UserData.Instance.data.levelProgressData.GetPassedSeason();

			SeasonConfigContent seasonData = ContentManager.instance.findContent(ContentType.SeasonConfig) as SeasonConfigContent;

			foreach(SeasonConfigContent.Season s in seasonData.season_data)
			{
				// Only seasons with available_roll equal to 1 are listed.
				if(s.available_roll != 1)
					continue;

				SeasonItem item 																= new SeasonItem();
				item.SeasonName 																= s.bind_season;
				item.Title																		= s.product_name;
				item.Cost																		= (uint)s.getPassCrystal(passedSeasons);
				item.ItemImage																	= s.getRollSeasonImageName();
				// Locked means level progress does not hold this season. Locked entries hide the
				// cost and crystal icon and show the lock text and the dimmed image.
				item.Locked 																	= UserData.Instance.data.levelProgressData.HasSeason(s.bind_season) ? false : true;

				UIListItemData data 															= season.CreateNewItemData();		//create new list item data
				data.ItemObject 																= item;												//attach item's custom data to list item
			}

			season.UpdatePage();																//update the list (paging to 0)
			
			UISprite scroll = GetObjectByPath("listview_frame.scroll") as UISprite;				//get scroll object
			if(scroll != null)
				scroll.isVisible = season.ShouldDisplayScroll();								//set display property of scroll object depending on the different
		}
	}

    void RefreshSetView()
    {
		UIListView set = GetObjectByPath("tab_view_sets.set_list") as UIListView;				//get list view object
		bool noItemToDisplay = true;
		if(set != null)
		{
			set.RemoveAllItemData();															//remove all item info

			PackConfigContent config = ContentManager.instance.findContent(ContentType.PackConfig) as PackConfigContent;
			foreach(uint packId in config.pack_list) 											//refesh for items in the list
			{
				//Pack on specific platform
				PackContent content = (PackContent)ContentManager.instance.findContent(packId, ContentType.Pack);
				
			
				// A pack is listed only if it is available on this platform and at least one of
				// its items can still go into the bag.
				bool add = false;
				if(content.isAvailablePlatform(AppInformation.ClientPlatform))						//if the content is registered for this platform
				{
					foreach(PackContent.Item item in content.item_list)									//iterate through the list of items within the Id
					{
						if(UserData.Instance.data.bag_data.canPutInBagMore(item.id, item.type, false, true))
						{
							add = true;
							break;
						}
					}
				}
				else
					add = false;																//otherwise set our flag to false
				
				
				if(add)
				{
					UIListItemData data = set.CreateNewItemData();									//create new list data entry for each valid item
					data.ItemObject = content;														//add the corresponding content object to the list
					noItemToDisplay = false;
				}
			}
			
			set.UpdatePage();																	//update the list to start from page 0
			
			UISprite scroll = GetObjectByPath("listview_frame.scroll") as UISprite;				//get the scroll object
			if(scroll != null)
				scroll.isVisible = set.ShouldDisplayScroll();							        //show/hide, depending on the item count
		}
		
		UIText noText = GetObjectByPath("tab_view_sets.no_item") as UIText;						//get the no_item text object
		if(noText != null)
			noText.isVisible = noItemToDisplay;					                                    //show/hide according to our found list count
	}

	public override void Update()
	{
	}

	public void SwitchToTab(IAP_PAGE tabIndex)
	{
		// The old index is read before FocusOn changes it. Views are swapped only when FocusOn
		// reports success.
		IAP_PAGE oldTabIndex = (IAP_PAGE)_tab.Index;
		if(_tab.FocusOn((int)tabIndex))
		{
            switch(oldTabIndex)
            {
                case IAP_PAGE.IAP_PAGE_CRYSTAL:
                    UIObject crystal = GetObjectByName("tab_view_crystals");
                    if(crystal != null)
                        crystal.isVisible = false;
                    break;
                case IAP_PAGE.IAP_PAGE_CHARACTER:
                    UIObject cha = GetObjectByName("tab_view_characters");
                    if(cha != null)
                        cha.isVisible = false;
                    break;
                case IAP_PAGE.IAP_PAGE_SETS:
                    UIObject set = GetObjectByName("tab_view_sets");
                    if(set != null)
                        set.isVisible = false;
                    break;
            }

            switch(tabIndex)
            {
                case IAP_PAGE.IAP_PAGE_CRYSTAL:
                    // Offline, the list is cleared, and the no-internet notice replaces the
                    // no-item notice that RefreshIAPView has just shown.
                    if(Application.internetReachability == NetworkReachability.NotReachable)	//no connection, show the notice instead of the store items
                    {
                        iapItems = null;
                        RefreshIAPView();
                        UIText noInternet = GetObjectByPath("tab_view_crystals.no_internet") as UIText;
                        if(noInternet != null)
                        {
                            noInternet.LocID = "id_iap_msgbox_no_internet";
                            noInternet.isVisible = true;
                        }
                        UIText noItem = GetObjectByPath("tab_view_crystals.no_item") as UIText;
                        if(noItem != null)
                            noItem.isVisible = false;
                    }
                    else
                    {
                        UIText noInternet = GetObjectByPath("tab_view_crystals.no_internet") as UIText;
                        if(noInternet != null)
                            noInternet.isVisible = false;
                        // The list is redrawn at once with whatever iapItems already holds. The
                        // store reply refreshes it again when it arrives.
                        RequestIAPItems(null);
                        RefreshIAPView();
                    }
                    UIObject crystal = GetObjectByName("tab_view_crystals");
                    if(crystal != null)
                        crystal.isVisible = true;
					
                    break;

                case IAP_PAGE.IAP_PAGE_CHARACTER:
					if (!UserData.Instance.data.TutorialCrystal)
					{
						UserData.Instance.CrystalTutorialIsHappen
							( Localization.GetString(TutorialCrystal.NOT_ENOUGH_CRYSTAL_1)
							, Localization.GetString(TutorialCrystal.NOT_ENOUGH_CRYSTAL_2)
							);
					}
                    RefreshSeasonView();
                    UIObject cha = GetObjectByName("tab_view_characters");
                    if(cha != null)
                        cha.isVisible = true;
                    break;

				case IAP_PAGE.IAP_PAGE_SETS:
                    RefreshSetView();
                    UIObject set = GetObjectByName("tab_view_sets");
                    if(set != null)
                        set.isVisible = true;
                    break;
            }
		}
	}

	[UIMethod("GoBack")]
	public void GoBack(UIObject receiver)
	{
		if(m_Parent != null)
		{
			// A first press hides the sliding menu if it is shown. Only a press with the menu
			// hidden leaves for NewsMenu.
			if(UserData.Instance.isSlidingMenuHidden == false)							//if the sliding menu is present
				m_Parent.HideSlidingMenu();													//hide the sliding menu
			else
			{
				m_Parent.SwichViewAnimation = MainFrameScene.SwichViewAnimationType.ALPHA_FADE;	//transition, fade-in
				MainFrameSceneSwitchToView(new NewsMenu(m_Parent));								//switch to the NewsMenu
				m_Parent.HideSlidingMenu();														//force hide the sliding menu (xolution for the initial load)
				m_Parent.EnableSlidingMenu(true);												//set the sliding menu back to normal
			}
		}
	}

	[UIMethod("SwitchToCrystals")]															//crystal tab switch callback
	public void SwitchTabToCrystals(UIObject receiver)
	{
		SwitchToTab(IAP_PAGE.IAP_PAGE_CRYSTAL);
	}

	[UIMethod("SwitchToCharacters")]														//roll tab switch callback
	public void SwitchTabToCharacters(UIObject receiver)
	{
		SwitchToTab(IAP_PAGE.IAP_PAGE_CHARACTER);
	}

	[UIMethod("SwitchToSets")]																//set tab switch callback
	public void SwitchToSets(UIObject receiver)
	{
		SwitchToTab(IAP_PAGE.IAP_PAGE_SETS);
	}

	[UIMethod("OnPurchaseClicked")]															//clicked on item to purchase
	public void OnPurchaseClicked(UIObject receiver)
	{
		// A click that follows OnListViewCancelled is swallowed once and clears the flag, so the
		// end of a slide is not read as a purchase.
		if(_isSlide)																		//if the state is sliding the list view
		{
			_isSlide = false;																//simple release the slide flag and return
			return;
		}

		UIListItemData data = receiver.CustomData as UIListItemData;						//get the data of the item associated with this object
		if(data != null)																	//if there is a data
		{
			IAPItem iapItem = data.ItemObject as IAPItem;									//get the IAPItem class from the data
			if(iapItem != null)																//if there is a IAPItem data
			{
                SeedSoundManager.PlaySound(SFX_PURCHASE, 1.0f);            //play corresponding sound

                bool status = false;
                status = IAPBindingsAndroid.BuyProduct(iapItem.SKU);

                // The waiting box and isPurchasing are set only when the store accepted the
                // request. OnPurchaseComplete, OnPurchaseFailed or Resume clear them.
                if(status)
                {
                    UIWaitingMessageBox.instance.Open();
                    isPurchasing = true;
                }
                else
                {
                    Debug.Log("Buy product failed!");
                }
			}
		}
	}

	[UIMethod("OnSeasonClicked")]															//clicked on item to purchase
	public void OnSeasonClicked(UIObject receiver)
	{
		// Same slide guard as in OnPurchaseClicked.
		if(_isSlide)																		//if the state is sliding the list view
		{
			_isSlide = false;																//simple release the slide flag and return
			return;
		}

		UIListItemData data = receiver.CustomData as UIListItemData;						//get the data of the item associated with this object
		if(data != null)																	//if there is a data
		{
			SeasonItem seasonItem = data.ItemObject as SeasonItem;							//get the SeasonItem class from the data
			if(seasonItem != null)															//if there is a SeasonItem data
			{
				SeedSoundManager.PlaySound(SFX_PURCHASE, 1.0f);	        //play corresponding sound
				if(seasonItem.Locked)														//if the season is locked
				{
					//extract the number from the SeasonName(eg: Season 1),copy .Net implementation string.
					string[] seasons = seasonItem.SeasonName.Split(new string[]{" "}, StringSplitOptions.RemoveEmptyEntries);
					int index;
					// Only names of the exact form "Season N" with an integer N get the chapter
					// message. It names season N + 1 after ReNameSaesonName, so "Season 1" points
					// at the renamed "Season 2". Any other name gets the generic not-yet message.
					if(seasons.Length == 2 
					   && seasons[0].CompareTo("Season") == 0
					   && int.TryParse(seasons[1],out index))
					{
						string reSeason = UserData.Instance.data.levelProgressData.ReNameSaesonName(seasons[0]+" "+(index+1).ToString());
						//above season="Season 2", refreshSeason="Season 1.5"
						string msg = string.Format(Localization.GetString("id_common_string_unlock_chapter"), reSeason);
						UIMessageBox msgbox = new UIMessageBox(msg, UIMessageBox.ShowButton.Ok);			//message box to say not yet
						msgbox.Start();
					}
					else
					{
						UIMessageBox msgbox = new UIMessageBox(Localization.GetString("id_common_string_not_yet_unlcok"), UIMessageBox.ShowButton.Ok);			//message box to say not yet
						msgbox.Start();
					}

				}
				else
				{
					string key = seasonItem.SeasonName;											//get drop list key
					if(UserData.Instance.droppableList.ContainsKey(key))						//if there is a valid key
					{
						// _crystalCost keeps this season's cost for the confirm text and for the
						// charge after the roll.
						_crystalCost = seasonItem.Cost;											//set crystal cost to our using crystal cost
						RollCharacter(key);														//roll the character oupt
					}
					else																		//otherwise
					{
						UIMessageBox msgbox = new UIMessageBox(Localization.GetString("id_iap_comming_soon"), UIMessageBox.ShowButton.Ok);		//coming soon message
						msgbox.Start();
					}
					
				}
			}
		}
	}

	[UIMethod("OnSetClicked")]																//clicked on item to purchase
	public void OnSetClicked(UIObject receiver)
	{
		// Same slide guard as in OnPurchaseClicked.
		if(_isSlide)																		//if the state is sliding the list view
		{
			_isSlide = false;																//simple release the slide flag and return
			return;
		}
		
		UIListItemData data = receiver.CustomData as UIListItemData;						//get the data of the item associated with this object
		if(data != null)																	//if there is a data
		{
			PackContent content = data.ItemObject as PackContent;							//get the PackContent class from the data
			if(content != null)																//if there is a PackContent data
			{
				SeedSoundManager.PlaySound(SFX_PURCHASE, 1.0f);					//play corresponding sound

				ItemData item = UserData.Instance.data.bag_data.GetItemByID(ITEM_ID_CRYSTAL);	//get the crystal number


				// A missing crystal item counts as having none. Yes leads to the crystal shop.
				if(item == null || item.count < content.crystal)							//if there is not enough crystals
				{
					UIMessageBox msgbox = new UIMessageBox(Localization.GetString("id_iap_msgbox_not_enough_crystals"), UIMessageBox.ShowButton.YesNo);	//display the message
                    msgbox.SetOnYES((obj) =>
                    {
                        SwitchToTab(IAP_PAGE.IAP_PAGE_CRYSTAL);									//switch to shop page
                    });
					msgbox.Start();
				}
				else																		//otherwise
				{
					string msg = "";
					int packItems, totalItems;
					// When any counted unit or suit in the pack is already maxed in the bag, the
					// message reports how many of them are affected.
					if(GetNumberOfExistingItemInPack(content.item_list, out packItems, out totalItems))
					{
						msg = string.Format(Localization.GetString("id_iap_msgbox_purchase_set2"), packItems, totalItems, content.crystal);
					}
					else
					{
						msg = string.Format(Localization.GetString("id_iap_msgbox_purchase_set"), content.crystal, content.product);
					}
					UICrystalMessageBox confirmMsgbox = new UICrystalMessageBox(msg);							//display message
                    confirmMsgbox.SetOnYES((obj) =>
                    {
						UIWaitingMessageBox.instance.Start();									//display the waiting message
						// Rewards from every pack item are collected into one message, which is
						// shown after the loop.
						MessageData.ResetMessageData();											//reset the reward message data. all rewards will be packed within the single message
						
						foreach(PackContent.Item ItemContents in content.item_list)				//iterate ithrough the purchased items
						{
							if(ItemContents.type == ITEM_TYPE_UNIT)
							{
								InGameContentInfo unitInfo = ContentManager.instance.getUnitInfo(ItemContents.id);
								// Attack and defence units are added as new units and stock units
								// as counted items. The expand-slots id is checked only for units
								// of any other subtype.
								if(unitInfo.subType == UNIT_SUBTYPE_ATTACK || unitInfo.subType == UNIT_SUBTYPE_DEFENCE)	//purchased new unit
								{
									if(UserData.Instance.data.bag_data.AddNewUnit(ItemContents.id, true, true))			//when it is not disabled
									{
										// The logged per-item cost is the crystal price divided by
										// the item count in integer arithmetic, so 10 crystals
										// over 3 items logs 3 each. The division runs only inside
										// this loop, so an empty pack never divides by zero.
										LogData.LogCharacterGot(ItemContents.id, "PurchaseSet", (uint)(content.crystal / content.item_list.Count));	//Log the acquisition
									}
								}
								else if(unitInfo.subType == UNIT_SUBTYPE_STOCK)							//purchased stocks
								{
									UserData.Instance.data.bag_data.AddItem(ItemContents.id, ItemContents.count, true);				//add to the bag
								}
								else if(unitInfo.id == UNIT_ID_EXPAND_SLOTS)							//purchased expanded storage
								{
									UserData.Instance.data.team_data.ExpandSlots(ItemContents.count, true);		//expand the storage team size
								}
							}
							else if(ItemContents.type == ITEM_TYPE_SUIT &&									//purchased suit
							   UserData.Instance.data.bag_data.AddNewSuit(ItemContents.id, false, true))		//do it
							{
								LogData.LogSuitGot(ItemContents.id, "PurchaseSet", (uint)(content.crystal / content.item_list.Count));	//log it		
							}
						}
						
						UIWaitingMessageBox.instance.Close();									//close the waiting bar
						MessageData.ShowMessageBox();											//show the consolidated reward messages

						Dictionary<string, object> purchaseParams = new Dictionary<string, object>();
                        purchaseParams.Add("packid", content.id.ToString());
						// Crystals are taken after the items are added. Then user data is saved
						// and the list rebuilt, which drops packs that no longer hold anything the
						// bag can take.
						UserData.Instance.data.bag_data.ConsumeCrystal((uint)content.crystal, BagData.UseCrystalType.ROLLSET, purchaseParams.toJson());				//consume the crystal number
						UserData.Instance.Save(true);											//save userdata
						RefreshSetView();														//refresh the list
                        UserData.Instance.data.ChosePerk.ShowNoticeBox(UserData.Instance.data.ChosePerk.CalculateUnlockNormalNumber());     //Unlock the new unlocked items ,then show the NoticeNewUnit
                    });
					confirmMsgbox.Start();
				}
			}
		}
	}


	/// <summary>
	/// Counts only attack and defence units and suits. totalItems is the number counted and
	/// foundItems those the bag cannot take more of. Units pass true as the last canPutInBagMore
	/// argument and suits pass false. Returns true when foundItems is above zero.
	/// </summary>
	private bool GetNumberOfExistingItemInPack(List<PackContent.Item> packItemList, out int foundItems, out int totalItems)
	{
		foundItems = 0;
		totalItems = 0;

		foreach (PackContent.Item packItem in packItemList)
		{
			if (packItem.type == ITEM_TYPE_UNIT)
			{
				InGameContentInfo characterInfo = ContentManager.instance.getUnitInfo(packItem.id);	//Avatar type (do not include hidden)
                if(characterInfo.subType == UNIT_SUBTYPE_ATTACK || characterInfo.subType == UNIT_SUBTYPE_DEFENCE)
                {
                    if(!UserData.Instance.data.bag_data.canPutInBagMore(packItem.id, ITEM_TYPE_UNIT, false, true))
                    {
                        foundItems++;
                    }
                    totalItems++;
                }
            }
			else if (packItem.type == ITEM_TYPE_SUIT)
			{
                if(!UserData.Instance.data.bag_data.canPutInBagMore(packItem.id, ITEM_TYPE_SUIT, false, false))
                {
                    foundItems++;
                }
				totalItems++;
			}
		}

		return foundItems > 0 ? true : false;
	}


	[UIMethod("OnListViewCancelled")]
	public void OnListViewCancelled(UIObject receiver)										//called when an sliding action is performed
	{
		_isSlide = true;																	//ensure that sliding is flagged
	}

	/// <summary>
	/// Expects seasonKey to exist in droppableList and _crystalCost to hold that season's cost.
	/// OnSeasonClicked checks the key and sets the cost before calling.
	/// </summary>
	public void RollCharacter(string seasonKey)												//actual roll character process
	{
		if(_isInTardis)																		//if the tardis is in progress, just return (prevent spamming)
			return;



        // Counted on every call that passes the Tardis guard, before the crystal check.
        UserData.Instance.data.NumberOfGachaPlayed++;

        ItemData item = UserData.Instance.data.bag_data.GetItemByID(ITEM_ID_CRYSTAL);		//find the crystal item number
        if(item == null || item.count < _crystalCost)										//if we do not have enough crystal
        {
			UIMessageBox msgbox = new UIMessageBox(Localization.GetString("id_iap_msgbox_not_enough_crystals"), UIMessageBox.ShowButton.YesNo);			//display message that there is not enough crystal
            msgbox.SetOnYES((obj) => {
                SwitchToTab(IAP_PAGE.IAP_PAGE_CRYSTAL);						//go to crystal shop when the user clicked the yes button
            });
			msgbox.Start();
        }
        else																				//otherwise
        { 
            // The attempt limit is the number of enabled drops before any are removed, so each
            // drop can be discarded at most once per roll.
            int reverseRollCount = UserData.Instance.droppableList[seasonKey].enableList.Count;	//get the total changes count
            InGameContentInfo rolledItem = null;												//the actual result object


            List<ChanceItem> chanceitems = new List<ChanceItem >();
            GenerateRandomList(seasonKey, chanceitems);


            // After this loop rolledItem is non-null only if the loop ended on the break. Running
            // out of attempts, or drawing from an empty list, leaves it null.
            for (int i = 0; i < reverseRollCount; ++i)
            {
                rolledItem = GetRandomItem(chanceitems);												//roll the item out
                if (rolledItem != null)
                {
                    // A drop the bag cannot take more of is removed from the season's enable list
                    // for good, under the key "id##mainType". The distribution is then rebuilt
                    // without it.
                    if (!UserData.Instance.data.bag_data.canPutInBagMore(rolledItem.id, rolledItem.mainType, false, false))  //if the item is already predefined amount of copies
                    {
                        string enablelistKey = rolledItem.id.ToString() + "##" + rolledItem.mainType.ToString();
                        UserData.Instance.droppableList[seasonKey].enableList.Remove(enablelistKey);
                        chanceitems.Clear();
                        GenerateRandomList(seasonKey, chanceitems);
                        rolledItem = null;
                    }
                    else
                        break;
                }
            }

            // Checked after the removals above, so a roll that discards the last enabled drop
            // reports the whole collection as complete.
            if(UserData.Instance.droppableList[seasonKey].enableList.Count == 0)				//if there is no enable item in the drop list
			{
				UIMessageBox msgbox = new UIMessageBox(Localization.GetString("id_iap_msgbox_collect_all"), UIMessageBox.ShowButton.Ok);		//display a message
				msgbox.Start();
			}
            else if (rolledItem == null)                                                        //if the rolled result failed, do nothing
            {             
                UIMessageBox msgbox = new UIMessageBox(Localization.GetString("id_iap_nothing_to_be_rolled"), UIMessageBox.ShowButton.Ok);		//display a message
				msgbox.Start();
            }
            else                                                                                //otherwise
            {
				// No crystals are taken here. They are consumed in UpdateBagWithNewItem only after
				// the item has been added to the bag.
				string msg = string.Format(Localization.GetString("id_iap_msgbox_purchase"), _crystalCost);	//display message
                UICrystalMessageBox confirmMsgbox = new UICrystalMessageBox(msg);			                //create message box with crystal icon
                // Units and suits take the same path into PlayTardis; any other main type does
                // nothing on Yes.
                confirmMsgbox.SetOnYES((obj)=> {
                    if (rolledItem.mainType == ITEM_TYPE_UNIT)								//if we rolled unit
                    {
                        DebugUtils.Log("Rolling: Got Unit " + rolledItem.id);
                        PlayTardis(rolledItem);															//do the rolling
                    }
                    else if(rolledItem.mainType == ITEM_TYPE_SUIT)						//if we rolled suit
                    {
                        DebugUtils.Log("Rolling: Got Suit " + rolledItem.id);
                        PlayTardis(rolledItem);															//do the rolling
                    }
                });
                confirmMsgbox.Start();
			}
        }
    }

	//tardis rolling animation
	protected void PlayTardis(InGameContentInfo item)
	{
        // The back button is disabled before the guard and is re-enabled only by HideRollResult.
        UIBackButtonManager.EnableBackButton(false);
        if(_isInTardis)
			return;

		// Set before the prefab loads so that a second roll cannot start. It is cleared only in
		// HideRollResult.
		_isInTardis = true;
		
		GameObject Tardis = Resources.Load(TARDIS_PREFAB_PATH) as GameObject;			//Load prefab
		if(Tardis != null)
		{
			GameObject newTardis = UnityEngine.Object.Instantiate(Tardis) as GameObject;										//Instantiate prefab
			
			if(newTardis != null)
			{
                newTardis.GetComponent<TardisAnimation>().TardisObject = newTardis;
                newTardis.GetComponent<TardisAnimation>().OnTardisAnimaitonComplete += () => 
                {
                    newTardis.GetComponent<TardisAnimation>().TardisObject = null;			//Force to remove animation from game
                    SeedSoundManager.PlaySound(SFX_BIG_BUTTON_ACTIVATE, 1.0f);
                };

				newTardis.SetActive(true);															//Set the tardis active
				newTardis.gameObject.transform.position = new Vector3(-720f, 0f, 0f);				//Left off screen
			}
		}
		// Shown whether or not the Tardis prefab was found and instantiated.
		UIObject resultBg = GetObjectByName("roll_result_bg");									//the result shows with or without the Tardis prefab
		if(resultBg != null)
			resultBg.isVisible = true;															//show the roll result
		m_Parent.EnableSlidingMenu(false);														//Disable sliding menu
		PrepareAndShowResult(item, false);														//Add to bag and so forth
	}

	/// <summary>
	/// Crystals are charged only when the add succeeds. On failure an error box is shown and
	/// nothing is charged. User data is saved in both cases.
	/// </summary>
	private void UpdateBagWithNewItem(InGameContentInfo item)
	{
		if(item != null)
		{
			if (item.mainType == ITEM_TYPE_UNIT)
			{
                if (UserData.Instance.data.bag_data.AddNewUnit(item.id, false, true))		//add the unit to the bag
				{
					UserData.Instance.data.bag_data.ConsumeCrystal(_crystalCost, BagData.UseCrystalType.ROLLCHARACTER);		//consume crystal
                    LogData.LogCharacterGot(item.id, "Purchase", _crystalCost);				//Log the character acquisition
					
					FlurryBindings.LogEventParams("Rolling", item.id + ",CharacterRollId," + _crystalCost + ",CrystalSpent");	//flurry log data
				}
				else
				{
					FlurryBindings.LogError("RollingErrorUnit01", "AddNewUnit FALSE");		//log error to flurry
					LogData.LogMessageKVP("RollingErrorUnit01", "AddNewUnit FALSE");		
					UIMessageBox msgbox = new UIMessageBox(Localization.GetString("id_iap_error_occured") + System.Environment.NewLine + "Please try again.", UIMessageBox.ShowButton.Ok);		//display error message
					msgbox.Start();
				}
            }
            else if (item.mainType == ITEM_TYPE_SUIT)										//for acquiring suit
			{
				if (UserData.Instance.data.bag_data.AddNewSuit(item.id, false, false))		//add the suit to the bag
				{
					UserData.Instance.data.bag_data.ConsumeCrystal(_crystalCost, BagData.UseCrystalType.ROLLCHARACTER);		//consume the crystal
					LogData.LogSuitGot(item.id, "Purchase", _crystalCost);					//Log the Suit acquisition
					
					FlurryBindings.LogEventParams("Rolling", item.id + ",SuitRollId," + _crystalCost + ",CrystalSpent");	//log to Flurry
				}
				else
				{
					FlurryBindings.LogError("RollingErrorSuit01", "AddNewSuit FALSE");		//Log error to Flurry
					LogData.LogMessageKVP("RollingErrorSuit01", "AddNewSuit FALSE");
					UIMessageBox msgbox = new UIMessageBox(Localization.GetString("id_iap_error_occured") + System.Environment.NewLine + "Please try again.", UIMessageBox.ShowButton.Ok);			//Display error message
					msgbox.Start();
				}
			}
			
			UserData.Instance.Save(true);													//save updated user data to disk
		}
	}

	//actual process to show the rolling result, assume all parameter validated
	protected void PrepareAndShowResult(InGameContentInfo item, bool isReEntry)
	{
		// When the unit or suit content is not loaded yet, this queues its load, keeps the item in
		// _inGameItemInfo and returns. LoadingProgressCallBack then calls it again with isReEntry
		// true. On re-entry, content that is still missing only logs an error, which stops the
		// load-and-retry cycle. The bag update and crystal charge happen only on the pass that
		// shows the result.
		if(item != null)
		{
			bool isResource = false;														//flag to check whether the item count has resource instance in the game

			string image_name = "item02_temp";												//default image name
			string text_display = "Null...ID: " + item.id;

			if (item.mainType == ITEM_TYPE_UNIT)
			{
				UnitContent content = ContentManager.instance.findContent(item.id, ContentType.Unit) as UnitContent;							//find the unit instance
				if(content != null)																										//if unit instance is in the game
				{
					image_name = content.getImageName();																				//get image name to load
					text_display = "Received \n" + content.name;																		//show who is unlocked
					isResource = true;																									//mark a flag that the resource is already loaded
                }
				else																									//if the unit is not in the game
				{
					if (!isReEntry)																						//if it is the first entry
					{
						ContentManager.instance.addLoadFile(item.id, ContentType.Unit, true);							//load the unit contents
						ContentManager.instance.load(false, true);														//sync loading
						ContentManager.notifyProgress += LoadingProgressCallBack;										//register loading callback
						_inGameItemInfo = item;																			//preserve the item object
					}
					else
					{
						DebugUtils.LogError("Could load UNIT with id: " + item.id);											//second load yet, could not find object. Message check
					}
					
					return;																								//return
				}
			}
            else if (item.mainType == ITEM_TYPE_SUIT)                                                                 //for suit
			{
				SuitContent content = ContentManager.instance.findContent(item.id, ContentType.Suit) as SuitContent;	//find the suit instance
				if(content != null)																						//if the suit instance is in the game
				{
					image_name = content.getImageName();																				//get image name to show
					text_display = "Received New Suit \n";
					isResource = true;																									//mark the flag that the resource is already loaded
				}
				else																									//if the suit is not loaded yet
				{
					if (!isReEntry)																						//if the process is first itration(since reentry mean delayed load triggered by resource finishing is done
					{																									//we have to prevent endless loop , by multiple loading and refreshing
						ContentManager.instance.addLoadFile(item.id, ContentType.Suit, true);							//load suit contents
						ContentManager.instance.load(false, true);														//sync loading
						ContentManager.notifyProgress += LoadingProgressCallBack;										//register callback
						_inGameItemInfo = item;																			//preserve the item object
					}
					else
					{
						DebugUtils.LogError("Could load SUITE with id: " + item.id);										//error,second load yet, could not find object. Message check
					}
					return;																								//return
				}
			}

			// Reached when the item's content was found, or when its main type is neither unit nor
			// suit; the latter shows the default image and the "Null..." text.
			GetObjectByName("roll_result").isVisible = true;										//show the roll result
			UISprite image = GetObjectByPath("roll_result.roll_result_object") as UISprite;			//get the roll result image object
			if(image != null)
			{
				if(isResource)																		//if there is resource on process
					ResourceManager.HelperLoadTexture(image, image_name);							//use helper function to load image
				else																				//otherwise
					image.ImageSource = image_name;													//set the image source
			}

			UIText text = GetObjectByPath("roll_result.roll_result_text") as UIText;                //get the roll result text object
			if(text != null)
				text.Text = text_display;															//set the actual displaying name
		
			// Runs after the result is displayed. For a main type other than unit or suit only the
			// save happens.
			UpdateBagWithNewItem(item);															//update player's bag with new item
		}
	}

	//for the loading list count for delayed loading only
	private void LoadingProgressCallBack(int remainCount, string file)
	{
		// Only the final notification, with nothing left to load, acts; earlier progress calls are
		// ignored.
		if(remainCount == 0)																	//if all content loading done
		{
			ContentManager.notifyProgress -= LoadingProgressCallBack;							//release the delegate registration
			if(_inGameItemInfo != null)															//check for cross over
				PrepareAndShowResult(_inGameItemInfo, true);									//re-enter preparing result function afer the resource is loaded
		}
	}

	[UIMethod("HideRollResult")]
	public void HideRollResult(UIObject receiver)
	{
		// Acts only while a roll result is up, so repeated presses do nothing.
		if(_isInTardis)																			//if the tardis animation is in progress
		{
            GetObjectByName("roll_result_bg").isVisible = false;                                //hide the roll result
			GetObjectByName("roll_result").isVisible = false;									//hide the roll result
			_isInTardis = false;																//mark the flag out of the tardis process
			m_Parent.EnableSlidingMenu(true);													//set the sliding menu back
            UIBackButtonManager.EnableBackButton(true);

            UserData.Instance.data.ChosePerk.ShowNoticeBox(UserData.Instance.data.ChosePerk.CalculateUnlockNormalNumber());     //Unlock the new unlocked items ,then show the NoticeNewUnit
        }
    }
    /// <summary>
    /// Builds a cumulative distribution over the season's enabled drops. Each entry's chance is the
    /// running total up to and including it, and every total is divided by the grand total at the
    /// end. Suits take part only once the companion bag holds at least COMPANION_BAG_MAX units. An
    /// entry whose base chance is zero is skipped even when a season bonus would make it positive.
    /// </summary>
    private void GenerateRandomList(string seasonKey, List<ChanceItem> chanceitems)
    {

        if (chanceitems == null)
        {
            return;
        }

        //find season addition chance
        SeasonConfigContent.Season seasonData = null;
        SeasonConfigContent content = ContentManager.instance.findContent(ContentType.SeasonConfig) as SeasonConfigContent;
        if (content != null)
        {
            seasonData = content.getSeasonData(seasonKey);
        }

        bool characterfull = UserData.Instance.data.bag_data.CompanionUnit.Count >= COMPANION_BAG_MAX;			//indicator if the unit bag is full
        // Example: weights 2, 3 and 5 give running totals 2, 5 and 10, which become 0.2, 0.5 and
        // 1.0 after the final division.
        float sumChance = 0;
        foreach (KeyValuePair<string, DropContentInfo> goinfo in UserData.Instance.droppableList[seasonKey].enableList)           //for each items in the drop list for the season
        {
            if (characterfull || goinfo.Value.info.mainType != ITEM_TYPE_SUIT)				//suits are only enlisted when the unit bag is full
            {
                // The season bonus is added on top of the base chance. Units get it by their first
                // attribute and suits by the flat pa_suit value. Without season data only the base
                // chance counts.
                float iteminfochance = goinfo.Value.getChance();
                if (goinfo.Value.getChance() > 0)																		//ignore chance with 0.0f
                {

                    if (seasonData != null)
                    {
                        if (goinfo.Value.info.mainType == ITEM_TYPE_UNIT)												// if the item is character
                        {
                            if (goinfo.Value.info.attributes.Count >= 1)																	//total list available
                                iteminfochance += seasonData.getAdditionRollChance((uint)goinfo.Value.info.attributes[0]);			//get season addtion chance () depending on their tags
                        }
                        else if (goinfo.Value.info.mainType == ITEM_TYPE_SUIT)                                                                            //if the item is suit
                        {
                            iteminfochance += seasonData.pa_suit;																//get season addition chance for the suit
                        }
                    }

                    sumChance += iteminfochance;
                    ChanceItem chanceitem = new ChanceItem();
                    // Stores the running total, not the entry's own weight. GetRandomItem relies
                    // on the list being in ascending order.
                    chanceitem.chance = sumChance;
                    chanceitem.item = goinfo.Value.info;
                    chanceitems.Add(chanceitem);																	//add the next total pick chance to the list -- In CSV this would be 0/1, 0.09/2, 0.72/3, 0.19/4 (sum of chance upto that point)
                }
            }
        }

        //devide by total probility
        for (int i = 0; i < chanceitems.Count; i++)
        {
            // The last entry holds exactly sumChance, so it becomes 1.0. With no entries this loop
            // does not run, so a zero total is never divided.
            chanceitems[i].chance = chanceitems[i].chance / sumChance;
        }

    }

    /// <summary>
    /// Picks the first entry whose cumulative chance is above a uniform draw in [0, 1). Because the
    /// last entry is 1.0, a non-empty list always yields an item, and an empty list yields null.
    /// With 0.2, 0.5 and 1.0, a draw of 0.37 picks the second entry.
    /// </summary>
    private InGameContentInfo GetRandomItem(List<ChanceItem> chanceitems)
    {
        double val = random.NextDouble();
        DebugUtils.Log("start random: " + val + ", total: "+chanceitems.Count);
        foreach (ChanceItem chanceitem in chanceitems)
        {
            DebugUtils.Log("Chance: " + chanceitem.chance );
            if (val < chanceitem.chance)
                return chanceitem.item;
        }
        return null;
    }

    /// <summary>
    /// Coming back to this view while a purchase is pending drops the waiting box and the pending
    /// flag. The purchase callbacks close the box as well.
    /// </summary>
    public override void Resume()
    {
        if(isPurchasing)
        {
            UIWaitingMessageBox.instance.Close();
            isPurchasing = false;
        }
        base.Resume();
    }


    /// <summary>
    /// Handlers are added on each call and removed on either outcome, so each call is matched by
    /// one removal.
    /// </summary>
    public void RestorePurchase(string sku)
    {
        IAPBindingsAndroid.OnRestoreComplete += OnRestoreComplete;
        IAPBindingsAndroid.OnRestoreFailed += OnRestoreFailed;
        IAPBindingsAndroid.RestorePurchases();
    }

    public void OnRestoreComplete(Dictionary<string, List<string>> purchases)
    {
        IAPBindingsAndroid.OnRestoreComplete -= OnRestoreComplete;
        IAPBindingsAndroid.OnRestoreFailed -= OnRestoreFailed;
        DebugUtils.Log("[InAppPurchaseMenu] OnRestoreComplete: " + purchases);
    }

    public void OnRestoreFailed(string result)
    {
        IAPBindingsAndroid.OnRestoreComplete -= OnRestoreComplete;
        IAPBindingsAndroid.OnRestoreFailed -= OnRestoreFailed;
        DebugUtils.Log("[InAppPurchaseMenu] OnRestoreFailed with result: " + result);
    }
};
