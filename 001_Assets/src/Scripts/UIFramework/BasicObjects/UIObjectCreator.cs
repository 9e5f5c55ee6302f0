using System;
using GalriVo.Utility;

namespace GalriVo.UIFramework
{	
	/// <summary>
	/// UIObject creator.
	/// This class implements general factory pattern that called by UIObjectList
	/// and cause newly created object added into correct hierachy tree.
	/// Therefore, if you need to add new UIObject into the list, remember to add it in this class,
	/// otherwise you will be end up with nothing! 
	/// </summary>
	public class UIObjectCreator
	{
		public UIObjectCreator ( )
		{
		
		}
		
		/// <summary>
		/// Creates and return an UIObject based on the String class name given.
		/// </summary>
		/// <returns>
		/// The requested UIObect.
		/// </returns>
		/// <param name='className'>
		/// Class name of the UIObject to create.
		/// </param>
		public static UIObject CreateObject ( string className )
		{
			// The "as" cast yields null both for an unknown name and for a created object that is
			// not a UIObject.
			return UIFrameworkObjectCreator.CreateObject ( className ) as UIObject;
		}
	}
}
