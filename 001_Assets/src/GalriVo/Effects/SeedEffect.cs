/*
 * Holds the settings shared by every effect kind and the XML reading they build on. Each
 * subclass's Publish calls this Publish first, stops if it returns false, then reads its own
 * attributes with the Get*Attribute helpers. The copy constructor carries the settings to clones
 * but not Node, which a caller sets through SetNode.
 */
using System;
using System.Xml;
using UnityEngine;

namespace GalriVo.Effects
{
	// An effect of the effect template: EffectManager keeps one of each by name and plays clones of it.
	public abstract class SeedEffect : FContainer
	{
		public SeedEffect()
		{
			Name = string.Empty;
			Sound = string.Empty;
			EffectType = EffectType.EFFECT_TYPE_DEFAULT;
			EffectColor = Color.white;
		}

		public SeedEffect(SeedEffect rhs)
		{
			this.Name = rhs.Name;
			this.Sound = rhs.Sound;
			this.EffectType = rhs.EffectType;
			this.EffectDuration = rhs.EffectDuration;
			this.EffectColor = rhs.EffectColor;
			this.EffectPosition = rhs.EffectPosition;
			this.IsApplyOriginalScale = rhs.IsApplyOriginalScale;
		}

		public string Name { get; set; }
		public string Sound { get; set; }
		public EffectType EffectType { get; protected set; }
		public float EffectDuration { get; set; }
		public Color EffectColor { get; set; }
		public Vector2 EffectPosition { get; set; }
		public bool IsApplyOriginalScale { get; set; }
		public FNode Node { get; protected set; }

		public virtual void SetNode(FNode node)
		{
			Node = node;
		}

		public abstract SeedEffect Clone();

		public abstract void PlayEffect();

		public abstract void StopEffect();

		public virtual bool Publish(XmlNode node, bool isSaving)
		{
			// Only loading is handled: with isSaving, this method and every override return false
			// without touching the effect.
			if (isSaving)
			{
				return false;
			}

			// An absent attribute keeps the current value, so the constructor defaults stand.
			Name = GetAttribute(node, "name", Name);
			Sound = GetAttribute(node, "sound", Sound);
			EffectDuration = GetFloatAttribute(node, "duration", EffectDuration);
			IsApplyOriginalScale = GetBoolAttribute(node, "apply_original_scale", IsApplyOriginalScale);

			XmlAttribute colorAttribute = node.Attributes["color"];
			if (colorAttribute != null)
			{
				EffectColor = ParseColor(colorAttribute.Value);
			}
			return true;
		}

		protected void PlaySound()
		{
			if (!string.IsNullOrEmpty(Sound))
			{
				// The sound plays at full volume, once per PlayEffect call.
				SeedSoundManager.PlaySound(Sound, 1.0f);
			}
		}

		// "r,g,b" or "r,g,b,a", each 0..1.
		protected Color ParseColor(string value)
		{
			string[] parts = value.Split(',');
			// Starting from white makes the alpha 1 when only three parts are given; for example,
			// "1,0.5,0" gives r 1, g 0.5, b 0 and a 1. Fewer than three parts throws
			// IndexOutOfRangeException.
			Color color = Color.white;
			// float.Parse uses the current culture, so the decimal separator it accepts follows
			// that culture.
			color.r = float.Parse(parts[0]);
			color.g = float.Parse(parts[1]);
			color.b = float.Parse(parts[2]);
			if (parts.Length > 3)
			{
				color.a = float.Parse(parts[3]);
			}
			return color;
		}

		protected static string GetAttribute(XmlNode node, string name, string defaultValue)
		{
			XmlAttribute attribute = node.Attributes[name];
			return attribute != null ? attribute.Value : defaultValue;
		}

		protected static float GetFloatAttribute(XmlNode node, string name, float defaultValue)
		{
			XmlAttribute attribute = node.Attributes[name];
			// A value that is present but malformed throws FormatException rather than falling
			// back to the default.
			return attribute != null ? float.Parse(attribute.Value) : defaultValue;
		}

		protected static int GetIntAttribute(XmlNode node, string name, int defaultValue)
		{
			XmlAttribute attribute = node.Attributes[name];
			return attribute != null ? Int32.Parse(attribute.Value) : defaultValue;
		}

		protected static bool GetBoolAttribute(XmlNode node, string name, bool defaultValue)
		{
			XmlAttribute attribute = node.Attributes[name];
			// bool.Parse accepts "true" or "false" in any letter case, but not "1" or "0".
			return attribute != null ? bool.Parse(attribute.Value) : defaultValue;
		}
	}
}
