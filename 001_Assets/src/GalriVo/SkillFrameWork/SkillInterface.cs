/*
 * Skills run from string parameters, return a bool, and can be released.
 */
using GalriVo.Game.Level;
using UnityEngine;
namespace GalriVo.SkillFrameWork
{
	public interface SkillInterface
	{
		bool Run (string[] parameters);
		void Release ();
	}
}
