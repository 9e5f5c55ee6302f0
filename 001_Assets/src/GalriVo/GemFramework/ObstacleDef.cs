/*
 * Obstacle definition: ID, value list, texture name and sprite.
 */
using System.Collections.Generic;
using UnityEngine;

using GalriVo.Utility.Tools;

namespace GalriVo.GemFramework
{
	public struct	ObstacleDef
	{
		public uint         ObstacleID;
		/// <summary>
		/// Struct copies all refer to this same list.
		/// </summary>
		public List<uint>   Values;
		public string		textureName;
		public FSprite      fsprite;
	}
}
