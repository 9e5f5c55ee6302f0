/*
 * Turns a bare class name read from layout data into a new framework object. The name gets the
 * framework namespace prefix and is matched against a fixed list of known types.
 * UIObjectCreator.CreateObject calls this, and UIObjectList.Serialize uses that for child nodes
 * that have no template attribute. A tag with no matching case is logged here, returns null, and
 * is skipped by that caller, so any new object type that can appear in layout XML needs its own
 * case.
 */
using GalriVo.Utility;

namespace GalriVo.UIFramework
{
	public class UIFrameworkObjectCreator
	{
		/// <summary>
		/// Ends with a dot, so "UIText" becomes "GalriVo.UIFramework.UIText".
		/// </summary>
		private const string m_UINameSpace = "GalriVo.UIFramework.";
		
		public UIFrameworkObjectCreator ( )
		{
		
		}
		
		public static object CreateObject ( string className )
		{
			// Matching is exact and case-sensitive, and the input must be unqualified.
			string fullName = m_UINameSpace + className;
			switch ( fullName )
			{
				case "GalriVo.UIFramework.UIFont" : 					return new UIFont ( );
				case "GalriVo.UIFramework.UIAtlas" : 				return new UIAtlas ( );
				case "GalriVo.UIFramework.UIObject" : 				return new UIObject ( );
				case "GalriVo.UIFramework.UIText" : 					return new UIText ( );
				case "GalriVo.UIFramework.UIColorSprite" : 			return new UIColorSprite ( );
				case "GalriVo.UIFramework.UISprite" : 				return new UISprite ( );	
				case "GalriVo.UIFramework.UIButton" : 				return new UIButton ( );
				case "GalriVo.UIFramework.UIListView" : 				return new UIListView ( );
				case "GalriVo.UIFramework.UIFixColoumRenderer" : 	return new UIFixColoumRenderer ( );
				case "GalriVo.UIFramework.UIImageCarousel" : 		return new UIImageCarousel ( );	
				case "GalriVo.UIFramework.UITab" : 					return new UITab ( );
				case "GalriVo.UIFramework.UIClippingObject" : 		return new UIClippingObject ( );
				case "GalriVo.UIFramework.UITextbox" :				return new UITextbox ( );
				case "GalriVo.UIFramework.UIImageButton" :			return new UIImageButton ( );
				case "GalriVo.UIFramework.UISimpleButton" :			return new UISimpleButton ( );
				case "GalriVo.UIFramework.UIKey" :					return new UIKey ( );
				case "GalriVo.UIFramework.UISphereObject" :			return new UISphereObject ( );
				case "GalriVo.UIFramework.UISliceSprite" :			return new UISliceSprite ( );
			
			}
			
			// The full prefixed name is logged so the missing case is easy to spot.
			DebugUtils.LogError ( "Error! Could not find class name.  Please add: " + fullName );
			
			return null; 
		}
	}
}
