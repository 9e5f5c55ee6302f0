using UnityEngine;

namespace GalriVo.Utility
{
	// The maker's wrapper of PlayHaven (Upsight) content placements: a placement asks the ad service for the content
	// it shows (a reminder, a reward). The Upsight stand-in serves no content, so nothing is shown.
	public static class SSPHRewardManager
	{
		public static void RequestPlacement(string placement)
		{
			Debug.Log("[PlayHaven] placement '" + placement + "': no content");
		}
	}
}
