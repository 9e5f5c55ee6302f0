/*
 * A top-level UI screen loaded from an XML resource. It builds object and animation templates,
 * owns them while on stage, and routes single-touch input to the object under the finger.
 * LoadFromFile caches parsed XML per resource name, skips the header node and passes the UIFrame
 * node to Serialize. Serialize installs the templates as the globally active ones before calling
 * the base Serialize and Publish. A touch goes to the last entry PickTest collects; later moves
 * and the end go to that object through a weak reference, and subscribers of
 * HandlePostponedExecutionEvent run after touch handling.
 */
using System;
using System.IO;
using XMLData = XMLNode;
using UnityEngine;
using GalriVo.Utility;
using System.Collections.Generic;

using GalriVo.RXFoundation.MetaData;

namespace GalriVo.UIFramework
{
	public class UIFrame : UIObject, FSingleTouchableInterface, AnimateObjectFinderInterface
	{
		private UIObjectTemplate		m_ObjectTemplates;
		
		private UIAnimationTemplate		m_AnimationTemplate;
		
		public event HandlePostponedExecutionDelegate HandlePostponedExecutionEvent;
		
		/// <summary>
		/// Held weakly; once the object is collected, move and end events are dropped.
		/// </summary>
		protected WeakReference			m_FocusedObject;
		
		private string					frameName;
		
		/// <summary>
		/// When true, leaving the stage also removes the animation set.
		/// </summary>
		protected bool					m_AutoDestroyAnimation = true;
		
		public UIFrame()
		{
			
		}

		
		/// <summary>
		/// Shared by all frames and only added to or replaced, so loading the same name again
		/// deserializes the same XMLData tree.
		/// </summary>
		private static Dictionary<string, XMLData>	xmlCache	= new Dictionary<string, XMLData>();
		
		/// <summary>
		/// forceLoad rereads the resource and replaces the cache entry. Returns false when the
		/// resource is missing, parsing fails or the root has no children. Only children of the
		/// first root child tagged UIFrame are deserialized, and their Serialize result does not
		/// affect the return value.
		/// </summary>
		public bool LoadFromFile( string fileName, bool forceLoad = false )
		{	
			XMLData rootNode;
			if ( forceLoad || !xmlCache.ContainsKey( fileName ) )
			{			
				//  Load data by using XMLReader
				TextAsset file = Resources.Load( fileName, typeof( TextAsset ) ) as TextAsset;
				if ( file == null )
				{
					DebugUtils.LogError("Error on reading XML file: " + fileName );
					return false;
				}
				XMLReader xmlReader = new XMLReader();
				
				XMLData node = xmlReader.read( file.text );
				if ( node != null )
				{
					if ( xmlCache.ContainsKey( fileName ) )
					{
						xmlCache[ fileName ] = node;
					}
					else
					{
						xmlCache.Add( fileName, node );
					}
				}
				else
				{
					DebugUtils.LogError("Error on reading XML file: " + fileName );
					return false;
				}
			}
			
			rootNode = xmlCache[ fileName ];
			// Used here only in the removal log message.
			frameName = fileName;

			if ( rootNode.children.Count > 0 )
			{
				XMLData uiXmlRoot = rootNode.children[0] as XMLData;
				
				//	Skip header and extract all children
				for ( int i = 0; i < uiXmlRoot.children.Count; ++i )
				{
					if ( ( uiXmlRoot.children[i] as XMLData ).tagName == "galrivo_header" )
					{
						continue;
					}
	
					if ( ( uiXmlRoot.children[i] as XMLData ).tagName == typeof( UIFrame ).Name  )
					{
						Serialize( uiXmlRoot.children[i] as XMLData, false );
					}
				}		

				return true;
			}

			return false;
		}
		
		/// <summary>
		/// Writes a header and then a UIFrame node filled by Serialize, overwriting any existing
		/// file. The template written is whatever UIObjectTemplate.ActiveTemplate is at that
		/// moment. Serialize's result is ignored, and true is returned once the text is written.
		/// </summary>
		public bool SaveToFile( string fileName )
		{
			XMLData xmlRoot 						= new XMLData();
			XMLData galriVoHeaderNode	= new XMLData();
			XMLData uiFrameNode				= new XMLData();
			if ( xmlRoot != null && galriVoHeaderNode != null && uiFrameNode != null )
			{
				xmlRoot.tagName = "xml";
				
				galriVoHeaderNode.tagName	= "galrivo_header";
				galriVoHeaderNode.attributes.Add( "version", "1.0.0.1" );
				galriVoHeaderNode.attributes.Add( "created_data", DateTime.Now.ToString("yyyy/MM/dd") );
				
				xmlRoot.children.Add( galriVoHeaderNode );				
				
				uiFrameNode.tagName				= "UIFrame";
				xmlRoot.children.Add( uiFrameNode );
				Serialize( uiFrameNode, true );
				
				XMLWriter xmlWriter				= new XMLWriter();
				if ( xmlWriter != null )
				{
					
					FileInfo		fileInfo	= new FileInfo ( fileName );
					if ( fileInfo.Exists )
					{
						fileInfo.Delete();
					}
					StreamWriter	outputStream = fileInfo.CreateText();
					
					outputStream.Write( xmlWriter.ToString( xmlRoot, 0 ) );
					outputStream.Close();					
					return true;
				}	
			}
			
			return false;
		}		
		
		virtual public void DestroyAnimation()
		{
			if ( m_AnimationTemplate != null )
			{
				m_AnimationTemplate.RemoveAnimationSet();
			}
		}
		
		/// <summary>
		/// The global active templates are cleared only while they are still this frame's, so a
		/// frame that became active later keeps its own.
		/// </summary>
		public override void HandleRemovedFromStage()
		{
			DebugUtils.Log( "UIFrame.HandleRemovedFromStage().name: " + frameName );
			
			if ( m_AutoDestroyAnimation )
			{
				DestroyAnimation();
			}
			
			if ( UIObjectTemplate.ActiveTemplate == m_ObjectTemplates )
			{
				UIObjectTemplate.ActiveTemplate = null;
			}
			
			m_ObjectTemplates	= null;
			
			if ( UIAnimationTemplate.ActiveAnimationTemplate == m_AnimationTemplate )
			{
				UIAnimationTemplate.ActiveAnimationTemplate	= null;
			}
			
			m_AnimationTemplate	= null;
				
			base.HandleRemovedFromStage();
		}

		/// <summary>
		/// On load, existing children are removed first. Each UITemplate or UIAnimationTemplate
		/// child creates a new template, which becomes active only if it deserialized. On save,
		/// only the active object template is written, and only when it has children. Publish runs
		/// only if the base Serialize succeeds.
		/// </summary>
		public override bool Serialize( XMLData node, bool isSaving )
		{
			if ( isSaving )
			{		
				if ( UIObjectTemplate.ActiveTemplate != null && 
					UIObjectTemplate.ActiveTemplate.GetChildCount() > 0 )
				{
					XMLData  templateNode		= new XMLData();
				
					if ( templateNode != null )
					{
						templateNode.tagName	= "UITemplate";
						node.children.Add( templateNode );
						UIObjectTemplate.ActiveTemplate.Serialize( templateNode, isSaving );
					}
				}
											

			}
			else
			{
				RemoveAllObject();
				foreach ( XMLData childNode in node.children )
				{
					if ( childNode.tagName == "UITemplate"  )
					{
						m_ObjectTemplates				= new UIObjectTemplate();
				
						if ( m_ObjectTemplates != null && m_ObjectTemplates.Serialize( childNode, isSaving ) )
						{
							UIObjectTemplate.ActiveTemplate	= m_ObjectTemplates;
						}
					}
					
					if ( childNode.tagName == "UIAnimationTemplate" )
					{
						m_AnimationTemplate				= new UIAnimationTemplate();
						
						if ( m_AnimationTemplate != null && m_AnimationTemplate.Serialize( childNode, isSaving ) )
						{
							UIAnimationTemplate.ActiveAnimationTemplate	= m_AnimationTemplate;
						}
					
					}			
				}
			}

			return base.Serialize( node, isSaving ) && Publish( node, isSaving );
		}
		
		public override bool Publish(XMLData node, bool isSaving)
		{
			return base.Publish( node, isSaving );
		}
		
		/// <summary>
		/// While any UIDialog is on the stack, nothing is dispatched and focus is dropped, so later
		/// moves and the end go nowhere. Otherwise the last pick entry gets TouchBegan and becomes
		/// the focus, and postponed events run. A miss clears focus and returns false without
		/// running them.
		/// </summary>
		public virtual bool HandleSingleTouchBegan( FTouch touch )
		{		
			if ( UIDialog.DialogStack.Count > 0 ) 
			{	
				//	Reset focused object
				if ( m_FocusedObject != null && m_FocusedObject.IsAlive )
				{
					m_FocusedObject = null;
				}
				
				return false;
			}		
				
			Vector2 touchPos = new Vector2( touch.position.x, touch.position.y );

			List<UIObject> dispatchList = new List<UIObject>();
			
			PickTest( touchPos, dispatchList );

			if ( dispatchList.Count > 0  ) 
			{
				UIObject targetObject = dispatchList.GetLastObject();

				targetObject.DispatchEvent( new UIMouseEvent(  UIMouseEvent.MouseStates.TouchBegan, touchPos ) );
				m_FocusedObject = new WeakReference( targetObject );
				
				ExecutePostponedExecutionEvents();				
				return true;
			}
			else 
			{	
				if ( m_FocusedObject != null && m_FocusedObject.IsAlive )
				{
					m_FocusedObject = null;
					return false;					
				}
				
				return false;
			}	
		}	
		
		/// <summary>
		/// Sent only to the focused object; postponed events run even when there is none.
		/// </summary>
		public void HandleSingleTouchMoved( FTouch touch )
		{ 	
			Vector2 touchPos = new Vector2( touch.position.x, touch.position.y );
			if ( m_FocusedObject != null && m_FocusedObject.IsAlive )
			{
				UIObject o= m_FocusedObject.Target as UIObject;
				if ( o != null )
				{
					o.DispatchEvent( new UIMouseEvent(  UIMouseEvent.MouseStates.TouchMoved, touchPos ) );
				}	
			}

			ExecutePostponedExecutionEvents();
			
		}
		
		public void HandleSingleTouchEnded( FTouch touch )
		{	
			Vector2 touchPos = new Vector2( touch.position.x, touch.position.y );
			
			if ( m_FocusedObject != null && m_FocusedObject.IsAlive )
			{
				UIObject o= m_FocusedObject.Target as UIObject;
				if ( o != null )
				{
					o.DispatchEvent( new UIMouseEvent(  UIMouseEvent.MouseStates.TouchEnded, touchPos ) );
				}
			}			

			ExecutePostponedExecutionEvents();
		}
		
		/// <summary>
		/// Cancel goes to the frame's own DispatchEvent, not to the focused object, and focus is
		/// left as it is.
		/// </summary>
		public void HandleSingleTouchCanceled( FTouch touch )
		{	
			Vector2 touchPos = new Vector2( touch.position.x, touch.position.y );
			
			DispatchEvent( new UIMouseEvent(  UIMouseEvent.MouseStates.TouchCancelled, touchPos ) );
			
			ExecutePostponedExecutionEvents();
		}		

		
		public void ExecutePostponedExecutionEvents ()
		{
			if ( HandlePostponedExecutionEvent != null )
			{
				HandlePostponedExecutionEvent( this );
			}
		}
		
		/// <summary>
		/// Logs and returns null when the frame loaded no UITemplate.
		/// </summary>
		public UIObject CloneObjectByNameFromTemplate( string templateName )
		{
			if ( m_ObjectTemplates != null )
			{
				return m_ObjectTemplates.CreateObject( templateName );
			}
			else
			{
				DebugUtils.Log("Oopse! The object name: " + templateName + " can't be cloned! please check again" );
			}

			return null;
		}
		
		#region AnimateObjectFinderInterface implementation
		/// <summary>
		/// Resolves names through the frame's own GetObjectByName.
		/// </summary>
		public object GetAnimateObjectByName (string name)
		{
			return GetObjectByName( name );
		}

		#endregion		
		
		public UIAnimation GetAnimationFromTemplate( string name )
		{
			// Stays null when no animation template was loaded.
			UIAnimation anim = null;
			if ( m_AnimationTemplate != null )
			{
				m_AnimationTemplate.TryGetValue( name, out anim );
			}
			return anim;
		}
		
		public delegate void HandlePostponedExecutionDelegate( UIFrame who );
		
	}
	
}
