using UnityEngine;
using System.Collections.Generic;
using System.Diagnostics;
using GalriVo.Utility.Tools;

namespace GalriVo.Utility
{
	public class Printable
	{
		private readonly string tag;
		private Dictionary<string, float> lastPrintTimes = new Dictionary<string, float>();
		
		/// <summary>
		/// The tag is stored upper-cased; a null tag throws.
		/// </summary>
		public Printable(string tag)
		{
			this.tag = tag.ToUpper();
		}

		private Printable()
		{
			tag = "UNKNOWN";
		}

		/// <summary>
		/// Calls, including argument evaluation, are removed from builds unless SEED_DEBUG is
		/// defined.
		/// </summary>
		[Conditional("SEED_DEBUG")]
		public void P(string msg)
		{
			UnityEngine.Debug.Log(string.Format("[{0}] {1} {2}", tag, System.DateTime.Now.ToLongTimeString(), msg));
		}

		[Conditional("SEED_DEBUG")]
		public void P(string msg, float everyNumSeconds)
		{
			// Reject trash
			if (string.IsNullOrEmpty(msg))
			{
				return;
			}
			
			// Please follow the rule of Time.time lasts 24 days
			if (everyNumSeconds <= 0f)
			{
				return;
			}
			
			// Check if 'everyNumSeconds' seconds has passed since the last time this was logged.
			bool displayMsg = false;
			// Keyed by a hash of the text, so identical messages share one timer.
			string msgKey = SSToolkit.Hash(msg);
			float lastPrintTime;
			if (lastPrintTimes.TryGetValue(msgKey, out lastPrintTime))
			{
				// Print only if 'everyNumSeconds' has passed
				displayMsg = (Time.time - lastPrintTime) >= everyNumSeconds;
			}
			else
			{
				// Not currently in tracking list, start track & output message
				displayMsg = true;
				// The first sighting records the time, and 1035 then writes the same value again.
				lastPrintTimes.Add(msgKey, Time.time);
			}
			
			// Store the current time this message is output if needed
			if (displayMsg)
			{
				lastPrintTimes[msgKey] = Time.time;
			}
		}

		/// <summary>
		/// W and E are not conditional, so they log in every build, both through Debug.Log.
		/// </summary>
		public void W(string msg)
		{
			UnityEngine.Debug.Log(string.Format("[{0}] {1} *** WARNING *** {2}", tag, System.DateTime.Now.ToLongTimeString(), msg));
		}

		public void E(string msg)
		{
			UnityEngine.Debug.Log(string.Format("[{0}] {1} *** ERROR *** {2}", tag, System.DateTime.Now.ToLongTimeString(), msg));
		}

		[Conditional("SEED_DEBUG")]
		public void A(string msg)
		{
			UnityEngine.Debug.Log(string.Format("[{0}] {1} {2}", tag, System.DateTime.Now.ToLongTimeString(), msg));
		}
	}
}
