using UnityEngine;

namespace GalriVo.Utility
{
	public static class ShakeUtil
	{
		// Offsets of the shake, in units of the amount: it swings both ways, smaller, then settles back.
		private static readonly float[] m_Swings = { 1f, -1f, 0.5f, -0.5f, 0f };

		// Shakes the node about where it stands, by up to amount, for duration seconds.
		public static void Go(FNode node, float duration, Vector2 amount)
		{
			float startX = node.x;
			float startY = node.y;
			float step = duration / m_Swings.Length;
			GoTweenChain chain = new GoTweenChain();
			foreach (float swing in m_Swings)
			{
				GoTweenConfig config = new GoTweenConfig()
					.floatProp("x", startX + amount.x * swing)
					.floatProp("y", startY + amount.y * swing);
				chain.append(new GoTween(node, step, config));
			}
			chain.play();
		}
	}
}
