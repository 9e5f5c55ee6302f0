using System;

namespace GalriVo.Utility
{
	// Runs the action once Increment() has been called count times (e.g. when every resource has loaded).
	public class AutoIncrementTrigger
	{
		private int m_Count;
		private int m_Target;
		private Action m_Action;

		public AutoIncrementTrigger(int target, Action action)
		{
			m_Target = target;
			m_Action = action;
		}

		public void Increment()
		{
			++m_Count;
			if (m_Count == m_Target && m_Action != null)
			{
				m_Action();
			}
		}
	}
}
