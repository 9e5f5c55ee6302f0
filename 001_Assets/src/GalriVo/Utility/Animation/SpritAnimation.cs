using UnityEngine;
using GalriVo.Utility.GoKitTween;

namespace GalriVo.Utility.Animation
{
	/// <summary>
	/// Sprites falling over the current scene; their element is named by type and id ("snow_animation_1").
	/// Each sprite falls from above the screen to below it, drifting sideways, and is removed at the bottom.
	/// </summary>
	public class SpritAnimation : IAnimation
	{
		private const int SpriteCount = 40;
		private const float MinFallTime = 3f;
		private const float MaxFallTime = 6f;
		private const float MaxStartDelay = 3f;
		private const float MaxDrift = 60f;
		private const float Margin = 32f;
		private const float SortZ = 10000f;

		private readonly int m_AnimationId;
		private readonly SpriteAnimationType m_Type;

		public SpritAnimation(int animationId, SpriteAnimationType type)
		{
			m_AnimationId = animationId;
			m_Type = type;
		}

		public void Play()
		{
			string elementName = m_Type.ToString().ToLowerInvariant() + "_" + m_AnimationId;
			FContainer scene = SceneManager.instance.currentScene;
			float width = Futile.screen.width;
			float height = Futile.screen.height;

			GoTweenConfig config = Factory.PopConfig();
			for (int i = 0; i < SpriteCount; i++)
			{
				FSprite sprite = new FSprite(elementName);
				float x = Random.Range(0f, width);
				sprite.SetPosition(x, height + Margin);
				sprite.scale = Random.Range(0.3f, 1f);
				sprite.sortZ = SortZ;
				scene.AddChild(sprite);

				config.setDelay(Random.Range(0f, MaxStartDelay))
					.floatProp("y", -Margin)
					.floatProp("x", x + Random.Range(-MaxDrift, MaxDrift))
					.onComplete(tween => sprite.RemoveFromContainer());
				Factory.CreateGoTo(sprite, Random.Range(MinFallTime, MaxFallTime), config);
				config = Factory.Recycle(config);
			}
			Factory.PushConfig(config);
		}
	}
}
