/*
 * Animation curve shapes, valued 0 for linear through 3 for ease-out.
 */
using System;

namespace GalriVo.Utility.Math
{
	public enum AnimateCurveType
	{
		ANIMATION_CURVE_LINEAR = 0,
		ANIMATION_CURVE_EASEINOUT,
		ANIMATION_CURVE_EASEIN,
		ANIMATION_CURVE_EASEOUT
	}
}
