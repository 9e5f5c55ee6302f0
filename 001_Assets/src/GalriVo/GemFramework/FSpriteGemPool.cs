using System.Collections.Generic;
using UnityEngine;

namespace GalriVo.GemFramework
{
	// Gem images for the board, reused as gems are destroyed and new ones drop in.
	public static class FSpriteGemPool
	{
		private static Stack<FSprite> s_FreeSprites = new Stack<FSprite>();

		public static FSprite Claim(FAtlasElement element)
		{
			if (s_FreeSprites.Count == 0)
			{
				return new FSprite(element);
			}

			FSprite sprite = s_FreeSprites.Pop();
			sprite.RemoveFromContainer();
			sprite.element = element;
			sprite.SetPosition(0f, 0f);
			sprite.scale = 1f;
			sprite.rotation = 0f;
			sprite.alpha = 1f;
			sprite.color = Color.white;
			sprite.isVisible = true;
			return sprite;
		}

		// Back to the pool (GemSprite.DestroyGemObject).
		public static void Recycle(FSprite sprite)
		{
			if (!s_FreeSprites.Contains(sprite))
			{
				s_FreeSprites.Push(sprite);
			}
		}

		public static void Release()
		{
			s_FreeSprites.Clear();
		}
	}
}
