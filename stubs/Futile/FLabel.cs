// Stand-in for Futile's FLabel and FLabelAlignment, and the maker's FColoredLabel: a label keeps its font and text;
// its textRect is measured with the font's characters (lines split at '\n') and placed around its anchor.
// FColoredLabel's text carries the game's colour markup: "<color:RRGGBB>" or "<color:RRGGBBAA>" starts a colour,
// "</color>" returns to the one before, "<space/>" is a space; the colour tags are not measured. Its stored form
// (EncodeString) writes newlines as "\n" and backslashes as "\\".
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using System.Text.RegularExpressions;
using UnityEngine;

public enum FLabelAlignment
{
	Center,
	Left,
	Right,
	Custom,
}

public class FLabel : FFacetNode
{
	protected readonly FFont _font;
	protected string _text;
	protected FLabelAlignment _alignment = FLabelAlignment.Center;
	protected float _anchorX = 0.5f, _anchorY = 0.5f;
	protected Rect _textRect;

	// Throws FutileException when no font of that name was loaded, as Futile does.
	public FLabel(string fontName, string text)
	{
		_font = Futile.atlasManager.GetFontWithName(fontName);
		this.text = text;
	}

	public FFont font { get { return _font; } }
	public string text { get { return _text; } set { _text = value ?? string.Empty; UpdateTextRect(); } }
	public Color color { get; set; } = Color.white;
	public float anchorX { get { return _anchorX; } set { SetAnchor(value, _anchorY); } }
	public float anchorY { get { return _anchorY; } set { SetAnchor(_anchorX, value); } }
	public Vector2 GetAnchor() { return new Vector2(_anchorX, _anchorY); }
	public void SetAnchor(Vector2 anchor) { SetAnchor(anchor.x, anchor.y); }

	public void SetAnchor(float newX, float newY)
	{
		_anchorX = newX;
		_anchorY = newY;
		UpdateTextRect();
	}

	// Left, Center and Right put anchorX at 0, 0.5 and 1; Custom leaves it.
	public FLabelAlignment alignment
	{
		get { return _alignment; }
		set
		{
			_alignment = value;
			if (value != FLabelAlignment.Custom)
				SetAnchor(value == FLabelAlignment.Left ? 0f : (value == FLabelAlignment.Right ? 1f : 0.5f), _anchorY);
		}
	}

	// The text's bounds in local coordinates (unscaled).
	public Rect textRect { get { return _textRect; } }

	// The text as shown (without markup).
	public virtual string displayText { get { return _text; } }

	protected void UpdateTextRect()
	{
		string[] lines = displayText.Replace("\r\n", "\n").Split('\n');
		float width = 0f;
		foreach (string line in lines)
		{
			float lineWidth = 0f;
			foreach (char letter in line)
				lineWidth += _font.GetCharInfo(letter).xadvance;
			width = Math.Max(width, lineWidth);
		}
		float height = lines.Length * _font.lineHeight;
		_textRect = new Rect(-_anchorX * width + _font.offsetX, -_anchorY * height + _font.offsetY, width, height);
	}
}

public class FColoredLabel : FLabel
{
	static readonly Regex s_Markup = new Regex(@"<color:(?<hex>[0-9A-Fa-f]{6}(?:[0-9A-Fa-f]{2})?)>|</color>|<space/>");

	public struct Run
	{
		public string text;
		public Color color;
	}

	// The base constructor measures the text through displayText, so the markup is already left out.
	public FColoredLabel(string fontName, string text) : base(fontName, text)
	{
	}

	public override string displayText { get { return s_Markup.Replace(_text, tag => tag.Value == "<space/>" ? " " : string.Empty); } }

	// The text cut into runs of one colour; text outside markup has the label's colour.
	public List<Run> GetRuns()
	{
		List<Run> runs = new List<Run>();
		Stack<Color> colors = new Stack<Color>();
		colors.Push(color);
		int start = 0;
		foreach (Match tag in s_Markup.Matches(_text))
		{
			if (tag.Index > start)
				runs.Add(new Run { text = _text.Substring(start, tag.Index - start), color = colors.Peek() });
			start = tag.Index + tag.Length;
			string hex = tag.Groups["hex"].Value;
			if (tag.Value == "<space/>")
			{
				runs.Add(new Run { text = " ", color = colors.Peek() });
			}
			else if (hex.Length > 0)
			{
				uint rgba = uint.Parse(hex, NumberStyles.HexNumber, CultureInfo.InvariantCulture);
				rgba = hex.Length == 6 ? (rgba << 8) | 0xFF : rgba;
				colors.Push(new Color((rgba >> 24) / 255f, (rgba >> 16 & 0xFF) / 255f, (rgba >> 8 & 0xFF) / 255f, (rgba & 0xFF) / 255f));
			}
			else if (colors.Count > 1)
			{
				colors.Pop();
			}
		}
		if (start < _text.Length)
			runs.Add(new Run { text = _text.Substring(start), color = colors.Peek() });
		return runs;
	}

	// The stored form of a text: newlines as "\n", backslashes as "\\".
	public string EncodeString(string text)
	{
		return (text ?? string.Empty).Replace("\\", "\\\\").Replace("\r\n", "\n").Replace("\n", "\\n");
	}

	// Reads the stored form back; a backslash before anything but 'n' or '\' stays as it is.
	public string DecodeString(string encoded)
	{
		StringBuilder decoded = new StringBuilder();
		encoded = encoded ?? string.Empty;
		for (int i = 0; i < encoded.Length; i++)
		{
			bool escape = encoded[i] == '\\' && i + 1 < encoded.Length && (encoded[i + 1] == 'n' || encoded[i + 1] == '\\');
			if (escape)
				i++;
			decoded.Append(escape && encoded[i] == 'n' ? '\n' : encoded[i]);
		}
		return decoded.ToString();
	}
}
