/*
 * Builds a nine-slice speech bubble from four corner sprites, four border sprites and a
 * stretchable center sprite, with a child object for content placed over the center. The nested
 * BubbleComponent owns the pieces and sizes the borders and center to its Range. The dialog
 * computes the bubble's full outer size, then lays out the pieces in three rows from bottom-left
 * so that the point at fraction BubbleCenter of that size sits at the dialog's local origin.
 * Publish saves or restores the images, range and screen-limiting flag through XML attributes.
 * After loading, it rebuilds the size, the layout and the content position in that order, then can
 * shift the dialog to keep the bubble on a fixed-size screen.
 */
using System;

using UnityEngine;
using GalriVo.Utility.Tools;

namespace GalriVo.UIFramework
{
    /// <summary>
    /// Bubble dialog.
    /// </summary>
    public class UIBubbleDialog : UIObject
    {
        #region Member Variable
        /// <summary>
        /// Contain in Bubble.
        /// </summary>
        private UIObject bubbleContain;

        /// <summary>
        /// If modify the bubble area in Screen 
        /// </summary>
        public bool ModifyBubbleScreen;

        /// <summary>
        /// UIComponent.
        /// </summary>
        public BubbleComponent BubbleJigsaw;

        /// <summary>
        /// Bubble center pivot.
        /// </summary>
        private Vector2 bubbleCenter = Vector2.zero;
        
        /// <summary>
        /// Bubble Range.
        /// </summary>
        private Vector2 bubbleRange = Vector2.zero;
        #endregion

        #region Constructor
        /// <summary>
        /// Initializes a new instance of the <see cref="GalriVo.UIFramework.UIBubbleDialog"/> class.
        /// </summary>
        public UIBubbleDialog()
        {
            // A fresh component supplies nine new sprites and the default range, so the layout
            // below starts from the default range and whatever images those sprites hold.
            BubbleJigsaw = new BubbleComponent();

            bubbleContain = new UIObject();
            bubbleContain.Name = "bubbleContain";
            
            // UpdateBubbleRange must run first because UpdateBubbleJigsaw reads bubbleRange; with
            // bubbleCenter still zero, the bubble's lower-left corner lands at the local origin.
            UpdateBubbleRange();
            SetBubbleJigsawPosition();
            // The content object is added after all nine bubble pieces have been added as
            // children.
            SetBubbleContain();
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="GalriVo.UIFramework.UIBubbleDialog"/> class.
        /// </summary>
        /// <param name="component">Component.</param>
        public UIBubbleDialog(BubbleComponent component)
        {
            // The given component is used as is, so its current Range and images shape the first
            // layout, and its sprites become children of this dialog.
            BubbleJigsaw = component;

            bubbleContain = new UIObject();
            bubbleContain.Name = "bubbleContain";
            
            UpdateBubbleRange();
            SetBubbleJigsawPosition();
            SetBubbleContain();
        }
        #endregion Constructor

        #region PublicProperty
        /// <summary>
        /// Gets or sets the bubble center.
        /// </summary>
        /// <value>
        /// The bubble center.
        /// </value>
        public Vector2 BubbleCenter
        {
            get
            {
                return bubbleCenter;
            }

            set
            {
                // Each axis is clamped independently to the 0..1 fraction of the bubble's outer
                // size, e.g. (1.5, -0.2) becomes (1, 0), the top-left corner of the bubble.
                bubbleCenter.x = Mathf.Clamp(value.x, 0.0f, 1.0f);
                bubbleCenter.y = Mathf.Clamp(value.y, 0.0f, 1.0f);

                // Only the pieces and the content are moved; bubbleRange is not recomputed and
                // ModifyBubbleInScreen is not applied here.
                UpdateBubbleJigsaw();
                UpdateBubbleContain();
            }
        }
        #endregion

        #region Master
        /// <summary>
        /// Publish the specified node and is saving.
        /// </summary>
        /// <param name="node">Node.</param>
        /// <param name="isSaving">If set to <c>true</c> is saving.</param>
        public override bool Publish(XMLNode node, bool isSaving)
        {
            base.Publish(node, isSaving);

            if (isSaving)
            {
                // Corner indices are 0 left_top, 1 right_top, 2 right_bottom, 3 left_bottom,
                // matching the order the load path passes to SetCornerImage.
                node.attributes["left_bottom"] = BubbleJigsaw.Corner[3].ImageSource;
                node.attributes["right_bottom"] = BubbleJigsaw.Corner[2].ImageSource;
                node.attributes["left_top"] = BubbleJigsaw.Corner[0].ImageSource;
                node.attributes["right_top"] = BubbleJigsaw.Corner[1].ImageSource;

                // Border indices are 0 left, 1 top, 2 right, 3 bottom.
                node.attributes["bottom"] = BubbleJigsaw.Border[3].ImageSource;
                node.attributes["top"] = BubbleJigsaw.Border[1].ImageSource;
                node.attributes["left"] = BubbleJigsaw.Border[0].ImageSource;
                node.attributes["right"] = BubbleJigsaw.Border[2].ImageSource;

                node.attributes["center"] = BubbleJigsaw.Center.ImageSource;
                // The range is written as two numbers separated by a space, and bool.ToString
                // gives "True" or "False", which Convert.ToBoolean reads back on load.
                node.attributes["range_xy"] = string.Format("{0} {1}", BubbleJigsaw.Range.x, BubbleJigsaw.Range.y);
                node.attributes["modify_screen"] = ModifyBubbleScreen.ToString();

                return true;
            }

            // Every attribute is optional on load; a missing or empty value leaves the current
            // image or setting unchanged.
            string asset = null;

            string left_bottom = string.Empty;
            string right_bottom = string.Empty;
            string left_top = string.Empty;
            string right_top = string.Empty;

            string bottom = string.Empty;
            string right = string.Empty;
            string left = string.Empty;
            string top = string.Empty;

            if (node.attributes.TryGetValue("left_bottom", out asset))
            {
                left_bottom = asset;
            }

            if (node.attributes.TryGetValue("right_bottom", out asset))
            {
                right_bottom = asset;
            }

            if (node.attributes.TryGetValue("left_top", out asset))
            {
                left_top = asset;
            }

            if (node.attributes.TryGetValue("right_top", out asset))
            {
                right_top = asset;
            }
            
            // Corner images are replaced only when all four are present and non-empty, so a
            // partial set never mixes with the old images.
            if ( left_bottom != string.Empty &&
                 right_bottom != string.Empty && 
                 left_top != string.Empty && 
                 right_top != string.Empty
               )
            {
                BubbleJigsaw.SetCornerImage(left_top, right_top, right_bottom, left_bottom);
            }

            
            if (node.attributes.TryGetValue("bottom", out asset))
            {
                bottom = asset;
            }

            if (node.attributes.TryGetValue("right", out asset))
            {
                right = asset;
            }

            if (node.attributes.TryGetValue("left", out asset))
            {
                left = asset;
            }

            if (node.attributes.TryGetValue("top", out asset))
            {
                top = asset;
            }
            
            // Same all-or-nothing rule for borders; SetBorderImage also resizes the borders to the
            // current range.
            if (bottom != string.Empty &&
                 right != string.Empty &&
                 left != string.Empty &&
                 top != string.Empty
               )
            {
                BubbleJigsaw.SetBorderImage(left, top, right, bottom);
            }

            string center = string.Empty;
            // An empty center value is ignored and the current center image stays.
            if (node.attributes.TryGetValue("center", out asset))
            {
                center = asset;
                if (center != string.Empty)
                {
                    BubbleJigsaw.SetCenterImage(center);
                }
            }

            Vector2 rangeNew;
            // The range is applied only if the text parses, and the Range setter still drops it
            // unless both axes are at least 20.
            if (node.attributes.TryGetValue("range_xy", out asset) && 
                XMLNodeUtility.GetAttributeValue(asset, out rangeNew)
               )
            {
                BubbleJigsaw.Range = rangeNew;
            }


            if (node.attributes.TryGetValue("modify_screen", out asset))
            {
               // Convert.ToBoolean accepts "true" or "false" in any letter case and throws
               // FormatException for other text.
               ModifyBubbleScreen = Convert.ToBoolean(asset);
            }

            // Order matters: the layout reads bubbleRange, and the content position reads the
            // center sprite's new position.
            UpdateBubbleRange();

            UpdateBubbleJigsaw();
            UpdateBubbleContain();

            // Screen limiting runs last because it needs the final bubbleRange and bubbleCenter.
            if (ModifyBubbleScreen)
            {
                ModifyBubbleInScreen();
            }
            
            return true;
        }

        /// <summary>
        /// Add object into contain.
        /// </summary>
        /// <param name="b_contain">B_contain.</param>
        public void AddContainInBubble(UIObject b_contain)
        {
            // A null child is ignored; children go into the content object, so they follow it when
            // the center moves.
            if (b_contain != null)
            {
               bubbleContain.AddObject(b_contain);
            }
        }

        /// <summary>
        /// Updates the bubble contain.
        /// </summary>
        private void UpdateBubbleContain()
        {
            // Content is placed at the center sprite's lower-left corner, since UpdateBubbleJigsaw
            // positions sprites by their middle; a 20x20 center at (0, 0) puts the content at
            // (-10, -10).
            UISprite sp = BubbleJigsaw.Center;

            Vector2 center = sp.GetPosition();
            bubbleContain.SetPosition(center.x - sp.Sprite.width / 2.0f, center.y - sp.Sprite.height / 2.0f);
        }

        /// <summary>
        /// Modifies the bubble in screen.
        /// </summary>
        public void ModifyBubbleInScreen()
        {
            // The screen is taken as 640 wide, and 1136 or 960 high depending on the device type.
            float width = 640.0f, height;
            if (SceneManager.instance.DeviceType == SceneManager.ScreenType.TYPE_0_56)
            {
                height = 1136.0f;
            }
            else
            {
                height = 960.0f;
            }

            // valid position.
            float curBubbleW = bubbleRange.x * bubbleCenter.x;
            float curBubbleH = bubbleRange.y * bubbleCenter.y;
            // The bubble's lower-left in parent coordinates is the dialog position minus the
            // anchor offset, e.g. x 30, bubbleRange.x 100, bubbleCenter.x 0.5 gives -20, so x is
            // moved to 50.
            Vector2 initLeftBottom = new Vector2(x - curBubbleW, y - curBubbleH);

            if (initLeftBottom.x < 0.0f)
            {
                x += Mathf.Abs(initLeftBottom.x);
            }

            // Each check uses the unshifted corner, so a bubble wider than 640 gets both shifts;
            // with x 620, width 100 and anchor 0.5 the right edge is 670 and x drops by 30 to 590.
            if (initLeftBottom.x + bubbleRange.x > width)
            {
                x -= initLeftBottom.x + bubbleRange.x - width;
            }

            if (initLeftBottom.y < 0.0f)
            {
                y += Mathf.Abs(initLeftBottom.y);
            }

            if (initLeftBottom.y + bubbleRange.y > height)
            {
                y -= initLeftBottom.y + bubbleRange.y - height;
            }
        }

        /// <summary>
        /// Sets the bubble contain.
        /// </summary>
        private void SetBubbleContain()
        {
            // Positions the content before adding it, so it appears over the center from the
            // start.
            UpdateBubbleContain();
            AddObject(bubbleContain);
        }

        /// <summary>
        /// Sets the bubble jigsaw position.
        /// </summary>
        private void SetBubbleJigsawPosition()
        {
            UpdateBubbleJigsaw();

            // Adds the eight edge pieces, corner then border for each index, and the center last.
            for (int i = 0; i < 4; ++i)
            {
                AddObject(BubbleJigsaw.Corner[i]);
                AddObject(BubbleJigsaw.Border[i]);
            }

            AddObject(BubbleJigsaw.Center);
            
        }
        public void SetBubleRange(Vector2 newRange)
        {
            // The recompute runs even if the Range setter rejected a value below 20 and kept the
            // old range.
            BubbleJigsaw.Range = newRange;
            UpdateBubbleRange();
            UpdateBubbleJigsaw();
            UpdateBubbleContain();
            if (ModifyBubbleScreen)
            {
              ModifyBubbleInScreen();
            }
        }
        /// <summary>
        /// Update Bubble Range.
        /// </summary>
        private void UpdateBubbleRange()
        {
            // Outer width adds the right_bottom and left_bottom corner widths to the range, and
            // height adds the left_top and left_bottom heights; 10-pixel corners and a 20x20 range
            // give 40x40.
            float width = BubbleJigsaw.Range.x + BubbleJigsaw.Corner[2].Sprite.width + BubbleJigsaw.Corner[3].Sprite.width;
            float height = BubbleJigsaw.Range.y + BubbleJigsaw.Corner[0].Sprite.height + BubbleJigsaw.Corner[3].Sprite.height;
            bubbleRange.x = width;
            bubbleRange.y = height;
        }

        /// <summary>
        /// Updates the bubble jigsaw.
        /// </summary>
        public void UpdateBubbleJigsaw()
        {
            UISprite sp;

            float arg_x = 0.0f;
            float arg_y = 0.0f;

            // Anchor offset in pixels; 40x40 with center (0.5, 0.5) gives 20, so every piece is
            // shifted left and down by 20.
            float bubbleX = bubbleRange.x * bubbleCenter.x;
            float bubbleY = bubbleRange.y * bubbleCenter.y;
            // left_bottom
            sp = BubbleJigsaw.Corner[3];
            // Pieces are placed row by row from bottom-left, each at half its size plus the widths
            // or heights already used, so positions are sprite middles; here a 10x10 corner lands
            // at (-15, -15).
            sp.SetPosition(sp.Sprite.width / 2.0f - bubbleX, sp.Sprite.height / 2.0f - bubbleY);

            arg_x = sp.Sprite.width;


            // Bottom
            sp = BubbleJigsaw.Border[3];
            // Continuing the example, a 20-wide bottom border goes to x = 10 + 10 - 20 = 0, and
            // the right_bottom corner to x = 5 + 30 - 20 = 15.
            sp.SetPosition(sp.Sprite.width / 2.0f + arg_x - bubbleX, sp.Sprite.height / 2.0f - bubbleY);

            arg_x += sp.Sprite.width;

            //right_bottom
            sp = BubbleJigsaw.Corner[2];
            sp.SetPosition(sp.Sprite.width / 2.0f + arg_x - bubbleX, sp.Sprite.height / 2.0f - bubbleY);
            // The bottom row's height is taken from the right_bottom corner and used as the middle
            // row's base.
            arg_y = sp.Sprite.height;


            // left
            sp = BubbleJigsaw.Border[0];
            // The middle row restarts at the left edge; arg_x is reset to the left border's width
            // rather than accumulated.
            sp.SetPosition(sp.Sprite.width / 2.0f - bubbleX, sp.Sprite.height / 2.0f + arg_y - bubbleY);

            arg_x = sp.Sprite.width;

            // Center
            sp = BubbleJigsaw.Center;
            sp.SetPosition(sp.Sprite.width / 2.0f + arg_x - bubbleX, sp.Sprite.height / 2.0f + arg_y - bubbleY);

            arg_x += sp.Sprite.width;

            // right
            sp = BubbleJigsaw.Border[2];
            sp.SetPosition(sp.Sprite.width / 2.0f + arg_x - bubbleX, sp.Sprite.height / 2.0f + arg_y - bubbleY);

            // The top row's base adds the right border's height, which SetBorderSize stretched to
            // the range height.
            arg_y += sp.Sprite.height;


            // left_top
            sp = BubbleJigsaw.Corner[0];
            // The top row again starts at the left edge with the left_top corner.
            sp.SetPosition(sp.Sprite.width / 2.0f - bubbleX, sp.Sprite.height / 2.0f + arg_y - bubbleY);

            arg_x = sp.Sprite.width;

            // top
            sp = BubbleJigsaw.Border[1];
            sp.SetPosition(sp.Sprite.width / 2.0f + arg_x - bubbleX, sp.Sprite.height / 2.0f + arg_y - bubbleY);

            arg_x += sp.Sprite.width;

            // right_top
            sp = BubbleJigsaw.Corner[1];
            sp.SetPosition(sp.Sprite.width / 2.0f + arg_x - bubbleX, sp.Sprite.height / 2.0f + arg_y - bubbleY);
        }


        /// <summary>
        /// Handles the added to container.
        /// </summary>
        /// <param name="container">Container.</param>
        public override void HandleAddedToContainer(FContainer container)
        {
            base.HandleAddedToContainer(container);
        }

        /// <summary>
        /// Handles the removed from container.
        /// </summary>
        public override void HandleRemovedFromContainer()
        {
            base.HandleRemovedFromContainer();
        }

        #region Bubble Component
        /// <summary>
        /// Bubble component.
        /// </summary>
        public class BubbleComponent
        {
            /// <summary>
            /// The corner.
            /// </summary>
            public UISprite[] Corner;

            /// <summary>
            /// The border.
            /// </summary>
            public UISprite[] Border;

            /// <summary>
            /// The center.
            /// </summary>
            public UISprite Center;
        
            /// <summary>
            /// The range.
            /// </summary>
            private Vector2 range;

            /// <summary>
            /// The default range.
            /// </summary>
            public readonly Vector2 DefaultRange = new Vector2(20.0f, 20.0f);

            /// <summary>
            /// Initializes a new instance of the <see cref="GalriVo.UIFramework.UIBubbleDialog+BubbleComponent"/> class.
            /// </summary>
            public BubbleComponent()
            {
                // Pieces are named by prefix plus index, e.g. corner_2 is the right_bottom corner
                // and border_3 the bottom border.
                string corner_name = "corner_";
                string border_name = "border_";

                Corner = new UISprite[4];
                Border = new UISprite[4];

                Center = new UISprite();
                Center.Name = "center";

                for (int i = 0; i < 4; ++i)
                {
                    Corner[i] = new UISprite();
                    Corner[i].Name = corner_name + i.ToString();

                    Border[i] = new UISprite();
                    Border[i].Name = border_name + i.ToString();
                }

                // Assigning through the setter also sizes the borders and the center; DefaultRange
                // passes the setter's check because it only needs each axis to be at least 20.
                Range = DefaultRange;
            }

            /// <summary>
            /// Gets or sets the range.
            /// </summary>
            /// <value>
            /// The range.
            /// </value>
            public Vector2 Range
            {
                get
                {
                    return range;
                }

                set
                {
                    float width = value.x;
                    float height = value.y;

                    // Both axes must reach the default; otherwise the assignment is dropped
                    // silently and the old range and sizes stay.
                    if (width >= DefaultRange.x && height >= DefaultRange.y)
                    {
                        range = value;

                        SetBorderSize();
                        SetCenterSize();
                    }
                }
            }

            /// <summary>
            /// Test UIBubbleDialog.
            /// </summary>
            private void DebugTest()
            {
                // Tints every corner red and every border blue, leaving the center unchanged.
                for (int i = 0; i < 4; ++i)
                {
                    Corner[i].color = Color.red;
                    Border[i].color = Color.blue;
                }
            }

            /// <summary>
            /// Sets the corner image.
            /// </summary>
            /// <param name="img_name">Image names.</param>
            public void SetCornerImage(params string[] img_name)
            {
                int index = 0;
                foreach(string img in img_name)
                {
                    // Empty names are skipped without using up an index, and names past the fourth
                    // are ignored; ("a", "", "b") sets Corner[0] to a and Corner[1] to b.
                    if (img != string.Empty && index < 4)
                    {
                        Corner[index].ImageSource = img;
                        index++;
                    }
                }
            }

            /// <summary>
            /// Sets the border image.
            /// </summary>
            /// <param name="img_name">Image name.</param>
            public void SetBorderImage(params string[] img_name)
            {
                // Update image.
                int index = 0;
                // Same filling rule as SetCornerImage, after which the borders are resized for the
                // new images.
                foreach(string img in img_name)
                {
                    if (img != string.Empty && index < 4)
                    {
                        Border[index].ImageSource = img;
                        index++;
                    }
                }

                // Update size.
                SetBorderSize();
            }

            /// <summary>
            /// Sets the center image.
            /// </summary>
            /// <param name="img_name">Image name.</param>
            public void SetCenterImage(string img_name)
            {
                if (img_name != string.Empty)
                {
                    Center.ImageSource = img_name;
                }

                // The center is resized even when the name is empty, so it always matches the
                // current range.
                SetCenterSize();
            }

            /// <summary>
            /// Sets the size of the border.
            /// </summary>
            private void SetBorderSize()
            {
                foreach (UISprite sp in Border)
                {
                    // Positions are zeroed before resizing; in the dialog's flows
                    // UpdateBubbleJigsaw moves them back to their layout spots afterwards.
                    sp.x = sp.y = 0.0f;
                }

                // left
                Border[0].SetRectSize(Border[0].x, Border[0].y, Border[0].Sprite.width, Range.y);

                // right
                Border[2].SetRectSize(Border[2].x, Border[2].y, Border[2].Sprite.width, Range.y);

                // top
                Border[1].SetRectSize(Border[1].x, Border[1].y, Range.x, Border[1].Sprite.height);

                // bottom
                Border[3].SetRectSize(Border[3].x, Border[3].y, Range.x, Border[3].Sprite.height);
            }

            /// <summary>
            /// Sets the size of the center.
            /// </summary>
            private void SetCenterSize()
            {
                // The center is stretched to exactly the range, the inner area enclosed by the
                // corners and borders.
                Center.x = Center.y = 0.0f;
                Center.SetRectSize(Center.x, Center.y, Range.x, Range.y);
            }
        }
        #endregion
        #endregion
    }
}
