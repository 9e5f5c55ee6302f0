using UnityEngine;
using GalriVo.Utility.GoKitTween;

namespace GalriVo.Utility.Animation
{
	/// <summary>
	/// A doctor's cut-in: on a dark band across the middle of the screen, the unit's picture slides in from the
	/// right, holds, and slides out to the left; then all is removed and the completion callback runs.
	/// It starts when made; IsActive stays on while it plays (the battle ignores touches meanwhile).
	/// </summary>
	public class CharacterHeadAnimation
	{
		public delegate void Active();

		private const float SlideTime = 0.3f;
		private const float HoldTime = 0.8f;
		private const float BandHeight = 300f;
		private const float BandAlpha = 0.6f;

		public static bool IsActive { get; set; }

		private readonly FContainer m_Container;
		private Active m_OnComplete;

		public CharacterHeadAnimation(FContainer parent, uint id)
		{
			float width = Futile.screen.width;

			m_Container = new FContainer();
			m_Container.y = Futile.screen.halfHeight;
			parent.AddChild(m_Container);

			FSprite band = new FSprite(Futile.whiteElement);
			band.color = Color.black;
			band.alpha = BandAlpha;
			band.width = width;
			band.height = BandHeight;
			band.x = width / 2f;
			m_Container.AddChild(band);

			GoTweenChain chain = Factory.CreateTweenChain();
			UnitContent content = ContentManager.instance.findContent(id, ContentType.Unit) as UnitContent;
			if (content != null)
			{
				FSprite head = new FSprite(content.getImageName());
				float half = head.width / 2f;
				head.x = width + half;
				m_Container.AddChild(head);

				GoTweenConfig config = Factory.PopConfig();
				chain.append(Factory.CreateTween(head, SlideTime, config.floatProp("x", width / 2f).setEaseType(GoEaseType.CubicOut)));
				chain.appendDelay(HoldTime);
				config = Factory.Recycle(config);
				chain.append(Factory.CreateTween(head, SlideTime, config.floatProp("x", -half).setEaseType(GoEaseType.CubicIn)));
				Factory.PushConfig(config);
			}
			else
			{
				chain.appendDelay(SlideTime * 2f + HoldTime);
			}

			chain.setOnCompleteHandler(tween => Finish());
			IsActive = true;
			chain.play();
		}

		public void SetOnCompleteActive(Active onComplete)
		{
			m_OnComplete = onComplete;
		}

		private void Finish()
		{
			m_Container.RemoveFromContainer();
			IsActive = false;
			if (m_OnComplete != null)
			{
				m_OnComplete();
			}
		}
	}
}
