using UnityEngine;
using GalriVo.UIFramework;

namespace GalriVo.GameStateFramework.LevelSceneState
{
	// What the end of a game (victory, game over) does to the pop-ups over the level: a level paused under a
	// dialog (the quit box of the back key) would not play its end, so those dialogs close and the level runs again.
	public static class PopupGameStatus
	{
		public static void OnVictoryStateEnterState()
		{
			ResumePausedLevel();
		}

		public static void OnGameOverStateHandleComplete()
		{
			ResumePausedLevel();
		}

		private static void ResumePausedLevel()
		{
			LevelScene scene = SceneManager.instance.currentScene as LevelScene;
			if (scene == null || Time.timeScale != 0f)
			{
				return;
			}

			while (UIDialog.DialogStack.Count > 0)
			{
				UIDialog.DialogStack.Peek().Destroy();
			}
			scene.Pause(false);
		}
	}
}
