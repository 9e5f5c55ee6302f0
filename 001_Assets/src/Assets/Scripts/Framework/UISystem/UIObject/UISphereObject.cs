/*
 * Represents a circular UI object. Its bound is the square enclosing a circle of Radius around its
 * position, child bounds are ignored by default, and the radius is saved to and read from the
 * radius attribute.
 */
namespace GalriVo.UIFramework
{
	using UnityEngine;
	
	public class UISphereObject : UIObject {
		private float m_Radius;
		/// <summary>
		/// When true, GetChildBound reports an empty rect, so children never widen the bound.
		/// </summary>
		private bool m_ExcludeChildBound = true;
		public UISphereObject ()
		{
		}
		
		/// <summary>
		/// Copies only the radius; ExcludeChildBound on the copy starts at true.
		/// </summary>
		public UISphereObject (UISphereObject rhs) : base (rhs)
		{
			m_Radius = rhs.m_Radius;
		}
		
		public float Radius {
			get {
				return this.m_Radius;
			}
			set {
				m_Radius = value;
			}
		}
		
		public bool ExcludeChildBound 
		{
			get {
				return this.m_ExcludeChildBound;
			}
			set {
				m_ExcludeChildBound = value;
			}
		}
		
		public override string ClassName {
			get {
				return "UISphereObject";
			}
		}
		
		public override bool Publish (XMLNode node, bool isSaving)
		{
			base.Publish (node, isSaving);
			
			if(isSaving)
			{
				node.attributes["radius"] = m_Radius.ToString();
			}
			else {
				string val;
				if(node.attributes.TryGetValue("radius", out val))
				{
					// float.Parse throws when the attribute is not a number.
					m_Radius = float.Parse(val);
				}
			}
			return true;
		}
		
		public override UIObject Clone ()
		{
			return new UISphereObject(this);
		}
		
		/// <summary>
		/// Example: radius 10 at position (100, 50) gives Rect(90, 40, 20, 20).
		/// </summary>
		protected override Rect GetObjectBound ()
		{
			UpdateMatrix();
			Vector2 position = GetPosition();
			float wh = 2*m_Radius;
			return new Rect(position.x-m_Radius, position.y-m_Radius, wh, wh);			
		}
		
		protected override Rect GetChildBound ()
		{
			if(m_ExcludeChildBound)
				return new Rect(0,0,0,0);
			return base.GetChildBound ();
		}
	}	
}
