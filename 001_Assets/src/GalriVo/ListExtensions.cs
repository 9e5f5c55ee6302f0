using System.Collections.Generic;

namespace GalriVo
{
	public static class ListExtensions
	{
		// The last element, or the default when the list is empty.
		public static T GetLastObject<T>(this List<T> list)
		{
			return list.Count > 0 ? list[list.Count - 1] : default(T);
		}

		// Takes the last element off the list.
		public static T Pop<T>(this List<T> list)
		{
			T last = list[list.Count - 1];
			list.RemoveAt(list.Count - 1);
			return last;
		}
	}
}
