/*
 * Wraps an FLabel as a UI object so that it takes part in the UI's shader passing and bounds. Both
 * shader calls look up the shader stored under the key UISysFontTextClippingShader.ForObject()
 * returns, apply it to this object when it is found, and then let the base class go on. A null
 * dictionary skips the lookup and is still handed to the base class.
 */
using System.Collections.Generic;
using UnityEngine;

namespace GalriVo.UIFramework
{
	/// <summary>
	/// A UI text drawn with a system (dynamic) font. Inside a clipping object the text node takes the clipping shader
	/// registered for "UISysFontText" (UISysFontTextClippingShader).
	/// </summary>
	public class UISysFontText : UIObject
	{
		private readonly FLabel m_TextNode;

		public UISysFontText(string fontName, string text)
		{
			m_TextNode = new FLabel(fontName, text);
			AddChild(m_TextNode);
		}

		public FLabel TextNode
		{
			get { return m_TextNode; }
		}

		public string Text
		{
			get { return m_TextNode.text; }
			set { m_TextNode.text = value; }
		}

		public override void ApplyShader(Dictionary<string, UIShaderObject> dictionary)
		{
			UIShaderObject shaderObject;
			if (dictionary != null && dictionary.TryGetValue(UISysFontTextClippingShader.ForObject(), out shaderObject))
			{
				shaderObject.Create(this);
			}

			base.ApplyShader(dictionary);
		}

		public override void ApplyShaderParameter(Dictionary<string, UIShaderObject> dictionary, Dictionary<string, ShaderParameter> parameter)
		{
			UIShaderObject shaderObject;
			if (dictionary != null && dictionary.TryGetValue(UISysFontTextClippingShader.ForObject(), out shaderObject))
			{
				shaderObject.ApplyParameters(this, parameter);
			}

			base.ApplyShaderParameter(dictionary, parameter);
		}

		// The text's rectangle on the stage.
		protected override Rect GetObjectBound()
		{
			Vector3 corner = new Vector3();
			// The matrix is refreshed first so the bound follows transforms changed since the last
			// redraw. The corner is the text rectangle's local origin mapped to the stage, and the
			// size is scaled by the concatenated scale: a text 100 wide under scale 0.5 gives a
			// bound 50 wide.
			m_TextNode.UpdateMatrix();
			m_TextNode.concatenatedMatrix.ApplyVector3FromLocalVector2(ref corner, new Vector2(m_TextNode.textRect.x, m_TextNode.textRect.y), 0f);
			return new Rect(corner.x, corner.y,
				m_TextNode.textRect.width * m_TextNode.concatenatedMatrix.GetScaleX(),
				m_TextNode.textRect.height * m_TextNode.concatenatedMatrix.GetScaleY());
		}
	}
}
