// The stage a battle state is entered at (the first value of BSStateInput).
public enum BSStageType
{
	/// <summary>
	/// The only stage; as the first member its value is 0.
	/// </summary>
	REWARDSTAGE_REWARD,
}
