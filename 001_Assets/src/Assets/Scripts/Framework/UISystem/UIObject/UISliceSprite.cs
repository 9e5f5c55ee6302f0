/*
 * Wraps a Futile nine-slice sprite as a UI object: each constructor creates an FSliceSprite and
 * adds it as a child. XML load and save map the sprite's size, anchor, insets and atlas element to
 * the range_xy, anchor_xy, insets and src attributes. Loading clamps the size to at least
 * DEFAULT_SCALE and the insets to non-negative values, then sets the image and rebuilds the
 * slices.
 */
namespace GalriVo.UIFramework
{
	using GalriVo.Utility.Tools;
	using UnityEngine;

	public class UISliceSprite : UIObject
	{		
		private FSliceSprite sliceSprite; 
		/// <summary>
		/// Size of a new sprite, and also the minimum width and height accepted from XML.
		/// </summary>
		public readonly Vector2 DEFAULT_SCALE = new Vector2(50, 50);		
		
		public UISliceSprite ()
		{
			// Starts as a 50 by 50 white element with no insets until XML or a copy supplies real
			// values.
			sliceSprite = new FSliceSprite(Futile.whiteElement,	DEFAULT_SCALE.x, DEFAULT_SCALE.y, 0, 0, 0, 0);		
			SetSliceSprite();
		}	
		
		// copy constructor.
		public UISliceSprite (UISliceSprite rhs) : base (rhs)
		{
			// The Rect from GetInsets carries the four insets in its x, y, width and height
			// fields, which are passed back in the same order.
			Rect inset = rhs.SliceSprite.GetInsets();
			sliceSprite = new FSliceSprite(rhs.SliceSprite.element, rhs.SliceSprite.width, rhs.SliceSprite.height, inset.x, inset.y, inset.width, inset.height);
			sliceSprite.SetAnchor(rhs.SliceSprite.GetAnchor());
			
			SetSliceSprite();
		}
		
		public FSliceSprite SliceSprite { 
			get{ return this.sliceSprite;} 
			private set{}
		}
		
		
		private void SetSliceSprite()
		{
			this.AddChild(sliceSprite);
		}
		
		public override bool Publish(XMLNode node, bool isSaving)
		{
			base.Publish(node, isSaving);
			
			if(isSaving)
			{
				// Saving returns here without any template comparison, so all four attributes are
				// written every time.
				node.attributes["range_xy"] = string.Format("{0} {1}", SliceSprite.width, SliceSprite.height);
				node.attributes["anchor_xy"] = string.Format("{0} {1}", SliceSprite.anchorX, SliceSprite.anchorY);
				Rect r = SliceSprite.GetInsets();
				node.attributes["insets"] = string.Format("{0} {1} {2} {3}", r.x, r.y, r.width, r.height);
				node.attributes["src"] = SliceSprite.element.name;
				return true;
			}
			else {
				string value;
				Vector2 result;
				if( node.attributes.TryGetValue("range_xy", out value) && XMLNodeUtility.GetAttributeValue(value, out result)) {
					SliceScaleCheck(result);
				}
				
				Vector4 resultInsets;
				if( node.attributes.TryGetValue("insets", out value) && XMLNodeUtility.GetAttributeValue(value, out resultInsets)) {
					SliceInsetCoordinateCheck(resultInsets);
				}
				
				if ( node.attributes.TryGetValue ("anchor_xy", out value) && XMLNodeUtility.GetAttributeValue (value, out result)) {
					SliceSprite.anchorX = result [0];
					SliceSprite.anchorY = result [1];
				}
				
				// The image is set last, so SetupSlices in SetSliceSpriteImage runs with the
				// loaded size and insets already applied.
				if( node.attributes.TryGetValue("src", out value)) { 
					SetSliceSpriteImage(value);
				}
			}
			return true;
		}
		
		/// <summary>
		/// An atlas lookup that throws FutileException leads to loading the image by name before
		/// the element is assigned. An empty name keeps the current element but still rebuilds the
		/// slices.
		/// </summary>
		public void SetSliceSpriteImage (string img_src)
		{
			if (img_src.Length > 0) {
				try {
					Futile.atlasManager.GetElementWithName (img_src);
				} catch (FutileException) {
					Futile.atlasManager.LoadImage (img_src);
				} 			
				SliceSprite.SetElementByName (img_src);
			}	
			SliceSprite.SetupSlices();
		}			
		
		/// <summary>
		/// Negative insets become zero, e.g. (-4, 8, 0, -1) is applied as (0, 8, 0, 0).
		/// </summary>
		public void SliceInsetCoordinateCheck(Vector4 v)
		{
			v.x = Mathf.Max(0,v.x);
			v.y = Mathf.Max(0,v.y);
			v.z = Mathf.Max(0,v.z);
			v.w = Mathf.Max(0,v.w);
			
			SliceSprite.SetInsets(v.x,v.y,v.z,v.w);

		}
		
		/// <summary>
		/// Each axis is raised to at least DEFAULT_SCALE, e.g. (30, 80) becomes 50 by 80.
		/// </summary>
		public void SliceScaleCheck(Vector2 v)
		{
			SliceSprite.width = Mathf.Max(DEFAULT_SCALE.x,v.x);
			SliceSprite.height = Mathf.Max(DEFAULT_SCALE.y,v.y);
		}
		
		/// <summary>
		/// The matrix is updated first, then only the x, y corner of the local rect is moved
		/// through it. Width and height stay in local units, so scale or rotation up the hierarchy
		/// does not change them.
		/// </summary>
		protected override Rect GetObjectBound ()
		{
			base.GetObjectBound ();
			Vector2 pos = new Vector2(SliceSprite.localRect.x, SliceSprite.localRect.y);
			Vector3 tpos; tpos = new Vector3();
			SliceSprite.UpdateMatrix ();
			SliceSprite.concatenatedMatrix.ApplyVector3FromLocalVector2(ref tpos, pos, 0);
			float w = SliceSprite.localRect.width;
			float h = SliceSprite.localRect.height;
			return new Rect(tpos.x, tpos.y, w, h);
		}
		
		public override void HandleAddedToContainer (FContainer container)
		{				
			base.HandleAddedToContainer (container);	
		}
		
		public override void HandleRemovedFromContainer ()
		{				
			base.HandleRemovedFromContainer();
		}
		
		public override UIObject Clone ()
		{
			return new UISliceSprite(this);
		}
	}	
}
