// Stand-in for the maker's FTextbox (a Futile add-on): an input box centred on its position, with a background
// sprite (its focused element while focused), a label for its text inside its insets, and a caret after the text
// while focused. A tap inside it on the stage focuses it; one box has the focus at a time; the focused box takes
// the on-screen keyboard's text (Input.keyboardText) each frame Futile updates. Text is cut to MaxLength (-1: no limit).
using System;
using UnityEngine;

public class FTextbox : FContainer, FSingleTouchableInterface
{
	public enum ApplyTextOptions
	{
		None,
		SingleLine,
	}

	static FTextbox s_Focused;

	readonly FAtlasElement _normalElement, _focusedElement;
	readonly FSprite _background, _caret;
	readonly FLabel _label;
	float _width, _height, _insetLeft, _insetTop, _insetRight, _insetBottom;
	int _maxLength = -1;

	public event Action<FTextbox> SignalFocus;
	public event Action<FTextbox> SignalFocusLost;

	static FTextbox()
	{
		PlayerLoop.reset += () => s_Focused = null;
	}

	public FTextbox(string elementName, string focusedElementName, string caretElementName, string fontName, Color textColor,
		float width, float height, float insetLeft, float insetTop, float insetRight, float insetBottom)
	{
		_normalElement = Futile.atlasManager.GetElementWithName(elementName);
		_focusedElement = Futile.atlasManager.GetElementWithName(focusedElementName);
		AddChild(_background = new FSprite(_normalElement));
		AddChild(_label = new FLabel(fontName, string.Empty) { color = textColor, alignment = FLabelAlignment.Left });
		AddChild(_caret = new FSprite(caretElementName) { width = 2f, height = _label.font.lineHeight });
		_width = width;
		_height = height;
		SetInset(insetLeft, insetTop, insetRight, insetBottom);
	}

	public bool isFocused { get; private set; }

	// The focused box takes the text the on-screen keyboard gives this frame.
	internal static void TakeKeyboardText()
	{
		if (s_Focused != null && Input.keyboardText != null)
			s_Focused.Text = Input.keyboardText;
	}
	public string Text { get { return _label.text; } set { _label.text = Limit(value ?? string.Empty); Layout(); } }
	public int MaxLength { get { return _maxLength; } set { _maxLength = value; Text = _label.text; } }

	// Takes the text as the box can hold it, and answers what it took.
	public string ApplyText(string text, ApplyTextOptions options)
	{
		text = text ?? string.Empty;
		Text = options == ApplyTextOptions.SingleLine ? text.Replace("\r", string.Empty).Replace("\n", string.Empty) : text;
		return Text;
	}

	public void Focus()
	{
		if (isFocused)
			return;
		if (s_Focused != null)
			s_Focused.Unfocus();
		s_Focused = this;
		isFocused = true;
		Layout();
		if (SignalFocus != null)
			SignalFocus(this);
	}

	public void Unfocus()
	{
		if (!isFocused)
			return;
		if (s_Focused == this)
			s_Focused = null;
		isFocused = false;
		Layout();
		if (SignalFocusLost != null)
			SignalFocusLost(this);
	}

	public void SetTextboxSize(float width, float height)
	{
		_width = width;
		_height = height;
		Layout();
	}

	public float GetTextboxWidth() { return _width; }
	public float GetTextboxHeight() { return _height; }

	public void SetInset(float left, float top, float right, float bottom)
	{
		_insetLeft = left;
		_insetTop = top;
		_insetRight = right;
		_insetBottom = bottom;
		Layout();
	}

	// x, y, width, height = left, top, right, bottom: the order of SetInset.
	public Rect GetInset() { return new Rect(_insetLeft, _insetTop, _insetRight, _insetBottom); }

	public void SetCaretSize(float width, float height)
	{
		_caret.width = width;
		_caret.height = height;
		Layout();
	}

	public float GetCaretWidth() { return _caret.width; }
	public float GetCaretHeight() { return _caret.height; }

	// The box in local coordinates.
	public Rect localRect { get { return new Rect(-_width / 2f, -_height / 2f, _width, _height); } }

	public override void HandleAddedToStage()
	{
		base.HandleAddedToStage();
		Futile.touchManager.AddSingleTouchTarget(this);
	}

	public override void HandleRemovedFromStage()
	{
		Futile.touchManager.RemoveSingleTouchTarget(this);
		Unfocus();
		base.HandleRemovedFromStage();
	}

	public bool HandleSingleTouchBegan(FTouch touch)
	{
		if (!IsVisibleOnStage() || !localRect.Contains(StageToLocal(touch.position)))
			return false;
		Focus();
		return true;
	}

	// The tap did its work when it began (it focused the box); the rest of it changes nothing.
	public void HandleSingleTouchMoved(FTouch touch)
	{
	}

	public void HandleSingleTouchEnded(FTouch touch)
	{
	}

	public void HandleSingleTouchCanceled(FTouch touch)
	{
	}

	string Limit(string text) { return _maxLength >= 0 && text.Length > _maxLength ? text.Substring(0, _maxLength) : text; }

	void Layout()
	{
		_background.element = isFocused ? _focusedElement : _normalElement;
		_background.width = _width;
		_background.height = _height;
		_label.SetPosition(-_width / 2f + _insetLeft, (_insetBottom - _insetTop) / 2f);
		_caret.SetPosition(_label.x + _label.textRect.width + _caret.width / 2f, _label.y);
		_caret.isVisible = isFocused;
	}
}
