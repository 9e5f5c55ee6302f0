using System;

namespace GalriVo.Utility.Tools
{
	// Creates the states of one namespace that carry the attribute T and adds each to the state machine
	// under the int its attribute field holds.
	public class StateCreator<T> where T : Attribute
	{
		protected string m_NameSpace;
		protected string m_FieldName;
		protected int m_FieldIndex;
		protected BaseFiniteStateMachine m_FiniteStateMachine;

		public StateCreator(string nameSpace, string fieldName, int fieldIndex, BaseFiniteStateMachine finiteStateMachine)
		{
			m_NameSpace = nameSpace;
			m_FieldName = fieldName;
			m_FieldIndex = fieldIndex;
			m_FiniteStateMachine = finiteStateMachine;
		}

		public void CreateObjects()
		{
			foreach (Type type in ClassHelper.GetClassesWithAttribute<T>(m_NameSpace))
			{
				int stateID = Convert.ToInt32(ClassHelper.GetClassAttributeValue<T>(type, m_FieldIndex, m_FieldName));
				if (IsRegisteredStateID(stateID))
				{
					m_FiniteStateMachine.AddState(stateID, invoke(type));
				}
			}
		}

		protected virtual bool IsRegisteredStateID(int StateID)
		{
			return true;
		}

		protected virtual BaseStateInterface invoke(Type t)
		{
			return (BaseStateInterface)Activator.CreateInstance(t);
		}
	}
}
