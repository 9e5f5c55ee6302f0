using UnityEngine;

namespace GalriVo.Utility
{
	// A resource ResourceManager has loaded: an image (its texture is registered with Futile under Name, so that
	// sprites take it by that element name) or a sound (its address).
	public class BaseResource
	{
		public const int TYPE_IMAGE = 0;
		public const int TYPE_SOUND = 1;

		public BaseResource(string name, int type, string url, Texture texture)
		{
			Name = name;
			Type = type;
			Url = url;
			Texture = texture;
		}

		public string Name { get; private set; }

		public int Type { get; private set; }

		public string Url { get; private set; }

		public Texture Texture { get; private set; }
	}
}
