using UnityEngine;

namespace GalriVo.UIFramework
{
	/// <summary>
	/// Atlas uis.
	/// </summary>
	public class UIAtlas : UIObject
	{
		#region Constructor
		/// <summary>
		/// Initializes a new instance of the <see cref="GalriVo.UIFramework.UIAtlas"/> class.
		/// </summary>
		public UIAtlas()
		{
		}
		
		/// <summary>
		/// Initializes a new instance of the <see cref="GalriVo.UIFramework.UIAtlas"/> class.
		/// </summary>
		/// <param name='rhs'>
		/// Rhs.
		/// </param>
		public UIAtlas(UIAtlas rhs)
			: base(rhs)
		{
			// Copying also loads the atlas again through Load.
			AtlasFile = rhs.AtlasFile;
            Load();
		}
		#endregion
		
		#region Master Function
        /// <summary>
        /// Load this atlas.
        /// </summary>
        public void Load()
        {
            // Only a null file name skips loading; an empty string is still passed to LoadAtlas.
            if (AtlasFile != null)
            {
                Futile.atlasManager.LoadAtlas(AtlasFile);
            }
        }
        #endregion

		#region Public Properties
		/// <summary>
		/// Gets or sets the atlas file.
		/// </summary>
		/// <value>
		/// The atlas file.
		/// </value>
		public string AtlasFile { get; set; }
		#endregion
		
		#region IUIPublishing
        /// <summary>
        /// Serialize the specified node and isSaving.
        /// </summary>
        /// <param name='node'>
        /// Node.
        /// </param>
        /// <param name='isSaving'>
        /// Is published.
        /// </param>
		public override bool Serialize(XMLNode node, bool isSaving)
		{
			// Only non-empty name and src are written; an empty value is omitted from the node.
			if (isSaving)
            {
				node.tagName = "UIAtlas";
				if (!string.IsNullOrEmpty(Name))
				{
					node.attributes["name"] = Name;
				}

				if (!string.IsNullOrEmpty(AtlasFile))
				{
					node.attributes["src"] = AtlasFile;
				}
			}
            else
			{
                string str_value = node.attributes["name"];
                if (null != str_value)
                {
				    Name = str_value;
			    }

			    str_value = node.attributes["src"];
			    if (null != str_value)
			    {
				    AtlasFile = str_value;
			    }
                
                // Load runs on every read, even without a src attribute, using any AtlasFile
                // already set.
                Load();
            }
			
			return true;
		}

        /// <summary>
        /// Publish the specified node and isSaving.
        /// </summary>
        /// <param name='node'>
        /// Node.
        /// </param>
        /// <param name='isSaving'>
        /// Is saving.
        /// </param>
		public override bool Publish(XMLNode node, bool isSaving)
		{
			// Publish does nothing; all loading and saving happen in Serialize.
			return true;
		}	

        /// <summary>
        /// Clone this instance.
		/// </summary>
        public override UIObject Clone()
        {
            return new UIAtlas(this);
        }    
		#endregion
	}
}
