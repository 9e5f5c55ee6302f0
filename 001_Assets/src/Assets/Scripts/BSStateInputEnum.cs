// What a jump to a battle state asks of it (the first value of BSStateInput).
public enum BSStateInputEnum
{
	// Carry on with the next step.
	EXECUNEXT,
}
