/*
 * Describes a bitmap font by name and image path and makes sure Futile's atlas manager has it
 * loaded. Setting FontImagePath or reading a "src" attribute probes the manager with
 * GetFontWithName(Name); if that throws, it loads the image and registers the font under Name.
 * Name must therefore be set first.
 */
using System;
using XMLData = XMLNode;
using GalriVo.Utility;

namespace GalriVo.UIFramework
{
	public class UIFont : UIObject
	{
		string	m_FontImagePath;
		bool	m_IsInitialized;
		
		public UIFont()
		{
			
		}
		
		/// <summary>
		/// Copies the path and flag only; nothing is loaded again.
		/// </summary>
		public UIFont( UIFont rhs ) : base( rhs )
		{
			m_FontImagePath		= rhs.m_FontImagePath;
			m_IsInitialized		= rhs.m_IsInitialized;
		}
		
		public string FontImagePath
		{ 
			get
			{ 
				return m_FontImagePath; 
			}
		
		
			set
			{
				// An unchanged value is ignored, and an empty path only marks the font
				// uninitialized without loading anything.
				if ( m_FontImagePath != value )
				{
					if ( value.Length > 0 )
					{
						try
						{
							Futile.atlasManager.GetFontWithName(Name);
						}
						catch (Exception)
						{
							Futile.atlasManager.LoadImage(value);
							Futile.atlasManager.LoadFont( Name, value, value, 0, 0 );
						}
						m_IsInitialized = true;
					}
					else
					{
						m_IsInitialized = false;
					}
				
					m_FontImagePath = value;
				}
			}
		}
		
		public override bool Serialize( XMLData node, bool isSaving )
		{
			if ( isSaving )
			{
				node.tagName = "UIFont";
				
				if ( !string.IsNullOrEmpty( Name ) )
				{
					node.attributes[ "name" ]	= Name;
				}
		
				if ( !string.IsNullOrEmpty( m_FontImagePath ) )
				{
					node.attributes[ "src" ]	= m_FontImagePath;
				}
			}
			else
			{
				string val;
				// name is read before src, so the font is registered under the loaded name.
				if ( node.attributes.TryGetValue( "name", out val ) )
				{
					Name = val;
				}
				
				if ( node.attributes.TryGetValue( "src" , out val ) )
				{
					m_FontImagePath = val;
					try
					{
						Futile.atlasManager.GetFontWithName(Name);
					}
					catch (Exception)
					{
						Futile.atlasManager.LoadImage(m_FontImagePath);
						Futile.atlasManager.LoadFont( Name, m_FontImagePath, m_FontImagePath, 0, 0 );
					}
					m_IsInitialized = true;
				}
			}
			
			return true;
		}
					
		/// <summary>
		/// Publish does nothing for fonts and always reports success.
		/// </summary>
		public override bool Publish(XMLData node, bool isSaving)
		{
			return true;
		}
		
		public override UIObject Clone()
		{
			return new UIFont( this );
		}
		
	}
}
