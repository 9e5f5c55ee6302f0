using System.Collections.Generic;
using GalriVo.ComponentSys;
using GalriVo.GeneralComponents;
using GalriVo.Utility.Tools;

namespace GalriVo.MonsterFramework
{
	/// <summary>
	/// What a monster does on its turns: its plain attack ("attackcount": every that many turns) and its abilities
	/// (the level enemy's "ability" entries). nowRunability is the one it will use when its NowRound reaches 0;
	/// each turn the monster is not stunned counts it down. After use the monster rolls the next one: each ability
	/// it may use (uses left, hp low enough) is taken by its rate in percent, the first that hits; else the attack.
	/// An ability runs as the GM command of its skill: monster EID, the ability's parameters, its index here.
	/// </summary>
	public class MonsterAbility : Entity
	{
		public class data
		{
			public string name;
			public int NowRound;
			public int MaxRound;
			// Percent chance to be rolled.
			public int rate;
			// Times it may be used; 0 or less: no limit.
			public int usecount;
			public int used;
			// Its AbilityImage content.
			public int image;
			// Used only at or under this part of the max hp; 0: at any hp.
			public float rollhp;
			public string command;
			public List<string> parameters = new List<string>();
		}

		public const string ATTACK_COMMAND = "MonsterAttack";

		private readonly List<data> m_Datas = new List<data>();
		private data m_Attack;
		private data m_NowRunability;

		public MonsterAbility(uint eid)
		{
			EID = eid;
		}

		public List<data> datas
		{
			get { return m_Datas; }
		}

		public data nowRunability
		{
			get { return m_NowRunability; }
		}

		// From the level, one value "name,cd,cd,rate,count,link_image,roll_hp,gmname[,parameter...]"; from the GM
		// command AssignAbility, "ability, nowround, maxround, rate, usecount[, parameter]", which is used next.
		public override void AssignData(object obj, params string[] parameters)
		{
			bool isFromLevel = parameters.Length == 1;
			string[] values = isFromLevel ? parameters[0].Split(',') : parameters;

			data ability = new data();
			ability.name = values[0];
			ability.NowRound = int.Parse(values[1]);
			ability.MaxRound = int.Parse(values[2]);
			ability.rate = int.Parse(values[3]);
			ability.usecount = int.Parse(values[4]);
			if (isFromLevel)
			{
				ability.image = int.Parse(values[5]);
				ability.rollhp = float.Parse(values[6]);
				ability.command = values[7];
				for (int i = 8; i < values.Length; i++)
				{
					ability.parameters.Add(values[i]);
				}
			}
			else
			{
				// The skill of the Config ability of that id, else the skill of that name.
				AbilityData config = new AbilityData();
				config.id = values[0];
				string command = config.getAbilityGMName();
				ability.command = string.IsNullOrEmpty(command) ? values[0] : command;
				for (int i = 5; i < values.Length; i++)
				{
					ability.parameters.Add(values[i]);
				}
			}
			m_Datas.Add(ability);

			if (!isFromLevel)
			{
				m_NowRunability = ability;
				UpdateView();
			}
		}

		// The plain attack, every cd turns.
		public void AssignAttack(int cd)
		{
			m_Attack = new data();
			m_Attack.name = ATTACK_COMMAND;
			m_Attack.NowRound = cd;
			m_Attack.MaxRound = cd;
			m_Attack.rate = 100;
			m_Attack.command = ATTACK_COMMAND;
			m_Datas.Add(m_Attack);
		}

		// The AbilityImage content of the ability at that index (the last argument its skill gets).
		public int GetImageByID(int id)
		{
			return m_Datas[id].image;
		}

		public void ReRoll()
		{
			data next = null;
			foreach (data ability in m_Datas)
			{
				if (ability != m_Attack && IsUsable(ability) && UnityEngine.Random.Range(0, 100) < ability.rate)
				{
					next = ability;
					break;
				}
			}
			if (next == null)
			{
				next = m_Attack;
			}
			if (next == null)
			{
				return;
			}

			next.NowRound = next.MaxRound;
			m_NowRunability = next;
			UpdateView();
		}

		// A turn of the team went by.
		public void Decrement()
		{
			if (m_NowRunability == null || m_NowRunability.NowRound <= 0 || StunnedState.IsStunned(EID))
			{
				return;
			}

			m_NowRunability.NowRound--;
			UpdateView();
		}

		// Runs the ability whose turn it is; false when it is not its turn or the skill could not run.
		public bool UseAbility()
		{
			data ability = m_NowRunability;
			if (ability == null || ability.NowRound > 0)
			{
				return false;
			}

			ability.used++;
			List<string> arguments = new List<string>();
			arguments.Add(EID.ToString());
			arguments.AddRange(ability.parameters);
			arguments.Add(m_Datas.IndexOf(ability).ToString());
			bool isDone = GMTool.HandleSingleCommandAndReturnResult(ability.command, arguments.ToArray());

			// A skill that could not run did not ask for the next roll.
			if (!isDone && m_NowRunability == ability && ability.NowRound <= 0)
			{
				ReRoll();
			}
			return isDone;
		}

		public override void ReleaseData()
		{
			m_Datas.Clear();
			m_Attack = null;
			m_NowRunability = null;
		}

		private bool IsUsable(data ability)
		{
			if (ability.usecount > 0 && ability.used >= ability.usecount)
			{
				return false;
			}
			if (ability.rollhp > 0f)
			{
				MonsterHealth health = DWMonsterManager.Instance.GetEnitybyEID<MonsterHealth>(EID);
				if (health != null && health.Hp > health.MaxHp * ability.rollhp)
				{
					return false;
				}
			}
			return true;
		}

		private void UpdateView()
		{
			MonsterObject monsterObject = DWMonsterManager.Instance.GetMonsterObjByEID(EID);
			if (monsterObject != null)
			{
				monsterObject.UpdateAbilityUI();
			}
		}
	}
}
