namespace GalriVo.BattleFramework
{
	// How a skill enters a battle state (the type of its BSStateInput). ANGRYTODEF: a skill of the team hurt a
	// monster out of the round.
	public enum BSEnterMode
	{
		ANGRYTODEF = 1,
	}
}
