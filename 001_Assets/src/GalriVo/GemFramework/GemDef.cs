/*
 * Holds one gem's ID, its list of values and its texture name.
 */
using System.Collections.Generic;
using UnityEngine;
using GalriVo.Utility.Tools;

namespace GalriVo.GemFramework
{
	public class	GemDef
	{
		public uint         gemID;
		public List<uint>   Values;
		public string		textureName;
	}
}
