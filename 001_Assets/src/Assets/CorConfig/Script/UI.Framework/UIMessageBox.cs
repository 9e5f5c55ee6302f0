/*
 * Shows a message with either an OK button or a Yes/No pair, built from the
 * "UI/MessageBox/MessageBoxLayout" file. The constructor stores the text and button option,
 * creates a delegator that registers itself and points back at this box, and targets the Futile
 * stage by default. Callbacks given to SetOnOK, SetOnYES and SetOnNO are kept on that delegator,
 * which destroys the box before calling them when a button fires. OnStart loads the layout, sets
 * button visibility and text, then attaches the box to its target container; OnDestroy removes it
 * again.
 */
using UnityEngine;
using System;

using GalriVo.Utility;

namespace GalriVo.UIFramework
{
	public class UIMessageBox : UIDialog
	{
		/// <summary>
		/// Selects which label SetButtonText rewrites.
		/// </summary>
		public enum Button
		{
			No,
			Yes,
			Ok,
		}
		
		/// <summary>
		/// In OnStart, None hides all three buttons, YesNo shows YES and NO, and Ok or any other
		/// value shows only OK.
		/// </summary>
		public enum ShowButton
		{
			None,
			Ok,
			YesNo,
		}
		
        protected UIMessageBoxDelegator m_Delegator;
        Action<UIObject> m_OnOK;
        Action<UIObject> m_OnNO;
        Action<UIObject> m_OnYES;
        protected ShowButton m_ButtonShowingOptions;
        protected string m_ShowingString;
        /// <summary>
        /// The container OnStart adds the box to; null falls back to Futile.stage. Changing it
        /// after OnStart does not move an attached box.
        /// </summary>
        protected FContainer m_TargetContainer;

        public UIMessageBox(string text, ShowButton option= ShowButton.Ok)
        {
            m_ShowingString = text;
            m_ButtonShowingOptions = option;

            m_Delegator = new UIMessageBoxDelegator(this);
            m_TargetContainer = Futile.stage;
        }

        public FContainer TargetContainer
        {
            get { return m_TargetContainer;}
            set {
                if (m_TargetContainer != value)
                {
                    m_TargetContainer = value;
                }
            }
        }

		/** @brief Set custom text. Example: Replace NO by NEXT. */
		public void SetButtonText(Button button, string text)
		{
			// Stays empty for values outside the enum, which makes the method return early.
			string path = string.Empty;
			switch (button)
			{
				case Button.No:  
					path = "button_group.NO.text";
					break;
					
				case Button.Yes: 
					path = "button_group.YES.text";
					break;
					
				case Button.Ok: 
					path = "button_group.OK.text";
					break;
			}
			
			if (string.IsNullOrEmpty(path))
				return ;
			
            // Returns silently when the path is missing or is not a UIText, for example before the
            // layout has loaded.
            var textObj = GetObjectByPath(path) as UIText;
			if (textObj == null)
				return ;
				
			textObj.Text = text;
		}
		
        /// <summary>
        /// A null callback is ignored, so these setters cannot clear a handler already set.
        /// </summary>
        public void SetOnOK(Action<UIObject> delegator)
        {
            if (m_Delegator != null && delegator != null)
            {
                m_Delegator.onOKHandler = delegator;
            }
        }

        public void SetOnYES(Action<UIObject> delegator)
        {
            if (m_Delegator != null && delegator != null)
            {
                m_Delegator.onYESHandler = delegator;
            }
        }

        public void SetOnNO(Action<UIObject> delegator)
        {
            if (m_Delegator != null && delegator != null)
            {
                m_Delegator.onNOHandler = delegator;
            }
        }

        /// <summary>
        /// Runs the base handling first, then calls the OK and NO handlers directly with a null
        /// receiver. A box with both handlers set gets both calls, and the delegator's click
        /// methods, along with their Destroy call, are not used.
        /// </summary>
        public override void HandleOnBackButtonUp()
        {
			base.HandleOnBackButtonUp();

            //auto call OK or NO when back button pressed
            if (m_Delegator.onOKHandler != null)
            {
                m_Delegator.onOKHandler(null);
            }

            if (m_Delegator.onNOHandler != null)
            {
                m_Delegator.onNOHandler(null);
            }
        }

        protected override void OnStart()
        {
            // For the delegator, ToString yields the type name, which is the same name used when
            // registering; a mismatch is only logged, and start-up continues.
            if (m_Delegator != UIEventBinder.GetRegisteredInstanceByName(m_Delegator.ToString()))
            {
                DebugUtils.LogError("ERROR! Delegator isn't matched!!!");
            }

            // If the layout fails to load, nothing is shown and base.OnStart is skipped.
            if (LoadFromFile(@"UI/MessageBox/MessageBoxLayout"))
            {
				var obj = GetObjectByName(@"button_group");
				if (obj != null)
				{
					//Show buttons
					switch(m_ButtonShowingOptions)
					{
						case ShowButton.None: 
						{
							var buttonObj = obj.GetObjectByName(@"YES");
							if (buttonObj != null)
							{
								buttonObj.MakeVisible(false);
							}
							
							buttonObj = obj.GetObjectByName(@"NO");
							if (buttonObj != null)
							{
								buttonObj.MakeVisible(false);
							}
							
							buttonObj = obj.GetObjectByName(@"OK");
							if (buttonObj != null)
							{
								buttonObj.MakeVisible(false);
							}
						}
						break;
						
						case ShowButton.YesNo: 
						{
							var buttonObj = obj.GetObjectByName(@"YES");
							if (buttonObj != null)
							{
								buttonObj.MakeVisible(true);
							}
							
							buttonObj = obj.GetObjectByName(@"NO");
							if (buttonObj != null)
							{
								buttonObj.MakeVisible(true);
							}
							
							buttonObj = obj.GetObjectByName(@"OK");
							if (buttonObj != null)
							{
								buttonObj.MakeVisible(false);
							}
						}
						break;
						
						default:
						{
							var buttonObj = obj.GetObjectByName(@"YES");
							if (buttonObj != null)
							{
								buttonObj.MakeVisible(false);
							}
							
							buttonObj = obj.GetObjectByName(@"NO");
							if (buttonObj != null)
							{
								buttonObj.MakeVisible(false);
							}
							
							buttonObj = obj.GetObjectByName(@"OK");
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

					// The box is attached only when the "button_group" object exists.
					if (m_TargetContainer == null)
						Futile.stage.AddChild(this);
					else
						m_TargetContainer.AddChild(this);
				}

				// Runs whenever the layout loaded, even without a button group.
				base.OnStart();
            }
        }

        /// <summary>
        /// Wraps the text at background width divided by 15 characters; a 450-wide background wraps
        /// at 30.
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
        /// The needed height is text height plus 200, and the box grows only past 400. With text
        /// 250 high, the background becomes 450 tall and the text centre goes 225 above the
        /// background's y.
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

        /// <summary>
        /// Detaches the box from whatever container it was added to.
        /// </summary>
        protected override void OnDestroy()
        {
            RemoveFromContainer();
        }
    }
}
