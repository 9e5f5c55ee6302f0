using UnityEngine;
namespace GalriVo.Utility.Animation
{
	/// <summary>
	/// Interface for sprite Animation.
	/// </summary>
	public interface IAnimation
	{
		void Play();
	}
}
