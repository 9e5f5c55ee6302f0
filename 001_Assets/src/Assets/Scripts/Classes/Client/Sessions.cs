using System;
using System.Collections;
using UnityEngine;
using GalriVo.DoctorWho.Config;

// Facebook sessions on the maker's service server: a player who signs in with Facebook has the session of that
// Facebook user unlocked, so that it may sign in from this device.
public static class Sessions
{
	public static void UnlockSession(string facebookUserId, Action<WWW> onDone)
	{
		// No one signed in to Facebook: no session to unlock.
		if (string.IsNullOrEmpty(facebookUserId))
		{
			return;
		}

		WWW request = new WWW(AppInformation.SERVICE_SERVER_IP + "/UnlockSession?fbid=" + WWW.EscapeURL(facebookUserId));
		Main.scheduler.StartCoroutine(WaitForRequest(request, onDone));
	}

	static IEnumerator WaitForRequest(WWW request, Action<WWW> onDone)
	{
		while (!request.isDone)
		{
			yield return null;
		}
		if (onDone != null)
		{
			onDone(request);
		}
	}
}
