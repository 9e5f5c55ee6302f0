/*
 * Draws distinct random indices with a partial Fisher-Yates shuffle.
 */
namespace GalriVo.Utility
{
	public static class RandomUtils
	{
		// number distinct indices picked at random out of 0 .. count-1.
		public static int[] Array_RandomNoRepeatElement(int count, int number)
		{
			int[] pool = new int[count];
			for (int i = 0; i < count; ++i)
			{
				pool[i] = i;
			}
			int[] result = new int[number];
			for (int i = 0; i < number; ++i)
			{
				// j comes from the unpicked tail i..count-1; e.g. count 4 with j=2 at i=0 swaps
				// pool to 2,1,0,3 and takes 2.
				int j = UnityEngine.Random.Range(i, count);
				int picked = pool[j];
				pool[j] = pool[i];
				pool[i] = picked;
				result[i] = picked;
			}
			return result;
		}
	}
}
