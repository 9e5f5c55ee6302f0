/*
 * Lets the state machine run steps of a battle turn, with the real work done by a method on the
 * turn object. On each onUpdate, an event subclass named X calls the public method X on its turn
 * by reflection. When that method returns true, the event sets _isChangeEvent. The next
 * ShouldChangeState then asks BattleTurnEventManager for the following flow id instead of
 * returning Invalid. onEnterState clears the flag, so a re-entered state starts unset, and
 * BattleTurnEventCreator builds these states, handing every one the same turn and optionally
 * limiting which flow ids it accepts.
 */
using UnityEngine;
using GalriVo.Utility;
using GalriVo.Utility.Tools;
using GalriVo.BattleFramework;
using GalriVo.MonsterFramework;
using System;

namespace GalriVo.BattleFramework
{
    public class BattleTurnEvent<T> : BaseStateInterface where T : class
    {
        /// <summary>
        /// The turn, cast to T once in the constructor; every reflection call and the RunNextTurn
        /// calls in subclasses go to this object.
        /// </summary>
        protected T _MyTurn;
        /// <summary>
        /// Set once the same-name method has returned true; ShouldChangeState reads it and
        /// onEnterState clears it.
        /// </summary>
        protected bool _isChangeEvent;

        public BattleTurnEvent(BattleTurn turn)
        {
            _isChangeEvent = false;
            // The cast goes through object because C# has no direct conversion from BattleTurn to
            // a type parameter constrained only to class; it throws InvalidCastException if the
            // turn is not a T, for example a MonsterTurn given to a CharacterTurn event.
            _MyTurn = (T)(object)turn;
        }

        public bool CallSameNameMethod()
        {
            // GetType() is the runtime subclass, so for CountCharacterDamage on a CharacterTurn
            // this finds CharacterTurn.CountCharacterDamage by name; the method must be public,
            // take no parameters and return bool for the Invoke and unboxing below to work.
            var method = _MyTurn.GetType().GetMethod(GetType().Name);
            object[] parameters = new object[] { };
            DebugUtils.Assert(method != null, "Should found Method :" + GetType().Name);
            if ((bool)method.Invoke(_MyTurn, parameters))
            {
                DebugUtils.Log("BattleTurnEvent<" + typeof(T).ToString() + ">.CallSameNameMethod --> " +  method.Name + ", returned true");
                return true;
            }

            DebugUtils.Log("BattleTurnEvent<" + typeof(T).ToString() + ">.CallSameNameMethod --> " +  method.Name + ", returned false");
            return false;
        }

        #region BaseStateInterface
        public bool onEnterState()
        {
            DebugUtils.Log("BattleTurnEvent<" + typeof(T).ToString() + ">.onEnterState()");
            _isChangeEvent = false;
            return true;
        }

        public virtual void onUpdate()
        {
            DebugUtils.Log("BattleTurnEvent<" + typeof(T).ToString() + ">.onUpdate()");
            if (CallSameNameMethod())
            {
                _isChangeEvent = true;
            }
        }

        public bool onLeaveState()
        {
            return true;
        }

        public int ShouldChangeState()
        {
            if (_isChangeEvent)
            {
                // The next id comes from the shared manager singleton, not from this event, so the
                // event itself does not choose which flow state follows.
                int nextStateId = BattleTurnEventManager.Instance.GetNextFlowStateID();
                DebugUtils.Log("ShouldChangeState type = " + typeof(T).ToString() + ", _isChangeEvent = true, getting next flow id: " + nextStateId);
                return nextStateId;
            }
            else
            {
                DebugUtils.Log("ShouldChangeState type = " + typeof(T).ToString() + ", _isChangeEvent = false, returning invalid flow id");
                return (int)TurnEventFlowState.Invalid;
            }            
        }

        public bool HandleTouchEvent(StateInput stateInput)
        {
            return true;
        }
        #endregion
    }

    public class BattleTurnEventCreator : StateCreator<BattleTurnEventAttribute>
    {
        private BattleTurn _turn;
        private System.Collections.Generic.List<TurnEventFlowState> _InTurnEventIDs = new System.Collections.Generic.List<TurnEventFlowState>();

        public BattleTurnEventCreator(string NameSpace, string FieldName, int FieldIndex, BaseFiniteStateMachine FiniteStateMachine, BattleTurn turn)
        : base(NameSpace, FieldName, FieldIndex, FiniteStateMachine)
        {
            _turn = turn;
        }

        /// <summary>
        /// Replaces the accepted ids rather than adding to them; calling it with no arguments
        /// leaves the list empty, which IsRegisteredStateID treats as accept-all.
        /// </summary>
        public void RegisterEventID(params TurnEventFlowState[] EventIDs)
        {
            _InTurnEventIDs = new System.Collections.Generic.List<TurnEventFlowState>(EventIDs);
        }

        protected override bool IsRegisteredStateID(int StateID)
        {
            // With nothing registered, every id passes after the warning.
            if (_InTurnEventIDs.Count == 0)
            {
                DebugUtils.LogWarning("no EventID to Check");
                return true;
            }
            
            for (int i = 0; i < _InTurnEventIDs.Count; ++i)
            {
                TurnEventFlowState EventID = _InTurnEventIDs[i];
                if ((int)EventID == StateID)
                {
                    return true;
                }
            }
            return false;
        }

        protected override BaseStateInterface invoke(Type t)
        {
            // Passes the shared turn to the constructor, so each created type needs a public
            // constructor taking a BattleTurn, as every event class in HandleTurnEvent has; all
            // states from this creator hold the same turn.
            return (BaseStateInterface)Activator.CreateInstance(t, _turn);
        }
    }
}
