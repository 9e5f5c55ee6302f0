/*
 * Holds the integer ids that tie level states together: the [LSGameState(id)] attributes,
 * LSFiniteStatMachine jumps, its LEVEL_STATE enum and the LevelSceneState enum all use these
 * values.
 */
namespace GalriVo.GameStateFramework
{
	public static class LSGameStateMachine
	{
		// The ids the level states are registered under ([LSGameState(id)]) and jump to.
		public static class StateID
		{
			/// <summary>
			/// None (-1) is not a registered state; LSGameState starts _NextState at it, and
			/// ClearNextState resets it to it, so ShouldChangeState returning -1 means stay.
			/// </summary>
			public const int None = -1;

			public const int EnterScene = 1;
			public const int WaveStart = 2;
			public const int WaveInMoveTouch = 3;
			public const int WaveNoWork = 4;
			public const int Attack = 5;
			public const int CheckPath = 6;
			public const int DestoryPath = 7;
			public const int GameOver = 8;
			public const int LeaveScene = 9;
			public const int WaveEnd = 10;
			public const int Victory = 11;
			public const int WaveGetGift = 12;
			public const int GemMove = 13;
			public const int FirstInGame = 14;
			public const int LoadGem = 15;
			public const int PreloadFirstWave = 16;
			public const int PreloadWave = 17;
			public const int CheckEnemyAttack = 18;
			public const int ReflectAttack = 19;
			public const int FillCrackInTimeEmptyCellThenCheckPath = 20;
			public const int FillCrackInTimeEmptyCellThenWaveInMoveTouch = 21;
			public const int WaveEarlyReaction = 22;

			// Where the wave states go next, by what happens there.
			public const int Play = CheckEnemyAttack;
			/// <summary>
			/// These reuse existing ids (Play is 18, OnTurn is 8), so a switch cannot list an alias
			/// and its state as separate cases.
			/// </summary>
			public const int OnTurn = GameOver;
			public const int KeepTouch = FillCrackInTimeEmptyCellThenWaveInMoveTouch;
			public const int Score = LeaveScene;
			public const int NoWork = PreloadWave;
		}
	}
}
