using UnityEngine;

// The game's host of coroutines for code that is no MonoBehaviour (Main.scheduler.StartCoroutine).
public class Main : MonoBehaviour
{
	static Main s_Scheduler;

	public static Main scheduler
	{
		get
		{
			if (s_Scheduler == null)
			{
				s_Scheduler = new GameObject("Main").AddComponent<Main>();
			}
			return s_Scheduler;
		}
	}
}
