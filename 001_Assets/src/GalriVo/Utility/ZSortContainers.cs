using System.Collections.Generic;

namespace GalriVo.Utility
{
	/// <summary>
	/// Named layers of a scene: each is a container placed by its sortZ in a parent that sorts by z.
	/// RemoveAll takes every layer made out of its parent when the scene goes.
	/// </summary>
	public static class ZSortContainers
	{
		private static readonly Dictionary<string, FContainer> s_Containers = new Dictionary<string, FContainer>();

		public static FContainer Create(string name, int z, FContainer parent)
		{
			FContainer old;
			if (s_Containers.TryGetValue(name, out old))
			{
				old.RemoveFromContainer();
			}

			FContainer container = new FContainer();
			container.sortZ = z;
			parent.AddChild(container);
			s_Containers[name] = container;
			return container;
		}

		public static void RemoveAll()
		{
			foreach (FContainer container in s_Containers.Values)
			{
				container.RemoveFromContainer();
			}
			s_Containers.Clear();
		}
	}
}
