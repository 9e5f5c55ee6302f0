namespace GalriVo.UITutorial
{
	// The UI tutorial's progress as the save keeps it (Data.UITutorialState), named as the main menu reads it.
	public enum UITutorialState
	{
		// The tutorial is over: the player chooses and plays levels freely.
		PlayLevel = (int)TutorialStateType.COMPLETE,
	}
}
