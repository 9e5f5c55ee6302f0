using System;

namespace GalriVo.Utility.GoKitTween
{
	/// <summary>
	/// Creates GoKit tweens, chains and flows, and lends tween configs from GoKit's pool.
	/// Static members only; the global GoKitTween.Factory derives from it.
	/// </summary>
	public class Factory
	{
		protected Factory()
		{
		}

		// Created, registered and started at once.
		public static GoTween CreateGoTo(object target, float duration, GoTweenConfig config)
		{
			return Go.to(target, duration, config);
		}

		// Not started: append it to a chain or flow, or play() it.
		public static GoTween CreateTween(object target, float duration, GoTweenConfig config, Action<AbstractGoTween> onComplete = null)
		{
			return new GoTween(target, duration, config, onComplete);
		}

		public static GoTweenChain CreateTweenChain(GoTweenCollectionConfig config = null)
		{
			return new GoTweenChain(config);
		}

		public static GoTweenFlow CreateTweenFlow(GoTweenCollectionConfig config = null)
		{
			return new GoTweenFlow(config);
		}

		public static GoTweenCollectionConfig CreateTweenCollectionConfig()
		{
			return new GoTweenCollectionConfig();
		}

		public static GoTweenConfig PopConfig()
		{
			return GoTweenConfig.fromPool();
		}

		public static void PushConfig(GoTweenConfig config)
		{
			config.returnToPool();
		}

		// Returns the config to the pool and hands out a cleared one (tweens already made keep their own copies).
		public static GoTweenConfig Recycle(GoTweenConfig config)
		{
			PushConfig(config);
			return PopConfig();
		}

		public static GoTweenConfig PopWithClone(GoTweenConfig config)
		{
			return config.clone();
		}
	}
}
