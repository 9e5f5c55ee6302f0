namespace GalriVo.Utility.Tools
{
	// What a state machine hands to its states with a touch or a jump (LSStateInput, BSStateInput).
	public interface StateInput
	{
	}
}
