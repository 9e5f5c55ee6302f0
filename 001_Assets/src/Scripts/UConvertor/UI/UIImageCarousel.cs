using System;
using UnityEngine;
using System.Collections.Generic;
using GalriVo.Utility;

namespace GalriVo.UIFramework
{
	/// <summary>
	/// Horizontal carousel that reuses a fixed chain of show_num item objects. When an edge item is
	/// about to leave the view, its node moves to the other end and takes the neighbouring data. At
	/// either end of the data, items can overshoot by up to Limit_FLEX_BOUND and then ease back
	/// over 0.5 s.
	/// </summary>
	public class UIImageCarousel : UIListViewRenderer
	{
		/// <summary>
		/// 一个item占用的宽度( 宽度 + gap间距 )
		/// </summary>
		private float ITEM_X_WIDTH = 0;

		private float flex_left = 0;
		
		private float flex_right = 0;

		/// <summary>
		/// 可见图片数量（ 四舍五入 + 1 ）
		/// </summary>
		private int show_num = 0;
		
		private int show_num_extra = 0;
		
		private readonly string IMAGE_PREFIX = "image_";
		
		/// <summary>
		/// Maximum overshoot in pixels past the first or last item. A loaded value is clamped to at
		/// least 0.
		/// </summary>
		private float Limit_FLEX_BOUND = 80;

		/// <summary>
		/// Set for both the left and the right easing animations. While it is true, sliding past an
		/// end does not move the items.
		/// </summary>
		private bool RightFlexAni = false;

		/// <summary>
		/// Seconds elapsed in the current easing animation, from 0 to 0.5.
		/// </summary>
		private float duration_offset = 0;

		private LinkedList<UIObject> list_item = new LinkedList<UIObject>();

		public UIImageCarousel () : base()
		{
		}

		
		public override bool Serialize (XMLNode node, bool isSaving)
		{
			if (isSaving)
			{
				node.attributes["flex_bound"] = Limit_FLEX_BOUND.ToString();
			}
			else
			{
				string value;
				if (node.attributes.TryGetValue("flex_bound", out value))
				{
					// Convert.ToInt32 throws on text that is not an integer.
					Limit_FLEX_BOUND = Mathf.Max(System.Convert.ToInt32(value), 0);
				}
			}
			return base.Serialize (node, isSaving);
		}

		/// <summary>
		/// Things this method does: 
		/// 1 Create the UIObject(s) that will be used to render items.  
		/// -> Create UI Items here, say, 5 UIButtons, and add them to m_ListViewItemObjectLayer. 
		/// </summary>
		public override bool DoCreateRenderItems()
		{
			UIObject itemTemplateObject;
			
			itemTemplateObject = UIFramework.UIObjectTemplate.ActiveTemplate.CreateObject(m_ItemTemplateName);
			if (itemTemplateObject == null)
			{
				DebugUtils.LogWarning ("UIObjectTemplate create error.");
				return false;
			}
			
			// Example: an item 100 wide with a gap of 10 takes 110 per slot.
			ITEM_X_WIDTH = ItemRect.width + GapSize.x;
			
			// Example: a clip width of 500 and a slot of 110 gives 500/110 = 4 plus 2 extra, so 6
			// items.
			show_num = GetRenderNumberOfImage(ITEM_X_WIDTH);
			
			// Clearing first keeps repeated calls from stacking items. If a clone fails, the
			// method returns with a partial list.
			RemoveAllListItem();
			
			for (int i = 0; i < show_num; i++)
			{
				UIObject obj = itemTemplateObject.Clone();
				if (obj != null)
				{
					obj.Name = IMAGE_PREFIX + i;
					
					m_ListViewItemObjectLayer.AddObject(obj);
					
					list_item.AddLast(obj);
				}
				else
				{
					DebugUtils.LogWarning ("UIObject clone error.");
					return false;
				}
			}
			
			// reset item pos in view
			ResetAllItemPosition(new Vector2(0,GapSize.y));
			
			return true;
		}
		
		/// <summary>
		/// Reset all item position on view
		/// </summary>
		private void ResetAllItemPosition(Vector2 star_pos)
		{
			LinkedListNode<UIObject> p = list_item.First;
			for (int i = 0; i < show_num; i++)
			{
				// Requires the list to hold at least show_num nodes; fewer would make p null.
				p.Value.SetPosition(star_pos.x + ITEM_X_WIDTH * i, star_pos.y);
				p = p.Next;
			}
		}
		
		/// <summary>
		/// Redraw each item, restore and give new item data in each UIObject
		/// </summary>
		private void RedrawEachItem()
		{	
			LinkedListNode<UIObject> p = list_item.First;
			for (int i = 0; i < show_num; i++)
			{
				// restore any animation, states
				if (m_OnRestoreEachItem != null)
				{
					m_OnRestoreEachItem(p.Value);
				}
				
				// give new item data, and trigger the event to notify others
				if (p.Value.CustomData != null && m_OnDrawEachItem != null)
				{
					m_OnDrawEachItem(p.Value);
				}
				
				p = p.Next;
			}
		}
		private void RedrawSingleItem(UIObject obj)
		{
			// restore any animation, states
			if (m_OnRestoreEachItem != null)
			{
				m_OnRestoreEachItem(obj);
			}
			
			// give new item data, and trigger the event to notify others
			if (obj.CustomData != null && m_OnDrawEachItem != null)
			{
				m_OnDrawEachItem(obj);
			}
		}
		
		/// <summary>
		/// Redraw each item starting from the first item data
		/// </summary>
		public override void DrawPage(int page)
		{
			// The page argument is ignored; drawing always starts from item 0.
			int start_id = 0;
			GiveAllListItemData(start_id);
			
			// reset item pos in view
			ResetAllItemPosition(new Vector2(0, GapSize.y));
			
			RedrawEachItem();
		}

		
		/// <summary>
		/// 处理普通方向左滑动
		/// </summary>
		private void SlideDirectionLeft(float offset_x)
		{
			LinkedListNode<UIObject> p = list_item.Last;
			
			UIObject last_obj = null;
			if (!DectionGetItemLast(out last_obj,p))
			{ 
				return;
			}
			
			// Example: a clip of 500 and a slot of 110 give a boundary of 390, the x at which the
			// last slot fits exactly.
			float boundary = ClippingRegion.width - ITEM_X_WIDTH;
			float predictive_res = last_obj.x + offset_x;
			
			// is about to slideout of right boundary
			if (boundary >= predictive_res)
			{
				UIListItemData item_data = last_obj.CustomData as UIListItemData;

				// that item is last item , 发生在到达最后一项
				if (item_data.id == m_Owner.ItemDataList.Count -1)
				{
					if (RightFlexAni) 
					{
						// slide animation in play , do nothing
					}
					else
					{
						if (boundary - predictive_res < Limit_FLEX_BOUND)
						{
							// 加入 Flex reduce 一直为true，那么会使 item 周期播上循环动画。
							UpdataAllImagesPosition(offset_x);
						}
						else
						{
							
							// The Min with 0 keeps the clamp from ever pushing the items
							// rightward.
							float temp = Mathf.Min(boundary - Limit_FLEX_BOUND - last_obj.x, 0.0f);
							
							// Right side flex cloud
							UpdataAllImagesPosition(temp);
						}
					}
				
				}
				else
				{
					// Moves the leftmost node to the right end with the next data, then shifts
					// everything.
					LinkFirstToButton(m_Owner.GetItemDataAtIndex(item_data.id+1));
					RedrawSingleItem(list_item.Last.Value);
					UpdataAllImagesPosition(offset_x);
				}
			}
			else
			{
				UpdataAllImagesPosition(offset_x);
			}
		}

		private void SlideDirectionRight(float offset_x)
		{
			LinkedListNode<UIObject> p = list_item.First;
			
			UIObject first_obj = p.Value;
			// An empty carousel (no data on the first item) ignores rightward slides.
			if (first_obj.CustomData == null) return;
			
			float boundary = 0;
			float predictive_res = first_obj.x + offset_x;
			
			// is about to slideout of left boundary
			if (predictive_res >= boundary)
			{
				UIListItemData item_data = first_obj.CustomData as UIListItemData;
				
				// that item is first item , 发生在到达开头
				if (item_data.id == 0)
				{
					if (RightFlexAni) 
					{
						// slide animation in play , do nothing
					}
					else
					{
						if (predictive_res - boundary < Limit_FLEX_BOUND)
						{
							UpdataAllImagesPosition(offset_x);
						}
						else
						{
							
							// Zero means the first item is already at the cap, so nothing moves.
							float temp = Mathf.Max(boundary + Limit_FLEX_BOUND - first_obj.x, 0.0f);

							if (temp != 0.0f) UpdataAllImagesPosition(temp);
						}
					}		
				}
				else
				{
					LinkButtonToFirst(m_Owner.GetItemDataAtIndex(item_data.id-1));
					RedrawSingleItem(list_item.First.Value);
					UpdataAllImagesPosition(offset_x);
				}
			}
			else
			{
				
				UpdataAllImagesPosition(offset_x);
				
			}
		}

		/// <summary>
		/// Walks back from ptr over at most show_num nodes to find the last item that holds data.
		/// Returns false if none does.
		/// </summary>
		private bool DectionGetItemLast(out UIObject last_obj, LinkedListNode<UIObject> ptr)
		{
			last_obj = ptr.Value;
			for (int i = 0; i < show_num; i++)
			{
				// search last valid 
				if (last_obj.CustomData == null)
				{
					ptr = ptr.Previous;
					if (ptr == null)
					{
						DebugUtils.LogWarning("this node is no previous node.");
						return false;
					}
					last_obj = ptr.Value;
				}
				else
				{
					return true;
				}
			}
			
			return false;
		}

		private void UpdataAllImagesPosition(float offset)
		{
			foreach( UIObject obj in list_item)
			{
				obj.x += offset;
			}
		}

		/// <summary>
		/// Removes all list item.
		/// </summary>
		private void RemoveAllListItem()
		{
			m_ListViewItemObjectLayer.RemoveAllObject();
			list_item.Clear();
		}
		
		private void LinkFirstToButton(UIListItemData data)
		{
			LinkedListNode<UIObject> p = list_item.First;
			
			list_item.RemoveFirst();
			list_item.AddLast(p);
			
			// give custom data
			p.Value.CustomData = data;
			// After AddLast, Previous is the former last node, so the reused item lands one slot
			// to its right. This needs at least two nodes.
			p.Value.x = p.Previous.Value.x + ITEM_X_WIDTH;
		}
		
		private void LinkButtonToFirst(UIListItemData data)
		{
			LinkedListNode<UIObject> p = list_item.Last;
			
			list_item.RemoveLast();
			list_item.AddFirst(p);

			// give custom data
			p.Value.CustomData = data;
			p.Value.x = p.Next.Value.x - ITEM_X_WIDTH;
		}
		
		private void GiveAllListItemData(int start_id)
		{
			LinkedListNode<UIObject> p = list_item.First;
			for (int i = 0; i < show_num; i++)
			{
				// Indices past the data count yield null, which leaves the trailing items blank.
				UIListItemData data = m_Owner.GetItemDataAtIndex(start_id);
				p.Value.CustomData = data;
				start_id++;
	
				p = p.Next;
			}
		}

		/// <summary>
		/// 缓减函数
		/// </summary>
		private float ReduceFunction(int exp, float now_value)
		{
			// Eases from 0 to 1 as now_value goes 0 to 0.5. With exp 2: 0 gives 0, 0.25 gives
			// 0.0625/0.125 = 0.5, and 0.5 gives 1.
			float pow_num = Mathf.Pow(now_value, exp);
			float res = pow_num + Mathf.Pow(((float)0.5 - now_value), exp);
			return pow_num / res;
		}
		
		/// <summary>
		/// 缓减右侧
		/// </summary>
		public void ReduceRightFlex()
		{
			// in 0.5 second done
			float step;
			
			if (duration_offset + Time.deltaTime >= 0.5f)
			{
				Futile.instance.SignalUpdate -= ReduceRightFlex;
				
				// the last one increment value
				step = ReduceFunction(2, 0.5f) - ReduceFunction(2, duration_offset);
				
				RightFlexAni = false;
			}
			else
			{
				step = ReduceFunction(2, duration_offset + Time.deltaTime) - ReduceFunction(2, duration_offset);
				
				duration_offset += Time.deltaTime;
			}
			
			UpdataAllImagesPosition(-step * flex_right);
		}

		/// <summary>
		/// 缓减左侧
		/// </summary>
		public void ReduceLeftFlex()
		{
			// in 0.5 second done
			float step;
			
			if (duration_offset + Time.deltaTime >= 0.5f)
			{
				Futile.instance.SignalUpdate -= ReduceLeftFlex;
				
				// the last one increment value
				step = ReduceFunction(2, 0.5f) - ReduceFunction(2, duration_offset);
				RightFlexAni = false;
			}
			else
			{
				step = ReduceFunction(2, duration_offset + Time.deltaTime) - ReduceFunction(2, duration_offset);
				duration_offset += Time.deltaTime;
			}		
			
			UpdataAllImagesPosition(step*flex_left);
		}
		
		/// <summary>
		/// Do reduce flex
		/// </summary>
		private void DoReduceFlex()
		{
			
			LinkedListNode<UIObject> p = list_item.First;
			
			// right 
			float boundary = 0;
			Vector2 cur_pos = p.Value.GetPosition();
			// flex_right is assigned inside the test. A positive value is how far the first item
			// sits right of 0.
			if ((flex_right = cur_pos.x - boundary) > 0)
			{
				// start flex load
				RightFlexAni = true;
				duration_offset = 0;
				Futile.instance.SignalUpdate += ReduceRightFlex;
			}
			else
			{
				flex_right = 0;
			}
			
			// left 
			UIObject last_obj = null;
			boundary = ClippingRegion.width - ITEM_X_WIDTH;
			if (!DectionGetItemLast(out last_obj,list_item.Last)) return;
			// 搜索当前到哪个了
				int cur_pos_index = SearchListItemIndex(last_obj);
				UIListItemData item_data = last_obj.CustomData as UIListItemData;
				// Easing back on the right end starts only when the last data item is shown in one
				// of the trailing slots. The gap also has to be within (0, Limit_FLEX_BOUND].
				if (item_data.id == m_Owner.ItemDataList.Count -1 && (cur_pos_index + 1) > show_num - show_num_extra)
				{
					flex_left = boundary - last_obj.GetPosition().x;
					// check left flex 
					if (flex_left > 0 && flex_left <= Limit_FLEX_BOUND)
					{
						// go reduce flex 
						RightFlexAni = true;
						duration_offset = 0;
						Futile.instance.SignalUpdate += ReduceLeftFlex;
					}
					else
					{
						flex_left = 0;
					}
				}

		}
		/// <summary>
		/// Raises the touch event.
		/// </summary>
		public override void OnTouchDown (Vector2 touch_pos)
		{
			// A new touch stops any easing so the finger takes over. Removing a handler that was
			// never added has no effect.
			duration_offset = 0;
			RightFlexAni = false;
			Futile.instance.SignalUpdate -= ReduceRightFlex;
			Futile.instance.SignalUpdate -= ReduceLeftFlex;
		}
		
		public override void OnTouchUp (Vector2 touch_pos)
		{
			if (!RightFlexAni)
			{
				DoReduceFlex();
			}
		}
		
		/// <summary>
		/// Sliding momentum terminate ( girdView finger up )
		/// </summary>
		public override void SlideMomentumTerminate()
		{
			if (!RightFlexAni)
			{
				DoReduceFlex();
			}
		}

		/// <summary>
		/// Update this instance.
		/// </summary>
		/// <remarks>
		/// Update this image carousel should have following steps: 
		/// 1 Update m_ListViewItemObjectLayer properly to reflect the change for scroll amount. 
		/// 2 Check if first/last item on each item ListViewItemObjectLayer.
		/// 2.1 Do nothing if the first/last item is not shown on screen.
		/// 2.2 Update inner/outer item if the first/last item is on screen. 
		/// </remarks>
		public override void Slide(Vector2 amount)
		{

			// Only x is used. A positive x slides right.
			if (amount.x == 0)
			{
				return;
			}
			
			if (amount.x > 0)
			{
				SlideDirectionRight(amount.x);
			}
			else
			{
				SlideDirectionLeft(amount.x);
			}
		}
		
		public override bool DoObjectCreate()
		{
			// move layer to begin pos , don't display outside parent's cliping region
			m_ListViewItemObjectLayer.SetPosition(0, 0);
			
			return true;
		}
		
		/// <summary>
		/// Gets the number of image ?
		/// </summary>
		/// <returns>
		/// The number of image ?
		/// </returns>
		private int GetRenderNumberOfImage(float img_width)
		{
			// 可见图片的 count 即为 当前所填充的数量， 相反亦然（这就是先后依赖的问题，值得思考！）！
			float residual = show_num > 0 ? show_num : ClippingRegion.width % img_width;

			int flex = 1;
			if (residual > 0) flex += 1;

			show_num_extra = flex;
			return (int)(ClippingRegion.width / img_width ) + flex;
		}
		
		private int SearchListItemIndex(UIObject obj)
		{
			int count = 0;
			foreach (UIObject l in list_item)
			{
				if (l == obj) 
				{
					return count;
				}
				count++;
			}
			// Returns -1 when obj is not in the list.
			return -1;
		}
	}
}
