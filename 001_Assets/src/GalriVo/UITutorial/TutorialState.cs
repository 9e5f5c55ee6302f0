namespace GalriVo.UITutorial
{
	// The UI tutorial's progress as the save keeps it (Data.UITutorialState), named as the team menu reads it.
	public enum TutorialState
	{
		// The tutorial guides the first team selection.
		TeamSelect = (int)TutorialStateType.TEAM_SELECT,
	}
}
