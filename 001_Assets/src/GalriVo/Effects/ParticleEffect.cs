/*
 * Runs a simple particle system as a Futile container. PlayEffect puts the effect on the stage,
 * and being on the stage hooks Update to Futile's per-frame signal. Each frame, Update first lets
 * a subclass move the emitter, then emits the particles now due, then moves, scales and fades
 * every live particle. Settings come from Publish and are copied by Clone, while runtime state
 * such as particles and emit counters starts fresh in each copy. Once emission has stopped and the
 * last particle has aged out, the effect leaves its container, which also unhooks Update.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using UnityEngine;

namespace GalriVo.Effects
{
	// Sprites of the particle prefab element, emitted at EffectPosition, flying off and fading over their life.
	// The effect sits on the stage while it emits or has particles, then removes itself.
	public class ParticleEffect : SeedEffect
	{
		protected class Particle
		{
			public FSprite Sprite;
			public Vector2 Velocity;
			public float Age;
		}

		private const float DEG_TO_RAD = (float)(Math.PI / 180.0);

		protected string Prefab = string.Empty;
		/// <summary>
		/// This is the number of particles per emission pass; EmitTime spreads them over time and
		/// IsLoop repeats the pass.
		/// </summary>
		protected int ParticleCount = 1;
		protected float EmitTime = 0.0f;
		protected bool IsLoop = false;
		protected float ParticleLife = 1.0f;
		protected float Speed = 0.0f;
		protected float SpeedVariance = 0.0f;
		/// <summary>
		/// Angle is the mean direction in degrees and Spread is the full width of the cone around
		/// it, so the defaults 90 and 360 send particles in any direction.
		/// </summary>
		protected float Angle = 90.0f;
		protected float Spread = 360.0f;
		/// <summary>
		/// Gravity is added to each particle's y velocity once per second of age.
		/// </summary>
		protected float Gravity = 0.0f;
		protected float ScaleFrom = 1.0f;
		protected float ScaleTo = 1.0f;
		protected float AlphaFrom = 1.0f;
		protected float AlphaTo = 0.0f;

		protected List<Particle> Particles = new List<Particle>();
		protected bool IsEmitting = false;

		private float m_EmitElapsed;
		private int m_EmittedCount;

		public ParticleEffect()
		{
			EffectType = EffectType.EFFECT_TYPE_PARTICLE;
		}

		public ParticleEffect(ParticleEffect rhs) : base(rhs)
		{
			this.Prefab = rhs.Prefab;
			this.ParticleCount = rhs.ParticleCount;
			this.EmitTime = rhs.EmitTime;
			this.IsLoop = rhs.IsLoop;
			this.ParticleLife = rhs.ParticleLife;
			this.Speed = rhs.Speed;
			this.SpeedVariance = rhs.SpeedVariance;
			this.Angle = rhs.Angle;
			this.Spread = rhs.Spread;
			this.Gravity = rhs.Gravity;
			this.ScaleFrom = rhs.ScaleFrom;
			this.ScaleTo = rhs.ScaleTo;
			this.AlphaFrom = rhs.AlphaFrom;
			this.AlphaTo = rhs.AlphaTo;
		}

		public override SeedEffect Clone()
		{
			return new ParticleEffect(this);
		}

		public override bool Publish(XmlNode node, bool isSaving)
		{
			if (!base.Publish(node, isSaving))
			{
				return false;
			}

			// A missing attribute keeps the current value, so the defaults above stand.
			Prefab = GetAttribute(node, "prefab", Prefab);
			ParticleCount = GetIntAttribute(node, "count", ParticleCount);
			EmitTime = GetFloatAttribute(node, "emit_time", EmitTime);
			IsLoop = GetBoolAttribute(node, "loop", IsLoop);
			ParticleLife = GetFloatAttribute(node, "life", ParticleLife);
			Speed = GetFloatAttribute(node, "speed", Speed);
			SpeedVariance = GetFloatAttribute(node, "speed_var", SpeedVariance);
			Angle = GetFloatAttribute(node, "angle", Angle);
			Spread = GetFloatAttribute(node, "spread", Spread);
			Gravity = GetFloatAttribute(node, "gravity", Gravity);
			ScaleFrom = GetFloatAttribute(node, "scale_from", ScaleFrom);
			ScaleTo = GetFloatAttribute(node, "scale_to", ScaleTo);
			AlphaFrom = GetFloatAttribute(node, "alpha_from", AlphaFrom);
			AlphaTo = GetFloatAttribute(node, "alpha_to", AlphaTo);

			// Without an explicit duration, the effect lasts until the last emitted particle dies;
			// for example, emit_time 0.5 and life 1 give 1.5 seconds.
			if (node.Attributes["duration"] == null)
			{
				EffectDuration = EmitTime + ParticleLife;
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
			// An effect already in some container stays there; only a loose effect is put on the
			// stage.
			if (this.container == null)
			{
				Futile.stage.AddChild(this);
			}
			StartEmitting();
		}

		public override void StopEffect()
		{
			// Stopping drops the emitter and all particles at once, with no fade, then leaves the
			// container, which unhooks Update.
			IsEmitting = false;
			Particles.Clear();
			RemoveAllChildren();
			RemoveFromContainer();
		}

		public void Update()
		{
			float deltaTime = Time.deltaTime;

			// The subclass moves the emitter first so particles spawned this frame start from the
			// new position. Those particles are then also aged by this frame's deltaTime in
			// UpdateParticles.
			UpdateEffect(deltaTime);
			if (IsEmitting)
			{
				Emit(deltaTime);
			}
			UpdateParticles(deltaTime);

			if (IsFinished)
			{
				RemoveFromContainer();
			}
		}

		protected virtual bool IsFinished
		{
			// A looping emitter never stops emitting on its own, so such an effect stays until
			// StopEffect is called.
			get { return !IsEmitting && Particles.Count == 0; }
		}

		// Called each frame before emitting, for effects whose emitter moves.
		protected virtual void UpdateEffect(float deltaTime)
		{
		}

		protected void StartEmitting()
		{
			IsEmitting = true;
			m_EmitElapsed = 0.0f;
			m_EmittedCount = 0;
			// Emitting with zero time spawns the first particle right away rather than on the next
			// frame.
			Emit(0.0f);
		}

		// Spreads ParticleCount particles over EmitTime (all at once when it is 0); a loop starts over each EmitTime.
		private void Emit(float deltaTime)
		{
			m_EmitElapsed += deltaTime;
			// This counts the particles due so far, and the +1 makes the first one come at time 0.
			// With ParticleCount 10 and EmitTime 2, at 0.5 s floor(10*0.5/2)+1 = 3 are due; Min
			// caps the count at 10.
			int due = EmitTime > 0.0f ? Math.Min(ParticleCount, Mathf.FloorToInt(ParticleCount * m_EmitElapsed / EmitTime) + 1) : ParticleCount;
			for (; m_EmittedCount < due; m_EmittedCount++)
			{
				SpawnParticle();
			}

			if (m_EmittedCount >= ParticleCount && (m_EmitElapsed >= EmitTime || EmitTime <= 0.0f))
			{
				if (IsLoop && EmitTime > 0.0f)
				{
					// Subtracting EmitTime instead of zeroing keeps the overshoot, so the next
					// pass stays in step with real time.
					m_EmitElapsed -= EmitTime;
					m_EmittedCount = 0;
				}
				else
				{
					IsEmitting = false;
				}
			}
		}

		private void SpawnParticle()
		{
			// The direction is Angle plus a random offset of up to half the Spread either way; for
			// example, Angle 90 and Spread 60 give 60 to 120 degrees.
			float angle = (Angle + UnityEngine.Random.Range(-0.5f, 0.5f) * Spread) * DEG_TO_RAD;
			float speed = Speed + UnityEngine.Random.Range(-SpeedVariance, SpeedVariance);

			FSprite sprite = new FSprite(Prefab);
			sprite.SetPosition(EffectPosition);
			sprite.color = EffectColor;
			sprite.scale = ScaleFrom;
			sprite.alpha = AlphaFrom;
			AddChild(sprite);

			Particle particle = new Particle();
			particle.Sprite = sprite;
			// The velocity is in units per second along the chosen direction.
			particle.Velocity = new Vector2(Mathf.Cos(angle) * speed, Mathf.Sin(angle) * speed);
			Particles.Add(particle);
		}

		private void UpdateParticles(float deltaTime)
		{
			// Walking backwards lets RemoveAt drop a particle without skipping the one after it.
			for (int i = Particles.Count - 1; i >= 0; i--)
			{
				Particle particle = Particles[i];
				particle.Age += deltaTime;
				// A ParticleLife of 0 removes each particle on its first update, so the division
				// for t below never runs with a zero divisor.
				if (particle.Age >= ParticleLife)
				{
					particle.Sprite.RemoveFromContainer();
					Particles.RemoveAt(i);
					continue;
				}

				particle.Velocity.y += Gravity * deltaTime;
				particle.Sprite.x += particle.Velocity.x * deltaTime;
				particle.Sprite.y += particle.Velocity.y * deltaTime;

				// t runs from 0 toward 1 over the particle's life and drives the scale and alpha
				// blends.
				float t = particle.Age / ParticleLife;
				particle.Sprite.scale = Mathf.Lerp(ScaleFrom, ScaleTo, t);
				particle.Sprite.alpha = Mathf.Lerp(AlphaFrom, AlphaTo, t);
			}
		}
	}
}
