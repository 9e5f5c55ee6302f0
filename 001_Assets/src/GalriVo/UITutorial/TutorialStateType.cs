/*
 * Tutorial stages, valued 0 through 7 in declared order.
 */
namespace GalriVo.UITutorial
{
	public enum TutorialStateType
	{
		NONE = 0,
		IN_GAME_TUTORIAL,
        WELCOME,
        EPISODE_SELECT,
        TEAM_SELECT,
        TARDIS,
        HOME,
        COMPLETE,
        /// <summary>
        /// Aliases: none equals NONE (0), and DONE equals COMPLETE (7).
        /// </summary>
        none = NONE,
        DONE = COMPLETE,
	}
}
