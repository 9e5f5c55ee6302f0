using UnityEngine;

namespace GalriVo.Text
{
	/// <summary>
	/// The animated "..." put after a waiting message: one more dot every DotInterval seconds, back to none after
	/// MaxDots. Each new round of dots opens a variation, that is the moment to change the message itself.
	/// </summary>
	public static class EllipsesText
	{
		private const float DotInterval = 0.5f;
		private const int MaxDots = 3;

		private static int m_Round = -1;
		private static bool m_Variation;

		public static string GetText()
		{
			int step = Mathf.FloorToInt(Time.realtimeSinceStartup / DotInterval);
			UpdateRound(step);
			return new string('.', step % (MaxDots + 1));
		}

		public static bool GetVariation()
		{
			UpdateRound(Mathf.FloorToInt(Time.realtimeSinceStartup / DotInterval));
			return m_Variation;
		}

		public static void CloseVariation()
		{
			m_Variation = false;
		}

		private static void UpdateRound(int step)
		{
			int round = step / (MaxDots + 1);
			if (round != m_Round)
			{
				m_Round = round;
				m_Variation = true;
			}
		}
	}
}
