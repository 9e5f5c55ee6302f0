using System.Collections.Generic;
using UnityEngine;
using GalriVo.GemFramework;
using GalriVo.Utility.Tools;

namespace GalriVo.ComboSys
{
	// The combos of a move. LookForMatchesData fills them in (getComboIDAtIndex / getGemCombo / GemCombo.addMatches);
	// startDestoryCombo opens the move's destruction, DestoryCombo (each frame) destroys them one by one, each shown
	// for COMBO_TIME before its gems go, and endDestoryCombo closes the move. Listeners hear every step.
	public class GemComboManager : Singleton<GemComboManager>
	{
		public const float COMBO_TIME = 0.4f;

		private List<GemComboDestroyEventListen> m_Listeners = new List<GemComboDestroyEventListen>();
		private List<GemCombo> m_Combos = new List<GemCombo>();
		private Dictionary<uint, int> m_ComboIDAtIndex = new Dictionary<uint, int>();
		private int m_NextComboID;

		private bool m_IsDestroying;
		private GemCombo m_CurrentCombo;
		private float m_CurrentComboEndTime;
		private int m_TotalCombo;
		private int m_GemTotal;
		private Dictionary<string, int> m_ShapeNames = new Dictionary<string, int>();

		// The combos found and not yet destroyed.
		public int comboNoUseIndex
		{
			get { return m_Combos.Count; }
		}

		public void RegisterDestoryEvent(GemComboDestroyEventListen listener)
		{
			if (!m_Listeners.Contains(listener))
			{
				m_Listeners.Add(listener);
			}
		}

		public void UnRegisterDestoryEvent(GemComboDestroyEventListen listener)
		{
			m_Listeners.Remove(listener);
		}

		// The combo holding the cell at this board index, or -1.
		public int getComboIDAtIndex(uint index)
		{
			int comboID;
			return m_ComboIDAtIndex.TryGetValue(index, out comboID) ? comboID : -1;
		}

		// The combo of that id; -1 (or an id no longer held) makes a new one.
		public GemCombo getGemCombo(int comboID)
		{
			GemCombo combo = m_Combos.Find(each => each.ID == comboID);
			if (combo == null)
			{
				combo = new GemCombo(m_NextComboID++);
				m_Combos.Add(combo);
			}
			return combo;
		}

		internal void SetComboIDAtIndex(uint index, int comboID)
		{
			m_ComboIDAtIndex[index] = comboID;
		}

		internal void MergeCombo(GemCombo into, int otherID)
		{
			GemCombo other = m_Combos.Find(each => each.ID == otherID);
			if (other == null || other == m_CurrentCombo)
			{
				return;
			}
			into.Absorb(other);
			foreach (uint index in other.matches.Keys)
			{
				m_ComboIDAtIndex[index] = into.ID;
			}
			m_Combos.Remove(other);
		}

		public void startDestoryCombo()
		{
			if (!m_IsDestroying)
			{
				m_IsDestroying = true;
				m_TotalCombo = 0;
				m_GemTotal = 0;
				m_ShapeNames = new Dictionary<string, int>();
				Notify(new EventData(DESTORY_COMBO_STATE_TYPE.BEGIN, m_ShapeNames));
			}
		}

		// One step: shows the next combo (listeners hear it, its match events run), or, once it has been shown
		// long enough, destroys its gems.
		public void DestoryCombo(BasicGemGameInterface game)
		{
			if (m_CurrentCombo == null)
			{
				if (m_Combos.Count == 0)
				{
					return;
				}
				m_CurrentCombo = m_Combos[0];
				m_CurrentComboEndTime = Time.time + COMBO_TIME;
				m_TotalCombo++;
				m_GemTotal += m_CurrentCombo.matches.Count;
				foreach (string shape in m_CurrentCombo.shapes)
				{
					string key = shape.ToLower();
					int count;
					m_ShapeNames.TryGetValue(key, out count);
					m_ShapeNames[key] = count + 1;
				}

				EventData eventData = new EventData(DESTORY_COMBO_STATE_TYPE.INPROCESS, m_ShapeNames);
				eventData.comboMatch = new List<GemCombo> { m_CurrentCombo };
				eventData.GemTotal = m_CurrentCombo.matches.Count;
				eventData.totalCombo = m_TotalCombo;
				Notify(eventData);

				foreach (GemsConfigContent.MatchEvent matchEvent in m_CurrentCombo.matchEvents)
				{
					string[] arguments = matchEvent.arguments == null ? new string[0] : matchEvent.arguments.ToArray();
					GMTool.HandleSingleCommand(matchEvent.command, arguments);
				}
				return;
			}

			if (Time.time < m_CurrentComboEndTime)
			{
				return;
			}

			game.RemoveMatches(m_CurrentCombo.matches);
			game.DestroyMarkedGems();
			foreach (uint index in m_CurrentCombo.matches.Keys)
			{
				m_ComboIDAtIndex.Remove(index);
			}
			m_Combos.Remove(m_CurrentCombo);
			m_CurrentCombo = null;
		}

		// The move is over (whether or not it made combos): listeners hear the totals.
		public void endDestoryCombo()
		{
			EventData eventData = new EventData(DESTORY_COMBO_STATE_TYPE.END, new Dictionary<string, int>(m_ShapeNames));
			eventData.totalCombo = m_TotalCombo;
			eventData.GemTotal = m_GemTotal;

			m_IsDestroying = false;
			m_TotalCombo = 0;
			m_GemTotal = 0;
			m_ShapeNames = new Dictionary<string, int>();
			ClearCombos();

			Notify(eventData);
		}

		private void ClearCombos()
		{
			m_Combos.Clear();
			m_ComboIDAtIndex.Clear();
			m_CurrentCombo = null;
		}

		private void Notify(EventData eventData)
		{
			foreach (GemComboDestroyEventListen listener in m_Listeners.ToArray())
			{
				listener.processEvent(eventData);
			}
		}

		public override void Release()
		{
			m_Listeners.Clear();
			ClearCombos();
			base.Release();
		}
	}
}
