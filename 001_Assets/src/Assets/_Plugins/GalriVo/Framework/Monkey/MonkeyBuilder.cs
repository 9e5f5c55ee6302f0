/*
 * Provides an in-game IMGUI panel for editing monkey tuning values while a LevelScene is paused.
 * openGUI copies the numeric fields of a MonkeyData into static string buffers, sets the enabled
 * flag and pauses the current LevelScene. onGUI, called on each GUI pass, draws labelled text
 * fields bound to those buffers. Pressing ENTER parses the buffers into
 * MonkeyController.monkeydata, marks it dirty, hides the panel and unpauses the scene. All state
 * is static, so the buffers and flag are shared by every caller.
 */
using UnityEngine;

namespace GalriVo.MonkeyFramework
{
	public class MonkeyData :GalriVo.GemFramework.GemPathData
	{
		public float Touch_Move_Speed;
		/// <summary>
		/// Set to true by the ENTER handler after new values are written. The shown code never
		/// clears it.
		/// </summary>
		public bool isDirty = false;
		public bool isFirstSetData = true;
	}

	public class MonkeyBuilder
	{
		public static void openGUI(bool isOpenGUI,MonkeyData data)
		{
			//Start GUI
			if(isOpenGUI ==true && data!=null)
			{
				maxPathLength = data.max_path_length.ToString();
				multiOrbBonus = data.multi_orb_bonus.ToString();
				comboBonus =data.combo_bonus.ToString();
				maxSolutionCount = data.max_solution_count.ToString();
				
				// Seven entries per colour, so Normal and Mass must each hold at least seven
				// values.
				for(int i=0;i<7;i++)
				{
					normal[i] = data.Normal[i].ToString();
					mass[i] = data.Mass[i].ToString();
				}
				touchMoveSpeed = data.Touch_Move_Speed.ToString();
			}
			// Set even when data is null, so the panel then shows whatever the buffers already
			// hold.
			isEnabled = isOpenGUI;
			
			// If the current scene is not a LevelScene, nothing is paused.
			LevelScene levelScene = SceneManager.instance.currentScene as LevelScene;
			if(levelScene != null)
			{
				levelScene.Pause(isOpenGUI);
			}

		}
		private static bool isEnabled = false;
		
		public static bool IsEnable
		{
			get
			{
				return isEnabled;
			}
		}
		
		public static string maxPathLength;
		public static string multiOrbBonus;
		public static string comboBonus;
		public static string maxSolutionCount;
		public static string[] normal = new string[7];
		public static string[] mass =new string[7];
		public static string touchMoveSpeed;

		public static void onGUI()
		{
			if(isEnabled == false) return;
			
			
			LevelScene levelScene = SceneManager.instance.currentScene as LevelScene;
			// The panel draws nothing outside a LevelScene, yet isEnabled stays true.
			if(levelScene == null) return;
			
			GUI.Box(new Rect(40,100,500,600),"Moneky Data");
			
			GUI.Label(new Rect(60,130,120,20),	"Max Path Length :" );
			maxPathLength = GUI.TextField(new Rect(190,130,50,20),maxPathLength);
			
			GUI.Label(new Rect(60,160,120,20),	"Multi Orb Bonus :" );
			multiOrbBonus = GUI.TextField(new Rect(190,160,50,20),multiOrbBonus);

			GUI.Label(new Rect(60,190,120,20),	"Combo Bonus :" );
			comboBonus = GUI.TextField(new Rect(190,190,50,20),comboBonus);
			
			GUI.Label(new Rect(60,220,120,20),	"Max Solution Count :" );
			maxSolutionCount = GUI.TextField(new Rect(190,220,50,20),maxSolutionCount);
			for(int i=0;i<7;i++)
			{
				// Rows step 20 pixels, so colour 1 sits at y=250 and colour 7 at y=370, just above
				// the touch speed row at 400.
				GUI.Label(new Rect(60,250+i*20,50,20),  	"Color["+(i+1)+"] :" );
				GUI.Label(new Rect(110,250+i*20,100,20),  	"Normal(3+)" );
				normal[i] = GUI.TextField(new Rect(220,250+i*20,50,20),normal[i]);
				GUI.Label(new Rect(280,250+i*20,100,20),  	"Mass(5+)" );
				mass[i] = GUI.TextField(new Rect(380,250+i*20,50,20),mass[i]);
			}
			
			GUI.Label(new Rect(60,400,120,20),	"Touch Move Speed :" );
			touchMoveSpeed = GUI.TextField(new Rect(190,400,50,20),touchMoveSpeed);
			
			if(GUI.Button(new Rect(60,590,100,50),"ENTER"))
			{
				// Buffers are parsed in this order. Text that does not parse throws at that field,
				// leaving later fields unchanged and the panel still open.
				MonkeyController.monkeydata.max_path_length = int.Parse(maxPathLength);
				MonkeyController.monkeydata.multi_orb_bonus = float.Parse(multiOrbBonus);
				MonkeyController.monkeydata.combo_bonus = float.Parse(comboBonus)	;
				MonkeyController.monkeydata.max_solution_count = int.Parse(maxSolutionCount)	;
				
				for(int i=0;i<7;i++)
				{
					MonkeyController.monkeydata.Normal[i] = float.Parse(normal[i]);
					MonkeyController.monkeydata.Mass[i] = float.Parse(mass[i]);
				}

				MonkeyController.monkeydata.Touch_Move_Speed = float.Parse(touchMoveSpeed);
				
				// A speed of zero or below, for example 0 or -2, is replaced by 0.1.
				if(MonkeyController.monkeydata.Touch_Move_Speed <= 0)
				{
					MonkeyController.monkeydata.Touch_Move_Speed = 0.1f;
				}
				
				MonkeyController.monkeydata.isDirty = true;
				
				isEnabled = false;
				levelScene.Pause(false);
			}
		}
	}

	public class MONKEY_CONFIG
	{
		public const float TOUCH_MOVE_SPEED =.05f;
	}



}
