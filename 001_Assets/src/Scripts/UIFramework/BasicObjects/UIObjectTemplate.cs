using UnityEngine;
using GalriVo.Utility;

namespace GalriVo.UIFramework
{
	public class UIObjectTemplate : UIObjectList 
	{
		/// <summary>
		/// A static slot read by UIObjectList.Serialize when loading nodes with a "template"
		/// attribute. While it is null, such nodes are skipped.
		/// </summary>
		public static UIObjectTemplate ActiveTemplate
		{
			get; 
			set;
		}
		
		public UIObjectTemplate ( )
		{
			
		}
		
		/// <summary>
		/// Creates an object from given templateName.
		/// Used for the creation of heavily occuring amount of UIObjects.
		/// See UIObjectList::Serialize( ).  and UIObjectTemplate::ActiveTemplate for more details.
		/// </summary>
		/// <param name='templateName'>
		/// Template name.
		/// </param>
		public UIObject CreateObject ( string templateName )
		{
			// Returns a clone so the registered template itself is never changed by callers. An
			// unknown name logs an error and returns null.
			UIObject childObject = GetObjectByName ( templateName );
			
			if ( childObject != null )
			{
				return childObject.Clone ( );
			}
			
			DebugUtils.LogError ( "Template not found! template name: " + templateName );
			
			return null;
		}

		/// <summary>
		/// Registered under obj.Name. A duplicate name is rejected and returns false.
		/// </summary>
		public bool Register ( UIObject obj )
		{
			return AddObject ( obj ); 
		}
		
		public bool Unregister ( string templateName )
		{
			UIObject childObject = GetObjectByName ( templateName );
			if ( childObject != null )
			{	
				return RemoveObject ( childObject );
			}
			return false;
		}
		
		public bool Unregister ( UIObject obj )
		{
			return RemoveObject ( obj );
		}
	}
}
