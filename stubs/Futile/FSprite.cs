// Stand-in for Futile's FShader, FFacetNode, FFacetElementNode, FSprite and FSliceSprite: nodes that keep their
// shader and atlas element. A sprite's size is its element's times its scale and its rects lie around its anchor;
// a slice sprite has a size of its own, cut into nine slices by its insets.
using System;
using System.Collections.Generic;
using UnityEngine;

public class FShader
{
	static readonly Dictionary<string, FShader> s_Shaders = new Dictionary<string, FShader>();

	public static readonly FShader Basic = CreateShader("Basic", Shader.Find("Futile/Basic"));
	public static readonly FShader AdditiveColor = CreateShader("AdditiveColor", Shader.Find("Futile/AdditiveColor"));

	public readonly string name;
	public readonly Shader shader;

	FShader(string name, Shader shader)
	{
		this.name = name;
		this.shader = shader;
	}

	// One FShader a name: asking again for a name answers the one made first.
	public static FShader CreateShader(string name, Shader shader)
	{
		FShader found;
		if (!s_Shaders.TryGetValue(name, out found))
			s_Shaders[name] = found = new FShader(name, shader);
		return found;
	}
}

public class FFacetNode : FNode
{
	FShader _shader = FShader.Basic;

	public FShader shader { get { return _shader; } set { _shader = value ?? FShader.Basic; } }
}

public class FFacetElementNode : FFacetNode
{
	protected FAtlasElement _element;

	public FAtlasElement element
	{
		get { return _element; }
		set
		{
			if (value == null)
				throw new FutileException("An element can't be null");
			_element = value;
			UpdateLocalRects();
		}
	}

	public void SetElementByName(string elementName) { element = Futile.atlasManager.GetElementWithName(elementName); }

	protected virtual void UpdateLocalRects()
	{
	}
}

public class FSprite : FFacetElementNode
{
	protected float _anchorX = 0.5f, _anchorY = 0.5f;
	protected Rect _localRect, _textureRect;

	protected FSprite()
	{
	}

	public FSprite(string elementName) : this(Futile.atlasManager.GetElementWithName(elementName))
	{
	}

	public FSprite(FAtlasElement element) { this.element = element; }

	public Color color { get; set; } = Color.white;
	public float anchorX { get { return _anchorX; } set { SetAnchor(value, _anchorY); } }
	public float anchorY { get { return _anchorY; } set { SetAnchor(_anchorX, value); } }
	public Vector2 GetAnchor() { return new Vector2(_anchorX, _anchorY); }
	public void SetAnchor(Vector2 anchor) { SetAnchor(anchor.x, anchor.y); }

	public void SetAnchor(float newX, float newY)
	{
		_anchorX = newX;
		_anchorY = newY;
		UpdateLocalRects();
	}

	// The whole source size around the anchor, in local coordinates.
	public Rect localRect { get { return _localRect; } }
	// The part of localRect the element's pixels cover (all of it unless the element is trimmed).
	public Rect textureRect { get { return _textureRect; } }

	public virtual float width
	{
		get { return _scaleX * _localRect.width; }
		// In this stub a zero-width element gives a scale of 0. Futile divides without this check.
		set { _scaleX = _localRect.width == 0f ? 0f : value / _localRect.width; }
	}

	public virtual float height
	{
		get { return _scaleY * _localRect.height; }
		set { _scaleY = _localRect.height == 0f ? 0f : value / _localRect.height; }
	}

	protected override void UpdateLocalRects()
	{
		if (_element == null)
			return;
		Vector2 size = _element.sourceSize;
		_localRect = new Rect(-_anchorX * size.x, -_anchorY * size.y, size.x, size.y);
		Rect source = _element.sourceRect.width > 0f && _element.sourceRect.height > 0f ? _element.sourceRect : new Rect(0f, 0f, size.x, size.y);
		// sourceRect is measured from the source image's top left; local y goes up.
		_textureRect = new Rect(_localRect.x + source.x, _localRect.y + size.y - source.yMax, source.width, source.height);
	}
}

public class FSliceSprite : FSprite
{
	float _width, _height, _insetTop, _insetRight, _insetBottom, _insetLeft;
	readonly Rect[] _sliceRects = new Rect[9];

	public FSliceSprite(FAtlasElement element, float width, float height, float insetTop, float insetRight, float insetBottom, float insetLeft)
	{
		_width = width;
		_height = height;
		_insetTop = insetTop;
		_insetRight = insetRight;
		_insetBottom = insetBottom;
		_insetLeft = insetLeft;
		this.element = element;
	}

	// The slice sprite's own size; its scale stays as it is.
	public override float width { get { return _width; } set { _width = value; UpdateLocalRects(); } }
	public override float height { get { return _height; } set { _height = value; UpdateLocalRects(); } }

	// The nine slices in local coordinates, bottom row first, left to right.
	public Rect[] sliceRects { get { return _sliceRects; } }

	public void SetInsets(float insetTop, float insetRight, float insetBottom, float insetLeft)
	{
		_insetTop = insetTop;
		_insetRight = insetRight;
		_insetBottom = insetBottom;
		_insetLeft = insetLeft;
		SetupSlices();
	}

	// x = top, y = right, width = bottom, height = left: the order of SetInsets and of the constructor.
	public Rect GetInsets() { return new Rect(_insetTop, _insetRight, _insetBottom, _insetLeft); }

	// Cuts the sprite into its slices; the insets are clamped to the element, then shrunk to fit the size.
	public void SetupSlices()
	{
		if (_element == null)
			return;
		Vector2 source = _element.sourceSize;
		float left = Clamp(_insetLeft, source.x), right = Clamp(_insetRight, source.x - left);
		float bottom = Clamp(_insetBottom, source.y), top = Clamp(_insetTop, source.y - bottom);
		float fitX = left + right > _width ? Math.Max(0f, _width) / (left + right) : 1f;
		float fitY = top + bottom > _height ? Math.Max(0f, _height) / (top + bottom) : 1f;
		Rect r = _localRect;
		float[] xs = { r.xMin, r.xMin + left * fitX, r.xMax - right * fitX, r.xMax };
		float[] ys = { r.yMin, r.yMin + bottom * fitY, r.yMax - top * fitY, r.yMax };
		for (int i = 0; i < 9; i++)
			_sliceRects[i] = new Rect(xs[i % 3], ys[i / 3], xs[i % 3 + 1] - xs[i % 3], ys[i / 3 + 1] - ys[i / 3]);
	}

	protected override void UpdateLocalRects()
	{
		_localRect = _textureRect = new Rect(-_anchorX * _width, -_anchorY * _height, _width, _height);
		SetupSlices();
	}

	static float Clamp(float inset, float max) { return Math.Max(0f, Math.Min(inset, Math.Max(0f, max))); }
}
