namespace GalriVo.UIFramework
{
	// The first welcome window's tutorial steps, numbered as the save's Data.UITutorialState (0 to 7, the values of
	// TutorialStateType): the back key acts in each of them (UIBackButtonManager); a tutorial screen that must not
	// be left disables the key itself.
	public static class UIWelcomeWnd
	{
		public enum TutorialStep
		{
			Tutorial_Status_BackSound = 0,
			Tutorial_Status_Goto_Powerun_1 = 1,
			Tutorial_Status_Goto_Powerun_2 = 2,
			Tutorial_Status_Set_Powerun = 3,
			Tutorial_Status_Goto_Client = 4,
			Tutorial_Status_Install_Client = 5,
			Tutorial_Status_Mask = 6,
			Tutorial_Status_Setting = 7,
		}
	}
}
