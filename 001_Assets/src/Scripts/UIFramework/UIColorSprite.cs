/*
 * A UI object wrapping one Futile sprite, built from the white element by the default constructor,
 * so it draws a solid rectangle tinted by its colour. That sprite supplies the object's bound, its
 * XML attributes and its shader. Publish writes rect, anchor and colour when there is no template
 * object or when they differ from it. On load it reads them back, along with a uniform scale.
 */
using System;
using GalriVo.Utility;
using GalriVo.Utility.Tools;
using UnityEngine;

namespace GalriVo.UIFramework
{
	public class UIColorSprite : UIObject
	{
		public UIColorSprite() : base()
		{
			m_Sprite = new FSprite(Futile.whiteElement);
			AddChild(Sprite);
		}

		/// <summary>
		/// Copy constructor: the new sprite is inserted at index 0, ahead of any other children,
		/// and its element, size, anchor and colour are copied; its x and y are not.
		/// </summary>
		public UIColorSprite(UIColorSprite rhs) : base(rhs)
		{
			if (rhs.m_Sprite != null)
			{
				m_Sprite = new FSprite(rhs.m_Sprite.element);
				AddChildAtIndex(m_Sprite, 0);

				Sprite.width = rhs.Sprite.width;
				Sprite.height = rhs.Sprite.height;
				Sprite.anchorX = rhs.Sprite.anchorX;
				Sprite.anchorY = rhs.Sprite.anchorY;
				Sprite.color = rhs.Sprite.color;
			}
		}

		public FSprite Sprite { get { return m_Sprite; } }

		#region UIObjectOverride
		/// <summary>
		/// A zero width and height together mean the element's source pixel size is used. If only
		/// one of them is 0, it is applied as given: (5, 5, 0, 30) yields a sprite 0 wide.
		/// </summary>
		public void SetRectSize(float x, float y, float width, float height)
		{
			if (Sprite != null)
			{
				if (width != 0 || height != 0)
				{
					Sprite.x = x;
					Sprite.y = y;
					Sprite.width = width;
					Sprite.height = height;
				}
				else
				{
					Sprite.x = x;
					Sprite.y = y;
					Sprite.width = Sprite.element.sourcePixelSize.x;
					Sprite.height = Sprite.element.sourcePixelSize.y;
				}
			}
		}

		#region Serialization
		public override bool Serialize(XMLNode node, bool isSaving)
		{
			return base.Serialize(node, isSaving);
		}

		public override bool Publish(XMLNode node, bool isSaving)
		{
			base.Publish(node, isSaving);
			UIColorSprite colorSprite;
			string attributeValue;
			Vector4 rect;
			Vector2 pos;
			Color color;

			if (isSaving)
			{
				colorSprite = GetTemplateObject() as UIColorSprite;
				// The rect is written when there is no template or when any of x, y, width or
				// height differs from it, and even then it is skipped when all four are zero.
				if (colorSprite == null || (colorSprite != null && (colorSprite.Sprite.x != Sprite.x ||
				   colorSprite.Sprite.y != Sprite.y ||
				   colorSprite.Sprite.width != Sprite.width ||
				   colorSprite.Sprite.height != Sprite.height)))
				{
					if (Sprite.x != 0 || Sprite.y != 0 || Sprite.width != 0 || Sprite.height != 0)
					{
						node.attributes["rect"] = string.Format("{0} {1} {2} {3}", Sprite.x, Sprite.y, Sprite.width, Sprite.height);
					}
				}

				if (colorSprite == null || (colorSprite != null && (colorSprite.Sprite.anchorX != Sprite.anchorX ||
				  colorSprite.Sprite.anchorY != Sprite.anchorY)))
				{
					node.attributes["anchor_xy"] = string.Format("{0} {1}", Sprite.anchorX, Sprite.anchorY);
				}

				if (colorSprite == null || (colorSprite != null && (colorSprite.Sprite.color != Sprite.color)))
				{
					node.attributes["color"] = string.Format("{0} {1} {2} {3}", Sprite.color.r, Sprite.color.g, Sprite.color.b, Sprite.color.a);
				}
			}
			else
			{
				if (Sprite != null)
				{
					if (node.attributes.TryGetValue("rect", out attributeValue))
					{
						if (XMLNodeUtility.GetAttributeValue(attributeValue, out rect))
						{
							// An all-zero rect is ignored on load, matching the save side, so the
							// sprite keeps its current position and size.
							if (rect.x != 0 || rect.y != 0 || rect.z != 0 || rect.w != 0)
							{
								Sprite.x = rect.x;
								Sprite.y = rect.y;
								Sprite.width = rect.z;
								Sprite.height = rect.w;
							}
						}
					}

					if (node.attributes.TryGetValue("anchor_xy", out attributeValue))
					{
						if (XMLNodeUtility.GetAttributeValue(attributeValue, out pos))
						{
							Sprite.anchorX = pos.x;
							Sprite.anchorY = pos.y;
						}
					}
					if (node.attributes.TryGetValue("scale", out attributeValue))
					{
						// One "scale" value sets both axes; scale is read here but never written
						// on save.
						Sprite.scaleY = Sprite.scaleX = Convert.ToSingle(attributeValue);
					}

					if (node.attributes.TryGetValue("color", out attributeValue) &&
						XMLNodeUtility.GetAttributeValue(attributeValue, out color))
					{
						Sprite.color = color;
					}
				}
				else
				{
					// Loading fails only when the sprite is missing; attributes that fail to parse
					// are skipped without error.
					return false;
				}
			}
			return true;
		}
		#endregion

		public Color color
		{
			get
			{
				if (Sprite != null)
				{
					return Sprite.color;
				}
				// Without a sprite the getter returns opaque black and the setter does nothing.
				return new Color(0, 0, 0);
			}
			set
			{
				if (Sprite != null)
				{
					Sprite.color = value;
				}
			}
		}

		public override UIObject Clone()
		{
			return new UIColorSprite(this);
		}

		public override void ApplyShader(System.Collections.Generic.Dictionary<string, UIShaderObject> dictionary)
		{
			UIShaderObject shader;
			// The shader is looked up under the fixed key "UIColorSprite", and the base
			// implementation is then called with the same dictionary.
			if (Sprite != null && dictionary != null && dictionary.TryGetValue("UIColorSprite", out shader))
			{
				shader.Create(this);
			}
			base.ApplyShader(dictionary);
		}

		public override void ApplyShaderParameter(System.Collections.Generic.Dictionary<string, UIShaderObject> dictionary, System.Collections.Generic.Dictionary<string, ShaderParameter> parameter)
		{
			UIShaderObject shader;
			if (Sprite != null && dictionary != null && dictionary.TryGetValue("UIColorSprite", out shader))
			{
				shader.ApplyParameters(this, parameter);
			}
			base.ApplyShaderParameter(dictionary, parameter);
		}

		/// <summary>
		/// The sprite's local rect origin is transformed to world space through its concatenated
		/// matrix, and width and height are multiplied by the matrix scale, giving an axis-aligned
		/// rect.
		/// </summary>
		protected override UnityEngine.Rect GetObjectBound()
		{
			UpdateMatrix();
			if (m_Sprite != null)
			{
				var localVector = new UnityEngine.Vector2(Sprite.localRect.x, Sprite.localRect.y);
				UnityEngine.Vector3 v;
				v = new UnityEngine.Vector3();
				Sprite.UpdateMatrix();
				Sprite.concatenatedMatrix.ApplyVector3FromLocalVector2(ref v, localVector, 0);

				float width = Sprite.localRect.width * Sprite.concatenatedMatrix.GetScaleX();
				float height = Sprite.localRect.height * Sprite.concatenatedMatrix.GetScaleY();

				return new UnityEngine.Rect(v.x, v.y, width, height);
			}
			return base.GetObjectBound();
		}
		#endregion

		protected FSprite m_Sprite;
	}

}
