/*
 * Carries a touch and its type code as state-machine input.
 */
using UnityEngine;
using GalriVo.Game.Level;
using GalriVo.Utility.Animation;
using GalriVo.Utility.Tools;
	
namespace GalriVo.GameStateFramework
{	
	public struct LSStateInput : StateInput
	{
		public int touchType;
		public FTouch		touch;
	}
}
