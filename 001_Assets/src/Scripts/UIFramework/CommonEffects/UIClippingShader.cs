/*
 * Defines the clipping-shader parameter holder and the clipping hook for color sprites. Create
 * gives a UIColorSprite's sprite the clipping shader. ApplyParameters takes a dictionary keyed by
 * lowercase names ("clipregion", "addcolor") and writes the sprite's effective color, clip
 * rectangle and additive color into the material of the sprite's render layer. A sprite whose
 * effective alpha is zero has its render layer deactivated instead.
 */
using System.Collections.Generic;

namespace GalriVo.UIFramework
{
	/// <summary>
	/// A vector plus a string; the shader classes here read only Parameter0.
	/// </summary>
	public class ShaderParameter 
	{
		public ShaderParameter ( )
		{
			
		}
		
		public ShaderParameter ( UnityEngine.Vector4 parameter0, string parameter1 )
		{
			Parameter0 = parameter0;
			Parameter1 = parameter1;
		}
		
		public UnityEngine.Vector4 Parameter0
		{
			get;
			set;
		}
		
		public string Parameter1
		{
			get;
			set;
		}
	}
	
	public class UIColorSpriteClippingShader:UIShaderObject
	{

		public UIColorSpriteClippingShader ( )
		{
			
		}
		
		/// <summary>
		/// Names the object type this shader is meant for; both methods below ignore any object
		/// that is not a UIColorSprite.
		/// </summary>
		public static string ForObject ( )
		{
			return "UIColorSprite";
		}
		
		public void Create ( UIObject uiObject )
		{	
			UIColorSprite colorSprite = uiObject as UIColorSprite;
			if ( colorSprite != null )
			{
				colorSprite.Sprite.shader = 
				FShader.CreateShader ( 
					"GalriVo/SeedClip",
					UnityEngine.Shader.Find ( "GalriVo/SeedClip" )
				);
			}
		}
		
		public void ApplyParameters ( UIObject uiObject, Dictionary<string,ShaderParameter> parameter )
		{
			UIColorSprite colorSprite = uiObject as UIColorSprite;
			if ( colorSprite != null && colorSprite.Sprite != null )
			{
				if ( colorSprite.Sprite.renderLayer != null )
				{
					if ( null != colorSprite.Sprite.renderLayer.gameObject )
					{
						// Effective alpha is inherited alpha times the sprite's own alpha, e.g.
						// concatenatedAlpha 0.5 and alpha 0.8 give w = 0.4.
						UnityEngine.Vector4 color = 
							new UnityEngine.Vector4 ( colorSprite.Sprite.color.r, colorSprite.Sprite.color.g, colorSprite.Sprite.color.b, colorSprite.Sprite.concatenatedAlpha * colorSprite.Sprite.alpha );
						
						// Zero alpha hides the whole render layer and skips the material writes;
						// SetActive runs only when the state actually changes.
						if ( color.w == 0 )
						{
							if ( colorSprite.Sprite.renderLayer.gameObject.activeSelf )
							{
								colorSprite.Sprite.renderLayer.gameObject.SetActive ( false );
							}
							return ;
						}
						else 
						{
							if ( !colorSprite.Sprite.renderLayer.gameObject.activeSelf )
							{
								colorSprite.Sprite.renderLayer.gameObject.SetActive ( true );
							}
						}
						
						// sharedMaterial is written directly, so the values reach every renderer
						// using that same material.
						UnityEngine.Material shader = colorSprite.Sprite.renderLayer.gameObject.GetComponent < UnityEngine.MeshRenderer > ( ).sharedMaterial;
						if ( null != shader )
						{					
							if ( shader.HasProperty ( "_Color" ) ) 
							{
								shader.SetVector ( "_Color", color );
							}
							
							ShaderParameter value;
							// Each property is set only when the material declares it and the
							// caller supplied the key; otherwise the material keeps its previous
							// value.
							if ( shader.HasProperty ( "_ClipRegion" ) && parameter.TryGetValue ( "clipregion", out value ) ) 
							{
								shader.SetVector ( "_ClipRegion", value.Parameter0 );
							}
							
							if ( shader.HasProperty ( "_AddColor" ) && parameter.TryGetValue ( "addcolor", out value ) ) 
							{
								shader.SetVector ( "_AddColor", value.Parameter0 );
							}
						}
					}
				}
			}
		}
	}
}
