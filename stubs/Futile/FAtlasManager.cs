// Stand-in for Futile's FAtlasManager, FAtlas, FAtlasElement, FFont and FCharInfo. No art exists: loading an atlas,
// image or font registers its name with a blank placeholder texture of a made-up size (64 x 64); an element asked
// for by a name nobody registered becomes a blank 64 x 64 element of that name. A font's characters are made up
// too: its line height is the size ending its name ("FontDroid32": 32; else 32), each character half as wide.
using System;
using System.Collections.Generic;
using UnityEngine;

public class FAtlasElement
{
	public string name;
	public FAtlas atlas;
	public int atlasIndex, indexInAtlas;
	public Rect uvRect, sourceRect;
	public Vector2 uvTopLeft, uvTopRight, uvBottomRight, uvBottomLeft, sourceSize, sourcePixelSize;

	public FAtlasElement()
	{
	}

	// An untrimmed element covering all of its atlas's texture.
	internal FAtlasElement(string name, FAtlas atlas, float width, float height)
	{
		this.name = name;
		this.atlas = atlas;
		atlasIndex = atlas == null ? -1 : atlas.index;
		uvRect = new Rect(0f, 0f, 1f, 1f);
		uvTopLeft.Set(0f, 1f);
		uvTopRight.Set(1f, 1f);
		uvBottomRight.Set(1f, 0f);
		sourceRect = new Rect(0f, 0f, width, height);
		sourceSize = sourcePixelSize = new Vector2(width, height);
	}
}

public class FAtlas
{
	public FAtlas(string name, int index, Texture texture)
	{
		this.name = name;
		this.index = index;
		this.texture = texture;
	}

	public string name { get; private set; }
	public int index { get; private set; }
	public Texture texture { get; private set; }
	public List<FAtlasElement> elements { get; } = new List<FAtlasElement>();
}

public class FCharInfo
{
	public int charID;
	public float width, height, xadvance;
}

public class FFont
{
	public readonly string name, configPath;
	public readonly FAtlasElement element;
	public readonly float offsetX, offsetY, lineHeight = 32f;
	public Dictionary<uint, FCharInfo> CharInfoIDList = new Dictionary<uint, FCharInfo>();

	public FFont(string name, FAtlasElement element, string configPath, float offsetX, float offsetY)
	{
		this.name = name;
		this.element = element;
		this.configPath = configPath;
		this.offsetX = offsetX;
		this.offsetY = offsetY;
		int size, digits = 0;
		while (digits < name.Length && char.IsDigit(name[name.Length - 1 - digits]))
			digits++;
		if (int.TryParse(name.Substring(name.Length - digits), out size) && size > 0)
			lineHeight = size;
		for (char letter = ' '; letter <= '~'; letter++)
			GetCharInfo(letter);
	}

	// A character the font lacks gets made-up metrics, kept from then on.
	public FCharInfo GetCharInfo(char letter)
	{
		FCharInfo info;
		if (!CharInfoIDList.TryGetValue(letter, out info))
		{
			float advance = (float)Math.Round(lineHeight / 2f);
			CharInfoIDList[letter] = info = new FCharInfo { charID = letter, width = letter == ' ' ? 0f : advance, height = lineHeight, xadvance = advance };
		}
		return info;
	}
}

public class FAtlasManager
{
	public const int PlaceholderSize = 64;

	readonly List<FAtlas> _atlases = new List<FAtlas>();
	readonly Dictionary<string, FAtlasElement> _elementsByName = new Dictionary<string, FAtlasElement>();
	readonly Dictionary<string, FFont> _fontsByName = new Dictionary<string, FFont>();
	// Textures of unloaded atlases, held until ForceUnloadResources lets them go (Resources.UnloadUnusedAssets).
	readonly List<Texture> _texturesToRelease = new List<Texture>();
	int _nextAtlasIndex;

	public bool DoesContainAtlas(string name) { return GetAtlasWithName(name) != null; }
	public FAtlas GetAtlasWithName(string name) { return _atlases.Find(atlas => atlas.name == name); }

	// An atlas of elements (none known: they are made when asked for by name).
	public FAtlas LoadAtlas(string name) { return GetAtlasWithName(name) ?? AddAtlas(name, Placeholder(name, PlaceholderSize, PlaceholderSize), false); }

	// An atlas of one image, with one element of the same name.
	public FAtlas LoadImage(string name) { return LoadImage(name, PlaceholderSize, PlaceholderSize); }
	internal FAtlas LoadImage(string name, int width, int height) { return GetAtlasWithName(name) ?? AddAtlas(name, Placeholder(name, width, height), true); }

	// The texture as one image, with one element of the atlas's name.
	public FAtlas LoadAtlasFromTexture(string name, Texture texture) { return GetAtlasWithName(name) ?? AddAtlas(name, texture, true); }

	public void UnloadAtlas(string name) { ActuallyUnloadAtlasOrImage(name, false); }
	public void UnloadImage(string name) { ActuallyUnloadAtlasOrImage(name, false); }

	// Forgets the atlas and its elements; its texture goes now or at the next ForceUnloadResources.
	public void ActuallyUnloadAtlasOrImage(string name, bool shouldUnloadResourcesNow)
	{
		FAtlas atlas = GetAtlasWithName(name);
		if (atlas == null)
			return;
		_atlases.Remove(atlas);
		foreach (FAtlasElement element in atlas.elements)
		{
			FAtlasElement registered;
			if (element.name != null && _elementsByName.TryGetValue(element.name, out registered) && registered == element)
				_elementsByName.Remove(element.name);
		}
		_texturesToRelease.Add(atlas.texture);
		if (shouldUnloadResourcesNow)
			ForceUnloadResources();
	}

	public void ForceUnloadResources() { _texturesToRelease.Clear(); }

	// The registered element of that name, or one a caller added to an atlas's elements, or else a new blank
	// placeholder registered under that name.
	public FAtlasElement GetElementWithName(string name)
	{
		FAtlasElement element;
		if (name != null && _elementsByName.TryGetValue(name, out element))
			return element;
		foreach (FAtlas atlas in _atlases)
		{
			element = atlas.elements.Find(candidate => candidate.name == name);
			if (element != null)
				return element;
		}
		element = new FAtlasElement(name, null, PlaceholderSize, PlaceholderSize);
		if (name != null)
			_elementsByName[name] = element;
		return element;
	}

	public FFont GetFontWithName(string name)
	{
		FFont font;
		if (name == null || !_fontsByName.TryGetValue(name, out font))
			throw new FutileException("Couldn't find font named '" + name + "'");
		return font;
	}

	public FFont LoadFont(string name, string elementName, string configPath, float offsetX, float offsetY)
	{
		FFont font;
		if (!_fontsByName.TryGetValue(name, out font))
			_fontsByName[name] = font = new FFont(name, GetElementWithName(elementName), configPath, offsetX, offsetY);
		return font;
	}

	FAtlas AddAtlas(string name, Texture texture, bool isSingleImage)
	{
		FAtlas atlas = new FAtlas(name, _nextAtlasIndex++, texture);
		_atlases.Add(atlas);
		if (isSingleImage)
		{
			FAtlasElement element = new FAtlasElement(name, atlas, texture.width, texture.height);
			atlas.elements.Add(element);
			_elementsByName[name] = element;
		}
		return atlas;
	}

	static Texture2D Placeholder(string name, int width, int height) { return new Texture2D(width, height) { name = name }; }
}
