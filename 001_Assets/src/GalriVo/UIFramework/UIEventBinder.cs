/*
 * Keeps one shared table from names to weakly held objects, so code can register an instance under
 * a name and look it up later without keeping it alive.
 */
using System.Collections.Generic;

namespace GalriVo.UIFramework
{
	public class UIEventBinder
	{		
		/// <summary>
		/// Entries stay after their targets are collected; only Unregister removes a name, and
		/// Register replaces the reference for an existing name.
		/// </summary>
		static Dictionary<string, System.WeakReference>	m_BinderList	= new Dictionary<string, System.WeakReference>();
		
		
		public static bool Unregister( string name )
		{
			return m_BinderList.Remove( name );
		}
		
		public static bool Register( string name, object instance )
		{
			if ( instance != null && name != null && name.Length > 0 )
			{
				if ( m_BinderList.ContainsKey( name ) )
				{
					m_BinderList[name] = new System.WeakReference( instance );
				}
				else
				{
					m_BinderList.Add( name, new System.WeakReference( instance ) );
				}
				
				return true;
			}
			return false;
		}
		
		/// <summary>
		/// Returns null both for an unknown name and for one whose target has been collected.
		/// </summary>
		public static object GetRegisteredInstanceByName( string name )
		{
			System.WeakReference weakRef;
			if ( !m_BinderList.TryGetValue( name, out weakRef ) ) return null;
			
			if ( weakRef.IsAlive )
			{
				return weakRef.Target;
			}
			return null;
		}
		
		public UIEventBinder()
		{
			
		}
	}
}
