/*
 * Wraps a text-entry box that has fixed sprite and font names and keeps it in step with one shared
 * on-screen keyboard. The focused box, its name and the keyboard are static, so all instances
 * share them, and only one box at a time is linked to the keyboard. Focus signals and a per-frame
 * update are hooked up when the object is added to the stage and removed when it leaves. Key-up
 * events either append the key's text to the keyboard or, for Tab, move focus to the next box
 * named with a numbered prefix. Publish saves and loads the box size, inset, maximum length and
 * caret size.
 */
using GalriVo.Utility;
using GalriVo.Utility.Tools;
using UnityEngine;

namespace GalriVo.UIFramework
{
	public class UITextbox : UIObject
	{
		protected FTextbox m_Textbox;
		/// <summary>
		/// The box that the keyboard currently feeds; static, so it is shared by every instance.
		/// </summary>
		public static FTextbox inFocus;
		
		/// <summary>
		/// Has to be assigned before a box is constructed for that box's key-up handler to be
		/// registered.
		/// </summary>
		public static UIKeyboard SeedKeyboard;

		public UITextbox()
		{
			m_Textbox = new FTextbox("textbox_active", "textbox_active", "textbox_caret", "FontDroid32", Color.white, 64.0f, 64.0f, 0, 0, 0.0f, 0.0f);			
			AddChild(m_Textbox);
            
            if (SeedKeyboard != null)
            {
                // Only the parameterless constructor registers OnKeyUp; copies made with the other
                // constructor do not.
                SeedKeyboard.SetOnKeyUp(OnKeyUp);
            }
		}

        /// <summary>
        /// Copies the size, inset, maximum length and caret size of the source box, but not its
        /// text.
        /// </summary>
        public UITextbox(UITextbox rhs)
            : base(rhs)
        {
            m_Textbox = new FTextbox("textbox_active", "textbox_active", "textbox_caret", "FontDroid32", Color.white, 64.0f, 64.0f, 0, 0, 0.0f, 0.0f);
            if (rhs.m_Textbox != null)
            {
                m_Textbox.SetTextboxSize(rhs.m_Textbox.GetTextboxWidth(), rhs.m_Textbox.GetTextboxHeight());
                m_Textbox.SetInset(rhs.m_Textbox.GetInset().x, rhs.m_Textbox.GetInset().y, rhs.m_Textbox.GetInset().width, rhs.m_Textbox.GetInset().height);
                m_Textbox.MaxLength = rhs.m_Textbox.MaxLength;
                m_Textbox.SetCaretSize(rhs.m_Textbox.GetCaretWidth(), rhs.m_Textbox.GetCaretHeight());
            }
            AddChild(m_Textbox);
        }

        /// <summary>
        /// Name of the focused box; GoToNextTextBox reads the number at its end to find the next
        /// box.
        /// </summary>
        protected static string FocusTextboxName = string.Empty;
        public override void HandleAddedToStage()
        {
            m_Textbox.SignalFocus += OnSignalFocus;
            m_Textbox.SignalFocusLost += OnSignalFocusLost;          
            // Hooks Update to the frame signal; HandleRemovedFromStage removes this hook and the
            // two focus handlers.
            Futile.instance.SignalUpdate += Update;
            
            //textbox's handler should be executed before widget (widget's handler is added in base class)
            
            base.HandleAddedToStage();
        }

        /// <summary>
        /// Runs every frame. When this box has focus and the keyboard text differs from the box's
        /// text, the keyboard text goes through ApplyText and the returned string is written back
        /// to the keyboard.
        /// </summary>
        public void Update()
        {
            if (SeedKeyboard != null && inFocus == m_Textbox)
            {
                if (SeedKeyboard.Text != m_Textbox.Text)
                {
                    SeedKeyboard.Text = m_Textbox.ApplyText(SeedKeyboard.Text, FTextbox.ApplyTextOptions.None);
                }
            }
        }
		
		public override void HandleRemovedFromStage()
		{
            m_Textbox.SignalFocus -= OnSignalFocus;
            m_Textbox.SignalFocusLost -= OnSignalFocusLost;
            Futile.instance.SignalUpdate -= Update;
                        
            // Clears the shared focus even if another box held it.
            inFocus = null;
			
			base.HandleRemovedFromStage();
		}
        
        public void OnSignalFocus(FTextbox textbox)
        {
            if (SeedKeyboard != null)
            {
                SeedKeyboard.SetVisible(true);
                // Seeds the keyboard with the box's current text so that editing continues from
                // it.
                SeedKeyboard.Text = textbox.Text;
            }
            
            inFocus = textbox;
            FocusTextboxName = Name;
            DebugUtils.Log("ON FOCUS Setting keyboard text: " + textbox.Text);
        }
        
        /// <summary>
        /// Copies the keyboard text into the box only if this box is still the tracked focus.
        /// </summary>
        public void OnSignalFocusLost(FTextbox textbox)
        {
            if (SeedKeyboard != null && inFocus == textbox)
            {
                textbox.Text = SeedKeyboard.Text;
                
                DebugUtils.Log("LOST FOCUS Setting keyboard text: " + textbox.Text);
            }
        }
		
		/// <summary>
		/// Saving writes an attribute when there is no template, or when the template's box differs
		/// from this one. Loading applies each attribute that is present and parses correctly, and
		/// skips the rest.
		/// </summary>
		public override bool Publish (XMLNode node, bool isSaving)
		{
			if (isSaving)
			{
				if(m_Textbox != null)
				{
					UITextbox obj = GetTemplateObject() as UITextbox;
					
					if(obj == null || (obj != null && obj.m_Textbox != null && (obj.m_Textbox.GetTextboxWidth() != m_Textbox.GetTextboxWidth() || obj.m_Textbox.GetTextboxHeight() != m_Textbox.GetTextboxHeight())))
					{
						node.attributes["rect"] = string.Format("{0} {1}",m_Textbox.GetTextboxWidth(),m_Textbox.GetTextboxHeight());
					}
					
					if(obj == null || (obj != null && obj.m_Textbox != null && obj.m_Textbox.GetInset() != m_Textbox.GetInset()))
					{
						node.attributes["inset"] = string.Format("{0} {1} {2} {3}",m_Textbox.GetInset().x, m_Textbox.GetInset().y, m_Textbox.GetInset().width, m_Textbox.GetInset().height);
					}
					
					if(obj == null || (obj != null && obj.m_Textbox != null && obj.m_Textbox.MaxLength != m_Textbox.MaxLength))
					{
						node.attributes["maxlength"] = m_Textbox.MaxLength.ToString();
					}
					
					if(obj == null || (obj != null && obj.m_Textbox != null && (obj.m_Textbox.GetCaretWidth() != m_Textbox.GetCaretWidth() || obj.m_Textbox.GetCaretHeight() != m_Textbox.GetCaretHeight())))
					{
						node.attributes["caret_wh"] = string.Format("{0} {1}",m_Textbox.GetCaretWidth(), m_Textbox.GetCaretHeight());
					}
				}
			}
			else
			{
				string attrValue = null;
				
				if(node.attributes.TryGetValue("rect",out attrValue))
				{
					Vector4 rect;
					if(XMLNodeUtility.GetAttributeValue(attrValue,out rect))
					{
                        // Uses only the third and fourth rect values, as width and height.
                        m_Textbox.SetTextboxSize(rect[2], rect[3]);
					}
				}

                if (node.attributes.TryGetValue("inset", out attrValue))
                {
                    Vector4 inset;
                    if (XMLNodeUtility.GetAttributeValue(attrValue, out inset))
                    {
                        m_Textbox.SetInset(inset[0], inset[1], inset[2], inset[3]);
                    }
                }
				
				if(node.attributes.TryGetValue("maxlength",out attrValue))
				{
					int len = 0;
					if(int.TryParse(attrValue,out len) == true)
					{
						// A maximum length of zero or less is stored as -1.
						m_Textbox.MaxLength = len > 0 ? len : -1;
					}
				}
				
				if(node.attributes.TryGetValue("caret_wh",out attrValue))
				{
					Vector2 caretwh;
                    if (XMLNodeUtility.GetAttributeValue(attrValue, out caretwh))
					{
						m_Textbox.SetCaretSize(caretwh[0],caretwh[1]);
					}
				}
			}
						
			return base.Publish (node, isSaving);
		}

        public string Text
        {
            get
            {
                if (m_Textbox != null)
                {
                    return m_Textbox.Text;
                }
                return string.Empty;
            }

            set
            {
                if (m_Textbox != null)
                {
                    m_Textbox.Text = value;
                }
            }
        }
		
		public override UIObject Clone ()
		{
			return new UITextbox(this);
		}
		
		
        /// <summary>
        /// Ignores anything that is not a UIKey. "Tab" moves focus; any other key appends its text
        /// to the keyboard, and Update then passes the new text to the focused box.
        /// </summary>
        protected void OnKeyUp(UIObject receiver)
        {
            if(receiver is UIKey == false)
            {
                return;
            }
            
            UIKey uiKey = (UIKey)receiver;
            if (uiKey.Text == "Tab")
            {
                GoToNextTextBox();
            }
            else
            {
                SeedKeyboard.Text += uiKey.Text;
            }
        }
        
        const string TEXTBOX_PREFIX = "codebox";
        /// <summary>
        /// Number of boxes in the Tab cycle, so focus runs codebox0 to codebox3 and then back to
        /// codebox0.
        /// </summary>
        const int NAME_FIELD = 4;
        /// <summary>
        /// Reads the number after the prefix in the focused name, adds one and wraps to 0 at
        /// NAME_FIELD, then looks that name up under this object's Parent. For example, "codebox3"
        /// becomes 4, which wraps to "codebox0". A name without the prefix and a number stops after
        /// unfocusing.
        /// </summary>
        protected void GoToNextTextBox()
        {
            if(FocusTextboxName.Length > 0)
            {
                if (inFocus != null)
                {
                    inFocus.Unfocus();     //This is necessary, otherwise the tab will insert an actual tab and then change focus.                    
                }
                
                int pos;
                if (!FocusTextboxName.StartsWith(TEXTBOX_PREFIX) || !int.TryParse(FocusTextboxName.Substring(TEXTBOX_PREFIX.Length), out pos))
                {
                    return;
                }
                
                int newpos = pos + 1;
                if (newpos >= NAME_FIELD)
                {
                    newpos = 0;
                }

                if (Parent != null)
                {
                    UITextbox nextTextBox = Parent.GetObjectByPath(TEXTBOX_PREFIX + newpos.ToString()) as UITextbox;
                    if(nextTextBox != null && nextTextBox.m_Textbox != null)
                    {
                        nextTextBox.m_Textbox.Focus();
                        
                        // Records the new focus directly as well, so the shared state and name
                        // point to the new box.
                        inFocus = nextTextBox.m_Textbox;
                        FocusTextboxName = nextTextBox.Name;
                    }
                }
            }
        }
	}
}
