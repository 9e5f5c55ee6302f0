namespace GalriVo.BattleFramework
{
	// The ids of the turn events (BattleTurnEvent<T> states of BattleTurnEventManager). Invalid is no event: an event
	// that isn't done yet answers it and stays. CharacterTurnEnd is the name CharacterTurn gives its last event,
	// EndCharacterTurn.
	public enum TurnEventFlowState
	{
		Invalid = -1,

		// CharacterTurn
		CountCharacterDamage = 0,
		HandleShowDamage,
		HandleShowPerkDamage,
		HandleCharacterAttack,
		PerkHeal,
		EndCharacterTurn,
		CharacterTurnEnd = EndCharacterTurn,

		// CheckTurn
		CheckMonsterIsDie,
		RunMonsterToDie,
		CheckTurnEnd,

		// DeBuffTurn
		GemDebuff,
		MonsterDeBuff,
		RemoveDeBuff,
		DeBuffEnd,

		// MonsterTurn
		MonsterTurn,
		WaitAttackEnd,
		MonsterTurnEnd,
	}
}
