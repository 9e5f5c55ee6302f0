using System;

using System.Collections.Generic;
using UnityEngine;
using GalriVo.Utility.Tools;
using GalriVo.Utility;


namespace GalriVo.UIFramework
{
	/// <summary>
	/// Children are keyed by Name, so names must be unique among siblings. Each child is also added
	/// to the display container through AddChild.
	/// </summary>
	public class UIObjectList : FContainer, UISerializable 
	{	
		protected Dictionary<string, UIObject> m_Children;
		
		// computed value
		protected Rect m_ObjectBound = new Rect ( 0, 0, 0, 0 );
		protected bool m_IsDirtyBound = true;

		public Dictionary<string, UIObject> ChildrenList 
		{ 
			get { return m_Children; }
		}
		
		public UIObjectList ( )
		{
			
		}
		
		/// <summary>
		/// Clone a copy of UIObject list from given rhs.
		/// It will clone and create children, but it will NOT creates parent node.
		/// (i.e. you cannot clone a individual UIObjectList.  You need to add it into another UIObjectList to make it effective )
		/// </summary>
		/// <param name='rhs'>
		/// Rhs.
		/// </param>
		public UIObjectList ( UIObjectList rhs ) 
		{
			// The parent is not copied. The copy only takes effect once it is added to another
			// list.
			x = rhs.x;
			y = rhs.y;
			
			scaleX = rhs.scaleX;
			scaleY = rhs.scaleY;
			
			scale = rhs.scale;
			
			alpha = rhs.alpha;
			isVisible = rhs.isVisible;
			
			sortZ = rhs.sortZ;
			shouldSortByZ = rhs.shouldSortByZ;
			
			if ( rhs.m_Children != null && rhs.m_Children.Count > 0 )
			{
				m_Children = new  Dictionary<string , UIObject> ( rhs.m_Children.Count );
				
				foreach ( KeyValuePair< string, UIObject > rhsPair in rhs.m_Children )
				{ 	
					// The virtual Clone keeps each child's concrete type. Keys are taken from the
					// source, and OnObjectAdded is not called for cloned children.
					UIObject uiObject = rhsPair.Value.Clone ( );
					
					if ( uiObject != null )
					{
						m_Children.Add  ( rhsPair.Key, uiObject );
						uiObject.Parent = this;
						AddChild ( uiObject );
					}
				}
			}				
		} 
		
		// find objectName in children.  Similarly based on the Name variable in the Objects.
		public UIObject GetObjectByName ( string objectName )
		{
			if ( string.IsNullOrEmpty ( objectName ) || m_Children == null )
				return null;
			
			UIObject obj;
			m_Children.TryGetValue ( objectName, out obj );
			return obj;
		}

		
		public UIObject GetObjectByPath ( string objectPath )
		{
			// Example: "panel.ok" finds "panel" here, then "ok" inside it. A name that itself
			// contains '.' cannot be reached by path.
			string[ ] path = objectPath.Split ( new char [ ] { '.'} );

			if ( path.Length <= 0 ) 
				return null;
			
			UIObject obj = GetObjectByName ( path[ 0 ] );
			if ( obj == null )
			{
				DebugUtils.LogWarning ( "Could not find object path: " + objectPath );
				return null;
			}
			
			for ( int pathIndex = 1; pathIndex < path.Length; ++ pathIndex )
			{
				obj = obj.GetObjectByName ( path[ pathIndex ] );
				if ( obj == null )  
				{
					DebugUtils.LogWarning ( "Could not find object path: " + objectPath );
					return null;
				}
			}
			return obj;
		}
		
		public UIObject RemoveObjectByName ( string objectName )
		{
			UIObject obj = GetObjectByName ( objectName );
			if ( obj != null )
			{
				RemoveObject ( obj );
			}
			return obj;
		}
		
		public UIObject RemoveObjectByPath ( string objectPath )
		{
			string[ ] path = objectPath.Split ( new char [ ] { '.'} );
			
			if ( path.Length <= 0 ) return null;
			
			UIObject obj = GetObjectByName ( path[ 0 ] );
			if ( obj == null )
			{
				DebugUtils.LogWarning ( "Could not find object path: " + objectPath );
				return null;
			}
			
			for ( int pathIndex = 1; pathIndex < path.Length; ++ pathIndex )
			{
				obj = obj.GetObjectByName ( path[ pathIndex ] );
				if ( obj == null )  
				{
					DebugUtils.LogWarning ( "Could not find object path: " + objectPath );
					return null;
				}
			}
			
			// Parent is the list that holds obj, since the walk above just found it among that
			// list's children.
			obj.Parent.RemoveObject ( obj );
			
			return obj; 
		}

		public bool AddObject ( UIObject obj )
		{
			if ( obj != null )
			{	
				if ( m_Children == null )
				{
					m_Children = new Dictionary<string, UIObject > ( );
				}
				// On a duplicate name this logs and returns false, and obj stays in its old
				// parent.
				if ( !m_Children.ContainsKey ( obj.Name ) )
				{
					// Detaching from the old parent first keeps an object in at most one list.
					if ( obj.Parent != null )
					{
						obj.Parent.RemoveObject ( obj );
						obj.Parent = null;
					}
					// The key is the name at the time of adding. Renaming afterwards leaves the
					// key stale, which RemoveObject handles with its reference scan.
					m_Children.Add ( obj.Name, obj );
					obj.Parent = this;
					AddChild ( obj );
					return OnObjectAdded ( obj );
				}
				else 
				{
					DebugUtils.Log ( "Oopse add in UIObject name conflict! : " + obj.Name + " type: " + obj.GetType ( ).Name );	
				}
			}
			
			return false;
		}	
		
		public bool RemoveObject ( UIObject obj )
		{	
			if ( obj != null )
			{
				// Removed from the display container even when it is not found in the dictionary.
				RemoveChild ( obj );
	
				if ( m_Children != null )
				{
					// Lookup by current name comes first, then a scan by reference for renamed
					// objects. The scan returns right after removing, so the modified dictionary
					// is never enumerated further.
					if ( m_Children.Remove ( obj.Name ) )
					{
						obj.Parent = null;
						OnObjectRemoved ( obj );
	
						return true;
					}
					
					// should not find object on top empty here unless object name has been changed
					foreach ( KeyValuePair<string, UIObject > pair in m_Children )
					{
						if ( pair.Value == obj )
						{
							m_Children.Remove ( pair.Key );
							obj.Parent = null;
							OnObjectRemoved ( obj );
							return true;
						}
					}
				}
				DebugUtils.Log ( "Object can't be found and removed! : " + obj.Name + " type: " + obj.GetType ( ).Name );
			}
			
			return false;
		}
		
		public void RemoveAllObject ( )
		{
			// Clears the parent links without calling OnObjectRemoved. The dictionary is dropped,
			// and AddObject recreates it.
			if ( m_Children == null ) return;
			
			foreach ( KeyValuePair<string, UIObject > pair in m_Children )
			{
				pair.Value.Parent = null;
				RemoveChild ( pair.Value );
			}			
			
			m_Children.Clear ( );
			m_Children = null;
		}

		/// <summary>
		/// Serialize this UIObjectList.
		/// When isSaving true, it writes all children UIObject into xml node
		/// otherwise it reads xml node and creates nessecary children UIObject.
		/// Note that child UIObject attributes are NOT serialized in this method.
		/// </summary>
		/// <param name='node'>
		/// XML Node.  It is used in conjuction with Publish ( Mode switching is controlled by isSaving variable.
		/// </param>
		/// <param name='isSaving'>
		/// If <c>true</c> is saving.
		/// </param>
		public virtual bool Serialize(XMLNode node, bool isSaving)
		{
			// Each child is written as its own node by Serialize, for its children, and Publish,
			// for its attributes. The node is kept only when both return true.
			if ( isSaving )
			{	
				// save object list only
				if ( node != null && m_Children != null && m_Children.Count > 0 )
				{
					foreach ( KeyValuePair<string, UIObject > pair in m_Children )
					{
						XMLNode childObjectNode = new XMLNode ( );
						if ( childObjectNode != null &&
							 m_Children [ pair.Key ].Serialize ( childObjectNode, isSaving ) &&
							 m_Children [ pair.Key ].Publish ( childObjectNode, isSaving ) )
						{
							node.children.Add ( childObjectNode );
						}
					}
				}
			}
			else
			{
				// A node with a "template" attribute is cloned from ActiveTemplate. Without an
				// active template such nodes are skipped; nodes without the attribute are built
				// from their tag name.
				foreach ( XMLNode childObjectNode in  node.children )
				{
					string templateName;
					// if node is a template object;
					if ( childObjectNode.attributes.TryGetValue ( "template", out templateName ) )
					{
						// if we have template manager.
						if ( UIObjectTemplate.ActiveTemplate != null )
						{
							// try to find template and create it.
							UIObject templateObj = UIObjectTemplate.ActiveTemplate.CreateObject ( templateName );
							
							if ( templateObj != null )
							{
								// Overrides are applied onto the clone. The clone already has its
								// children, so nested nodes are matched to existing children by
								// "name" rather than creating new ones, and unknown names are
								// ignored.
								templateObj.Publish ( childObjectNode, isSaving );
								
								// dirty post fix for child inside child UIObject
								XMLNode uiObjectList = childObjectNode.FindChildNode ( "UIObjectList" );
								if ( uiObjectList != null )
								{
									// apply attributes like this
									foreach ( XMLNode childNode in uiObjectList.children )
									{
										string childName;
										if ( childNode.attributes.TryGetValue ( "name", out childName ) && 
											 templateObj.ChildrenList != null   && 
											 templateObj.ChildrenList.ContainsKey ( childName ) ) 
										{
											templateObj.ChildrenList [ childName ].Publish ( childNode, isSaving );
										}	
									}
								}

								// Added only after Publish has set Name from the XML, so the
								// dictionary key is the loaded name.
								AddObject ( templateObj );
							}
						}
                    }
					else 
					{
						UIObject uiObject = UIObjectCreator.CreateObject ( childObjectNode.tagName );
						// Serialize builds the children and Publish sets the attributes, including
						// the name, before AddObject keys the object.
						if ( uiObject != null && uiObject.Serialize ( childObjectNode, isSaving ) &&
												 uiObject.Publish ( childObjectNode, isSaving ) )
						{
							AddObject ( uiObject);	
						}
					}
				}
			}
		 	
			return true;
		}
		
		/// <summary>
		/// Saving writes one node per child, tagged with its key. Loading updates only existing
		/// children matched by their "name" attribute and never creates any.
		/// </summary>
		public virtual bool Publish(XMLNode node, bool isSaving)
		{		
			if ( isSaving )
			{
				// save
				if ( m_Children != null )
				{
					foreach ( KeyValuePair<string, UIObject > pair in m_Children )
					{
						XMLNode childNode = new XMLNode ( );
						if ( childNode != null )
						{
							node.children.Add ( childNode );
							childNode.tagName = pair.Key;
							m_Children [ pair.Key ].Publish ( childNode, isSaving );
						}
					}
				}
			}
			else 
			{
				foreach ( XMLNode childNode in node.children )
				{
					string name;
					if ( childNode.attributes.TryGetValue ( "name", out name ) )
					{
						if ( m_Children != null && m_Children.ContainsKey ( name ) )
						{
							m_Children [ name ].Publish ( childNode, isSaving );	
						}
					}
				}			
			}
			
			return true;
		}
		
		/// <summary>
		/// Applies the shader to every object in this UIObject ( Some children may have thier own shader! )
		/// </summary>
		/// <param name='dictionary'>
		/// Dictionary containg all the Shaders.  Dictionary has shader name to the shader object.
		/// </param>
		public virtual void ApplyShader( Dictionary<string, UIShaderObject> dictionary)
		{
			if ( m_Children != null && dictionary != null )
			{
				foreach ( KeyValuePair<string, UIObject > pair in m_Children )
				{
					pair.Value.ApplyShader(dictionary);
				}	
			}
		}
		
		/// <summary>
		/// Also calls the children object that has custom shaders.
		/// </summary>
		/// <param name='dictionary'>
		/// Dictionary with the UIShaderObjects.
		/// </param>
		/// <param name='parameter'>
		/// Parameters to pass.  This function is mainly used for clipping shaders.
		/// </param>
		public virtual void ApplyShaderParameter ( Dictionary<string, UIShaderObject> dictionary, Dictionary<string, ShaderParameter> parameter ) 
		{
			if ( m_Children != null && dictionary != null )
			{
				foreach ( KeyValuePair<string, UIObject > pair in m_Children )
				{
					pair.Value.ApplyShaderParameter ( dictionary, parameter );
				}	
			}
		}
		
		protected virtual bool OnObjectAdded ( UIObject obj )
		{
			return ( null != obj );
		}
		
		protected virtual bool OnObjectRemoved ( UIObject obj )
		{
			return ( null != obj );
		}
		
		
		protected virtual Rect GetObjectBound ( )
		{
			// Recomputed on every call from the children's current bounds.
			m_ObjectBound = ComputeNewObjectBound ( m_ObjectBound );
			
			return m_ObjectBound;
		}

		public void SetScale ( float scale )
		{
			this.scale = scale;
		}
		
		public void SetSortZ ( float zValue )
		{
			sortZ = zValue; 
			shouldSortByZ = true;
		}
		
		public void EnableSortZ ( bool enable )
		{
			shouldSortByZ = enable;
		}
		
		public void SetScale ( Vector2 scale )
		{
			scaleX = scale.x;
			scaleY = scale.y;
		}
		
		public void SetAlpha ( float alpha )
		{
			this.alpha = alpha;
		}
		
		public void MakeVisible ( bool visible = true )
		{
			isVisible = visible;
		}
		
		/// <summary>
		/// Children after the first in enumeration order count only when visible and pickable.
		/// </summary>
		private Rect ComputeNewObjectBound ( Rect rect )
		{
			if ( m_Children != null && m_Children.Count > 0  )
			{
				bool firstKey = true;
				foreach ( KeyValuePair< string, UIObject > pair in m_Children )
				{
					if ( firstKey )
					{
						rect = pair.Value.Bound;
						firstKey = false;
					}
					else 
					{
						if ( pair.Value.isVisible && pair.Value.IsPickable )
						{
							Rect childRect = pair.Value.Bound;
							rect = CombineRects ( rect, childRect );
						}

					}
				}
			}
			else 
			{
				// With no children the result is the all-zero rect that CombineRects treats as
				// empty.
				rect.Set ( 0, 0, 0, 0 );
			}
			
			return rect;
		}		
		
		/// <summary>
		/// This handles mouse event for UIObject.
		/// The event is dispatched to every child whose bound contains the mouse point.
		/// </summary>
		public virtual void HandleMouseEvent ( UIObject receiver, UIMouseEvent uiEvent )
		{
			if ( uiEvent != null )
			{
				UpdateMatrix ( );
				if ( m_Children != null && m_Children.Count > 0 )
				{
					foreach ( KeyValuePair< string, UIObject > pair in m_Children )
					{
						// Every child whose bound contains the point receives the event, so
						// overlapping siblings all get it.
						if ( pair.Value.Bound.Contains ( uiEvent.MousePoint ) )
						{
							pair.Value.DispatchEvent ( uiEvent );
						}
					}
				}
			}
		}
		
		protected void RegisterDefaultMouseEventHandler ( UIObject uiObject )
		{
		}
		
		/// <summary>
		/// Combines two rects into one rect that bounds both.
		/// An all-zero rect is treated as empty.
		/// </summary>
		/// <returns>
		/// The combined rect.
		/// </returns>
		/// <param name='toRect'>
		/// To rect.
		/// </param>
		/// <param name='fromRect'>
		/// From rect.
		/// </param>
		protected Rect CombineRects ( Rect toRect, Rect fromRect )
		{
			// Example: (0,0,10,10) with (5,5,10,10) gives (0,0,15,15). A zero-size rect at the
			// origin is also treated as empty.
			if ( toRect.x == 0 && toRect.y == 0 && toRect.width == 0 && toRect.height == 0 )
			{
				return fromRect;
			}
			
			if ( fromRect.x == 0 && fromRect.y == 0 && fromRect.width == 0 && fromRect.height == 0 )
			{
				return toRect;
			}
			
			if ( toRect.xMin > fromRect.xMin )
			{
				// Setting xMin or yMin on a Unity Rect keeps the opposite edge fixed and adjusts
				// the size.
				toRect.xMin = fromRect.xMin ;
			}
			
			if ( toRect.yMin > fromRect.yMin )
			{
				toRect.yMin = fromRect.yMin;
			}
			
			if ( toRect.xMax < fromRect.xMax )
			{
				toRect.xMax = fromRect.xMax;
			}
			
			if ( toRect.yMax < fromRect.yMax )
			{
				toRect.yMax = fromRect.yMax ;
			}

			return toRect;
		}

		/// <summary>
		/// Check what objects given pickPoint hit and add them to pickedObjectList.
		/// </summary>
		/// <param name='pickPoint'>
		/// Pick point.
		/// </param>
		/// <param name='pickedObjectList'>
		/// The picked objects' list.
		/// </param>
		public virtual void PickTest(Vector2 pickPoint, List<UIObject> pickedObjectList)
		{
			// The matrix is updated before the children test against their bounds.
			UpdateMatrix ( );
			if ( m_Children != null && m_Children.Count > 0 )
			{
				foreach ( KeyValuePair< string, UIObject > pair in m_Children )
				{
					pair.Value.PickTest ( pickPoint, pickedObjectList );
				}
			}
		}

		/// <summary>
		/// Broad cast event to all objects ( including children )
		/// </summary>
		/// <param name='uiEvent'>
		/// UIEvent Object
		/// </param>
		public virtual void BroadCastEvent(UIEvent uiEvent)
		{
			if ( m_Children != null && m_Children.Count > 0 )
			{
				foreach ( KeyValuePair< string, UIObject > pair in m_Children )
				{
					pair.Value.BroadCastEvent(uiEvent);
				}
			}
		}

		/// <summary>
		/// Dispatchs the event.
		/// </summary>
		/// <param name='uiEvent'>
		/// UIEvent Object
		/// </param>
		public virtual void DispatchEvent(UIEvent uiEvent)
		{
			
		}
	}
}
