/*
 * Turns the particle effect into a moving emitter. PlayEffect only resets the path state and puts
 * the effect on the stage. The inherited per-frame Update then calls UpdateEffect, which waits out
 * EffectDelay, creates the head sprite and starts emitting, then moves EffectPosition toward the
 * queued targets at MoveSpeed units per second. Targets must be added with AddTargetPosition on
 * each clone, because a copy starts with an empty list.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using UnityEngine;

namespace GalriVo.Effects
{
	// A head sprite flying from EffectPosition through the target positions, leaving a particle trail (a skill's
	// projectile). OnComplete is raised each time it reaches a target (the skills hitting several count them); after
	// the last the trail fades out.
	public class PathParticleEffect : ParticleEffect
	{
		public event Action OnComplete;

		protected string HeadPrefab = string.Empty;
		protected float MoveSpeed = 600.0f;

		private List<Vector2> m_TargetPositions = new List<Vector2>();
		private int m_NextTarget;
		private float m_DelayLeft;
		private bool m_IsMoving;
		private bool m_HasStarted;
		private FSprite m_Head;

		public PathParticleEffect()
		{
		}

		public PathParticleEffect(PathParticleEffect rhs) : base(rhs)
		{
			this.HeadPrefab = rhs.HeadPrefab;
			this.MoveSpeed = rhs.MoveSpeed;
			// EffectDelay is a property of this class, so the base copy constructor does not carry
			// it.
			this.EffectDelay = rhs.EffectDelay;
		}

		public float EffectDelay { get; set; }

		public override SeedEffect Clone()
		{
			return new PathParticleEffect(this);
		}

		public override bool Publish(XmlNode node, bool isSaving)
		{
			if (!base.Publish(node, isSaving))
			{
				return false;
			}

			HeadPrefab = GetAttribute(node, "head", HeadPrefab);
			MoveSpeed = GetFloatAttribute(node, "move_speed", MoveSpeed);
			EffectDelay = GetFloatAttribute(node, "delay", EffectDelay);
			return true;
		}

		public void AddTargetPosition(Vector2 position)
		{
			m_TargetPositions.Add(position);
		}

		/// <summary>
		/// Unlike the base class, this does not emit yet; emission starts only once the delay has
		/// run out.
		/// </summary>
		public override void PlayEffect()
		{
			PlaySound();
			m_NextTarget = 0;
			m_DelayLeft = EffectDelay;
			m_IsMoving = true;
			m_HasStarted = false;
			if (this.container == null)
			{
				Futile.stage.AddChild(this);
			}
		}

		public override void StopEffect()
		{
			m_IsMoving = false;
			m_HasStarted = false;
			m_Head = null;
			base.StopEffect();
		}

		protected override bool IsFinished
		{
			// Without the moving check, the effect would leave the stage on its first frame,
			// because during the delay nothing is emitted and no particles exist.
			get { return base.IsFinished && !m_IsMoving; }
		}

		protected override void UpdateEffect(float deltaTime)
		{
			if (!m_IsMoving)
			{
				return;
			}

			if (!m_HasStarted)
			{
				m_DelayLeft -= deltaTime;
				if (m_DelayLeft > 0.0f)
				{
					return;
				}
				m_HasStarted = true;
				if (!string.IsNullOrEmpty(HeadPrefab))
				{
					m_Head = new FSprite(HeadPrefab);
					m_Head.color = EffectColor;
					AddChild(m_Head);
				}
				StartEmitting();
				// The delay's overshoot is time already spent moving.
				deltaTime = -m_DelayLeft;
			}

			// Several targets can be passed in one frame. With MoveSpeed 600 and a 0.1 s frame the
			// head travels 60 units; targets 40 and then 30 units away give one target reached and
			// 20 units made toward the second.
			float distance = MoveSpeed * deltaTime;
			int reached = 0;
			while (m_NextTarget < m_TargetPositions.Count)
			{
				Vector2 toTarget = m_TargetPositions[m_NextTarget] - EffectPosition;
				float length = toTarget.magnitude;
				if (length > distance)
				{
					EffectPosition = EffectPosition + toTarget * (distance / length);
					break;
				}
				EffectPosition = m_TargetPositions[m_NextTarget];
				distance -= length;
				m_NextTarget++;
				reached++;
			}
			if (m_Head != null)
			{
				m_Head.SetPosition(EffectPosition);
			}

			// After the last target, the head is removed and emission stops, but the trail's
			// particles live out their life before IsFinished holds.
			if (m_NextTarget >= m_TargetPositions.Count)
			{
				m_IsMoving = false;
				if (m_Head != null)
				{
					m_Head.RemoveFromContainer();
					m_Head = null;
				}
				IsEmitting = false;
				// With no target it is done at once.
				reached = System.Math.Max(reached, m_TargetPositions.Count == 0 ? 1 : 0);
			}
			// OnComplete is checked on each pass, so a handler that unsubscribes stops the
			// remaining calls.
			for (int i = 0; i < reached && OnComplete != null; i++)
			{
				OnComplete();
			}
		}
	}
}
