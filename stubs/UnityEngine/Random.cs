// Stand-in for Unity's UnityEngine.Random: a seedable generator; int Range excludes max, float Range includes it.
namespace UnityEngine
{
	public static class Random
	{
		static System.Random s_Random = new System.Random();

		public static int seed
		{
			set { s_Random = new System.Random(value); }
		}

		public static int Range(int min, int max)
		{
			if (max <= min)
				return min;
			return s_Random.Next(min, max);
		}

		public static float Range(float min, float max)
		{
			return min + (float)(s_Random.NextDouble() * (max - min));
		}
	}
}
