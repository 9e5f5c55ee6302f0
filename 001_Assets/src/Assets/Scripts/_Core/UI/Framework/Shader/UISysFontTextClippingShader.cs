/*
 * Provides the clipping shader for UISysFontText objects. Create moves the text node onto the
 * SeedSysFontContainClip shader, and ApplyParameters pushes the node's color and the "clipregion"
 * parameter into its renderer's shared material. Both methods ignore objects of any other type.
 */
using System.Collections.Generic;
using UnityEngine;

namespace GalriVo.UIFramework
{
	/// <summary>
	/// System shader for UISysFontText Clipping
	/// </summary>
	public class UISysFontTextClippingShader : UIShaderObject
	{
		/// <summary>
		/// Names the UIObject type this shader applies to.
		/// </summary>
		public static string ForObject()
		{
			return "UISysFontText";
		}
		
		public void Create(UIObject uiObject)
		{
			UISysFontText clippingText	= uiObject as UISysFontText;
			if(clippingText != null)
			{
				clippingText.TextNode.shader	= FShader.CreateShader("GalriVo/SeedSysFontContainClip", Shader.Find("GalriVo/SeedSysFontContainClip"));
			}
		}
		
		public void ApplyParameters(UIObject uiObject, Dictionary<string, ShaderParameter> parameter)
		{
			UISysFontText clippingText	= uiObject as UISysFontText;
			if(clippingText != null && clippingText.TextNode.renderLayer != null && null != clippingText.TextNode.renderLayer.gameObject)
			{
				// set color.
				Vector4 color		= new Vector4(clippingText.TextNode.color.r, clippingText.TextNode.color.g, clippingText.TextNode.color.b, clippingText.TextNode.concatenatedAlpha * clippingText.TextNode.color.a);
				// The effective alpha is concatenated alpha times color alpha; when it is 0 the
				// render layer's GameObject is deactivated instead of drawn, and a later non-zero
				// alpha reactivates it.
				if(color.w == 0)
				{
					if(clippingText.TextNode.renderLayer.gameObject.activeSelf)
					{
						clippingText.TextNode.renderLayer.gameObject.SetActive(false);
					}
					
					return;
				}
					
				if(!clippingText.TextNode.renderLayer.gameObject.activeSelf)
				{
					clippingText.TextNode.renderLayer.gameObject.SetActive(true);
				}
				
				// The change is made to sharedMaterial directly, so every renderer using this
				// material gets the same color and clip region.
				Material mat		= clippingText.TextNode.renderLayer.gameObject.GetComponent<MeshRenderer>().sharedMaterial;
				if(null != mat)
				{
					if(mat.HasProperty("_Color"))
					{
						mat.SetVector("_Color", color);
					}

					if(mat.HasProperty("_ClipRegion"))
					{
						ShaderParameter param	= null;
						if(parameter.TryGetValue("clipregion", out param))
						{
							mat.SetVector("_ClipRegion", param.Parameter0);
						}
					}
				}
			}
		}
	}
}
