/*
 * Sets up the clipped viewport of a list view inside an owning UIListView and keeps the layout
 * settings that are read from or written to an XML node. SetOwner must run before Create. Create
 * attaches a clipping layer to the owner and a child item layer placed at the top edge of the clip
 * region. It then calls the DoCreateRenderItems hook, and applies the clipping material if that
 * returns true. Loading through Serialize reads the attributes first and then runs Create and
 * DoObjectCreate, so the loaded values shape the layers. The paging, sliding, drawing and touch
 * methods are empty virtuals, and the stored callbacks are never invoked by this class itself.
 */
using UnityEngine;

using System;

using GalriVo.Utility;
using GalriVo.Utility.Tools;

namespace GalriVo.UIFramework
{
    public class UIListViewRenderer : UISerializable
    {
        /// <summary>
        /// Written to XML only when non-empty; read back verbatim on load.
        /// </summary>
        protected string m_ItemTemplateName;

        /// <summary>
        /// Stored by SetOnDrawEachItem; this class never invokes it, but subclasses can.
        /// </summary>
        protected Action<UIObject> m_OnDrawEachItem;

        protected Action<UIObject> m_OnRestoreEachItem;

        protected Action<float> m_OnUpdateScroll;

        protected Action<float> m_SlideMomentumTerminate;

        /// <summary>
        /// Receives the clipping layer; with a null owner Create returns false and Destroy does
        /// nothing.
        /// </summary>
        protected UIListView m_Owner;

        /// <summary>
        /// Reused across Create calls, because Destroy only detaches it from the owner and leaves
        /// this field set.
        /// </summary>
        protected UIClippingObject m_ListViewRenderObjectLayer;

        /// <summary>
        /// Child of the clipping layer; created and parented once, and only repositioned on later
        /// Create calls.
        /// </summary>
        protected UIObject m_ListViewItemObjectLayer;

        /// <summary>
        /// Defaults to x 40, y 0, width 480, height 600; the "clip_region" attribute replaces it on
        /// load.
        /// </summary>
        private Rect m_ClippingRegion = new Rect(40, 0, 480, 600);

        /// <summary>
        /// One item's rect, 480 by 60 by default; here it is only exposed and serialized.
        /// </summary>
        private Rect m_ItemRect = new Rect(0, 0, 480, 60);

        /// <summary>
        /// Tint given to the clipping layer in Create: light grey at 0.2 alpha.
        /// </summary>
        private Color m_BackgroundColor = new Color(0.760f, 0.760f, 0.760f, 0.2f);

        protected Vector2 m_GapSize = new Vector2(0, 0);

        public UIListViewRenderer()
        {
        }

        /// <summary>
        /// The setter only stores the rect; the layer picks up a new region on the next Create.
        /// </summary>
        public Rect ClippingRegion
        {
            get
            {
                return m_ClippingRegion;
            }

            set
            {
                m_ClippingRegion = value;
            }
        }

        public Rect ItemRect
        {
            get
            {
                return m_ItemRect;
            }
        }

        public Vector2 GapSize
        {
            get
            {
                return m_GapSize;
            }
        }

        public UIClippingObject ListViewRenderObjectLayer
        {
            get
            {
                return m_ListViewRenderObjectLayer;
            }
        }

        public UIObject ListViewItemObjectLayer
        {
            get
            {
                return m_ListViewItemObjectLayer;
            }
        }

        /// <summary>
        /// Needed before Create, which returns false while no owner is set.
        /// </summary>
        public void SetOwner(UIListView owner)
        {
            m_Owner = owner;
        }

        /// <summary>
        /// Returns true once the clipping layer is attached, even when DoCreateRenderItems fails;
        /// it returns false only when there is no owner.
        /// </summary>
        public bool Create()
        {
            // Detaches any earlier layer from the owner, so calling Create again does not add the
            // same layer twice.
            Destroy();

            if (m_Owner != null)
            {
                if (m_ListViewRenderObjectLayer == null)
                {
                    m_ListViewRenderObjectLayer = new UIClippingObject();
                    if (m_ListViewRenderObjectLayer != null)
                    {
                        m_ListViewRenderObjectLayer.Name = @"list_view_render_object_layer";
                    }
                }

                if (m_ListViewRenderObjectLayer != null)
                {
                    m_Owner.AddObject(m_ListViewRenderObjectLayer);

                    // With the default region the layer becomes 480 by 600 at (40, 0).
                    m_ListViewRenderObjectLayer.SetRectSize(ClippingRegion.x, ClippingRegion.y, ClippingRegion.width, ClippingRegion.height);

                    // This object is showing at the central of its owner, so the pivot point should located at the bottom-left
                    m_ListViewRenderObjectLayer.Sprite.anchorX = 0;
                    m_ListViewRenderObjectLayer.Sprite.anchorY = 0;

                    m_ListViewRenderObjectLayer.color = m_BackgroundColor;

                    // Only created on the first Create; later calls keep the existing parent link
                    // to the clipping layer.
                    if (m_ListViewItemObjectLayer == null)
                    {
                        m_ListViewItemObjectLayer = new UIObject();
                        if (m_ListViewItemObjectLayer != null)
                        {
                            m_ListViewItemObjectLayer.Name = @"list_view_item_object_layer";
                            m_ListViewRenderObjectLayer.AddObject(m_ListViewItemObjectLayer);
                        }
                    }

                    if (m_ListViewItemObjectLayer != null)
                    {
                        // Anchors the item layer at the region's top edge: y plus height, so the
                        // default region gives (40, 600).
                        m_ListViewItemObjectLayer.SetPosition(m_ClippingRegion.x, m_ClippingRegion.y + m_ClippingRegion.height);
                    }

                    // The clipping material is applied only when the subclass hook reports
                    // success.
                    if (DoCreateRenderItems())
                    {
                        ApplyClippingMaterial();
                    }

                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Only detaches the layer from its owner; both layer fields keep their objects, and a
        /// later Create re-attaches them.
        /// </summary>
        public void Destroy()
        {
            if (m_Owner != null && m_ListViewRenderObjectLayer != null)
            {
                m_Owner.RemoveObject(m_ListViewRenderObjectLayer);
            }
        }

        /// <summary>
        /// Hook for subclasses to build item objects; the base builds nothing and reports success.
        /// </summary>
        public virtual bool DoCreateRenderItems()
        {
            return true;
        }

        /// <summary>
        /// Saving writes each value as space-separated numbers, so the default clip region becomes
        /// "40 0 480 600" and the default gap becomes "0 0". Loading parses the same formats and
        /// keeps the current value for any attribute that is missing or fails to parse.
        /// </summary>
        public virtual bool Serialize(XMLNode node, bool isSaving)
        {
            if (isSaving)
            {
                node.attributes[@"clip_region"] = string.Format(@"{0} {1} {2} {3}", m_ClippingRegion.x, m_ClippingRegion.y, m_ClippingRegion.width, m_ClippingRegion.height);

                node.attributes[@"bg_color"] = string.Format(@"{0} {1} {2} {3}", m_BackgroundColor.r, m_BackgroundColor.g, m_BackgroundColor.b, m_BackgroundColor.a);

                node.attributes[@"item_rect"] = string.Format(@"{0} {1} {2} {3}", m_ItemRect.x, m_ItemRect.y, m_ItemRect.width, m_ItemRect.height);

                if (!string.IsNullOrEmpty(m_ItemTemplateName))
                    node.attributes[@"item_template"] = m_ItemTemplateName;

                node.attributes[@"gap_xy"] = string.Format(@"{0} {1}", m_GapSize.x, m_GapSize.y);
            }
            else
            {
                string sAttributeValue;
                Rect rectValue;
                Color colorValue;

                if (node.attributes.TryGetValue(@"clip_region", out sAttributeValue))
                {
                    if (XMLNodeUtility.GetAttributeValue(sAttributeValue, out rectValue))
                    {
                        m_ClippingRegion = rectValue;
                        DebugUtils.LogAlways(@"Serialize...clip_region.........." + sAttributeValue + @" => " + string.Format(@"{0} {1} {2} {3}", m_ClippingRegion.x, m_ClippingRegion.y, m_ClippingRegion.width, m_ClippingRegion.height));
                    }
                }

                if (node.attributes.TryGetValue(@"bg_color", out sAttributeValue))
                {
                    if (XMLNodeUtility.GetAttributeValue(sAttributeValue, out colorValue))
                    {
                        m_BackgroundColor = colorValue;
                    }
                }

                if (node.attributes.TryGetValue(@"item_rect", out sAttributeValue))
                {
                    if (XMLNodeUtility.GetAttributeValue(sAttributeValue, out rectValue))
                    {
                        m_ItemRect = rectValue;
                    }
                }

                if (node.attributes.TryGetValue(@"item_template", out sAttributeValue))
                {
                    m_ItemTemplateName = sAttributeValue;
                }

                Vector2 vecValue;
                if (node.attributes.TryGetValue(@"gap_xy", out sAttributeValue))
                {
                    if (XMLNodeUtility.GetAttributeValue(sAttributeValue, out vecValue))
                    {
                        m_GapSize = vecValue;
                    }
                }

                // The layers are built only after all values are read, so they use the loaded
                // region and colour; DoObjectCreate runs only when Create succeeds.
                if (Create())
                {
                    DoObjectCreate();
                }
            }

            // Runs for both saving and loading; the method's result is whatever Publish returns,
            // which is true in the base.
            return Publish(node, isSaving);
        }

        virtual public bool Publish(XMLNode node, bool isSaving)
        {
            return true;
        }

        public virtual bool DoObjectCreate()
        {
            return true;
        }

        public virtual void Slide(Vector2 amount)
        {
        }

        public virtual bool ShouldDisplayScroll()
        {
            return true;
        }

        public virtual void NextPage()
        {
        }

        public virtual void PreviousPage()
        {
        }

        public virtual void DrawPage(int page = 0)
        {
        }

        public virtual void OnTouchUp(Vector2 touch_pos)
        {
        }

        public virtual void OnTouchDown(Vector2 touch_pos)
        {
        }

        public virtual void SlideMomentumTerminate()
        {
        }

        public virtual void Invalidate()
        {
        }

        public virtual void DrawAtIndex(int topIndex)
        {
        }

        public virtual void DrawAtScrollRate(float rate)
        {
        }

        public virtual void DrawInRowSteps(int steps)
        {
        }

        /// <summary>
        /// The base reports no items per page.
        /// </summary>
        public virtual int GetItemsPerPageCount()
        {
            return 0;
        }

        /// <summary>
        /// Does nothing until Create has built the clipping layer.
        /// </summary>
        public void ApplyClippingMaterial()
        {
            if (m_ListViewRenderObjectLayer != null)
            {
                m_ListViewRenderObjectLayer.ApplyClippingMaterial();
            }
        }

        public void SetOnDrawEachItem(Action<UIObject> handler)
        {
            m_OnDrawEachItem = handler;
        }

        public void SetOnRestoreEachItem(Action<UIObject> handler)
        {
            m_OnRestoreEachItem = handler;
        }

        public void SetOnUpdateScroll(Action<float> handler)
        {
            m_OnUpdateScroll = handler;
        }

        public void SetSlideMomentumTerminate(Action<float> handler)
        {
            m_SlideMomentumTerminate = handler;
        }

        /// <summary>
        /// Like ApplyClippingMaterial, a no-op before the clipping layer exists.
        /// </summary>
        public void ApplyClippingParameters()
        {
            if (m_ListViewRenderObjectLayer != null)
            {
                m_ListViewRenderObjectLayer.ApplyClippingParameters();
            }
        }
    }
}
