/*
 * Builds a push button from an optional image child and an optional text child, each loaded from
 * and saved to its own "Image" or "Text" XML sub-node. During loading each child records its
 * current look as the base state and reads alternate clicked and disabled looks: the image keeps
 * source names and a rect, the text keeps colors. Button-down, button-up and enabled-status
 * changes from the UIButton base then call each child's Clicked, Unclick or Enable to swap between
 * those looks. A flag can also hide the whole button while it is disabled. Saving skips values
 * that match the template object when one exists.
 */
namespace GalriVo.UIFramework
{
	using System.Collections.Generic;
	using GalriVo.Utility.Tools;
	using UnityEngine;
	
	public class UISimpleButton : UIButton
	{
		/// <summary>
		/// Image child whose sprite source switches between a base, a clicked and a disabled image.
		/// The base source and the rect are taken only while loading or copying, so later changes
		/// to the sprite are not picked up as the base look.
		/// </summary>
		public class ButtonImage : UISprite
		{
			/// <summary>
			/// Sprite x, y, width and height captured at load time and reapplied after each source
			/// swap; all zero until a load runs.
			/// </summary>
			private Vector4 size;
			private string clicked;
			private string based;
			private string disabled;
	
			public ButtonImage()
			{
			}
	
			public ButtonImage (ButtonImage rhs) : base (rhs)
			{
				size = rhs.size;
				clicked = rhs.clicked;
				based = rhs.based;
				disabled = rhs.disabled;
			}
	
			/// <summary>
			/// When saving, the base UISprite call has already written src, so only the clicked and
			/// disabled sources are added, each only when set and different from the template's.
			/// When loading, the base call first sets ImageSource from src, so based and size
			/// capture that loaded state before the alternate sources are read.
			/// </summary>
			public override bool Publish (XMLNode node, bool isSaving)
			{
				base.Publish (node, isSaving);
				
				if(isSaving)
				{
					node.tagName = ("Image");
					ButtonImage template = GetTemplateObject() as ButtonImage;
					
					// only if this is changed.
					if(!(string.IsNullOrEmpty(clicked)))
						if(template == null || (template != null && template.clicked != clicked)) {
							node.attributes ["clicked"] = clicked;
						}					
			
					if(!(string.IsNullOrEmpty(disabled)))
						if(template == null || (template != null && template.disabled != disabled)) {
							node.attributes ["disabled"] = disabled;
						}
				}
				else {
					// default
					based = ImageSource;
					size.x = Sprite.x;
					size.y = Sprite.y;
					size.z = Sprite.width;
					size.w = Sprite.height;
					string tmp;
					if (node.attributes.TryGetValue ("clicked", out tmp)) {
						clicked = tmp;
					}
					
					if (node.attributes.TryGetValue ("disabled", out tmp)) {
						disabled = tmp;
					}
				}
				return true;
			}
	
			/// <summary>
			/// Does nothing when no clicked source was loaded, leaving the base image shown while
			/// pressed.
			/// </summary>
			public void Clicked()
			{
				if(!(string.IsNullOrEmpty(clicked)))
				{
					ImageSource = clicked;
					UpdateSize();
				}
			}
			
			public void Unclick()
			{
				if(!(string.IsNullOrEmpty(based)))
				{
					ImageSource = based;
					UpdateSize();
				}				
			}
			
			/// <summary>
			/// Disabling without a disabled source keeps whatever image is current; enabling always
			/// goes back to the base source. Either way the stored rect is reapplied.
			/// </summary>
			public void Enable(bool enable)
			{
				if(!enable)
				{
					if(!(string.IsNullOrEmpty(disabled)))
					{	
						ImageSource = disabled ;
					}
				}
				else									
				{
					ImageSource = based ;
				}
				UpdateSize();
			}
			
			/// <summary>
			/// Reapplies the loaded rect so every source swap ends with the size captured at load.
			/// An all-zero vector means nothing was captured, and the sprite keeps its current
			/// rect.
			/// </summary>
			public void UpdateSize ()
			{
				if(size.magnitude != 0)  
					SetRectSize(size[0], size[1], size[2], size[3]);
			}
		}
		
		/// <summary>
		/// Text child whose color switches between base, clicked and disabled colors; these states
		/// never change the text string itself.
		/// </summary>
		public class ButtonText : UIText
		{
			private string based;
			private Color colorClicked;
			private Color colorBased;
			private Color colorDisabled;
			
			public string Based { 
				get{ return based;} 
				set{ based = value;}
			}
			
			public ButtonText ()
			{
			}
			
			public ButtonText(ButtonText rhs) : base (rhs)
			{
				based = rhs.based;
				colorClicked = rhs.colorClicked;
				colorBased = rhs.colorBased;
				colorDisabled = rhs.colorDisabled;
			}
			
			/// <summary>
			/// Saving writes each color as four space-separated components in r g b a order, e.g.
			/// opaque red as "1 0 0 1". Loading takes the text and color already set by the base
			/// call as the base state; a missing or unparsable clicked or disabled color falls back
			/// to the base color, so that state shows no change.
			/// </summary>
			public override bool Publish (XMLNode node, bool isSaving)
			{
				base.Publish (node, isSaving);
				
				if(isSaving)
				{
					node.tagName = ("Text");
					ButtonText template = GetTemplateObject() as ButtonText;
					if(template == null || (template != null && template.colorClicked != colorClicked))
						node.attributes ["color_clicked"] = string.Format ("{0} {1} {2} {3}",colorClicked.r ,colorClicked.g ,colorClicked.b ,colorClicked.a);
					
					if(template == null || (template != null && template.colorDisabled != colorDisabled))
						node.attributes ["color_disabled"] = string.Format ("{0} {1} {2} {3}",colorDisabled.r ,colorDisabled.g ,colorDisabled.b ,colorDisabled.a);
				}
				else
				{					
					based = Text;
					colorBased = TextColor;
					
					string attribute;
					Color tempColor;
					
					if (node.attributes.TryGetValue ("color_clicked", out attribute) && XMLNodeUtility.GetAttributeValue (attribute, out tempColor)) {
						colorClicked = tempColor;
					} else {
						colorClicked = colorBased;						
					}
					
					if (node.attributes.TryGetValue ("color_disabled", out attribute) && XMLNodeUtility.GetAttributeValue (attribute, out tempColor)) {
						colorDisabled = tempColor;
					} else {
						colorDisabled = colorBased;						
					}
				}
				return true;
			}
			
			public void Clicked()
			{
				TextColor = colorClicked;
			}
			
			public void Unclick()
			{
				TextColor = colorBased;
			}
			
			public void Enable(bool enable)
			{
				if(!enable)
					TextColor = colorDisabled;
				else
					TextColor = colorBased;				
			}
		}
		
		protected ButtonImage m_Image;
		protected ButtonText m_Text;
		/// <summary>
		/// When true, a disabled button is also made invisible; read from the hide_on_disabled
		/// attribute.
		/// </summary>
		private bool m_IsHiddenOnDisabled = false;
		public UISimpleButton ()
		{
		}
		
		// Copy Constructor
		public UISimpleButton (UISimpleButton rhs) : base(rhs)
		{
			// Children are copied with their own copy constructors and attached to the new button,
			// so the clone holds separate image and text objects.
			m_IsHiddenOnDisabled = rhs.m_IsHiddenOnDisabled;
			if(rhs.m_Image != null)
			{
				m_Image = new ButtonImage(rhs.m_Image);
				AddChild(m_Image);
				m_Image.Parent = this;
			}
			if(rhs.m_Text != null)
			{
				m_Text = new ButtonText(rhs.m_Text);
				AddChild(m_Text);
				m_Text.Parent = this;
			}
		}
		
		public ButtonImage BtnImage
		{
			get {
				return m_Image;
			}
		}
		
		public ButtonText BtnText
		{
			get {
				return m_Text;
			}
		}
		
		/// <summary>
		/// Returns an empty string, and ignores writes, when the button has no text child.
		/// </summary>
		public string Text {
			get {
				if(m_Text != null)
					return m_Text.Text;
				return string.Empty;
			}
			set {
				if(m_Text != null)
					m_Text.Text = value;
			}
		}		
		public override UIObject Clone()
		{
			return new UISimpleButton(this);
		}
		
		/// <summary>
		/// Children receive the shader before the base class handles the button itself; shader
		/// parameters below use the same order.
		/// </summary>
		public override void ApplyShader (Dictionary<string, UIShaderObject> dictionary)
		{
			if(m_Image != null)
				m_Image.ApplyShader(dictionary);
			if(m_Text != null)
				m_Text.ApplyShader(dictionary);
			base.ApplyShader (dictionary);
		}
		
		public override void ApplyShaderParameter (Dictionary<string, UIShaderObject> dictionary, Dictionary<string, ShaderParameter> parameter)
		{
			if(m_Image != null)
				m_Image.ApplyShaderParameter(dictionary, parameter);
			if(m_Text != null)
				m_Text.ApplyShaderParameter(dictionary, parameter);
			base.ApplyShaderParameter (dictionary, parameter);
		}
		
		public override bool Publish (XMLNode node, bool isSaving)
		{
			base.Publish (node, isSaving);
			
			if( isSaving ) 
			{
				// Each child gets a new sub-node only when there is no template or the template's
				// child compares unequal with !=; the child then fills in its own tag and
				// attributes.
				UISimpleButton template = GetTemplateObject() as UISimpleButton;
				if(m_Image != null)
				{
					if(template == null || (template != null && template.m_Image != m_Image))
					{
						XMLNode imageNode = new XMLNode();
						if(imageNode != null) {
							imageNode.tagName = "Image";
							node.children.Add(imageNode);
							m_Image.Publish(imageNode, isSaving);
						}
					}
				}
				if(m_Text != null)
				{
					if(template == null || (template != null && template.m_Text != m_Text)) {
						XMLNode textNode = new XMLNode();
						if(textNode != null) {
							textNode.tagName = "Text";
							node.children.Add(textNode);
							m_Text.Publish(textNode, isSaving);
						}
					}
				}
				
				if(m_Image != null)
				{
					// save flag.
					if(template == null || (template != null && template.m_IsHiddenOnDisabled != m_IsHiddenOnDisabled))
					{
						// Written only when an image child exists; bool.ToString gives "True" or
						// "False", which bool.Parse reads back on load.
						node.attributes ["hide_on_disabled"] = m_IsHiddenOnDisabled.ToString();
					}
				}
			}
			else {
				// Loading reuses an existing child or creates one, loads it from its sub-node, and
				// only then attaches it to the button.
				XMLNode imageNode = node.FindChildNode ("Image");
				if(imageNode != null)
				{
					if(m_Image == null)
						m_Image = new ButtonImage();
					m_Image.Publish(imageNode, isSaving);
					
					AddChild(m_Image);
					m_Image.Parent = this;
				}
				XMLNode textNode = node.FindChildNode ("Text");
				if(textNode != null)
				{
					if(m_Text == null)
						m_Text = new ButtonText();
					m_Text.Publish(textNode, isSaving);
					AddChild(m_Text);
					m_Text.Parent = this;
				}
				
				string attribute;
				if (node.attributes.TryGetValue ("hide_on_disabled", out attribute)) {
					// bool.Parse throws on anything other than a true or false string, ignoring
					// case.
					m_IsHiddenOnDisabled = bool.Parse(attribute);
				}
				// Applies the current enabled status straight away, so a button loaded as disabled
				// shows its disabled look, or is hidden when the flag is set.
				OnChangedEnableStatus();
			}
			
			return true;
		}
		
		/// <summary>
		/// The image's bound stands for the whole button; without an image the base bound is used.
		/// </summary>
		protected override Rect GetObjectBound ()
		{
			if(m_Image != null)
				return m_Image.Bound;
			return base.GetObjectBound();
		}
		
		/// <summary>
		/// Children switch to their clicked look before the base class runs its button-down
		/// handling.
		/// </summary>
		protected override void DoOnButtonDown ()
		{
			if(m_Image != null)
			{
				m_Image.Clicked();
			}
			if(m_Text != null)
			{
				m_Text.Clicked();
			}
			
			base.DoOnButtonDown ();
		}
		
		protected override void DoOnButtonUp ()
		{
			if(m_Image != null)
			{
				m_Image.Unclick();
			}
			if(m_Text != null)
			{
				m_Text.Unclick();
			}
			
			base.DoOnButtonUp ();
		} 
		
		/// <summary>
		/// A cancelled press does not call Unclick; re-applying the enabled status instead returns
		/// the image to its base or disabled source and the text to its base or disabled color.
		/// </summary>
		protected override void DoOnButtonCancelled ()
		{
			OnChangedEnableStatus();
			
			base.DoOnButtonCancelled ();
		}
		
		/// <summary>
		/// Example: with the hide flag set, disabling switches both children to their disabled
		/// looks and then hides the button; enabling restores the base looks and shows it again.
		/// </summary>
		protected override void OnChangedEnableStatus ()
		{
			if(m_Image != null)
				m_Image.Enable(isEnable);
			
			if(m_Text != null)
				m_Text.Enable(isEnable);
			
			if(m_IsHiddenOnDisabled)
				MakeVisible(isEnable);
		}
	}	
}
