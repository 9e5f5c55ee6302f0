using UnityEngine;

namespace GalriVo.Utility.GoKitTween
{
	/// <summary>
	/// Ready-made tween configs. Each read gives a new config, so a caller may change it freely.
	/// Static members only; the global GoKitTween.Configs derives from it.
	/// </summary>
	public class Configs
	{
		protected Configs()
		{
		}

		public static GoTweenConfig Alpha2One { get { return new GoTweenConfig().floatProp("alpha", 1f); } }
		public static GoTweenConfig Alpha2Zero { get { return new GoTweenConfig().floatProp("alpha", 0f); } }
		public static GoTweenConfig ScaleY2One { get { return new GoTweenConfig().floatProp("scaleY", 1f); } }
		public static GoTweenConfig ScaleY2Zero { get { return new GoTweenConfig().floatProp("scaleY", 0f); } }
		public static GoTweenConfig Alpha2OneCubicInOut { get { return Alpha2One.setEaseType(GoEaseType.CubicInOut); } }
		public static GoTweenConfig Alpha2ZeroCubicInOut { get { return Alpha2Zero.setEaseType(GoEaseType.CubicInOut); } }
		public static GoTweenConfig Color2Black { get { return new GoTweenConfig().colorProp("color", Color.black); } }
		public static GoTweenConfig Color2Red { get { return new GoTweenConfig().colorProp("color", Color.red); } }
	}
}
