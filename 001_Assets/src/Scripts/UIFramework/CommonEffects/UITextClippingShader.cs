/*
 * Applies the clipping shader to UIText objects, in the same way as the color-sprite version.
 * Create gives the text node the clipping shader. ApplyParameters writes the node's effective
 * color and the "clipregion" vector into its render layer's material. It hides the layer when the
 * effective alpha is zero.
 */
using System.Collections.Generic;

namespace GalriVo.UIFramework
{
	public class UITextClippingShader:UIShaderObject
	{

		public UITextClippingShader ( )
		{
			
		}
		
		/// <summary>
		/// Names the object type this shader is meant for; non-UIText objects are ignored by both
		/// methods.
		/// </summary>
		public static string ForObject ( )
		{
			return "UIText";
		}
		
		public void Create ( UIObject uiObject )
		{	
			UIText text = uiObject as UIText;
			if ( text != null )
			{
				text.TextNode.shader = 
				FShader.CreateShader ( 
					"GalriVo/SeedClip",
					UnityEngine.Shader.Find ( "GalriVo/SeedClip" )
				);
			}
		}
		
		public void ApplyParameters ( UIObject uiObject, Dictionary<string,ShaderParameter> parameter )
		{
			UIText text = uiObject as UIText;
			if ( text != null && text.TextNode != null )
			{
				if ( text.TextNode.renderLayer != null )
				{
					if ( null != text.TextNode.renderLayer.gameObject )
					{
						// Alpha comes from the node's color, e.g. concatenatedAlpha 1 and color.a
						// 0.5 give w = 0.5.
						UnityEngine.Vector4 color = 
							new UnityEngine.Vector4 ( text.TextNode.color.r, text.TextNode.color.g, text.TextNode.color.b, text.TextNode.concatenatedAlpha * text.TextNode.color.a );
						
						// Fully transparent text deactivates its layer and returns before touching
						// the material.
						if ( color.w == 0 )
						{
							if ( text.TextNode.renderLayer.gameObject.activeSelf )
							{
								text.TextNode.renderLayer.gameObject.SetActive ( false );
							}
							return ;
						}
						else 
						{
							if ( !text.TextNode.renderLayer.gameObject.activeSelf )
							{
								text.TextNode.renderLayer.gameObject.SetActive ( true );
							}
						}
						
						UnityEngine.Material shader = text.TextNode.renderLayer.gameObject.GetComponent < UnityEngine.MeshRenderer > ( ).sharedMaterial;
						if ( null != shader )
						{					
							if ( shader.HasProperty ( "_Color" ) ) 
							{
								shader.SetVector ( "_Color", color );
							}
							
							ShaderParameter value;
							// Only the clip region is applied; an "addcolor" entry is ignored for
							// text.
							if ( shader.HasProperty ( "_ClipRegion" ) && parameter.TryGetValue ( "clipregion", out value ) ) 
							{
								shader.SetVector ( "_ClipRegion", value.Parameter0 );
							}
						}
					}
				}
			}
		}
	}
}
