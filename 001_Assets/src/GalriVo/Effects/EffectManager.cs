/*
 * Keeps one prototype effect per name and gives out clones to play. Initialize loads the general
 * effect template. LoadSpirteAnimationEffects loads the sprite-animation template, and
 * ReleaseSpriteAnimationEffects undoes that by dropping its atlas and every registered effect of
 * the sprite-animation type, while other effects stay. PlayEffect and PlayEffectRandomInRect clone
 * by name, place the clone and start it. An unknown name only logs a warning.
 */
using System.Collections.Generic;
using UnityEngine;

namespace GalriVo.Effects
{
	// The effects of the effect templates, by name. Callers get a clone to play; each clone removes itself from
	// the stage when it is done. Sprite animation effects (and their atlas) are loaded for a level only.
	public class EffectManager
	{
		private const string EFFECT_TEMPLATE_FILE = "Effects/EffectTemplate";
		private const string SPRITE_ANIMATION_TEMPLATE_FILE = "Effects/SpriteAnimationTemplate";

		private static EffectManager s_Instance;

		/// <summary>
		/// Prototypes are keyed by Name, so AddEffect overwrites an entry of the same name and the
		/// last effect added wins.
		/// </summary>
		private Dictionary<string, SeedEffect> m_Effects = new Dictionary<string, SeedEffect>();
		private EffectTemplate m_SpriteAnimationTemplate;

		public static EffectManager Instance
		{
			get
			{
				if (s_Instance == null)
				{
					s_Instance = new EffectManager();
				}
				return s_Instance;
			}
		}

		public void Initialize()
		{
			EffectTemplate template = new EffectTemplate();
			// A failed load only logs, and the manager carries on with whatever effects are
			// already registered.
			if (!template.LoadFromFile(EFFECT_TEMPLATE_FILE))
			{
				Debug.LogError("EffectManager: no effects in " + EFFECT_TEMPLATE_FILE);
			}
		}

		// No Unity particle prefabs here: the folder is the atlas of the particle images a ParticleEffect's
		// prefab names.
		public void LoadParticlePrefabsFromFolder(string folder)
		{
			Futile.atlasManager.LoadAtlas(folder);
		}

		public void LoadSpirteAnimationEffects()
		{
			// Releasing first means a reload for a new level drops the previous atlas and
			// sprite-animation effects instead of stacking them.
			ReleaseSpriteAnimationEffects();

			m_SpriteAnimationTemplate = new EffectTemplate();
			if (!m_SpriteAnimationTemplate.LoadFromFile(SPRITE_ANIMATION_TEMPLATE_FILE))
			{
				Debug.LogError("EffectManager: no effects in " + SPRITE_ANIMATION_TEMPLATE_FILE);
			}
		}

		public void ReleaseSpriteAnimationEffects()
		{
			if (m_SpriteAnimationTemplate != null)
			{
				m_SpriteAnimationTemplate.ReleaseSpriteAtlas();
				m_SpriteAnimationTemplate = null;
			}

			// The names are gathered first because removing from a Dictionary while enumerating it
			// throws InvalidOperationException.
			List<string> names = new List<string>();
			foreach (KeyValuePair<string, SeedEffect> item in m_Effects)
			{
				if (item.Value.EffectType == EffectType.EFFECT_TYPE_SPRITEANIM)
				{
					names.Add(item.Key);
				}
			}
			foreach (string name in names)
			{
				m_Effects.Remove(name);
			}
		}

		public void AddEffect(SeedEffect effect)
		{
			m_Effects[effect.Name] = effect;
		}

		public SeedEffect CreateEffectByName(string name, FNode node = null)
		{
			SeedEffect template;
			if (!m_Effects.TryGetValue(name, out template))
			{
				Debug.LogWarning("EffectManager: no effect named " + name);
				return null;
			}

			// Callers always get a copy, so moving, recolouring or stopping it leaves the
			// registered prototype untouched.
			SeedEffect effect = template.Clone();
			if (node != null)
			{
				effect.SetNode(node);
			}
			return effect;
		}

		public void PlayEffect(string name, Vector2 position, FNode node = null)
		{
			SeedEffect effect = CreateEffectByName(name, node);
			if (effect != null)
			{
				effect.EffectPosition = position;
				effect.PlayEffect();
			}
		}

		public void PlayEffectRandomInRect(string name, UnityEngine.Rect rect, Color color)
		{
			SeedEffect effect = CreateEffectByName(name);
			if (effect != null)
			{
				// Random.Range with floats includes both ends, so the effect can land exactly on
				// the rect's edge.
				effect.EffectPosition = new Vector2(Random.Range(rect.xMin, rect.xMax), Random.Range(rect.yMin, rect.yMax));
				effect.EffectColor = color;
				effect.PlayEffect();
			}
		}
	}
}
