/*
 * Lays out a list view's items in a grid with a fixed number of columns and scrolls it vertically
 * by recycling a small pool of row objects. Each row holds one clone of the item template per
 * column, named ITEM_PREFIX plus its column index, and rows sit one row height apart at negative y
 * inside the item layer. Scrolling shifts every row by an offset; when an edge row would leave a
 * gap inside the clipping region, a row moves from one end of m_RowList to the other and is
 * redrawn with the next or previous items. The id in the first item's UIListItemData tells which
 * data index a row shows, and UpdateScroll turns that into a 0–1 rate. DoCreateRenderItems must
 * build the rows before any drawing or sliding method runs.
 */
using System;
using XMLData = XMLNode;
using GalriVo.Utility;
using UnityEngine;
using System.Collections.Generic;
	
namespace GalriVo.UIFramework
{
	public class UIFixColoumRenderer : UIListViewRenderer
	{
		/// <summary>
		/// Must be at least 1, because every row count divides by it.
		/// </summary>
		private int 			m_Coloums = 1;
		/// <summary>
		/// Ordered top to bottom; the first node is the row nearest the top of the view.
		/// </summary>
		private LinkedList<UIObject> m_RowList = new LinkedList<UIObject>();
		private string			ROW_PREFIX = "row_";
		private string			ITEM_PREFIX = "item_";
		
		public UIFixColoumRenderer()
		{
			
		}
		
		public override bool Serialize( XMLData node, bool isSaving )
		{
			
			if ( isSaving )
			{
				node.attributes[ "coloums" ] = m_Coloums.ToString();
			}
			else
			{				
				string val;
				if ( node.attributes.TryGetValue( "coloums", out val ) )
				{				
					// Convert.ToInt32 throws on text that is not an integer.
					m_Coloums = Convert.ToInt32( val );
				}
			}
			
			return base.Serialize( node, isSaving );
		}
		
		/// <summary>
		/// Rebuilds the pool from scratch: old rows leave the item layer, then new rows are cloned
		/// from a fresh instance of the m_ItemTemplateName template. Returns false if the base step
		/// fails or no template object comes back.
		/// </summary>
		public override bool DoCreateRenderItems()
		{
			if ( base.DoCreateRenderItems() )
			{
				RemoveAllRows();
				bool retVal = CreateRenderItems( UIObjectTemplate.ActiveTemplate.CreateObject( m_ItemTemplateName ) );
				if ( !retVal )
				{
					DebugUtils.LogError( "Failed to create render items");
				}
				return retVal;
			}
			return false;
		}
		
		/// <summary>
		/// One pool row is left out as the spare that slides in and out. Example: 3 columns and 5
		/// rows give 3 × 4 = 12 items per page.
		/// </summary>
		public override int GetItemsPerPageCount()
		{
			return m_Coloums * ( m_RowList.Count - 1);
		}
		
		/// <summary>
		/// Puts every row back at its starting height and fills them from id 0 onward, three
		/// columns giving 0–2, 3–5 and so on, then advances page times with NextPage.
		/// </summary>
		public override void DrawPage( int page = 0 )
		{	
			int idOffset = 0;
			int i = 0;
			foreach ( UIObject row in m_RowList )
			{			
				row.SetPosition( 0, -( (ItemRect.height + GapSize.y ) * ( i+1 ) ) );
				DrawSingleRow( row, idOffset, 1 );
				idOffset += m_Coloums;
				++i;
			}
			
			for ( int p = 0; p < page; ++p )
			{
				NextPage();
			}

			UpdateScroll();
		}
		
		/// <summary>
		/// Redraws the same ids in place, starting from the id shown in the first row's first item;
		/// row positions are not touched, and nothing happens without that item's UIListItemData.
		/// </summary>
		public override void Invalidate()
		{
			if ( m_RowList != null && m_RowList.Count > 0 )
			{
				UIObject firstObject = GetFirstItem();
				if ( firstObject != null )
				{
					UIListItemData itemData = firstObject.CustomData as UIListItemData;
					if ( itemData != null )
					{				
						int idOffset = itemData.id;
						foreach ( UIObject row in m_RowList )
						{
							DrawSingleRow( row, idOffset, 1 );
							idOffset += m_Coloums;
						}						
					}
				}
			}
		}
		
		/// <summary>
		/// Redraws from the top, then slides one whole row at a time so rows are recycled as they
		/// pass, and finally slides the remainder. Example: 10 items, 3 columns, 50-unit rows, gap
		/// 5, clip 120: content is 4 × 50 + 5 = 205, scroll length 85; rate 1 gives 85, so one
		/// 50-unit step and then 35.
		/// </summary>
		public override void DrawAtScrollRate( float rate )
		{
			float itemsTotalHeight = ItemRect.height + GapSize.y;
			float totalItemsHeight = ( m_Owner.ItemDataList.Count + m_Coloums - 1 ) / m_Coloums * itemsTotalHeight + GapSize.y;			
			float clippingRegionHeight = ClippingRegion.height ;
			
			float scrollLength = totalItemsHeight - clippingRegionHeight;
			float distance = scrollLength * rate;
			int steps = (int)( distance / itemsTotalHeight );
			
			DrawPage();
			
			for ( int i = 0; i < steps; ++i )
			{
				distance -= itemsTotalHeight;
				Slide( new Vector2( 0, itemsTotalHeight ) );
			}
			
			Slide( new Vector2( 0, distance ) );						
		}
		
		/// <summary>
		/// Indexes outside the data are ignored. The starting row is clamped so the pool never runs
		/// past the data: if fewer than perPageRows rows remain below it, drawing starts earlier
		/// and the view is nudged down one row; otherwise it starts one row above, when there is
		/// one. Example: 20 items, 3 columns (7 rows), perPageRows 3, topIndex 18: topRow 6 becomes
		/// 7 − 3 − 1 = 3, so rows draw ids 9–20.
		/// </summary>
		public override void DrawAtIndex( int topIndex )
		{
			if ( topIndex >= 0 && topIndex < m_Owner.ItemDataList.Count )
			{
				float itemsTotalHeight = ItemRect.height + GapSize.y;
				int totalRows = ( m_Owner.ItemDataList.Count + m_Coloums - 1 ) / m_Coloums;
				int topRow		= ( topIndex + m_Coloums - 1 ) / m_Coloums;
				int perPageRows = GetNumberOfRows( ItemRect.height + GapSize.y ) - 1;
				bool shouldAdjustPosition = false;
				bool isLastRow = ( topRow == m_Owner.ItemDataList.Count -1 );
				
				if ( totalRows > perPageRows )
				{
					if ( totalRows - topRow < perPageRows )
					{
						topRow = totalRows - perPageRows - 1;
						shouldAdjustPosition = true;
					}
					else if ( topRow > 0 )
					{
						topRow -= 1;
					}				
				}
				else
				{				
					topRow = 0;
				}
				
				int idOffset = topRow * m_Coloums;
				foreach ( UIObject row in m_RowList )
				{
					DrawSingleRow( row, idOffset, 1 );
					idOffset += m_Coloums;
				}
				
				if ( shouldAdjustPosition )
				{				
					ShowsLowerContent( itemsTotalHeight );
				}
				
				if ( isLastRow )
				{
					ShowsLowerContent( itemsTotalHeight );
				}
				
				UpdateScroll();
			}
		}
		
		/// <summary>
		/// Positive steps scroll toward later items and negative steps toward earlier ones, one
		/// full row height per step.
		/// </summary>
		public override void DrawInRowSteps( int steps )
		{			
			if ( steps > 0 )	//	Show it's low content
			{				
				for ( int i = 0; i < steps; ++i ) ShowsLowerContent( ItemRect.height + GapSize.y );
			}
			else if ( steps < 0 )	//	shows it's upper content
			{			
				for ( int i = 0; i > steps; --i ) ShowsUpperContent( -( ItemRect.height + GapSize.y ) );
			}
			UpdateScroll();
		}
				
		/// <summary>
		/// Positive y reveals later items and negative y earlier ones; each helper clamps a single
		/// call to one row height, so larger moves need repeated calls, as DrawAtScrollRate makes.
		/// </summary>
		public override void Slide( Vector2 amount )
		{
			if ( amount.y ==0 ) return;
			
			if ( amount.y > 0 ) 
			{	
				ShowsLowerContent( amount.y );	
			}
			else 
			{	
				ShowsUpperContent( amount.y );
			}
			
			UpdateScroll();
	
		}
		
		public override void SlideMomentumTerminate()
		{
			if ( m_SlideMomentumTerminate != null ) m_SlideMomentumTerminate( 0 );
		}
		
		/// <summary>
		/// Uses the same content height as UpdateScroll: whole rows times row height plus one
		/// trailing gap, so 7 items in 3 columns count as 3 rows.
		/// </summary>
		public override bool ShouldDisplayScroll()
		{
			int 	itemCount			= m_Owner.ItemDataList.Count;		
			float	itemHeight			= ItemRect.height + GapSize.y;
			float 	totalItemsHeight 	= ( itemCount + m_Coloums - 1) / m_Coloums * itemHeight + GapSize.y;
			float	clipRegionHeight	= ClippingRegion.height;
			return ( totalItemsHeight > clipRegionHeight );
		}
		
		
		/// <summary>
		/// Moves down as many whole rows as fit in the clipping region; each call passes the full
		/// region height, which ShowsLowerContent clamps to one row. Example: a 230-unit region
		/// with 50-unit rows moves 4 rows.
		/// </summary>
		public override void NextPage()
		{			
			float			itemHeight			= ItemRect.height + GapSize.y;
			int steps = (int)				(ClippingRegion.height / itemHeight);
			
			for ( int i = 0; i < steps; ++i )
			{
				ShowsLowerContent( ClippingRegion.height  );
			}
			
			UpdateScroll();
		}
		
		/// <summary>
		/// Same as NextPage, toward earlier items.
		/// </summary>
		public override void PreviousPage()
		{			
			float			itemHeight			= ItemRect.height + GapSize.y;
			int steps = (int)			(ClippingRegion.height / itemHeight);
			
			for ( int i = 0; i < steps; ++i )
			{
				ShowsUpperContent( -ClippingRegion.height  );
			}
				
			UpdateScroll();
		}
		
		/// <summary>
		/// Reports 0 when all content fits. Otherwise the pixels already scrolled are the first
		/// row's data row plus one, times row height, plus that row's y, and these are divided by
		/// the scrollable length. Example: id 6, 3 columns, 50-unit rows, first row at −70: (2 + 1)
		/// × 50 − 70 = 80, and 80 / 85 ≈ 0.94.
		/// </summary>
		private void UpdateScroll()
		{
			if ( m_OnUpdateScroll != null )
			{
				UIObject firstObject = GetFirstItem();
				if ( firstObject != null )
				{
					UIListItemData itemData= firstObject.CustomData as UIListItemData;
					if ( itemData != null )
					{
						int 			itemCount			= m_Owner.ItemDataList.Count;		
						float			itemHeight			= ItemRect.height + GapSize.y;
						float 			totalItemsHeight 	= ( itemCount + m_Coloums - 1) / m_Coloums * itemHeight + GapSize.y;
						float			clipRegionHeight	= ClippingRegion.height;
						if ( totalItemsHeight <= clipRegionHeight )
						{
							m_OnUpdateScroll( 0 );
						}
						else
						{
							float 			scrollPosition 		= ( itemData.id / m_Coloums + 1 ) * itemHeight  + m_RowList.First.Value.GetPosition().y;
							float			scrollLength		= totalItemsHeight  - clipRegionHeight;						
							m_OnUpdateScroll( scrollPosition / scrollLength );
						}
					}
				}
			}
		}
		
		/// <summary>
		/// The spare rows keep the region covered while a row is partly scrolled off: one spare
		/// when rows fit exactly, two otherwise. Example: clip 230, gap 5, 50-unit rows: 225 / 50 =
		/// 4.5, giving 4 + 2 = 6; clip 205 gives 4 + 1 = 5.
		/// </summary>
		private int GetNumberOfRows( float itemHeight )
		{
			float clippingRegion = ClippingRegion.height - GapSize.y;
			float remainder = clippingRegion % itemHeight;
			int extraRow = 1;
			if ( remainder > 0 )
			{
				extraRow = 2;
			}
			return (int)( clippingRegion / itemHeight ) + extraRow ;
		}
		
		/// <summary>
		/// Rows are detached only when the item layer exists; otherwise m_RowList keeps them.
		/// </summary>
		private void RemoveAllRows()
		{	
			if ( m_ListViewItemObjectLayer != null )
			{
				foreach ( UIObject row in m_RowList )
				{
					m_ListViewItemObjectLayer.RemoveObject( row );
				}
				m_RowList.Clear();
			}
		}
		
		/// <summary>
		/// Items in a row start one horizontal gap in and are ItemRect.width + GapSize.x apart; row
		/// i starts at −(row height) × (i + 1). Returns false only for a null template.
		/// </summary>
		private bool CreateRenderItems( UIObject itemTemplate )
		{
			if ( itemTemplate != null )
			{
				int numOfRows = GetNumberOfRows( ItemRect.height + GapSize.y);

				for ( int i = 0; i < numOfRows; ++i )
				{
					UIObject row = new UIObject();
					if ( row != null )
					{
						row.Name = ROW_PREFIX + i;
						for ( int p = 0; p < m_Coloums; ++p )
						{
							UIObject itemNode = itemTemplate.Clone();
							if ( itemNode != null )
							{
								itemNode.Name = ITEM_PREFIX + p;
								itemNode.SetPosition( ( ItemRect.width + GapSize.x ) * p + GapSize.x, 0 );
								row.AddObject( itemNode );
							}
						}
						row.SetPosition( 0, - ( (ItemRect.height + GapSize.y ) * (i+1) ) );
						m_ListViewItemObjectLayer.AddObject( row );
						m_RowList.AddLast( row );
					}	
				}
				return true;
			}
			return false;
		}
		
		/// <summary>
		/// Returns null when there are no rows or the first row lacks its column-0 item;
		/// UpdateScroll and Invalidate then do nothing.
		/// </summary>
		private UIObject GetFirstItem()
		{
			if ( m_RowList.Count > 0 )
			{
				UIObject firstRow = m_RowList.First.Value;	//	The first row of UIObjects
				if ( firstRow != null )
				{				
					UIObject firstItem;
					if ( firstRow.ChildrenList.TryGetValue( ITEM_PREFIX + 0, out firstItem ) )
					{
						return firstItem;
					}
				}				
			}
			return null;
		}
		
		/// <summary>
		/// Moves rows down by at most one row height to reveal earlier items. If that would open a
		/// gap above the first row, either the last row moves above it and is filled with the
		/// preceding ids, or, when the first row already shows id 0, the rows snap so the first row
		/// sits at −(row height). Example: first row at −50 showing ids 6–8, amount −20: the last
		/// row moves to y 0, gets ids 5, 4, 3, and then everything shifts by −20.
		/// </summary>
		private void ShowsUpperContent( float amount )
		{
			float actualAmountToApply 		= 0;
			float itemsTotalHeight 			= ItemRect.height + GapSize.y;
			if ( -amount > itemsTotalHeight ) amount = - itemsTotalHeight;

			UIObject firstRow = m_RowList.First.Value;		//	The first row of UIObjects
			
			float remainedHeight = - ( itemsTotalHeight + firstRow.GetPosition().y + amount );	//	Check whether any area is out of upper region.
			if ( remainedHeight <= 0 )
			{
				actualAmountToApply = amount;
			}
			else
			{
				UIObject firstItem;
				if ( firstRow.ChildrenList.TryGetValue( ITEM_PREFIX + 0, out firstItem ) )	
				{
					UIListItemData itemData = firstItem.CustomData as UIListItemData;
					if ( itemData != null )
					{
						if (itemData.id <= 0 )
						{
							actualAmountToApply = - itemsTotalHeight - firstRow.GetPosition().y;			//	First item is the last one.  we don't have to move item anymore.
						}
						else
						{
							MoveLastRowToTop( itemsTotalHeight );
							
							DrawSingleRow( m_RowList.First.Value, itemData.id - 1, -1 );
							
							actualAmountToApply = amount;
						}
					}
				}
				else
				{					
					actualAmountToApply				= 0;
				}
			}
			
			UpdateAllRowsPosition( actualAmountToApply );
		}
		
		/// <summary>
		/// Moves rows up by at most one row height to reveal later items, and does nothing when the
		/// data needs fewer rows than the pool minus its spare. While the bottom row holding data
		/// stays below the lower edge at −(ClippingRegion.height − GapSize.y), the offset is
		/// applied as given. Once that row reaches the edge, either the first row moves under the
		/// last and shows the next ids, or, when no later data row exists, rows snap so that row
		/// rests on the edge.
		/// </summary>
		private void ShowsLowerContent( float amount )
		{			
			float actualAmountToApply = 0;
			float itemsTotalHeight	= ItemRect.height + GapSize.y;
			if ( amount > itemsTotalHeight ) amount = itemsTotalHeight;
			
			UIObject lastRow = null;
			
			int numOfRows			= ( m_Owner.ItemDataList.Count + m_Coloums - 1 ) / m_Coloums;
			
			if ( numOfRows < m_RowList.Count - 1 ) return;
			
			// When the data exactly fills the non-spare rows, the spare last row has nothing to
			// show, so the row before it is tested instead.
			if ( numOfRows == m_RowList.Count - 1)
			{
				lastRow = m_RowList.Last.Previous.Value;	//	The latest row of UIObjects
			}
			else
			{
				lastRow = m_RowList.Last.Value;	//	The latest row of UIObjects
			}
			
			if ( lastRow != null  )
			{
				if ( lastRow.y + amount < -( ClippingRegion.height - GapSize.y ) )
				{
					actualAmountToApply = amount;
				}
				else
				{
					UIObject lastItem;
					if ( lastRow.ChildrenList.TryGetValue( ITEM_PREFIX + 0, out lastItem ) )
					{
						UIListItemData itemData = lastItem.CustomData as UIListItemData;
						if ( itemData != null )		
						{
							// Example: 10 items in 3 columns: a last row starting at id 6 gives 6
							// + 3 > 9 false, so a new row shows ids 9–11; one starting at id 9
							// gives 12 > 9 and stops.
							if ( itemData.id + m_Coloums > m_Owner.ItemDataList.Count - 1 )
							{
								actualAmountToApply = - ( ClippingRegion.height - GapSize.y ) - lastRow.y;			//	Last item is the last one.  we don't have to move item anymore.
							}
							else
							{
								MoveFirstRowToBottom( itemsTotalHeight);
								
								DrawSingleRow( m_RowList.Last.Value, itemData.id + m_Coloums , 1 );
								
								actualAmountToApply = amount;
							}
						}
					}					
				}
				
			}
			UpdateAllRowsPosition( actualAmountToApply );
		}
		
		/// <summary>
		/// The moved row is placed one row height above the current first row; the caller redraws
		/// its contents.
		/// </summary>
		private void MoveLastRowToTop( float rowHeight )
		{
			
			UIObject firstRow = m_RowList.First.Value;
			UIObject lastRow = m_RowList.Last.Value;

			m_RowList.RemoveLast();
			m_RowList.AddFirst( lastRow );
			
			lastRow.SetPosition( 0, firstRow.GetPosition().y + rowHeight );	

		}
		
		/// <summary>
		/// The moved row is placed one row height below the current last row; the caller redraws
		/// its contents.
		/// </summary>
		private void MoveFirstRowToBottom( float rowHeight )
		{
			
			UIObject lastRow 		= m_RowList.Last.Value;
			UIObject firstRow 		= m_RowList.First.Value;
		
			m_RowList.RemoveFirst();
			m_RowList.AddLast( firstRow );
						
			firstRow.SetPosition( 0, lastRow.y - rowHeight );					
		}
		
		/// <summary>
		/// row_num −1 only resizes the region and layers. 0 rebuilds the pool sized to the region
		/// through DoCreateRenderItems. A positive value builds exactly that many rows, laid out as
		/// in CreateRenderItems. The item layer is placed at rect.height, so row y values are
		/// measured down from there.
		/// </summary>
		public void ResetClippingRegion ( Rect rect, int row_num = -1)
		{
			ClippingRegion = rect;
			m_ListViewRenderObjectLayer.SetRectSize( rect.x, rect.y, rect.width, rect.height );
			m_ListViewItemObjectLayer.SetPosition( rect.x, rect.height );
			if ( row_num == -1  )
			{
				
			}
			else if ( row_num == 0 )
			{
				DoCreateRenderItems();
				ApplyClippingMaterial();
			}
			else
			{
				RemoveAllRows();
				UIObject itemTemplate = UIObjectTemplate.ActiveTemplate.CreateObject( m_ItemTemplateName );
				for ( int i = 0; i < row_num; ++i )
				{
					UIObject row = new UIObject();
					if ( row != null )
					{
						row.Name = ROW_PREFIX + i;
						for ( int p = 0; p < m_Coloums; ++p )
						{
							UIObject itemNode = itemTemplate.Clone();
							if ( itemNode != null )
							{
								itemNode.Name = ITEM_PREFIX + p;
								itemNode.SetPosition( ( ItemRect.width + GapSize.x ) * p + GapSize.x, 0 );
								row.AddObject( itemNode );
							}
						}
						row.SetPosition( 0, - ( (ItemRect.height + GapSize.y ) * (i+1) ) );
						m_ListViewItemObjectLayer.AddObject( row );
						m_RowList.AddLast( row );
					}	
				}
				ApplyClippingMaterial();
			}
			
		}

		
		/// <summary>
		/// Zero offsets are skipped, so a clamped move that comes out as 0 leaves rows untouched.
		/// </summary>
		void UpdateAllRowsPosition( float offset )
		{	
			if ( offset != 0 )
			{
				foreach ( UIObject row in m_RowList )
				{
					row.SetPosition( 0, row.GetPosition().y+offset );
				}
			}
		}
		
		/// <summary>
		/// The item is first passed to m_OnRestoreEachItem, then receives the data at id and goes
		/// to m_OnDrawEachItem; the draw callback is not called when m_Owner returns null for id.
		/// </summary>
		private void DrawEachRowItem( UIObject row, UIObject obj, int id  )
		{		
			if ( m_OnRestoreEachItem != null )
			{
				m_OnRestoreEachItem( obj );
				obj.CustomData = null;
			}
			
			object itemData	= m_Owner.GetItemDataAtIndex( id );
			if ( itemData != null )
			{
				obj.CustomData = itemData;
				if ( m_OnDrawEachItem != null )
				{
					m_OnDrawEachItem( obj );
				}
			}
		}
		
		/// <summary>
		/// A positive step fills columns left to right with ascending ids. A negative step fills
		/// them right to left with descending ids, which is how a row recycled to the top gets ids
		/// 5, 4, 3 into item_2, item_1, item_0.
		/// </summary>
		private void DrawSingleRow( UIObject row, int fromID, int idOffset )
		{
			if ( idOffset > 0 )
			{			
				for ( int n = 0; n < m_Coloums; ++n )
				{
					UIObject obj;
					if ( row.ChildrenList.TryGetValue( ITEM_PREFIX + n, out obj ) )
					{
						DrawEachRowItem( row, obj, fromID );
						fromID += idOffset;
					}
				}
			}
			else
			{
				for ( int n = m_Coloums - 1; n >=0; --n )
				{
					UIObject obj;
					if ( row.ChildrenList.TryGetValue( ITEM_PREFIX + n, out obj ) )
					{
						DrawEachRowItem( row, obj, fromID );
						fromID += idOffset;
					}
				}
			}
		}			
	}
}
