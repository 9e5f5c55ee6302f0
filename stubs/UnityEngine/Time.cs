// Stand-in for Unity's UnityEngine.Time: a clock that the player loop (PlayerLoop.Frame) advances.
namespace UnityEngine
{
	public static class Time
	{
		public static float timeScale = 1f;

		public static float time { get; private set; }
		public static float deltaTime { get; private set; }
		/// <summary>
		/// Advanced by the frame time here, not by the wall clock as in Unity.
		/// </summary>
		public static float realtimeSinceStartup { get; private set; }
		public static int frameCount { get; private set; }

		public static float fixedDeltaTime { get { return 0.02f; } }

		internal static void Advance(float seconds)
		{
			deltaTime = seconds * timeScale;
			time += deltaTime;
			realtimeSinceStartup += seconds;
			frameCount++;
		}

		internal static void Reset()
		{
			timeScale = 1f;
			time = 0f;
			deltaTime = 0f;
			realtimeSinceStartup = 0f;
			frameCount = 0;
		}
	}
}
