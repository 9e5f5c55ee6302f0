/*
 * Holds the event handlers of one UIObject, grouped by the event name each handler listens for,
 * and routes incoming UI events to them. Register files a handler under its HandleEventName and
 * points its Receiver at the owner. DispatchEvent looks up the event's Name and calls HandleEvent
 * on each handler in that group. Publish writes the button and mouse groups to XML on save and, on
 * load, rebuilds handlers from child nodes and passes them through Register. CopyFrom clones
 * another list's handlers for this owner.
 */
using System;
using XMLData = XMLNode;
using GalriVo.Utility;
using System.Collections.Generic;

namespace GalriVo.UIFramework
{
	public class UIEventHandlerList : UISerializable
	{
		/// <summary>
		/// Created lazily by the first Register or by CopyFrom; null means no handlers, and every
		/// reader checks for it.
		/// </summary>
		private Dictionary<string, List<UIEventHandler>> m_EventList;

		private UIObject 						m_Owner;
		
		public UIEventHandlerList( UIObject owner )
		{
			m_Owner = owner;
		}

		/// <summary>
		/// Replaces the dictionary with clones of the source's handlers, retargeted to this owner;
		/// when the source has no groups, the current dictionary is left untouched.
		/// </summary>
		public void CopyFrom( UIEventHandlerList source )
		{
			if ( source.m_EventList != null && source.m_EventList.Count > 0 )
			{
				m_EventList = new Dictionary<String, List<UIEventHandler> >( source.m_EventList.Count );
				foreach ( KeyValuePair<string, List<UIEventHandler> > pair in source.m_EventList )
				{
					List<UIEventHandler> list = new List<UIEventHandler>();
					foreach ( UIEventHandler handler in pair.Value )
					{
						UIEventHandler tmp = handler.Clone();
						tmp.Receiver = m_Owner;
						list.Add( tmp );
					}
					m_EventList.Add( pair.Key, list );
				}
			}			
		}		
		
		public bool Serialize(XMLData node, bool isSaving)
		{
			return Publish(node, isSaving);
		}
		
		/// <summary>
		/// On save, only the "UIButtonEvent" and "UIMouseEvent" groups are written, each under its
		/// own wrapper node and only for handlers of the matching type; other keys are skipped.
		/// </summary>
		public bool Publish(XMLData node, bool isSaving)
		{
			if ( isSaving )
			{
				XMLData buttonEventHandlerNode	= new XMLData();
				XMLData mouseEventHandlerNode		= new XMLData();

				if ( buttonEventHandlerNode != null && mouseEventHandlerNode != null )
				{
					buttonEventHandlerNode.tagName	= "UIButtonEventHandler";
					mouseEventHandlerNode.tagName		= "UIMouseEventHandler";
					
					if ( m_EventList != null )
					{
						foreach ( KeyValuePair<string, List<UIEventHandler> > pair in m_EventList )
						{
							if ( pair.Key == "UIButtonEvent" )
							{
								List<UIEventHandler> list =  pair.Value;
								if ( list != null )
								{
									foreach ( UIEventHandler handler in list )
									{
										UIButtonEventHandler handlerRef = handler as UIButtonEventHandler;
										if ( handlerRef != null )
										{
											handlerRef.Serialize( buttonEventHandlerNode, isSaving );
										}								
									}
								}						
							}
							else if ( pair.Key == "UIMouseEvent" )
							{
								List<UIEventHandler> list =  pair.Value;
								if ( list != null )
								{
									foreach ( UIEventHandler handler in list )
									{
										UIMouseEventHandler  handlerRef = handler as UIMouseEventHandler;
										if ( handlerRef != null )
										{
											handlerRef.Serialize( mouseEventHandlerNode, isSaving );
										}
									}
								}	
							}
						}
					}

					// An empty wrapper is not attached, so a list with no matching handlers leaves
					// node unchanged.
					if ( buttonEventHandlerNode.children.Count > 0 )
					{
						node.children.Add( buttonEventHandlerNode );
					}
					
					if ( mouseEventHandlerNode.children.Count > 0 )
					{
						node.children.Add( mouseEventHandlerNode );
					}
				}			
			}
			else
			{
				// Children with other tags are ignored, and a handler whose own Serialize returns
				// false is dropped; the method returns true either way.
				foreach ( XMLData childNode in node.children )
				{
					if ( childNode.tagName == "UIButtonEventHandler" )
					{
						UIButtonEventHandler handler = new UIButtonEventHandler();
						if ( handler.Serialize( childNode, isSaving ) )
						{
							Register(handler);
						}
					}
					else if ( childNode.tagName == "UIMouseEventHandler" )
					{
						UIMouseEventHandler handler	= new UIMouseEventHandler();
						if ( handler.Serialize( childNode, isSaving ) )
						{
							Register(handler);
						}
						
					}						
				}
			}
			
			return true;	
		}
		
		/// <summary>
		/// Handlers run in list order; a handler must not register or unregister on this list while
		/// it runs, since changing a List during foreach throws.
		/// </summary>
		public void DispatchEvent( UIEvent uiEvent )
		{
			List<UIEventHandler> list;
			if ( m_EventList != null && m_EventList.TryGetValue( uiEvent.Name, out list ) )
			{
				foreach ( UIEventHandler handler in list )
				{
					handler.HandleEvent( uiEvent );
				}
			}			
		}
		
		/// <summary>
		/// A handler whose event name already has a group is not added to it. Instead its
		/// EventNameMaps entries are merged into each stored handler's map, when both maps exist:
		/// matching keys are overwritten and new keys added. Example: stored {a:x} merged with
		/// {a:y, b:z} gives {a:y, b:z}.
		/// </summary>
		public void Register( UIEventHandler handler )
		{
			if ( handler != null )
			{
				handler.Receiver = m_Owner;
				
				if ( m_EventList == null )
				{
					m_EventList = new Dictionary<string, List<UIEventHandler> >(10);
				}
			
				List<UIEventHandler> list;			
				if ( m_EventList.TryGetValue( handler.HandleEventName, out list ) )
				{
					foreach ( UIEventHandler item in list )
					{
						if ( item.EventNameMaps != null && handler.EventNameMaps != null )
						{
							foreach ( KeyValuePair<string, string> pair in handler.EventNameMaps )
							{
								bool isExisted = false;
								foreach ( KeyValuePair<string, string> pairItem in item.EventNameMaps )
								{
									if ( pairItem.Key == pair.Key )
									{
										item.EventNameMaps[ pairItem.Key ] = pair.Value;
										isExisted = true;
										// Leaving the loop right after the write matters, because
										// item's map has just been changed while it was being
										// enumerated.
										break;
									}
								}
								
								if ( !isExisted )
								{
									item.EventNameMaps.Add( pair.Key, pair.Value );
								}
							}						
						}
					}	
				}
				else
				{
					list = new List<UIEventHandler>();
					list.Add(handler);					
					m_EventList.Add( handler.HandleEventName, list );
				}
			}
		}
		
		/// <summary>
		/// The group's list stays in the dictionary even when it becomes empty, and Receiver is
		/// cleared whenever a group for that name exists.
		/// </summary>
		public void Unregister( UIEventHandler handler )
		{
			List<UIEventHandler> list;			
			if ( handler != null && m_EventList != null && m_EventList.TryGetValue( handler.HandleEventName, out list ) )
			{
				list.Remove(handler);
				handler.Receiver = null;
			}
		}
		
		/// <summary>
		/// Returns the stored list itself, so changes the caller makes affect dispatch; null when
		/// no group exists.
		/// </summary>
		public List<UIEventHandler> GetHandlerListByEventName( string eventName )
		{
			List<UIEventHandler> list = null;
			if ( m_EventList != null && m_EventList.TryGetValue( eventName, out list ) )
			{
				return list;
			}
			return null;
		}
		
		/// <summary>
		/// Drops every group at once; unlike Unregister, the handlers keep their Receiver.
		/// </summary>
		public void UnregisterAll()
		{
			m_EventList = null;
		}
		
	}
	
}
