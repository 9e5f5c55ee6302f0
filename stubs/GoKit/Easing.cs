// Stand-in for GoKit's GoEaseType and its easing equations: the Penner curves, mapping progress 0..1 to eased 0..1.
using System;

public enum GoEaseType
{
	Linear,
	SineIn, SineOut, SineInOut,
	QuadIn, QuadOut, QuadInOut,
	CubicIn, CubicOut, CubicInOut,
	QuartIn, QuartOut, QuartInOut,
	QuintIn, QuintOut, QuintInOut,
	ExpoIn, ExpoOut, ExpoInOut,
	CircIn, CircOut, CircInOut,
	ElasticIn, ElasticOut, ElasticInOut,
	BackIn, BackOut, BackInOut,
	BounceIn, BounceOut, BounceInOut,
}

internal static class GoEasing
{
	const float BackOvershoot = 1.70158f;
	const float ElasticPeriod = 0.3f;

	// Eased progress for t in 0..1; exactly 0 at the start and 1 at the end, so the end values land exactly.
	public static float ease(GoEaseType type, float t)
	{
		if (t <= 0f)
			return 0f;
		if (t >= 1f)
			return 1f;
		if (type == GoEaseType.Linear)
			return t;
		int family = ((int)type - 1) / 3;
		switch (((int)type - 1) % 3)
		{
			case 0:
				return easeIn(family, t);
			case 1:
				return 1f - easeIn(family, 1f - t);
			default:
				return t < 0.5f ? easeIn(family, 2f * t) * 0.5f : 1f - easeIn(family, 2f - 2f * t) * 0.5f;
		}
	}

	// The "In" curve of each family, in GoEaseType order; Out and InOut are built from it.
	static float easeIn(int family, float t)
	{
		switch (family)
		{
			case 0:
				return 1f - (float)Math.Cos(t * Math.PI / 2.0);
			case 1:
				return t * t;
			case 2:
				return t * t * t;
			case 3:
				return t * t * t * t;
			case 4:
				return t * t * t * t * t;
			case 5:
				return t <= 0f ? 0f : (float)Math.Pow(2.0, 10.0 * (t - 1.0));
			case 6:
				return 1f - (float)Math.Sqrt(1.0 - t * t);
			case 7:
				if (t <= 0f || t >= 1f)
					return t <= 0f ? 0f : 1f;
				return -(float)(Math.Pow(2.0, 10.0 * (t - 1.0)) * Math.Sin((t - 1.0 - ElasticPeriod / 4.0) * 2.0 * Math.PI / ElasticPeriod));
			case 8:
				return t * t * ((BackOvershoot + 1f) * t - BackOvershoot);
			default:
				return 1f - bounceOut(1f - t);
		}
	}

	static float bounceOut(float t)
	{
		if (t < 1f / 2.75f)
			return 7.5625f * t * t;
		if (t < 2f / 2.75f)
		{
			t -= 1.5f / 2.75f;
			return 7.5625f * t * t + 0.75f;
		}
		if (t < 2.5f / 2.75f)
		{
			t -= 2.25f / 2.75f;
			return 7.5625f * t * t + 0.9375f;
		}
		t -= 2.625f / 2.75f;
		return 7.5625f * t * t + 0.984375f;
	}
}
