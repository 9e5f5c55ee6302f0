using GalriVo.Utility.GoKitTween;

namespace GalriVo.Utility.Animation
{
	/// <summary>
	/// A dropped item popping in: after the delay its sprite grows from twice its size to its own and fades in.
	/// Duration and delay are in milliseconds. The tween drives this animation, so it runs (and completes)
	/// even when no sprite was given.
	/// </summary>
	public class ItemAnimation
	{
		private const float StartScale = 2f;

		private readonly float m_Duration;
		private readonly float m_Delay;
		private FSprite m_Sprite;
		private float m_Progress;

		public ItemAnimation(int duration, int delay)
		{
			m_Duration = duration / 1000f;
			m_Delay = delay / 1000f;
		}

		public void SetItemNeedInfo(FSprite sprite)
		{
			m_Sprite = sprite;
		}

		public float Progress
		{
			get { return m_Progress; }
			set
			{
				m_Progress = value;
				if (m_Sprite != null)
				{
					m_Sprite.alpha = value;
					m_Sprite.scale = StartScale + (1f - StartScale) * value;
				}
			}
		}

		public GoTween Play()
		{
			Progress = 0f;
			GoTweenConfig config = Factory.PopConfig();
			GoTween tween = Factory.CreateGoTo(this, m_Duration, config.setDelay(m_Delay).floatProp("Progress", 1f).setEaseType(GoEaseType.BackOut));
			Factory.PushConfig(config);
			return tween;
		}
	}
}
