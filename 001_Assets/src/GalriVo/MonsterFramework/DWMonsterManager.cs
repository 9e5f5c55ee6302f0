using System;
using System.Collections.Generic;
using GalriVo.ComponentSys;
using GalriVo.Utility.Tools;

namespace GalriVo.MonsterFramework
{
	/// <summary>
	/// The monsters of the level's current wave: their components, each kept by type under the monster's EID, and
	/// their views on the battle field (monsterObjects, in field order). A dead monster's view releases itself,
	/// which takes its components away too.
	/// </summary>
	public class DWMonsterManager : ComponentStore<DWMonsterManager>
	{
		// A value of the level's enemy that belongs to the monster's view (image, position, wave) or to its attack
		// turns rather than to a component of its own.
		private class MonsterProperty : Entity
		{
			private readonly Action<MonsterObject, string> m_Assign;

			public MonsterProperty(uint eid, Action<MonsterObject, string> assign)
			{
				EID = eid;
				m_Assign = assign;
			}

			public override void AssignData(object obj, params string[] parameters)
			{
				m_Assign((MonsterObject)obj, parameters[0]);
			}
		}

		private readonly List<MonsterObject> m_MonsterObjects = new List<MonsterObject>();

		public List<MonsterObject> monsterObjects
		{
			get { return m_MonsterObjects; }
		}

		// A new monster made from the level's enemy of that id, with all its components (empty until assigned).
		public Monster CreateComponent(uint id)
		{
			uint eid = EIDManager.Create();
			Monster monster = new Monster(eid, id);
			AddComponent(monster);
			AddComponent(new MonsterAbility(eid));
			AddComponent(new MonsterAttack(eid));
			AddComponent(new MonsterVulnerability(eid));
			AddComponent(new MonsterDefend(eid));
			AddComponent(new MonsterDropItme(eid));
			AddComponent(new MonsterHealth(eid));
			AddComponent(new MonsterID(eid));
			return monster;
		}

		// What takes the value of the level enemy's component of that name (LevelBuilder.addComponentToEnemy).
		public Entity GetEnitybyKeyAndEID(string key, uint eid)
		{
			switch (key)
			{
				case "hp":
					return GetEnitybyEID<MonsterHealth>(eid);
				case "attackvalue":
					return GetEnitybyEID<MonsterAttack>(eid);
				case "defend":
					return GetEnitybyEID<MonsterDefend>(eid);
				case "Vulnerability":
					return GetEnitybyEID<MonsterVulnerability>(eid);
				case "ability":
					return GetEnitybyEID<MonsterAbility>(eid);
				case "dropItem":
					return GetEnitybyEID<MonsterDropItme>(eid);
				case "enemyid":
					return GetEnitybyEID<MonsterID>(eid);
				case "attackcount":
					return new MonsterProperty(eid, (obj, value) => GetEnitybyEID<MonsterAbility>(eid).AssignAttack(int.Parse(value)));
				case "image":
					return new MonsterProperty(eid, (obj, value) => obj.AssignImage(uint.Parse(value)));
				case "posX":
					return new MonsterProperty(eid, (obj, value) => obj.AssignWavePosition(float.Parse(value), obj.WavePosition.y));
				case "posY":
					return new MonsterProperty(eid, (obj, value) => obj.AssignWavePosition(obj.WavePosition.x, float.Parse(value)));
				case "index":
					return new MonsterProperty(eid, (obj, value) => obj.WaveIndex = int.Parse(value));
			}
			GalriVo.Utility.DebugUtils.LogWarning("DWMonsterManager: no component for " + key);
			return null;
		}

		public MonsterObject GetMonsterObjByEID(uint eid)
		{
			return m_MonsterObjects.Find(monsterObject => monsterObject.EID == eid);
		}


		// The monster's place in monsterObjects, -1 if it is not there.
		public int GetIndexByEID(uint eid)
		{
			return m_MonsterObjects.FindIndex(monsterObject => monsterObject.EID == eid);
		}


		public IEnumerable<uint> GetAllEID()
		{
			return GetAllEID<Monster>();
		}

		// The monster is gone: its view leaves the list and its components are dropped.
		public void DestroyComponent(uint eid)
		{
			m_MonsterObjects.RemoveAll(monsterObject => monsterObject.EID == eid);
			RemoveComponents(eid);
		}

		// The level is over: every monster goes.
		public override void Release()
		{
			foreach (MonsterObject monsterObject in m_MonsterObjects.ToArray())
			{
				monsterObject.Release();
			}
			m_MonsterObjects.Clear();
			base.Release();
		}
	}
}
