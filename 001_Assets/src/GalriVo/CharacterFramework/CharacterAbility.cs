using System.Collections.Generic;
using GalriVo.ComponentSys;
using GalriVo.Utility.Tools;

namespace GalriVo.CharacterFramework
{
	/// <summary>
	/// The abilities of a member of the team (a doctor has up to two, a companion one). Each charges: NowRound goes
	/// from 0 up to its MaxRound (its cd), by Decrement (a turn, a perk); it is ready at MaxRound. Using it runs the
	/// GM command of its skill (unit EID, the ability's parameters, its index here) and charges it again from 0.
	/// </summary>
	public class CharacterAbility : Entity
	{
		public class data
		{
			public string name;
			public string desc;
			public string imagename;
			public int MaxRound;
			public int NowRound;
			public string command;
			public List<string> parameters = new List<string>();

			public bool isReady
			{
				get { return NowRound >= MaxRound; }
			}
		}

		private readonly List<data> m_Datas = new List<data>();

		public CharacterAbility(uint eid)
		{
			EID = eid;
		}

		public List<data> datas
		{
			get { return m_Datas; }
		}

		// One ability: name, desc, cd, image name, skill (GM command)[, parameter...].
		public override void AssignData(object obj, params string[] parameters)
		{
			data ability = new data();
			ability.name = parameters[0];
			ability.desc = parameters[1];
			ability.MaxRound = int.Parse(parameters[2]);
			ability.NowRound = 0;
			ability.imagename = parameters[3];
			ability.command = parameters[4];
			for (int i = 5; i < parameters.Length; i++)
			{
				ability.parameters.Add(parameters[i]);
			}
			m_Datas.Add(ability);
		}

		public data GetAbilityByID(int id)
		{
			return m_Datas[id];
		}

		// The abilities come count turns nearer to ready.
		public void Decrement(int count)
		{
			foreach (data ability in m_Datas)
			{
				ability.NowRound = System.Math.Max(0, System.Math.Min(ability.MaxRound, ability.NowRound + count));
			}
		}

		// Whether an ability is ready.
		public bool isHaveExpired()
		{
			return GetReadyIndex() >= 0;
		}

		// The first ready ability, -1 if none.
		public int GetReadyIndex()
		{
			return m_Datas.FindIndex(ability => ability.isReady);
		}

		// Runs the ability at that index if it is ready; it charges again when its skill ran.
		public bool Use(int index)
		{
			data ability = m_Datas[index];
			if (!ability.isReady)
			{
				return false;
			}

			List<string> arguments = new List<string>();
			arguments.Add(EID.ToString());
			arguments.AddRange(ability.parameters);
			arguments.Add(index.ToString());
			if (!GMTool.HandleSingleCommandAndReturnResult(ability.command, arguments.ToArray()))
			{
				return false;
			}
			ability.NowRound = 0;
			return true;
		}

		public override void ReleaseData()
		{
			m_Datas.Clear();
		}
	}
}
