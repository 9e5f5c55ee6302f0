/*
 * Holds a list of item data and a pluggable renderer that draws it, and adds drag and momentum
 * scrolling. TouchBegan stops coasting. TouchMoved forwards each drag delta to the renderer's
 * Slide, tracks a smoothed momentum, and cancels pressed buttons once the vertical drag passes a
 * threshold. TouchEnded starts coasting if the momentum is large enough. While on stage,
 * HandleUpdate keeps sliding with decaying momentum until it drops below a minimum, then calls
 * SlideMomentumTerminate. Serialize stores the renderer in a child node tagged with its class name
 * and, on load, recreates it by that name.
 */
using System;
using UnityEngine;
using System.Collections.Generic;
using GalriVo.Utility;

namespace GalriVo.UIFramework
{
	/// <summary>
	/// id is the list count at creation, so it matches the item's index only while items are added
	/// and cleared through CreateNewItemData and RemoveAllItemData.
	/// </summary>
	public class UIListItemData
	{
		public int id;
		public object ItemObject;
		public bool isEnabled = true;
	}
	
	public class UIListView : UIObject
	{
		/// <summary>
		/// Only stored and returned here; scrolling does not update it.
		/// </summary>
		private Vector2 m_ScrollPosition = new Vector2(0,0);
		/// <summary>
		/// Trails the finger's y, closing half the gap on each move. Momentum is the finger's
		/// distance ahead of it.
		/// </summary>
		private float m_LerpTowardPos;
		/// <summary>
		/// Ensures the cancel broadcast happens at most once per touch.
		/// </summary>
		private bool m_TouchCancelled;
		
		private UIListViewRenderer m_Renderer;
		private List<UIListItemData> m_ItemDataList = new List<UIListItemData>();
		
		// for Momentum		
		private Vector2 m_LastMousePos = new Vector2(0,0);
		private Vector2 m_BeganMousePos = new Vector2(0,0);
		
		/// <summary>
		/// Vertical distance from the touch start at which pressed buttons are cancelled.
		/// </summary>
		private float m_MoveThreshold = 3.0f;
		private bool m_startMomentum = false;
		private float m_Momentum = 0.0f;
		/// <summary>
		/// Momentum is multiplied by this on each update. From 10 it falls below 0.1 after about 90
		/// updates.
		/// </summary>
		private float MomentumDrag = 0.95f;
		private float MinMomentumUpdateValue = 0.1f;
		/// <summary>
		/// The least absolute momentum at touch end that starts coasting.
		/// </summary>
		private float MinRequiredMomentumValue = 3.0f;		

		public UIListView(): base()
		{
			RegisterMouseEventHandler();
		}

		public UIListView(UIListView rhs) : base(rhs)
		{
			// This constructor only sets up the mouse handler; it does not copy the renderer or
			// the items.
			RegisterMouseEventHandler();
		}

		public UIListViewRenderer ListViewRenderer 
		{
			get 
			{
				return m_Renderer;
			}
			set 
			{
				m_Renderer = value;
			}
		}
		
		public bool IsActiveSlide
		{
			get;set;
		}
		public Vector2 ScrollPosition 
		{
			get 
			{ 
				return m_ScrollPosition; 
			}
			set 
			{ 
				m_ScrollPosition = value; 
			}
		}

		public List<UIListItemData> ItemDataList
		{
			get {
				return m_ItemDataList;
			}
		}
		
		/// <summary>
		/// Return the item data at the given index
		/// </summary>
		/// <returns>
		/// The index at item data.
		/// </returns>
		/// <param name='index'>
		/// Item index.
		/// </param>
		public UIListItemData GetItemDataAtIndex(int index)
		{
			if (index >=0 && index < m_ItemDataList.Count)
			{
				return m_ItemDataList[index];
			}
			return null;
		}
		
		public int GetIndexAtItemData(UIListItemData item)
		{
			if (item != null)
			{
				return m_ItemDataList.IndexOf(item);
			}
			return -1;
		}

		public override bool Serialize (XMLNode node, bool isSaving)
		{
			if (isSaving)
			{
				if (m_Renderer != null)
				{
					XMLNode rendererNode = new XMLNode();
					if (rendererNode != null)
					{
						rendererNode.tagName = "UIListViewRenderer";
						node.children.Add(rendererNode);
						
						// The namespace prefix is stripped; loading passes this name to
						// UIFrameworkObjectCreator.CreateObject.
						rendererNode.attributes["class"] = m_Renderer.GetType().ToString().Replace("GalriVo.UIFramework.", string.Empty);
						
						m_Renderer.Serialize(rendererNode, isSaving);
					}
				}


				// After the base writes its children, the renderer's item layer is removed so it
				// is not saved as an ordinary child. Only the first UIClippingObject found is
				// checked.
				if (base.Serialize(node, isSaving))
				{
					XMLNode objectListNode = node.FindChildNode("UIObjectList");
					XMLNode objectNode = objectListNode !=null ? objectListNode.FindChildNode("UIClippingObject") : null;

					if (objectNode != null && objectNode.attributes["name"] == "list_view_render_object_layer")
					{
						objectListNode.children.Remove(objectNode);
					}
				
					return true;
				}
			}
			else
			{
				XMLNode rendererNode = node.FindChildNode("UIListViewRenderer");
				string className;
				if (rendererNode != null && rendererNode.attributes.TryGetValue("class", out className))
				{
					// An existing renderer is reused; a newly created one is told its owner before
					// it is deserialized.
					if (m_Renderer == null)
					{
						m_Renderer = UIFramework.UIFrameworkObjectCreator.CreateObject(className) as UIListViewRenderer;
						if (m_Renderer != null)
						{
							m_Renderer.SetOwner(this);
						}
					}
					
					if (m_Renderer != null)
					{
						if (!(m_Renderer.Serialize(rendererNode, isSaving)))
						{
							DebugUtils.LogError("Failed to serialize renderer");
							return false;
						}
					}
					else
					{
						DebugUtils.LogError("Couldn't find renderer class : " + className);
						return false;
					}
				}
				return base.Serialize(node, isSaving);
			}
			// Reached only when saving and base.Serialize returns false.
			return false;
		}

		public override bool Publish (XMLNode node, bool isSaving)
		{
			return base.Publish (node, isSaving);
		}

		public override UIObject Clone ()
		{
			return new UIListView(this);
		}

		public override void HandleAddedToStage ()
		{
			// Subscribing only while on stage keeps momentum updates off when the list is not
			// shown.
			Futile.instance.SignalUpdate += HandleUpdate;
			
			base.HandleAddedToStage ();
		}
		
		public override void HandleRemovedFromStage ()
		{
			Futile.instance.SignalUpdate -= HandleUpdate;
			
			base.HandleRemovedFromStage ();
		}
		
		public void SetOnDrawEachItem(Action<UIObject> handler)
		{
			if (m_Renderer != null)
			{
				m_Renderer.SetOnDrawEachItem(handler);
			}
		}
		
		public void SetOnRestoreEachItem(Action<UIObject> handler)
		{
			if (m_Renderer != null)
			{
				m_Renderer.SetOnRestoreEachItem(handler);
			}
		}
		
		public void SetOnUpdateScroll(Action<float> handler)
		{
			if (m_Renderer != null)
			{
				m_Renderer.SetOnUpdateScroll(handler);
			}
		}

		public void SetSlideMomentumTerminate(Action<float> handler)
		{
			if (m_Renderer != null)
			{
				m_Renderer.SetSlideMomentumTerminate(handler);
			}
		}
		
		/// <summary>
		/// 创建ItemData
		/// </summary>
		/// <returns>
		/// The newly created item data.
		/// </returns>
		public UIListItemData CreateNewItemData()
		{
			UIListItemData itemData = new UIListItemData();
			if (itemData != null)
			{
				// The count is read before adding, so ids run 0, 1, 2 and so on.
				itemData.id = m_ItemDataList.Count;
				
				m_ItemDataList.Add(itemData);
			}
			return itemData;
		}
		
		public void RemoveAllItemData()
		{
			m_ItemDataList.Clear();
		}
		
		/// <summary>
		/// Update Renderer To Page Rendering
		/// </summary>
		/// <param name='page'>
		/// Page.
		/// </param>
		public void UpdatePage(int page = 0)
		{
			if (page < 0)
				page = 0;
			
			if (m_Renderer != null)
			{
				// Zeroed momentum makes the next HandleUpdate end any running coast and call
				// SlideMomentumTerminate.
				m_Momentum = 0.0f;
				
				m_Renderer.DrawPage(page);
			}
		}
		
		/// <summary>
		/// Invalidate this instance.
		/// </summary>
		public void Invalidate()
		{
			if (m_Renderer != null)
			{
				m_Renderer.Invalidate();
			}
		}
		
		/// <summary>
		/// Draw Object at the specified scroll rate
		/// </summary>
		/// <param name='rate'>
		/// Rate.
		/// </param>
		public void ShowItemAtScrollRate(float rate)
		{
			// Clamps the rate to the range 0 to 1.
			rate = Mathf.Max(0, rate);
			rate = Mathf.Min(1.0f, rate);
			
			if (m_Renderer != null)
			{
				m_Renderer.DrawAtScrollRate(rate);
			}		
		}
		
		/// <summary>
		/// Shows the item at index.
		/// </summary>
		/// <param name='itemIndex'>
		/// Item index.
		/// </param>
		public void ShowItemAtIndex(int itemIndex)
		{
			if (m_Renderer != null)
			{
				m_Renderer.DrawAtIndex(itemIndex);
			}		
		}
		
		/// <summary>
		/// Determines whether this instance should display scroll.
		/// </summary>
		/// <returns>
		/// <c>true</c> if this instance should display scroll; otherwise, <c>false</c>.
		/// </returns>
		public bool ShouldDisplayScroll()
		{
			return m_Renderer.ShouldDisplayScroll();
		}

		/// <summary>
		/// Renders the next page.
		/// </summary>
		public void NextPage()
		{
			m_Renderer.NextPage();
		}

		/// <summary>
		/// Renders the previous page.
		/// </summary>
		public void PreviousPage()
		{
			m_Renderer.PreviousPage();
		}
		
		private void RegisterMouseEventHandler()
		{
			IsActiveSlide = true;
			// Existing handlers are cleared first, so this is the only one.
			this.UnregisterAllEventHandler();
			
			UIMouseEventHandler mouseHandler = new UIMouseEventHandler();
			if (mouseHandler != null)
			{
				mouseHandler.Receiver = this;
				
				mouseHandler.OnTouchBegan += HandleListViewMouseEvent;
				mouseHandler.OnTouchMoved += HandleListViewMouseEvent;
				mouseHandler.OnTouchEnded += HandleListViewMouseEvent;
				
				this.RegisterEventHandler(mouseHandler);
			}						
		}
		
		
		private void HandleUpdate()
		{
			if (m_startMomentum && m_Renderer != null)
			{
				if (Mathf.Abs(m_Momentum) > MinMomentumUpdateValue)
				{
					// Coasting moves only vertically, at twice the momentum.
					m_Renderer.Slide(new Vector2(0, m_Momentum * 2));

					m_Momentum *= MomentumDrag;
				}
				else
				{
					m_startMomentum = false;
					m_Momentum = 0;
					m_Renderer.SlideMomentumTerminate();
				}
			}			
		}
		
		private void HandleListViewMouseEvent(UIObject receiver, UIMouseEvent uiEvent)
		{
			if (uiEvent != null)
			{
				switch (uiEvent.State)
				{
				case UIMouseEvent.MouseStates.TouchBegan:
					m_LastMousePos = uiEvent.MousePoint;
					m_BeganMousePos = uiEvent.MousePoint;
					
					m_LerpTowardPos = uiEvent.MousePoint.y;
					
					m_startMomentum = false;

					if (m_Renderer != null)
					{
						// A new touch stops coasting before the renderer hears of it.
						m_Renderer.OnTouchDown(uiEvent.MousePoint);
					}
					break;
				case UIMouseEvent.MouseStates.TouchMoved:
					if (m_Renderer != null && IsActiveSlide)
					{
						// Passes the delta since the last event on both axes.
						m_Renderer.Slide(uiEvent.MousePoint - m_LastMousePos);
						
						m_LastMousePos = uiEvent.MousePoint;
						
						// From 100 with the finger at 120, the lerp gives 110 and the momentum is
						// 10.
						m_LerpTowardPos = Mathf.Lerp(m_LerpTowardPos, uiEvent.MousePoint.y, 0.5f);
						m_Momentum = uiEvent.MousePoint.y - m_LerpTowardPos;
						
						// Cancel Mouse Events
						if (Math.Abs((uiEvent.MousePoint - m_BeganMousePos).y) >= m_MoveThreshold && !m_TouchCancelled)
						{
							m_TouchCancelled = true;
							
							if (m_Renderer.ListViewItemObjectLayer != null)
							{
								m_Renderer.ListViewItemObjectLayer.BroadCastEvent(new UIButtonEvent(UIButtonEvent.ButtonStates.ButtonCancelled));
							}
						}
					}				
					break;
				case UIMouseEvent.MouseStates.TouchEnded:
					// Below the minimum, momentum is zeroed so it does not leak into the next
					// touch.
					if (Math.Abs(m_Momentum) >= MinRequiredMomentumValue)
					{
						m_startMomentum = true;
					}	
					else
					{
						m_Momentum = 0;
					}
					m_TouchCancelled = false;

					if (m_Renderer != null)
					{
						m_Renderer.OnTouchUp(uiEvent.MousePoint);
					}
					break;
				}
			}
		}
	}
}
