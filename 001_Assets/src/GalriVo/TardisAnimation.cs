using System;
using UnityEngine;

namespace GalriVo
{
	/// <summary>
	/// The TARDIS roll on the Tardis prefab: once it is given its object, the TARDIS flies in from where the menu
	/// put it (off screen on the left) to the centre, opens its doors (the model's animation), and then reports
	/// that it is done. Setting the object to null takes the TARDIS out of the game.
	/// </summary>
	public class TardisAnimation : MonoBehaviour
	{
		private const string AnimationName = "Take 001";
		private const float FlySpeed = 1440f;

		public event Action OnTardisAnimaitonComplete;

		private GameObject m_TardisObject;
		private bool m_DoorsOpening;
		private bool m_Done;

		public GameObject TardisObject
		{
			set
			{
				if (value == null && m_TardisObject != null)
				{
					Destroy(m_TardisObject);
				}
				m_TardisObject = value;
				m_DoorsOpening = false;
				m_Done = false;
			}
		}

		void Update()
		{
			if (m_TardisObject == null || m_Done)
			{
				return;
			}

			Vector3 position = m_TardisObject.transform.position;
			if (position.x < 0f)
			{
				position.x = Mathf.Min(0f, position.x + FlySpeed * Time.deltaTime);
				m_TardisObject.transform.position = position;
				return;
			}

			Animation doors = m_TardisObject.animation;
			if (!m_DoorsOpening)
			{
				m_DoorsOpening = true;
				if (doors != null)
				{
					doors[AnimationName].speed = 1f;
					doors.Play();
				}
				return;
			}

			if (doors != null && doors.IsPlaying(AnimationName))
			{
				return;
			}

			m_Done = true;
			if (OnTardisAnimaitonComplete != null)
			{
				OnTardisAnimaitonComplete();
			}
		}
	}
}
