using System.Collections.Generic;
using UnityEngine;
using GalriVo.UIFramework;
using GalriVo.Utility.GoKitTween;

namespace GalriVo.Utility.Animation
{
	/// <summary>
	/// Fills a progress bar (an experience bar) from NowProcess to an end value in the given seconds, by sizing
	/// the sprite along one axis of its full size. When the bar ends full and DoResultEvent is on, ResultEvent is
	/// raised for the next level: no experience yet, level + 1, the experience left over.
	/// The caller keeps the running bars in runningAnims; a bar leaves it when it ends.
	/// </summary>
	public class ProcessAnimation : IAnimation
	{
		public delegate void ResultEventHandler(int nowExp, int nowLevel, int getExp, UnitContent unitContent, bool levelUpVisible, UIObject unitItem);

		public static readonly List<ProcessAnimation> runningAnims = new List<ProcessAnimation>();

		public event ResultEventHandler ResultEvent;

		private readonly FSprite m_Sprite;
		private readonly float m_Duration;
		private readonly float m_EndValue;
		private readonly Vector2 m_Size;
		private readonly ProcessAnimationType m_Type;
		private float m_NowProcess;
		private GoTween m_Tween;

		private int m_Level;
		private int m_NextExp;
		private UnitContent m_UnitContent;
		private UIObject m_UnitItem;

		public ProcessAnimation(FSprite sprite, float duration, float endValue, Vector2 size, ProcessAnimationType type)
		{
			m_Sprite = sprite;
			m_Duration = duration;
			m_EndValue = endValue;
			m_Size = size;
			m_Type = type;
		}

		public bool DoResultEvent { get; set; }

		public float NowProcess
		{
			get { return m_NowProcess; }
			set
			{
				m_NowProcess = value;
				if (m_Type == ProcessAnimationType.SCALE_X)
				{
					m_Sprite.width = m_Size.x * value;
				}
				else
				{
					m_Sprite.height = m_Size.y * value;
				}
			}
		}

		// The bar's own experience is not needed: the next level starts from none.
		public void SetResultNeedInfo(int exp, int level, int nextExp, UnitContent unitContent, UIObject unitItem)
		{
			m_Level = level;
			m_NextExp = nextExp;
			m_UnitContent = unitContent;
			m_UnitItem = unitItem;
		}

		public void Play()
		{
			NowProcess = m_NowProcess;
			GoTweenConfig config = Factory.PopConfig();
			m_Tween = Factory.CreateGoTo(this, m_Duration, config.floatProp("NowProcess", m_EndValue));
			Factory.PushConfig(config);
			m_Tween.setOnCompleteHandler(tween => Finish());
		}

		private void Finish()
		{
			m_Tween = null;
			runningAnims.Remove(this);
			if (DoResultEvent && m_EndValue >= 1f && ResultEvent != null)
			{
				ResultEvent(0, m_Level + 1, m_NextExp, m_UnitContent, true, m_UnitItem);
			}
		}

		public static void Pause()
		{
			foreach (ProcessAnimation anim in runningAnims)
			{
				if (anim.m_Tween != null)
				{
					anim.m_Tween.pause();
				}
			}
		}

		public static void Unpause()
		{
			foreach (ProcessAnimation anim in runningAnims)
			{
				if (anim.m_Tween != null)
				{
					anim.m_Tween.play();
				}
			}
		}
	}
}
