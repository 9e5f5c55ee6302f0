using System.Collections.Generic;
using GalriVo.ComponentSys;

namespace GalriVo.CharacterFramework
{
	/// <summary>
	/// The colours of a member of the team (its unit's unit_attribute: 1 red, 2 blue, 3 yellow, 4 green, 5 black),
	/// the first its main one: it attacks when gems of its colours are matched.
	/// </summary>
	public class CharacterAttribute : Entity
	{
		private readonly List<int> m_Types = new List<int>();

		public CharacterAttribute(uint eid)
		{
			EID = eid;
		}

		public List<int> types
		{
			get { return m_Types; }
		}

		public override void AssignData(object obj, params int[] parameters)
		{
			m_Types.Clear();
			m_Types.AddRange(parameters);
		}
	}
}
