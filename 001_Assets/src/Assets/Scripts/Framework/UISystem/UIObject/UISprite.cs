/*
 * Adds a named atlas image to a colored sprite. ImageSource looks the name up in Futile's atlas
 * manager and loads the image when the lookup throws, and the src attribute carries the name
 * through XML.
 */
namespace GalriVo.UIFramework
{
	using UnityEngine;
	
	public class UISprite : UIColorSprite
	{
		private string m_ImageSource;
		
		public string LastImageName = string.Empty;
		public UISprite ()
		{
		}
		public UISprite (UISprite rhs) : base (rhs)
		{
			m_ImageSource = rhs.m_ImageSource;
		}
		
		/// <summary>
		/// Setting the same name does nothing. A lookup that throws FutileException leads to
		/// loading the image and retrying; if that also fails, the sprite shows the white element
		/// and the source becomes empty.
		/// </summary>
		public string ImageSource
		{
			get {
				return m_ImageSource;
			}
			set {
				if( value != m_ImageSource )
				{
					try {
						Sprite.element = Futile.atlasManager.GetElementWithName(value);
						m_ImageSource = value;
					}
					catch(FutileException){
						try{
							Futile.atlasManager.LoadImage(value);
							Sprite.element = Futile.atlasManager.GetElementWithName(value);
							m_ImageSource = value;
						}
						catch(FutileException){
							Sprite.element = Futile.whiteElement;
							m_ImageSource = string.Empty;
						}
					}
				}
			}
		}
		
		/// <summary>
		/// Saving writes src only when it is non-empty and different from the template's.
		/// </summary>
		public override bool Publish (XMLNode node, bool isSaving)
		{				
			if(isSaving)
			{
				UISprite template = GetTemplateObject() as UISprite;
				if(!(string.IsNullOrEmpty(m_ImageSource)))
					if(template == null || (template != null && template.m_ImageSource != m_ImageSource))
						node.attributes["src"] = m_ImageSource;	

				return base.Publish (node, isSaving);
			}
			else {
				string val;
				if( node.attributes.TryGetValue("src", out val) )
				{
					// Loading stores the name without the setter's white-element fallback, so a
					// failed second lookup throws out of Publish. An empty src leaves the current
					// element in place.
					m_ImageSource = val;
					if(m_ImageSource.Length > 0)
					{
						try
						{
							Futile.atlasManager.GetElementWithName(m_ImageSource);
						}
						catch(FutileException)
						{
							Futile.atlasManager.LoadImage(m_ImageSource);
						}
						
						Sprite.element = Futile.atlasManager.GetElementWithName(m_ImageSource);		
					}
				}				
				return base.Publish (node, isSaving);
			}
			
		}
		
		public override UIObject Clone ()
		{
			return new UISprite(this);
		}
	}	
}
