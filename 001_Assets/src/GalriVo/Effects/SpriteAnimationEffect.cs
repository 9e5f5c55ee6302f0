/*
 * Plays a frame-by-frame animation with a single sprite. PlayEffect sets the first frame,
 * position, colour and scale, then puts the effect on the stage, which hooks Update. Each Update
 * turns elapsed time into a frame index at FramesPerSecond and swaps the sprite's element. When
 * all frames of all repeats have been shown, StopEffect removes the effect.
 */
using System.Xml;
using UnityEngine;

namespace GalriVo.Effects
{
	// A sprite at EffectPosition stepping through the frames FramePrefix01, FramePrefix02... of the sprite
	// animation atlas, Repeat times (-1: until stopped), then removing itself.
	public class SpriteAnimationEffect : SeedEffect
	{
		protected string FramePrefix = string.Empty;
		protected int FrameCount = 1;
		protected float FramesPerSecond = 12.0f;
		protected int Repeat = 1;
		protected float Scale = 1.0f;

		private FSprite m_Sprite;
		private float m_Elapsed;

		public SpriteAnimationEffect()
		{
			EffectType = EffectType.EFFECT_TYPE_SPRITEANIM;
		}

		public SpriteAnimationEffect(SpriteAnimationEffect rhs) : base(rhs)
		{
			this.FramePrefix = rhs.FramePrefix;
			this.FrameCount = rhs.FrameCount;
			this.FramesPerSecond = rhs.FramesPerSecond;
			this.Repeat = rhs.Repeat;
			this.Scale = rhs.Scale;
		}

		public override SeedEffect Clone()
		{
			return new SpriteAnimationEffect(this);
		}

		public override bool Publish(XmlNode node, bool isSaving)
		{
			if (!base.Publish(node, isSaving))
			{
				return false;
			}

			FramePrefix = GetAttribute(node, "frame_prefix", FramePrefix);
			FrameCount = GetIntAttribute(node, "frame_count", FrameCount);
			FramesPerSecond = GetFloatAttribute(node, "fps", FramesPerSecond);
			Repeat = GetIntAttribute(node, "repeat", Repeat);
			Scale = GetFloatAttribute(node, "scale", Scale);

			// Only a finite run gets a computed length: 8 frames with repeat 2 at 12 fps give
			// 16/12, about 1.33 s.
			if (node.Attributes["duration"] == null && Repeat > 0)
			{
				EffectDuration = FrameCount * Repeat / FramesPerSecond;
			}
			return true;
		}

		public override void HandleAddedToStage()
		{
			Futile.instance.SignalUpdate += Update;
			base.HandleAddedToStage();
		}

		public override void HandleRemovedFromStage()
		{
			Futile.instance.SignalUpdate -= Update;
			base.HandleRemovedFromStage();
		}

		public override void PlayEffect()
		{
			PlaySound();
			m_Elapsed = 0.0f;
			// A replayed effect reuses its sprite; a clone has none and creates its own.
			if (m_Sprite == null)
			{
				m_Sprite = new FSprite(GetFrameName(0));
				AddChild(m_Sprite);
			}
			else
			{
				m_Sprite.SetElementByName(GetFrameName(0));
			}
			m_Sprite.SetPosition(EffectPosition);
			m_Sprite.color = EffectColor;
			m_Sprite.scale = Scale;

			if (this.container == null)
			{
				Futile.stage.AddChild(this);
			}
		}

		public override void StopEffect()
		{
			RemoveAllChildren();
			m_Sprite = null;
			RemoveFromContainer();
		}

		public void Update()
		{
			if (m_Sprite == null)
			{
				return;
			}

			m_Elapsed += Time.deltaTime;
			int frame = Mathf.FloorToInt(m_Elapsed * FramesPerSecond);
			// A Repeat of 0 or below never meets this test, so the animation loops until it is
			// stopped.
			if (Repeat > 0 && frame >= FrameCount * Repeat)
			{
				StopEffect();
				return;
			}

			// The modulo wraps the frame into the current repeat: frame 10 of 8 frames shows index
			// 2, whose name ends in "03".
			m_Sprite.SetElementByName(GetFrameName(frame % FrameCount));
			m_Sprite.SetPosition(EffectPosition);
		}

		protected string GetFrameName(int frame)
		{
			// Frame numbers start at 1 with two digits, so frame 0 becomes "01"; from 100 on, the
			// name has three digits.
			return FramePrefix + (frame + 1).ToString("00");
		}
	}
}
