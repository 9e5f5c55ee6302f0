/*
 * A button whose look comes from one child sprite that switches between a base, a clicked and a
 * disabled image. The constructors create that sprite with zero anchors and attach it as a child.
 * Publish either reads the image names and an optional rect from XML attributes, or writes back
 * only the values that differ from the template object. The press, release and cancel handlers
 * swap the sprite's image and reapply the rect before passing control to the base class. The
 * button's bound is the sprite's bound.
 */
using UnityEngine;
using System.Collections.Generic;

namespace GalriVo.UIFramework
{
	public class UIImageButton : UIButton
	{
		/// <summary>
		/// The child sprite that draws every state. The default constructor always creates it; a
		/// copy has one only when its source did.
		/// </summary>
		private UISprite m_Sprite;
		/// <summary>
		/// Rect passed to SetRectSize as x, y, z, w. All four being zero means no rect: Publish
		/// skips it and the press handlers skip SetRectSize.
		/// </summary>
		private Vector4 m_SpriteImageSize;
		private string m_ImageClicked;
		private string m_ImageBase;
		private string m_ImageDisabled;

		public UIImageButton()
		{
            m_Sprite = new UISprite();
            // Zero anchors make the sprite's corner, not its centre, sit at its position.
            m_Sprite.Sprite.anchorX = 0;
            m_Sprite.Sprite.anchorY = 0;
            this.AddChild(m_Sprite);
            // Both the child list and the Parent link are set, so the sprite knows its owner.
            m_Sprite.Parent = this;
        }

		public UIImageButton(UIImageButton rhs) : base(rhs)
		{
			if (rhs.m_Sprite != null)
			{
				m_Sprite = new UISprite(rhs.m_Sprite);
                m_Sprite.Sprite.anchorX = 0;
                m_Sprite.Sprite.anchorY = 0;
                this.AddChild(m_Sprite);
                m_Sprite.Parent = this;
			}
			// Value fields are copied whether or not the source had a sprite.
			m_SpriteImageSize = rhs.m_SpriteImageSize;
			m_ImageClicked = rhs.m_ImageClicked;
			m_ImageBase = rhs.m_ImageBase;
			m_ImageDisabled = rhs.m_ImageDisabled;
		}

		public override UIObject Clone()
		{
			return new UIImageButton(this);
		}
		
		public override void ApplyShader (Dictionary<string, UIShaderObject> dictionary)
		{
			if (m_Sprite != null)
			{
				m_Sprite.ApplyShader(dictionary);
			}
			base.ApplyShader(dictionary);
		}
		
		public override void ApplyShaderParameter (Dictionary<string, UIShaderObject> dictionary, Dictionary<string, ShaderParameter> parameter)
		{
			if (m_Sprite != null)
			{
				m_Sprite.ApplyShaderParameter(dictionary, parameter);
			}
			base.ApplyShaderParameter(dictionary, parameter);
		}
		
		public override bool Publish (XMLNode node, bool isSaving)
		{
			// The base class publishes first, so its attributes are already in the node.
			base.Publish(node, isSaving);

			if (isSaving)
			{
				// An attribute is written only when there is no template or the value differs from
				// it, so saved XML holds just the overrides.
				UIImageButton u = GetTemplateObject() as UIImageButton;

				if (!string.IsNullOrEmpty(m_ImageClicked))
				{
					if (u == null || (u != null && u.m_ImageClicked != m_ImageClicked))
					{
						node.attributes["image_clicked"] = m_ImageClicked;
					}
				}
				
				if (!string.IsNullOrEmpty(m_ImageBase))
				{
					if (u == null || (u != null && u.m_ImageBase != m_ImageBase))
					{
						node.attributes["image_base"] = m_ImageBase;
					}
				}
				
				if (!string.IsNullOrEmpty(m_ImageDisabled))
				{
					if (u == null || (u != null && u.m_ImageDisabled != m_ImageDisabled))
					{
						node.attributes["image_disabled"] = m_ImageDisabled;
					}
				}
				
				// The rect is compared with the template's rect. For example, template (0,0,64,64)
				// and this (0,0,64,64) write nothing; an all-zero rect is never written.
				if (u == null || (u != null && 
				                  (u.m_SpriteImageSize.x != m_SpriteImageSize.x || u.m_SpriteImageSize.y != m_SpriteImageSize.y || 
				                   u.m_SpriteImageSize.z != m_SpriteImageSize.z || u.m_SpriteImageSize.w != m_SpriteImageSize.w))
				    )
				{
					if (m_SpriteImageSize.x != 0 || m_SpriteImageSize.y != 0 || m_SpriteImageSize.z != 0 || m_SpriteImageSize.w != 0)
					{
						node.attributes["rect"] = string.Format("{0} {1} {2} {3}", 
						                                        m_SpriteImageSize.x, m_SpriteImageSize.y, m_SpriteImageSize.z, m_SpriteImageSize.w);
					}
				}
			}
			else
			{
				string s;
				if (node.attributes.TryGetValue("image_clicked", out s))
				{
					m_ImageClicked = s;
				}
				
				if (node.attributes.TryGetValue("image_base", out s))
				{
					m_ImageBase = s;
					
					// The base image is shown as soon as it is read.
					m_Sprite.ImageSource = m_ImageBase;
				}
				
				if (node.attributes.TryGetValue("image_disabled", out s))
				{
					m_ImageDisabled = s;
				}
				
				// This runs after all three names are read. A disabled button then shows the
				// disabled image in place of the base one.
				if (!this.isEnable && !string.IsNullOrEmpty(m_ImageDisabled))
				{
					m_Sprite.ImageSource = m_ImageDisabled;
				}
				
				if (node.attributes.TryGetValue("rect", out s))
				{
					// The rect is stored in the field, but it is applied to the sprite only if
					// parsing succeeds.
					if(GalriVo.Utility.Tools.XMLNodeUtility.GetAttributeValue(s, out m_SpriteImageSize))
					{
						m_Sprite.SetRectSize(m_SpriteImageSize[0], m_SpriteImageSize[1], m_SpriteImageSize[2], m_SpriteImageSize[3]);
					}
				}
			}
			return true;
		}
		
		protected override Rect GetObjectBound()
		{
			return m_Sprite.Bound;
		}
		
		protected override void DoOnButtonDown()
		{
			if (!string.IsNullOrEmpty(m_ImageClicked))
			{
				m_Sprite.ImageSource = m_ImageClicked;
				// Magnitude is zero only when all four components are zero.
				if (m_SpriteImageSize.magnitude != 0)
				{
					m_Sprite.SetRectSize(m_SpriteImageSize[0], m_SpriteImageSize[1], m_SpriteImageSize[2], m_SpriteImageSize[3]);
				}
			}
			base.DoOnButtonDown();
		}
		
		protected override void DoOnButtonUp()
		{
			if (!string.IsNullOrEmpty(m_ImageBase))
			{
				// Shows the base image or the disabled image depending on isEnable, so releasing a
				// disabled button does not restore the base look.
				OnChangedEnableStatus();
				
				if (m_SpriteImageSize.magnitude != 0)
				{
					m_Sprite.SetRectSize(m_SpriteImageSize[0], m_SpriteImageSize[1], m_SpriteImageSize[2], m_SpriteImageSize[3]);
				}
			}
			base.DoOnButtonUp();
		}
		
		protected override void DoOnButtonCancelled()
		{
			if (!string.IsNullOrEmpty(m_ImageBase))
			{
				OnChangedEnableStatus();
				
				if (m_SpriteImageSize.magnitude != 0)
				{
					m_Sprite.SetRectSize(m_SpriteImageSize[0], m_SpriteImageSize[1], m_SpriteImageSize[2], m_SpriteImageSize[3]);
				}
			}
			base.DoOnButtonCancelled();
		}
		
		/// <summary>
		/// Used for enable changes and by release and cancel. When disabled with no disabled image
		/// set, the current image is left as it is.
		/// </summary>
		protected override void OnChangedEnableStatus()
		{
			if (m_Sprite != null)
			{
				if (!this.isEnable)
				{
					if (!string.IsNullOrEmpty(m_ImageDisabled))
					{
						m_Sprite.ImageSource = m_ImageDisabled;
					}
				}
				else if (!string.IsNullOrEmpty(m_ImageBase))
				{
					m_Sprite.ImageSource = m_ImageBase;
				}
			}
		}
	}
}
