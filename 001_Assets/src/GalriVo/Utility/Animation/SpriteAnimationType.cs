using System;
namespace GalriVo.Utility.Animation
{
	/// <summary>
	/// Enum describes sprite animation type for the evaluation.
	/// </summary>
	public enum SpriteAnimationType
	{
		/// <summary>
		/// This is the only member, so a default value of this type is always SNOW_ANIMATION.
		/// </summary>
		SNOW_ANIMATION
	}
}
