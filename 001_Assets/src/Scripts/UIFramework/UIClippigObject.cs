/*
 * A sprite container that clips its descendants to its own bounds through clipping shaders.
 * Children added to it have the shared shader dictionary applied. While the container is on the
 * stage, each Futile late update pushes its current bound as "clipregion" and VariableColor as
 * "addcolor" into those shaders. ComputeClippingRegion instead walks up the parent chain and
 * intersects the bound with each enclosing clipping object, which supports nested clipping.
 */
using System.Collections.Generic;

using GalriVo.Aspect;

namespace GalriVo.UIFramework
{
	public class UIClippingObject : UISprite
	{
		public UIClippingObject() : base()
		{
		}

		public UIClippingObject(UIClippingObject rhs) : base(rhs)
		{
		}

		public UnityEngine.Color VariableColor
		{
			get { return _variableColor; }
			set { _variableColor = value; }
		}

		public override UIObject Clone()
		{
			return new UIClippingObject(this);
		}

		public override bool Publish(XMLNode node, bool isSaving)
		{
			base.Publish(node, isSaving);
			return true;
		}

		public void ApplyClippingMaterial()
		{
			ApplyShader(ShaderDictionary);
		}

		/// <summary>
		/// Shared by every clipping object: it is built lazily, once, with one shader per key
		/// returned by each shader's ForObject, so all instances apply the same shader objects.
		/// </summary>
		public static Dictionary<string, UIShaderObject> ShaderDictionary
		{
			get
			{
				if (m_ShaderDictionary == null)
				{
					m_ShaderDictionary = new Dictionary<string, UIShaderObject>(3);
					m_ShaderDictionary.Add(UIColorSpriteClippingShader.ForObject(), new UIColorSpriteClippingShader());
					m_ShaderDictionary.Add(UITextClippingShader.ForObject(), new UITextClippingShader());
				}
				return m_ShaderDictionary;
			}
			set { }
		}

		/// <summary>
		/// One static dictionary is reused by every instance; each ApplyClippingParameters call
		/// overwrites both entries before applying, so values left by another instance are not
		/// reused.
		/// </summary>
		static private Dictionary<string, ShaderParameter> ClipShaderParameter
		{
			get
			{
				if (m_ShaderParameter == null)
				{
					m_ShaderParameter = new Dictionary<string, ShaderParameter>(2);
				}
				return m_ShaderParameter;
			}
			set { }
		}

		#region UIObjectOverride
		protected override bool OnObjectAdded(UIObject obj)
		{
			if (obj != null)
			{
				// Shaders are applied at the moment a child is added to the container.
				obj.ApplyShader(ShaderDictionary);
			}
			return base.OnObjectAdded(obj);
		}

		/// <summary>
		/// Returns a zero-size rect at the origin, so a clipping object contributes no area from
		/// its children.
		/// </summary>
		protected override UnityEngine.Rect GetChildBound()
		{
			const float left = 0;
			const float bottom = 0;
			const float right = 0;
			const float top = 0;
			return new UnityEngine.Rect(left, top, right - left, top - bottom);
		}

		public void ApplyClippingParameters()
		{
			UnityEngine.Rect bound = GetObjectBound();
			// The vector is ordered left, top, right, bottom: a bound at x 10, y 20, 100 wide and
			// 50 high gives (10, 70, 110, 20).
			ClipShaderParameter["clipregion"] = new ShaderParameter(new UnityEngine.Vector4(bound.x, bound.y + bound.height, bound.x + bound.width, bound.y), string.Empty);
			ClipShaderParameter["addcolor"] = new ShaderParameter((UnityEngine.Vector4)VariableColor, string.Empty);
			ApplyShaderParameter(ShaderDictionary, ClipShaderParameter);
		}

		public override void HandleAddedToStage()
		{
			base.HandleAddedToStage();
			// This subscription is paired with the unsubscribe in HandleRemovedFromStage, so the
			// per-frame update runs only while the object is on the stage; an unbalanced pair
			// would run the handler twice or after removal.
			Futile.instance.SignalLateUpdate += this.ApplyClippingParameters;
		}

		public override void HandleRemovedFromStage()
		{
			Futile.instance.SignalLateUpdate -= this.ApplyClippingParameters;
			base.HandleRemovedFromStage();
		}

		/// <summary>
		/// Unlike ApplyClippingParameters, this result is clipped by every clipping ancestor; it
		/// uses the same left, top, right, bottom order.
		/// </summary>
		public UnityEngine.Vector4 ComputeClippingRegion()
		{
			UpdateMatrix();
			UnityEngine.Rect rect = ComputeClippingRegion(Parent as UIObject, GetObjectBound());
			return new UnityEngine.Vector4(rect.xMin, rect.yMax, rect.xMax, rect.yMin);
		}
		#endregion

		#region Private Methods
		/// <summary>
		/// Recursive walk to the root. Non-clipping ancestors pass the bound through unchanged. A
		/// clipping ancestor leaves a bound fully inside it alone, clamps each edge that crosses
		/// its own, or ends the walk with an empty rect when the two do not intersect. Example: a
		/// bound spanning x 0 to 200 inside an ancestor spanning 50 to 150 becomes 50 to 150.
		/// </summary>
		private UnityEngine.Rect ComputeClippingRegion(UIObject obj, UnityEngine.Rect bound)
		{
			if (obj != null)
			{
				if (obj is UIClippingObject)
				{
					obj.UpdateMatrix();
					UnityEngine.Rect tmp = ((UIClippingObject)obj).GetObjectBound();
					if (RXRectExtensions.CheckIntersect(tmp, bound) == true)
					{
						// If any parameters between tmp and bound are intersecting,
						// we will cut the unnecessary rectangle
						if (bound.xMin > tmp.xMin && bound.xMin < tmp.xMax &&
							bound.xMax > tmp.xMin && bound.xMax < tmp.xMax &&
							bound.yMin > tmp.yMin && bound.yMin < tmp.yMax &&
							bound.yMax > tmp.yMin && bound.yMax < tmp.yMax)
						{
						}
						else
						{
							UnityEngine.Rect rect = bound;

							if (bound.xMin < tmp.xMin)
								rect.xMin = tmp.xMin;

							if (bound.yMin < tmp.yMin)
								rect.yMin = tmp.yMin;

							if (bound.xMax > tmp.xMax)
								rect.xMax = tmp.xMax;

							if (bound.yMax > tmp.yMax)
								rect.yMax = tmp.yMax;

							bound = rect;
						}
					}
					else
					{
						// A disjoint ancestor ends the walk with a zero rect, and nothing further
						// up is checked.
						return new UnityEngine.Rect();
					}
				}
				return ComputeClippingRegion(obj.Parent as UIObject, bound);
			}
			else
			{
				return bound;
			}
		}
		#endregion

		#region Private Field

		static private System.Collections.Generic.Dictionary<string, UIShaderObject> m_ShaderDictionary;
		static private System.Collections.Generic.Dictionary<string, ShaderParameter> m_ShaderParameter;
		private UnityEngine.Color					_variableColor = new UnityEngine.Color(0, 0, 0);

		#endregion
	}

}
