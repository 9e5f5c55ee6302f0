// How a battle ended (the second value of BSStateInput when it is settled).
public enum GameResult
{
	/// <summary>
	/// The only result; as the first member it has value 0, so a default GameResult is a loss.
	/// </summary>
	PlayerLoss,
}
