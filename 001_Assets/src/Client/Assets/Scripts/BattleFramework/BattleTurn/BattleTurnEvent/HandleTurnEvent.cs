/*
 * Declares the concrete turn-flow steps, each tied by its attribute to one TurnEventFlowState id
 * and by its generic argument to the turn type that does its work. Most steps add nothing to the
 * base class: the class name is the name of a public bool method that the base onUpdate calls on
 * the turn, so renaming a class means renaming that method too. The end-of-turn steps instead call
 * RunNextTurn on each update and never set the change flag. GemDebuff adds a timed pause after its
 * method succeeds, and WaitAttackEnd does nothing.
 */
using UnityEngine;
using GalriVo.BattleFramework.BattleState;
using GalriVo.Utility.Tools;

namespace GalriVo.BattleFramework.TurnEvent
{
    [BattleTurnEvent((int)TurnEventFlowState.CountCharacterDamage)]
    public class CountCharacterDamage : BattleTurnEvent<CharacterTurn>
    {
        public CountCharacterDamage(BattleTurn turn) : base(turn){}
    }

    [BattleTurnEvent((int)TurnEventFlowState.HandleShowDamage)]
    public class HandleShowDamage : BattleTurnEvent<CharacterTurn>
    {
        public HandleShowDamage(BattleTurn turn) : base(turn){}
    }

    [BattleTurnEvent((int)TurnEventFlowState.HandleShowPerkDamage)]
    public class HandleShowPerkDamage : BattleTurnEvent<CharacterTurn>
    {
        public HandleShowPerkDamage(BattleTurn turn) : base(turn){}
    }

    [BattleTurnEvent((int)TurnEventFlowState.HandleCharacterAttack)]
    public class HandleCharacterAttack : BattleTurnEvent<CharacterTurn>
    {
        public HandleCharacterAttack(BattleTurn turn) : base(turn){}
    }

    [BattleTurnEvent((int)TurnEventFlowState.PerkHeal)]
    public class PerkHeal : BattleTurnEvent<CharacterTurn>
    {
        public PerkHeal(BattleTurn turn) : base(turn){}
    }

    [BattleTurnEvent((int)TurnEventFlowState.EndCharacterTurn)]
    public class EndCharacterTurn : BattleTurnEvent<CharacterTurn>
    {
        public EndCharacterTurn(BattleTurn turn) : base(turn){}
        /// <summary>
        /// Hands control to the turn's own sequencing on each update instead of calling a method
        /// named EndCharacterTurn, so ShouldChangeState keeps returning Invalid from this state.
        /// </summary>
        public override void onUpdate()
        {
            _MyTurn.RunNextTurn();
        }
    }

    [BattleTurnEvent((int)TurnEventFlowState.CheckMonsterIsDie)]
    public class CheckMonsterIsDie : BattleTurnEvent<CheckTurn>
    {
        public CheckMonsterIsDie(BattleTurn turn) : base(turn){}
    }

    [BattleTurnEvent((int)TurnEventFlowState.RunMonsterToDie)]
    public class RunMonsterToDie : BattleTurnEvent<CheckTurn>
    {
        public RunMonsterToDie(BattleTurn turn) : base(turn){}
    }

    [BattleTurnEvent((int)TurnEventFlowState.CheckTurnEnd)]
    public class CheckTurnEnd : BattleTurnEvent<CheckTurn>
    {
        public CheckTurnEnd(BattleTurn turn) : base(turn){}
        /// <summary>
        /// Like EndCharacterTurn, this skips the reflection call and the change flag and calls
        /// RunNextTurn on each update.
        /// </summary>
        public override void onUpdate()
        {
            _MyTurn.RunNextTurn();
        }
    }

    [BattleTurnEvent((int)TurnEventFlowState.GemDebuff)]
    public class GemDebuff : BattleTurnEvent<DeBuffTurn>
    {
        /// <summary>
        /// Shared by every GemDebuff instance; it is read right after the turn's GemDebuff method
        /// returns true and put back to 0 when a wait ends, so a delay applies only to the entry in
        /// which it was set.
        /// </summary>
        public static float WaitingTime = 0;
        float m_WaitingTime = 0;
        bool m_JustEntered = true;
        public GemDebuff(BattleTurn turn) : base(turn){}
        /// <summary>
        /// Example: the method returns true at Time.time 10.0 with WaitingTime 1.5, so
        /// m_WaitingTime becomes 11.5 and the flag sets on the first update at or after 11.5; with
        /// WaitingTime 0 the second block runs in the same call and sets the flag at once.
        /// </summary>
        public override void onUpdate()
        {
            if (m_JustEntered)
            {
                if (CallSameNameMethod())
                {
                    m_JustEntered = false;
                    m_WaitingTime = Time.time + WaitingTime;
                }
            }

            if (!m_JustEntered)
            {
                if (Time.time >= m_WaitingTime)
                {
                    _isChangeEvent = true;
                    WaitingTime = 0;
                    // Rearms the instance so the next entry calls the turn method again before
                    // waiting.
                    m_JustEntered = true;
                }
            }
        }
    }

    [BattleTurnEvent((int)TurnEventFlowState.RemoveDeBuff)]
    public class RemoveDeBuff : BattleTurnEvent<DeBuffTurn>
    {
        public RemoveDeBuff(BattleTurn turn) : base(turn){}
    }

    [BattleTurnEvent((int)TurnEventFlowState.DeBuffEnd)]
    public class DeBuffEnd : BattleTurnEvent<DeBuffTurn>
    {
        public DeBuffEnd(BattleTurn turn) : base(turn){}
        /// <summary>
        /// Same pattern as the other end steps: RunNextTurn on each update, change flag left unset.
        /// </summary>
        public override void onUpdate()
        {
            _MyTurn.RunNextTurn();
        }
    }

    [BattleTurnEvent((int)TurnEventFlowState.MonsterDeBuff)]
    public class MonsterDeBuff : BattleTurnEvent<DeBuffTurn>
    {
        public MonsterDeBuff(BattleTurn turn) : base(turn){}
    }

    /// <summary>
    /// The attribute id is MonsterTurn but reflection uses the class name, so the method looked up
    /// is MonsterTurn.HandleMonsterAttack.
    /// </summary>
    [BattleTurnEvent((int)TurnEventFlowState.MonsterTurn)]
    public class HandleMonsterAttack : BattleTurnEvent<MonsterTurn>
    {
        public HandleMonsterAttack(BattleTurn turn) : base(turn){}
    }

    [BattleTurnEvent((int)TurnEventFlowState.WaitAttackEnd)]
    public class WaitAttackEnd : BattleTurnEvent<MonsterTurn>
    {
        public WaitAttackEnd(BattleTurn turn) : base(turn){}
        /// <summary>
        /// Nothing in this class sets _isChangeEvent, so ShouldChangeState returns Invalid while
        /// this state is active.
        /// </summary>
        public override void onUpdate()
        {}
    }

    [BattleTurnEvent((int)TurnEventFlowState.MonsterTurnEnd)]
    public class MonsterTurnEnd : BattleTurnEvent<MonsterTurn>
    {
        public MonsterTurnEnd(BattleTurn turn) : base(turn){}
        /// <summary>
        /// Calls RunNextTurn on each update without setting the change flag.
        /// </summary>
        public override void onUpdate()
        {
            _MyTurn.RunNextTurn();
        }
    }
}
