using GalriVo.ComponentSys;

namespace GalriVo.MonsterFramework
{
	/// <summary>
	/// The core component of a monster: the level's enemy it was made from and what it is doing. Its skills set
	/// UseAbility or Attack while they play and ReRoll when they are done, which rolls the monster's next ability;
	/// its hp reaching zero sets Die, for good.
	/// </summary>
	public class Monster : Entity
	{
		public enum State
		{
			ReRoll,
			UseAbility,
			Attack,
			Die,
		}

		private State m_State = State.ReRoll;

		// The id of the level's enemy (LevelBuilder.Level.Enemy.id).
		public uint id;

		public Monster(uint eid, uint id)
		{
			EID = eid;
			this.id = id;
		}

		public State state
		{
			get { return m_State; }
			set
			{
				if (m_State == State.Die)
				{
					return;
				}

				m_State = value;
				if (value == State.ReRoll)
				{
					MonsterAbility ability = DWMonsterManager.Instance.GetEnitybyEID<MonsterAbility>(EID);
					if (ability != null)
					{
						ability.ReRoll();
					}
				}
			}
		}
	}
}
