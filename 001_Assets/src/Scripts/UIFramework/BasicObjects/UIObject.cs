using UnityEngine;
using System;
using System.Collections.Generic;
using GalriVo.Utility.Tools;


namespace GalriVo.UIFramework
{
	/// <summary>
	/// UIObject class. This is the base class for all UI related object in the framework.
	/// UIObject is derived from UIObjectList and UICloneable. UIObjectList is a composite pattern 
	/// composite node that provide basic functionality to manage objects inside.
	/// UIObject also able to clone itself. This is very important feature of the UIObject.
	/// Some UI toolkit need to maintain a lot of repeatative object, cloneable feature can help
	/// to speed up object serializtion because it can clone object from cached template rather 
	/// than serializing on every single object again.
	/// </summary>
	public class UIObject : UIObjectList, UICloneable 
	{
		protected UIEventHandlerList m_EventHandlerList = null;

		public string TemplateName;

		private string m_Name = "unknown";
		private bool m_IsPickable = true;
		
		public object CustomData 
		{
			get; 
			set;
		} 
		
		/// <summary>
		/// The default constructor registers the default mouse handler. The copy constructor below
		/// does not, because it copies the source's handler list instead.
		/// </summary>
		public UIObject( )
		{
			// register default mouse event
			RegisterDefaultMouseEventHandler ( this );
		}
		
		/// <summary>
		/// The base copies the transform fields and clones the children. CustomData and
		/// TemplateName are not copied, so a clone starts with both unset.
		/// </summary>
		public UIObject ( UIObject rhs ) : base ( rhs ) 
		{
			Name = rhs.Name;
			m_IsPickable = rhs.m_IsPickable;
			
			rotation = rhs.rotation;
			
			if ( rhs.m_EventHandlerList != null )
			{
				// A new list bound to this copy is built rather than sharing the source's.
				// Handlers registered on the clone later go into its own list only.
				m_EventHandlerList = new UIEventHandlerList ( this );
				m_EventHandlerList.CopyFrom ( rhs.m_EventHandlerList );
			}
		}
		
		public UIEventHandlerList EventHandlerList 
		{ 
			get { return m_EventHandlerList;}
			set { m_EventHandlerList = value; }
		}
		
		public bool IsPickable 
		{
			get { return m_IsPickable; }
			set { m_IsPickable = value; }	
		}
		
		public string Name 
		{
			get { return m_Name; }
			set { m_Name = value; }
		}
		
		public UIObjectList Parent { get; set; }
		
		public virtual string ClassName 
		{ 
			get 
			{ 
				return "UIObject";   
			}
		}
		
		/// <summary>
		/// It is the bound of this object, including the children bound (if any).
		/// </summary>
		public Rect Bound
		{
			// An all-zero rect counts as empty in CombineRects. So an object with no own size
			// reports just its children's bound, and the reverse.
			get 
			{
				Rect localBound = GetObjectBound ();
				Rect childrenBound = GetChildBound ();
				
				return CombineRects ( localBound, childrenBound );
			}
		}
		
		public void SetWorldPosition ( Vector2 position )
		{
			
		}
		
		/// <summary>
		/// Serialize this object.
		/// if isSaving true it save object properties into XML node.
		/// Otherwise it reads XML node and setup the correct object properties.
		/// </summary>
		/// <param name='node'>
		/// Node of the XML that stores the object.
		/// </param>
		/// <param name='isSaving'>
		/// Mode switch. true to save object. Otherwise will load from properties from node
		/// </param>
		public override bool Serialize(XMLNode node, bool isSaving)
		{
			// Saving writes only the children, under one child node tagged "UIObjectList"; this
			// object's own attributes come from Publish. A null node does nothing and still
			// returns true.
			if ( node != null )
			{
				if ( isSaving )
				{
					if ( ChildrenList != null && ChildrenList.Count > 0 )
					{
						XMLNode childrenListNode = new XMLNode ( );
						if ( childrenListNode != null )
						{
							node.children.Add ( childrenListNode );
							childrenListNode.tagName = "UIObjectList";
							return base.Serialize ( childrenListNode, isSaving );
						}
					}
					return true;
				}
				else 
				{
					// Loading creates children only when that wrapper node exists. Attributes are
					// left to Publish.
					XMLNode uiObjectList = node.FindChildNode ( "UIObjectList" );
					if ( uiObjectList != null )
					{
						base.Serialize ( uiObjectList, isSaving );
					}
				}
			}
			
			return true;
		}
		
		/// <summary>
		/// Similiar with Serialize ( )
		/// but Publish will serialize non-children object properties only.
		/// </summary>
		public override bool Publish(XMLNode node, bool isSaving)
		{
			if ( isSaving )
			{
				string idName = this.GetType ( ).ToString ( );
				// The tag is the type name without its namespace, e.g.
				// "GalriVo.UIFramework.UIButton" becomes "UIButton". UIFrameworkObjectCreator
				// expects exactly this form on load.
				node.tagName = idName.Replace ( "GalriVo.UIFramework.", string.Empty );
				
				UIObject templateObject = GetTemplateObject ();
			
				if ( !string.IsNullOrEmpty ( Name ) )
				{
					node.attributes [ "name" ] = Name;
				}
				
				if ( !string.IsNullOrEmpty ( TemplateName ) && templateObject != null )
				{
					node.attributes [ "template" ] = templateObject.m_Name;
				}


				// Each attribute is written only when it differs from the template, when there is
				// one, and from its default. The defaults are position 0 0, scale 1 1, alpha 1,
				// sort_z 0, visible and pickable true. A missing attribute therefore means "keep
				// the default" on load.
				if ( ( templateObject == null || ( templateObject != null && templateObject.GetPosition ( ) != this.GetPosition ( ) ) ) )
				{
					if ( this.GetPosition ( ).x != 0 || this.GetPosition ( ).y != 0 )
					{
						// Written as "x y", e.g. "12 -4", which XMLNodeUtility.GetAttributeValue
						// decodes back into a Vector2 on load.
						node.attributes [ "pos_xy" ] = string.Format ("{0} {1}", 
							this.GetPosition ( ).x, 
							this.GetPosition ( ).y );
					}
				}
				
				if ( ( templateObject == null || ( templateObject != null && ( templateObject.scaleX != this.scaleX || templateObject.scaleY != this.scaleY ) ) ) )
				{
					if ( scaleX != 1 || scaleY != 1 )
					{
						node.attributes [ "scale_xy" ] = string.Format ("{0} {1}", scaleX, scaleY);
					}
				}
				
				
				if ( ( templateObject == null || ( templateObject != null && templateObject.alpha != this.alpha ) ) )
				{
					if ( alpha != 1.0f )
					{
						node.attributes [ "alpha" ] = alpha.ToString ( );
					}
				}
				
				if ( ( templateObject == null || ( templateObject != null && templateObject.sortZ != this.sortZ ) ) )
				{
					if ( sortZ != 0 )
					{
						node.attributes [ "sort_z" ] = sortZ.ToString ( );
					}
				}
				
				if ( ( templateObject == null || ( templateObject != null && templateObject.shouldSortByZ != this.shouldSortByZ ) ) )
				{
					if ( !shouldSortByZ )
					{
						node.attributes [ "enable_sort" ] = shouldSortByZ.ToString ( );
					}
				}
				
				if ( ( templateObject == null || ( templateObject != null && templateObject.shouldSortByZ != this.shouldSortByZ ) ) )
				{
					if ( shouldSortByZ )
					{
						node.attributes [ "enable_sort" ] = shouldSortByZ.ToString ( );
					}
				}
				
				if ( ( templateObject == null || ( templateObject != null && templateObject.isVisible != this.isVisible ) ) )
				{
					if ( !isVisible )
					{
						node.attributes [ "visible" ] = isVisible.ToString ( );
					}
				}
				
				if ( ( templateObject == null || ( templateObject != null && templateObject.m_IsPickable != this.m_IsPickable ) ) )
				{
					if ( !m_IsPickable )
					{
						node.attributes [ "pickable" ] = m_IsPickable.ToString ( );
					}
				}

				if ( ( templateObject == null || ( templateObject != null && templateObject.rotation != this.rotation ) ) )
				{
					// Unlike the others, rotation has no default check, so it is written even when
					// it is zero.
					node.attributes [ "rotation" ] = rotation.ToString ( );
				}
				
				if ( m_EventHandlerList != null )
				{
					XMLNode eventHandlerListNode = new XMLNode ( );
					if ( eventHandlerListNode != null )
					{
						node.children.Add ( eventHandlerListNode );
						eventHandlerListNode.tagName = "UIEventHandlerList";
						m_EventHandlerList.Publish ( eventHandlerListNode, isSaving );
					}
				}
			}
			else 
			{
				// Each attribute is optional. An absent one leaves the current value, which for a
				// template clone is the template's value.
				string attributeValue ;
				if ( node.attributes.TryGetValue ( "name", out attributeValue ) )
				{
					Name = attributeValue;
				}
				
				if ( node.attributes.TryGetValue ( "template", out attributeValue ) )
				{
					TemplateName = attributeValue;
				}
				
				
				Vector2 decodedVector2;
				if ( node.attributes.TryGetValue ( "pos_xy", out attributeValue ) )
				{
					if ( XMLNodeUtility.GetAttributeValue ( attributeValue, out decodedVector2 ) )
					{
						SetPosition ( decodedVector2 );
					}
				}
				
				// The uniform "scale" is applied before "scale_xy", so when both are present the
				// per-axis value wins. Saving only ever writes "scale_xy".
				if ( node.attributes.TryGetValue ( "scale", out attributeValue ) )
				{
					SetScale ( Convert.ToSingle ( attributeValue ) );
				}
				
				if ( node.attributes.TryGetValue ( "scale_xy", out attributeValue ) )
				{
					if ( XMLNodeUtility.GetAttributeValue ( attributeValue, out decodedVector2 ) )
					{
						SetScale ( decodedVector2 );
					}
				}
				
				if ( node.attributes.TryGetValue ( "alpha", out attributeValue ) )
				{
					SetAlpha ( Convert.ToSingle ( attributeValue ) );
				}
				
				// SetSortZ also turns sorting on. The "enable_sort" attribute is applied
				// afterwards so that it can turn sorting off again.
				if ( node.attributes.TryGetValue ( "sort_z", out attributeValue ) )
				{
					SetSortZ ( Convert.ToSingle ( attributeValue ) );
				}
				
				if ( node.attributes.TryGetValue ( "enable_sort", out attributeValue ) )
				{
					this.shouldSortByZ = Convert.ToBoolean ( attributeValue );
				}
			
				if ( node.attributes.TryGetValue ( "enable_sort", out attributeValue ) )
				{
					EnableSortZ ( Convert.ToBoolean ( attributeValue ) );
				}
				
				if ( node.attributes.TryGetValue ( "visible", out attributeValue ) )
				{
					MakeVisible ( Convert.ToBoolean ( attributeValue ) );
				}
				
				// Applied only while an active animation template exists. Otherwise the attribute
				// is ignored.
				if ( node.attributes.TryGetValue ( "animation", out attributeValue ) && UIAnimationTemplate.ActiveAnimationTemplate != null )
				{
					UIAnimationTemplate.ActiveAnimationTemplate.Apply ( attributeValue, this );
				}
				
				if ( node.attributes.TryGetValue ( "pickable", out attributeValue ) )
				{
					m_IsPickable = Convert.ToBoolean ( attributeValue );
				}

				if ( node.attributes.TryGetValue ( "rotation", out attributeValue ) )
				{
					// float.Parse, like the Convert calls above, throws on malformed text. Nothing
					// here catches it.
					this.rotation = float.Parse ( attributeValue );
				}
				
				XMLNode eventHandlerListNode = node.FindChildNode ( "UIEventHandlerList" );
				if ( eventHandlerListNode != null )
				{
					// Created lazily so that objects without handlers keep a null list.
					if ( m_EventHandlerList == null )
					{
						m_EventHandlerList = new UIEventHandlerList ( this );
					}
					m_EventHandlerList.Publish ( eventHandlerListNode, isSaving );
				}
			}
			
			return true;
		}
		
		/// <summary>
		/// Clone this object and return a duplicated UIObject.
		/// This is a very important function that used in creating UIObject in runtime, for example from a template.
		/// The copy constructor clones the children through UIObjectList and copies the event handlers.
		/// </summary>
		public virtual UIObject Clone ( )
		{
			return new UIObject ( this );
		}
		
		
		/// <summary>
		/// Register an event handler for this object.
		/// </summary>
		/// <param name='handler'>
		/// Event handler to register.
		/// </param>
		public void RegisterEventHandler ( UIEventHandler handler )
		{
			if ( m_EventHandlerList == null )
			{
				m_EventHandlerList = new UIEventHandlerList ( this );
			}
			m_EventHandlerList.Register ( handler );	
		}
		
		/// <summary>
		/// Unregister particular event handler for this object.
		/// </summary>
		/// <param name='handler'>
		/// Event handler to unregister.
		/// </param>
		public void UnregisterEventHandler ( UIEventHandler handler )
		{
			if ( m_EventHandlerList != null )
			{
				m_EventHandlerList.Unregister ( handler );
			}
		}
		
		/// <summary>
		/// Unregister all eventhandler in EventHandlerList.
		/// </summary>
		public void UnregisterAllEventHandler ( )
		{
			if ( m_EventHandlerList != null )
			{
				m_EventHandlerList.UnregisterAll ( );
			}
		}
		
		/// <summary>
		/// Gets the bound of the object, excluding children if any.
		/// </summary>
		/// <returns>
		/// The local bound of the object.
		/// </returns>
		protected override Rect GetObjectBound ()
		{
			// The matrix is updated before returning. A plain UIObject has no size of its own, so
			// its local bound is empty.
			UpdateMatrix ( );
			return new Rect ( 0, 0, 0, 0 );
		}
		
		/// <summary>
		/// UIObject space is default to the UIObjectList space.
		/// </summary>
		protected virtual Rect GetChildBound ()
		{
			// The children's extent comes from UIObjectList's bound computation, which walks the
			// children.
			return base.GetObjectBound ( );
		}

		public override void PickTest(Vector2 pickPoint, List<UIObject> pickedObjectList)
		{
			// An invisible or unpickable object hides its whole subtree from picking. A hit object
			// is added before its children, so the list runs from outer to inner.
			if (isVisible && m_IsPickable)
			{
				if ( Bound.Contains(pickPoint) )
				{
					pickedObjectList.Add(this);
					
					base.PickTest ( pickPoint, pickedObjectList );
				}
			}
		}

		/// <summary>
		/// Broadcasting goes down the tree: this object's handlers first, then every child.
		/// </summary>
		public override void BroadCastEvent(UIEvent uiEvent)
		{
			if ( m_EventHandlerList != null )
			{
				m_EventHandlerList.DispatchEvent(uiEvent);
			}
			base.BroadCastEvent(uiEvent);
		}
		
		/// <summary>
		/// Dispatching goes up the tree: this object's handlers first, then each ancestor in turn.
		/// </summary>
		public override void DispatchEvent ( UIEvent uiEvent )
		{
			if ( m_EventHandlerList != null )
			{
				m_EventHandlerList.DispatchEvent ( uiEvent );
			}
			
			if ( Parent != null )
			{
				Parent.DispatchEvent ( uiEvent );
			}
		}
		
		protected UIObject GetReferencePathFromTemplate ( out string path )
		{
			path = string.Empty ;
			UIObject uiParent = Parent as UIObject;
			if ( uiParent != null )
			{
				string parentPath = string.Empty ;
				
				UIObject templateParent = uiParent.GetReferencePathFromTemplate ( out parentPath );
				
				if ( templateParent != null )
				{
					path = !string.IsNullOrEmpty ( parentPath ) ? parentPath + "." + Name : Name;
					return templateParent;
				}
			}
			
			return null;
		}
		

		public UIObject GetTemplateObject () 
		{	
			return null;
		}
		
		/// <summary>
		/// Example: for root &gt; panel &gt; ok, where root's Parent is not a UIObject, this gives
		/// "panel.ok" by default and "root.panel.ok" with withoutRoot false. The first form is what
		/// root.GetObjectByPath takes.
		/// </summary>
		public string GetPath ( bool withoutRoot = true )
		{
			UIObject uiParent = Parent as UIObject;
			if ( uiParent != null )
			{
				string parentPath = uiParent.GetPath ( withoutRoot );
				if (!string.IsNullOrEmpty(parentPath))
				{
					return parentPath + "." + Name;
				}
				
				return Name;
			}
			
			return withoutRoot ? string.Empty : Name;
		}
	}
}
