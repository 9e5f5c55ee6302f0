using System.Collections.Generic;
using UnityEngine;
using GalriVo.DialogStoryFramework;
using GalriVo.GemFramework;
using GalriVo.Utility.Tools;

namespace GalriVo.MonkeyFramework
{
	// The auto-play "monkey" of a level. While enabled it plays by itself: in the touch state it drags the best
	// path GemPathUtility finds with monkeydata's weights, through the level's own touch handlers (down on the
	// first gem, a move onto each next cell every Touch_Move_Speed seconds, up at the end), and it taps the
	// dialog stories on.
	public class MonkeyController
	{
		private const float DialogTouchInterval = 1.0f;

		private static MonkeyData m_MonkeyData = new MonkeyData();

		private GemPathUtility.Solution m_Solution;
		private GemPathUtility.Cursor m_Cursor;
		private int m_Step;
		private FTouch m_Touch;
		private float m_NextStepTime;
		private float m_NextDialogTouchTime;

		public static bool IsEnabled { get; set; }

		// Set from the debug menu for the menus around the level.
		public static bool RandomizeDoctors { get; set; }
		public static bool RandomizeCompanions { get; set; }
		public static bool PlaySameLevel { get; set; }

		// The path search's weights and the drag speed, which MonkeyBuilder's panel edits.
		public static MonkeyData monkeydata
		{
			get
			{
				if (m_MonkeyData.isFirstSetData)
				{
					SetDefaultData(m_MonkeyData);
				}
				return m_MonkeyData;
			}
		}

		// Called each frame of the level's touch state.
		public void Update()
		{
			LevelScene scene = SceneManager.instance.currentScene as LevelScene;
			if (!IsEnabled || scene == null)
			{
				m_Solution = null;
				return;
			}
			if (Time.time < m_NextStepTime)
			{
				return;
			}
			m_NextStepTime = Time.time + monkeydata.Touch_Move_Speed;

			if (m_Solution == null)
			{
				StartDrag(scene);
			}
			else if (scene.TouchState != 1)
			{
				// The level ended the drag itself (its move time ran out).
				m_Solution = null;
			}
			else if (m_Step < m_Solution.path.Count)
			{
				Step(m_Solution.path[m_Step]);
				m_Step++;
				m_Touch.position = scene.PositionGem(m_Cursor.col, m_Cursor.row);
				m_Touch.phase = TouchPhase.Moved;
				scene.HandleSingleTouchMoved(m_Touch);
			}
			else
			{
				m_Touch.phase = TouchPhase.Ended;
				scene.HandleSingleTouchEnded(m_Touch);
				m_Solution = null;
			}
		}

		// Called each frame of the states that wait on a dialog story.
		public void TouchDialog()
		{
			if (!IsEnabled || Time.time < m_NextDialogTouchTime)
			{
				return;
			}
			DialogStorySys dialogStory = Singleton<DialogStorySys>.Instance;
			if (!dialogStory.isLockGamePlayTouch)
			{
				return;
			}
			m_NextDialogTouchTime = Time.time + DialogTouchInterval;

			FTouch touch = new FTouch();
			touch.position = new Vector2(SceneManager.DesignWidth / 2f, SceneManager.DesignHeight / 2f);
			touch.phase = TouchPhase.Began;
			dialogStory.HandleTouch(touch);
		}

		// From the episode list a monkey-played win comes back to: the next open level (the same one when PlaySameLevel),
		// the doctor and the companions of its team picked at random from the bag where set, then Play.
		public static void PlayNext(EpisodeMenu menu)
		{
			if (!PlaySameLevel)
			{
				UserData.Instance.data.currentLevel = menu.GetLatestUnlockedLevel();
			}
			menu.SwitchToTeamSelectionMenu(true);

			uint[] team = UserData.Instance.data.team_data.SpecialTeam;
			BagData bag = UserData.Instance.data.bag_data;
			if (RandomizeDoctors)
			{
				PickAtRandom(team, 0, 1, bag.DoctorUnit);
			}
			if (RandomizeCompanions)
			{
				PickAtRandom(team, 1, team.Length, bag.CompanionUnit);
			}
			TeamSelectionMenu teamMenu = ((MainFrameScene)SceneManager.instance.currentScene).ActiveContentView as TeamSelectionMenu;
			teamMenu.OnPlay(null);
		}

		// The team's filled slots from first to end (not included) get units of the list, each once.
		private static void PickAtRandom(uint[] team, int first, int end, List<UnitData> units)
		{
			List<UnitData> left = new List<UnitData>(units);
			for (int i = first; i < end && left.Count > 0; i++)
			{
				if (team[i] != 0)
				{
					int pick = Random.Range(0, left.Count);
					team[i] = left[pick].id;
					left.RemoveAt(pick);
				}
			}
		}

		private void StartDrag(LevelScene scene)
		{
			monkeydata.isDirty = false;
			List<GemPathUtility.Solution> solutions = new GemPathUtility(monkeydata).Solve_Board(DWGemManager.Instance.gemBoard.Gems());
			if (solutions.Count == 0)
			{
				return;
			}

			m_Solution = solutions[0];
			m_Cursor = m_Solution.init_cursor;
			m_Step = 0;
			m_Touch = new FTouch();
			m_Touch.position = scene.PositionGem(m_Cursor.col, m_Cursor.row);
			m_Touch.phase = TouchPhase.Began;
			if (!scene.HandleSingleTouchBegan(m_Touch))
			{
				m_Solution = null;
			}
		}

		private void Step(GemBoard.Direction direction)
		{
			switch (direction)
			{
				case GemBoard.Direction.Left:
					m_Cursor.col--;
					break;
				case GemBoard.Direction.Right:
					m_Cursor.col++;
					break;
				case GemBoard.Direction.Up:
					m_Cursor.row++;
					break;
				case GemBoard.Direction.Down:
					m_Cursor.row--;
					break;
			}
		}

		private static void SetDefaultData(MonkeyData data)
		{
			data.isFirstSetData = false;
			data.max_path_length = 10;
			data.multi_orb_bonus = 0.25f;
			data.combo_bonus = 0.25f;
			data.max_solution_count = (int)(DWGemManager.BOARD_COLUMNS * DWGemManager.BOARD_ROWS * 8);
			data.Normal = new float[7];
			data.Mass = new float[7];
			for (int i = 0; i < 7; i++)
			{
				data.Normal[i] = 1f;
				data.Mass[i] = 3f;
			}
			data.Touch_Move_Speed = MONKEY_CONFIG.TOUCH_MOVE_SPEED;
		}
	}
}
