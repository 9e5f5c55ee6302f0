/*
 * A notification variant of the message box that loads its own layout and always starts with the
 * OK option. Its OnStart replaces the parent's and never calls it. It finds buttons by dotted
 * path, shows YES and NO only for YesNo and otherwise only OK, and sets the text. It applies the
 * auto-scale steps when m_AutoScaleXAxis or m_AutoScaleYAxis is set, then attaches to the target
 * container. The back button calls the OK handler before the parent's back handling, which calls
 * the OK and NO handlers again.
 */
using UnityEngine;

using GalriVo.Utility;

namespace GalriVo.UIFramework
{
    public class UINotificationBox : UIMessageBox
    {
        public UINotificationBox(string text, string imageSource)
            : base(text, ShowButton.Ok)
        {
        }

        /// <summary>
        /// Calls the OK handler with a null receiver, then runs UIMessageBox's back handling, which
        /// calls the OK handler once more if it is set.
        /// </summary>
        public override void HandleOnBackButtonUp()
        {
            if (m_Delegator.onOKHandler != null)
            {
                m_Delegator.onOKHandler(null);
            }

            base.HandleOnBackButtonUp();
        }

        protected override void OnStart()
        {
            if (m_Delegator != UIEventBinder.GetRegisteredInstanceByName(m_Delegator.ToString()))
            {
                DebugUtils.LogError("ERROR! Delegator isn't matched!!!");
            }

            // Nothing is shown when the layout fails to load.
            if (LoadFromFile(@"UI/NotificationBox/NotificationBox"))
            {
                //Show buttons
                switch (m_ButtonShowingOptions)
                {
                    case ShowButton.YesNo:
                        {
                            var buttonObj = GetObjectByPath("button_group.YES");
                            if (buttonObj != null)
                            {
                                buttonObj.MakeVisible(true);
                            }

                            buttonObj = GetObjectByPath("button_group.NO");
                            if (buttonObj != null)
                            {
                                buttonObj.MakeVisible(true);
                            }

                            buttonObj = GetObjectByPath("button_group.OK");
                            if (buttonObj != null)
                            {
                                buttonObj.MakeVisible(false);
                            }
                        }
                        break;

                    // Covers Ok and also None, so a None option here still shows the OK button.
                    default:
                        {
                            var buttonObj = GetObjectByPath("button_group.YES");
                            if (buttonObj != null)
                            {
                                buttonObj.MakeVisible(false);
                            }

                            buttonObj = GetObjectByPath("button_group.NO");
                            if (buttonObj != null)
                            {
                                buttonObj.MakeVisible(false);
                            }

                            buttonObj = GetObjectByPath("button_group.OK");
                            if (buttonObj != null)
                            {
                                buttonObj.MakeVisible(true);
                            }
                        }
                        break;
                }

                var textObj = GetObjectByName(@"text") as UIText;
                if (textObj != null)
                    textObj.Text = m_ShowingString;

                // The text is set before scaling, so wrapping and height both use the final
                // message.
                if (m_AutoScaleXAxis)
                {
                    DialogAutoScaleXAxis();
                }

                if (m_AutoScaleYAxis)
                {
                    DialogAutoScaleYAxis();
                }

                if (m_TargetContainer == null)
                    Futile.stage.AddChild(this);
                else
                    m_TargetContainer.AddChild(this);
            }
        }

        /// <summary>
        /// Wraps at background width divided by 15 characters; a 600-wide background gives 40
        /// characters per line.
        /// </summary>
        protected override void DialogAutoScaleXAxis()
        {
            var text = GetObjectByName("text") as UIText;
            var background = GetObjectByPath("bg_img") as UISliceSprite;
            if (text != null && background != null)
            {
                text.Text = GalriVo.Utility.Text.WordWrap.Wrap(text.Text, (int)(background.SliceSprite.width / 15f));
            }
        }

        /// <summary>
        /// Grows the background only when text height plus 200 exceeds 400; with text 300 high it
        /// becomes 500 tall, and the text centre is placed 250 above the background's y.
        /// </summary>
        protected override void DialogAutoScaleYAxis()
        {
            var text = GetObjectByName("text") as UIText;
            var background = GetObjectByPath("bg_img") as UISliceSprite;
            if (text != null && background != null)
            {
                float fTextHeight = text.Bound.height;
                float fHeight = fTextHeight + 200;

                if (fHeight <= 400)
                    return;

                background.SliceScaleCheck(new Vector2(background.SliceSprite.width, fHeight));

                //re-position text always on top-center
                text.y = background.SliceSprite.y + fTextHeight / 2 + 100;
            }
        }
    }
}
