using UnityEngine;
using GalriVo.Utility.GoKitTween;

namespace GalriVo.Utility.Animation
{
	/// <summary>
	/// The time left to move a picked gem: a bar over the gem that empties in the given seconds once played.
	/// Its container is added to the picked gem's sprite; Stop takes it away.
	/// </summary>
	public class WaitTimeAnimation : IAnimation
	{
		private const float BarWidth = 80f;
		private const float BarHeight = 8f;
		private const float BarY = 48f;

		private readonly float m_Seconds;
		private readonly FContainer m_Container;
		private readonly FSprite m_Bar;
		private GoTween m_Tween;

		public WaitTimeAnimation(float seconds)
		{
			m_Seconds = seconds;
			m_Container = new FContainer();
			m_Container.y = BarY;
			m_Container.isVisible = false;

			FSprite back = new FSprite(Futile.whiteElement);
			back.color = Color.black;
			back.width = BarWidth;
			back.height = BarHeight;
			m_Container.AddChild(back);

			// Anchored on its left end, so that it empties towards the left.
			m_Bar = new FSprite(Futile.whiteElement);
			m_Bar.color = Color.yellow;
			m_Bar.SetAnchor(0f, 0.5f);
			m_Bar.x = -BarWidth / 2f;
			m_Bar.width = BarWidth;
			m_Bar.height = BarHeight;
			m_Container.AddChild(m_Bar);
		}

		public FContainer Container
		{
			get { return m_Container; }
		}

		public void Play()
		{
			m_Container.isVisible = true;
			GoTweenConfig config = Factory.PopConfig();
			m_Tween = Factory.CreateGoTo(m_Bar, m_Seconds, config.floatProp("scaleX", 0f));
			Factory.PushConfig(config);
		}

		public void Stop()
		{
			if (m_Tween != null)
			{
				m_Tween.destroy();
				m_Tween = null;
			}
			m_Container.RemoveFromContainer();
		}
	}
}
