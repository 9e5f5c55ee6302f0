/*
 * Shows a single run of text as a child label node and keeps that node in step with a font name,
 * an optional localization key and an optional wrap width. The label is created when a non-empty
 * font name arrives, either through FontName or through loading in Publish. It is rebuilt whenever
 * the font changes and removed when the font is cleared, so most text members quietly do nothing
 * while no font is set. Text is decoded when set and encoded again when saved. Auto-wrap measures
 * glyphs from the font's character table and inserts line breaks. Publish saves only the
 * attributes that differ from the template object, and loads them in dependency order: font first,
 * then wrap width, text and locid, then the label's layout.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Text;
using GalriVo.Text;
using GalriVo.Utility;
using GalriVo.Utility.Tools;

namespace GalriVo.UIFramework
{
    public class UIText : UIObject
    {
        /// <summary>
        /// Used both to build the label and to look up the font for width measurements; an empty or
        /// null name means there is no label.
        /// </summary>
        private string m_FontName;
        /// <summary>
        /// Null until a font has been set; the Text and TextColor setters ignore writes while it is
        /// null.
        /// </summary>
        private FColoredLabel m_TextNode;
        /// <summary>
        /// Only updated once a Localization lookup has succeeded, so a failed lookup keeps the
        /// previous key.
        /// </summary>
        private string m_LocIDString;
        /// <summary>
        /// Maximum line width in pixels used when Text is set; zero or a negative value turns
        /// wrapping off.
        /// </summary>
        private int m_AutoWrapWidth;
        
        public UIText()
        {
        }
        
        /// <summary>
        /// Builds a fresh label from the source's font and copies its position, alpha, alignment,
        /// anchors, scale and colour, then inserts it at child index 0 ahead of whatever the base
        /// copy added.
        /// </summary>
        public UIText(UIText rhs) : base(rhs)
        {
            this.m_FontName = rhs.m_FontName;
            this.m_AutoWrapWidth = rhs.m_AutoWrapWidth;
            this.m_LocIDString = rhs.m_LocIDString;
            
            if (rhs.m_TextNode != null)
            {
                // Passes the already-decoded text straight to the label, so it is neither decoded
                // a second time nor re-wrapped.
                m_TextNode = new FColoredLabel(m_FontName, rhs.m_TextNode.text);
                if (m_TextNode != null)
                {
                    m_TextNode.x = rhs.m_TextNode.x;
                    m_TextNode.y = rhs.m_TextNode.y;
                    m_TextNode.alpha = rhs.m_TextNode.alpha;
                    m_TextNode.alignment = rhs.m_TextNode.alignment;
                    m_TextNode.anchorY = rhs.m_TextNode.anchorY;
                    m_TextNode.anchorX = rhs.m_TextNode.anchorX;
                    m_TextNode.scale = rhs.m_TextNode.scale;
                    m_TextNode.color = rhs.m_TextNode.color;
                }
                AddChildAtIndex(m_TextNode, 0);
            }
        }
        
        public string FontName
        {
            get
            {
                return this.m_FontName;
            }
            // A non-empty name that differs from the current one rebuilds the label with the old
            // text, colour, alignment, anchors and alpha. The same name does nothing, and an empty
            // name removes the label. m_FontName is assigned on every path, even after a failed
            // build.
            set
            {
                if(!String.IsNullOrEmpty(value))
                {
                    if(this.m_FontName != value)
                    {
						// Reads the label's stored text rather than the Text property, so the
						// carried-over text keeps any line breaks AutoWrap already added.
						string txt = m_TextNode != null ? m_TextNode.text : string.Empty;
                        try
                        {
                            FColoredLabel newTextNode = new FColoredLabel(value, txt);
                            if (this.m_TextNode != null)
                            {
                                newTextNode.color = m_TextNode.color;
                                newTextNode.alignment = m_TextNode.alignment;
                                newTextNode.anchorX = m_TextNode.anchorX;
                                newTextNode.anchorY = m_TextNode.anchorY;
                                newTextNode.alpha = m_TextNode.alpha;
                                m_TextNode.RemoveFromContainer();
                            }
                            else
                            {
                                // The first label for this object starts opaque white.
                                newTextNode.color = Futile.white;
                                newTextNode.alpha = 1.0f;
                            }

                            m_TextNode = newTextNode;
                            this.AddChild(this.m_TextNode);
                        }
                        catch(Exception e)
                        {
                            // If the font cannot be built, the old label is dropped as well, which
                            // leaves the object with no label.
                            if (m_TextNode != null)
                            {
                                m_TextNode.RemoveFromContainer();
                                m_TextNode = null;
                            }
                            GalriVo.Utility.DebugUtils.Log("Unknown font name: " + value + " : " + e.ToString());
                        }
                    }
                }
                else
                {
                    if (m_TextNode != null)
                    {
                        m_TextNode.RemoveFromContainer();
                        m_TextNode = null;
                    }
                }
    
                this.m_FontName = value;
            }
        }
        
        public string Text
        {
            get
            {
                if(this.m_TextNode != null)
                {
                    return this.m_TextNode.text;
                }
                return string.Empty;
            }
            set
            {
                // Null values and values equal to the stored text are ignored. When a wrap width
                // is set, the decoded text is re-wrapped at once. AutoWrap writes the label
                // directly, so this setter does not run again.
                if(this.m_TextNode != null)
                {
					if(value != null && this.m_TextNode.text != value)
					{
	                    this.m_TextNode.text = m_TextNode.DecodeString(value);
	                    if (this.m_AutoWrapWidth > 0)
	                    {
	                        AutoWrap(this.m_AutoWrapWidth);
	                    }
					}
                }
            }
        }

        /// <summary>
        /// Turns the label's decoded text back into the encoded form that Publish stores under the
        /// "text" attribute.
        /// </summary>
        public string GetEncodedString()
        {
            if (this.m_TextNode != null)
            {
                return m_TextNode.EncodeString(m_TextNode.text);
            }
            return string.Empty;
        }
        
        public string LocID
        {
            get
            {
                return this.m_LocIDString;
            }
            // Looks the key up and shows the result. If the lookup throws, the text is cleared and
            // the previous key is kept.
            set
            {
                try
                {
                    this.Text = Localization.GetString(value);
                    this.m_LocIDString = value;
                }
                catch(Exception)
                {
                    GalriVo.Utility.DebugUtils.LogError("Locale ID not found: " + value);
                    this.Text = string.Empty;
                }
            }
        }

		public UnityEngine.Color TextColor
		{
			get
			{
				if(this.m_TextNode != null)
				{
					return this.m_TextNode.color;
				}
				
				// Opaque black when there is no label.
				return new UnityEngine.Color(0,0,0);
			}
			set
			{
				if(this.m_TextNode != null)
				{
                    m_TextNode.color = value;
				}
			}
		}
		
	    public int WrapWidth
		{
			get
			{
				return m_AutoWrapWidth;
			}
			// Stores the width only; text that is already shown is wrapped with the new width on
			// the next Text assignment.
			set
			{
				m_AutoWrapWidth = value;
			}
		}
		
		public FLabel TextNode
		{
			get
			{
				return this.m_TextNode;
			}
		}
        
        /// <summary>
        /// Adds nothing to the base; all text attributes go through Publish.
        /// </summary>
        public override bool Serialize (XMLNode node, bool isSaving)
        {
            return base.Serialize(node, isSaving);
        }
        
        /// <summary>
        /// When saving, each attribute is written only if there is no template object or the
        /// template holds a different value. The locid takes priority, and text is saved only when
        /// no locid is set. Layout attributes are skipped when this object has no label, or when
        /// the template's label is null.
        /// </summary>
        public override bool Publish (XMLNode node, bool isSaving)
        {
            if (isSaving)
            {
                UIText obj = this.GetTemplateObject() as UIText;
                
                if(obj == null || obj.m_FontName != m_FontName)
                {
                    node.attributes["font"] = m_FontName;
                }
 
                if(obj == null || obj.m_AutoWrapWidth != m_AutoWrapWidth)
                {
                    node.attributes["wrap_width"] = m_AutoWrapWidth.ToString();
                }
   
                if(!string.IsNullOrEmpty(LocID))
                {
                    if(obj == null || obj.LocID != LocID)
                    {
                        node.attributes["locid"] = LocID;
                    }
                }
                else if(!String.IsNullOrEmpty(this.Text))
                {
                    if(obj == null || obj.Text != this.Text)
                    {
                        string encoded = string.Empty;
                        if (m_TextNode != null)
                        {
                            encoded = m_TextNode.EncodeString(Text);
                        }
                        node.attributes["text"] = encoded;
                    }
                }

                if (m_TextNode != null)
                {
					if(obj == null || (obj.m_TextNode != null && obj.m_TextNode.alignment != m_TextNode.alignment))
					{
	                    // Alignments other than centre, left and right are saved as "custom",
	                    // which loads back as centre.
	                    if (m_TextNode.alignment == FLabelAlignment.Center)
	                    {
	                        node.attributes["align"] = "center";
	                    }
	                    else if (m_TextNode.alignment == FLabelAlignment.Left)
	                    {
	                        node.attributes["align"] = "left";
	                    }
	                    else if (m_TextNode.alignment == FLabelAlignment.Right)
	                    {
	                        node.attributes["align"] = "right";
	                    }
	                    else
	                    {
	                        node.attributes["align"] = "custom";
	                    }
					}

					if(obj == null || (obj.m_TextNode != null && (obj.m_TextNode.anchorX != m_TextNode.anchorX || obj.m_TextNode.anchorY != m_TextNode.anchorY)))
					{						
						node.attributes["anchor_xy"] = string.Format("{0} {1}",m_TextNode.anchorX,m_TextNode.anchorY);
					}

					if(obj == null || (obj.m_TextNode != null && obj.m_TextNode.color != m_TextNode.color))
                    {                        
                        // Written as four space-separated floats in r g b a order.
                        node.attributes["color"] = string.Format("{0} {1} {2} {3}", m_TextNode.color.r, m_TextNode.color.g, m_TextNode.color.b, m_TextNode.color.a);
	                }
                }
            }
            else 
            {
                // Loading starts with the font because wrap width, text and layout all need the
                // label to exist.
                string attrValue = null;
                
                if(node.attributes.TryGetValue("font",out attrValue))
                {
                    // Assigned directly instead of through FontName, so an existing label keeps
                    // its old font; a label is built only when none exists yet.
                    this.m_FontName = attrValue;
                }
                if (m_TextNode == null && !string.IsNullOrEmpty(m_FontName))
                {
                    m_TextNode = new FColoredLabel (m_FontName, string.Empty);
                    AddChild(m_TextNode);
                }

                if(node.attributes.TryGetValue("wrap_width",out attrValue))
                {
                    // int.Parse throws on a value that is not an integer.
                    m_AutoWrapWidth = int.Parse(attrValue);
                }
                
                if(node.attributes.TryGetValue("text",out attrValue))
                {
                    // The text is set after wrap_width so that the Text setter wraps it with the
                    // loaded width. A locid loaded next replaces this text.
                    this.Text = attrValue;
                }
                
                if(node.attributes.TryGetValue("locid",out attrValue))
                {
                    LocID = attrValue;
                }
                
                if (m_TextNode != null)
                {
                    if (node.attributes.TryGetValue("align", out attrValue))
                    {
                        // Anything other than "left" or "right", including "center" and "custom",
                        // becomes centre.
                        FLabelAlignment align = FLabelAlignment.Center;
                        if (attrValue == "left")
                        {
                            align = FLabelAlignment.Left;
                        }
                        else if (attrValue == "right")
                        {
                            align = FLabelAlignment.Right;
                        }
                        m_TextNode.alignment = align;
                    }
                    
                    if(node.attributes.TryGetValue("anchor_xy",out attrValue))
                    {
                        Vector2 anchor;
                        if(XMLNodeUtility.GetAttributeValue(attrValue,out anchor))
                        {
                            m_TextNode.anchorX = anchor.x;
                            m_TextNode.anchorY = anchor.y;
                        }
                    }
                    
                    
                    if(node.attributes.TryGetValue("color",out attrValue))
                    {
                        Color textColor;
                        if(XMLNodeUtility.GetAttributeValue(attrValue,out textColor))
                        {
                            m_TextNode.color = textColor;
                        }
                    }
                }
            }
            
            // The base attributes are handled after the label has been set up, in both save and
            // load.
            return base.Publish (node, isSaving);
        }
        
        public override UIObject Clone ()
        {
            return new UIText(this);
        }
        
        /// <summary>
        /// Runs the "UIText" shader entry only when a label exists and the dictionary has such an
        /// entry, then lets the base apply its own.
        /// </summary>
        public override void ApplyShader (System.Collections.Generic.Dictionary<string, UIShaderObject> dictionary)
        {
            UIShaderObject shaderObject;
            if(TextNode != null && dictionary != null && dictionary.TryGetValue ("UIText", out shaderObject))
                shaderObject.Create(this);
            
            base.ApplyShader (dictionary);
        }

        public override void ApplyShaderParameter (System.Collections.Generic.Dictionary<string, UIShaderObject> dictionary, System.Collections.Generic.Dictionary<string, ShaderParameter> parameter)
        {
            UIShaderObject shaderObject;
            if(TextNode != null &&dictionary != null && dictionary.TryGetValue ("UIText", out shaderObject))
                shaderObject.ApplyParameters(this, parameter);
            
            base.ApplyShaderParameter (dictionary, parameter);
        }
        
        /// <summary>
        /// In UIText, bound depends on text rect width/height and the concatenated matrix.
        /// </summary>
        /// <returns>The object bound.</returns>
        protected override Rect GetObjectBound ()
        {
            // Updates this object's matrix before the label's so the label's concatenated matrix
            // is current. The label's text-rect origin is then mapped through it, and the rect's
            // width and height are multiplied by the matrix scale. For example, a 100×20 text rect
            // under a scale of 2 gives a 200×40 bound.
            UpdateMatrix();
            if (m_TextNode != null)
            {
                Vector2 pos = new Vector2(m_TextNode.textRect.x, m_TextNode.textRect.y);
                Vector3 absolutePos = new Vector3();
                m_TextNode.UpdateMatrix();
                m_TextNode.concatenatedMatrix.ApplyVector3FromLocalVector2(ref absolutePos, pos, 0);
                float absoluteWidth = m_TextNode.textRect.width * m_TextNode.concatenatedMatrix.GetScaleX();
                float absoluteHeight = m_TextNode.textRect.height * m_TextNode.concatenatedMatrix.GetScaleY();
                return new Rect(absolutePos.x, absolutePos.y, absoluteWidth, absoluteHeight);                
            }
            return base.GetObjectBound ();
        }
        
        /// <summary>
        /// Adds up each character's width, or its advance when the glyph width is zero. Characters
        /// missing from the font count as 0. An empty string or an unset font gives 0. For example,
        /// glyphs 10 and 12 wide give 22 for a two-letter string.
        /// </summary>
        public float WidthInPixel(string text)
        {
            if (!string.IsNullOrEmpty(text) && !string.IsNullOrEmpty(this.FontName))
            {
                FFont font = Futile.atlasManager.GetFontWithName(this.FontName);
                float length = 0;
                foreach (char letter in text)
                {
                    FCharInfo charInfo;
                    if (font.CharInfoIDList.TryGetValue((uint)letter, out charInfo))
                    {
                        length += charInfo.width == 0 ? charInfo.xadvance : charInfo.width;
                    }
                }
                return length;
            }
            return 0;
        }
        
        /// <summary>
        /// Wraps the textLine
        /// </summary>
        /// <param name="widthInPixel">
        /// The maximum line width in pixels
        /// </param>
        public void AutoWrap(int widthInPixel)
        {
            // Splits the current text on System.Environment.NewLine, then wraps each piece by
            // adding up glyph widths. When a character would bring the width to the limit or past
            // it, the break goes after the last space if the word being split fits on a line by
            // itself; otherwise the line is cut at that character. The space at a soft break is
            // dropped.
            if (m_TextNode != null && !string.IsNullOrEmpty(FontName))
            {
                FFont font = Futile.atlasManager.GetFontWithName(FontName);
                StringBuilder sb = new StringBuilder();
                string text = this.Text;
                // Only breaks that match System.Environment.NewLine count as existing lines.
                int newlineIndex = text.IndexOf(System.Environment.NewLine);
               
#region Split the line to lines
                //split the line into several lines based on the newline
                List<string> allText = new List<string>(5);
                while (newlineIndex != -1)
                {
                    allText.Add(text.Substring(0, newlineIndex));
                    text = text.Substring(newlineIndex + System.Environment.NewLine.Length);
                    newlineIndex = text.IndexOf(System.Environment.NewLine);
                }

                allText.Add(text);
#endregion
                text = string.Empty;

#region Wrap the line
                for (int i = 0; i < allText.Count; ++i)
                {
                    string textLine = allText[i];
                    text = string.Empty;
                    float currentWidthInPixel = 0;
                    int j = 0;
                    foreach (char letter in textLine)
                    {
                        FCharInfo charInfo;
                        if (font.CharInfoIDList.TryGetValue((uint)letter, out charInfo))
                        {
                            float dwidthInPixel = charInfo.width == 0 ? charInfo.xadvance : charInfo.width;
                            // Uses >=, so a line is broken before it reaches exactly widthInPixel.
                            if (currentWidthInPixel + dwidthInPixel >= widthInPixel)
                            {
                                // The word being split is the part after the last space plus the
                                // rest of that word in the source line, starting at j.
                                int lastWhiteSpaceIndex = text.LastIndexOf(' ');
                                int nextWhiteSpaceIndexInTextLine = textLine.IndexOf(' ', j);
                                float cutWidthInPixel = 0.0f;
                                if (lastWhiteSpaceIndex != -1)
                                {
                                    cutWidthInPixel = WidthInPixel(text.Substring(lastWhiteSpaceIndex + 1));
                                    if (nextWhiteSpaceIndexInTextLine != -1)
                                        cutWidthInPixel += WidthInPixel(textLine.Substring(j, nextWhiteSpaceIndexInTextLine - j));
                                    else
                                        cutWidthInPixel += WidthInPixel(textLine.Substring(j));
                                }

                                // Example at width 100 with 10-pixel glyphs on "hello world": the
                                // tenth character overflows with "hello wor" buffered. The cut
                                // word "wor"+"ld" measures 50, so "hello" is emitted, "wor" is
                                // carried over, and the output is "hello", a newline, then
                                // "world".
                                if (lastWhiteSpaceIndex != -1 && cutWidthInPixel <= widthInPixel)
                                {
                                    sb.Append(text.Substring(0,lastWhiteSpaceIndex));
                                    sb.Append(System.Environment.NewLine);
                                    text = text.Substring(lastWhiteSpaceIndex + 1, text.Length - lastWhiteSpaceIndex - 1);
                                    currentWidthInPixel = WidthInPixel(text);
                                }
                                else
                                {
                                    // Hard break: there is no space, or the word is wider than a
                                    // line, so the buffer is emitted as it is and the word is
                                    // split mid-way.
                                    sb.Append(text);
                                    sb.Append(System.Environment.NewLine);
                                    text = string.Empty;
                                    currentWidthInPixel = 0;
                                }
                            }
                            text += letter;

                            currentWidthInPixel += dwidthInPixel;
                            ++j;
                        }
                       
                    }

                    
                    // Skips an empty leftover, so a piece that ended exactly on a hard break adds
                    // no extra characters.
                    if (currentWidthInPixel > 0)
                        sb.Append(text);
                    // Puts back the separators between the original lines, but not after the last
                    // one.
                    if (i + 1 < allText.Count) //not last line, need to add newline symbol
                        sb.Append(System.Environment.NewLine);
                }
#endregion
                // Written to the label directly, bypassing the Text setter so the wrapped text is
                // not decoded again.
                m_TextNode.text = sb.ToString();
            }
        }
    }
    
    public class UITextLocalizationChecker : MonoBehaviour
    {
        /// <summary>
        /// Weak references let the listed objects still be garbage collected.
        /// </summary>
        public static List<WeakReference> ReferenceTextList = new List<WeakReference>();

        public static bool ShouldTrackUIText = false;

        public void Update()
        {
        }

        protected static void CheckUIText()
        {
            
        }

        public static void AddToTrackList(System.Object target)
        {
            
        }
    }
}
