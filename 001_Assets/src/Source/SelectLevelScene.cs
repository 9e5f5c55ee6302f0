/*
 * Shows a scrollable, indented list of levels read from level-flow content and opens the chosen
 * one. Start asks ContentManager for the level flow, and when the progress callback reports no
 * files left, setupGame flattens the level tree into levelList and builds one label per entry.
 * Touch moves drag levelsRoot up and down. Update keeps a released drag coasting, pulls the list
 * back into range through dragFixPosition, and attaches only the labels whose top lies on screen.
 * A short tap picks the label under the finger and switches to the team selection menu.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class SelectLevelScene : Scene, FMultiTouchableInterface
{
	public class LevelData
	{
		public uint id
		{
			get;
			set;
		}

		public string name
		{
			get;
			set;
		}

		public FLabel label
		{
			get;
			set;
		}
	}

	private List<FLabel> levelLabels = new List<FLabel>();

	protected FContainer levelsRoot;

	protected float totalMove;
	protected float lastMove;

	protected Vector2 levelScrollerPos;
	protected Rect levelScrollerSize;
	protected float levelScrollerContentHeight;

	protected List<LevelData> levelList;

	public SelectLevelScene()
		: base()
	{
		float topBarHeight = 120f;

		// The scroller's top edge sits 120 units below the screen top. levelsRoot is placed here,
		// and labels run downward from it with negative y.
		levelScrollerPos = new Vector2(10, Futile.screen.height - topBarHeight);
		levelScrollerSize = new Rect(0, 0, Futile.screen.width, Futile.screen.height - topBarHeight);

		levelList = new List<LevelData>();
	}
	
	#region GUI
	/// <summary>
	/// Static so that the static onGUI can tell whether this scene is on stage; the stage handlers
	/// set and clear it.
	/// </summary>
	protected static bool isStart = false;

	public static void onGUI()
	{
		if(isStart == false)
			return;
		
		if (GUI.Button(new Rect(200, 0, 120, 50), "check update"))
		{
			// The patch scene returns to a new level list after its update check.
			PatchScene.nextScene = new SelectLevelScene();
			SceneManager.instance.goScene(new PatchScene());
		}
	}
	#endregion
	
	#region scene method
	public override void HandleAddedToStage()
	{
		isStart = true;

		Futile.touchManager.AddMultiTouchTarget(this);
		Futile.instance.SignalUpdate += Update;
		
		base.HandleAddedToStage();
	}
	
	public override void HandleRemovedFromStage()
	{
		isStart = false;

		Futile.touchManager.RemoveMultiTouchTarget(this);
		Futile.instance.SignalUpdate -= Update;
		
		base.HandleRemovedFromStage();
	}
	
	public override void Start()
	{
		SceneManager.instance.setSceneAlign(SceneManager.SceneHorizonalAlign.Center,
		                                    SceneManager.SceneVerticalAlign.Center);

		loadLevelFlow();
	}

	#endregion
	
	#region load
	protected void loadLevelFlow()
	{
		ContentManager.notifyProgress += loadLevelFlowProgress;	
		
		ContentManager.instance.addLoadFile(1, ContentType.LevelFlow, true);
		
		ContentManager.instance.load(false, true);
	}
	
	protected void loadLevelFlowProgress(int remainCount, string file)
	{
		if(remainCount == 0)
		{
			// Unsubscribing before setup means setup runs only once on this static event.
			ContentManager.notifyProgress -= loadLevelFlowProgress;
			
			setupGame();
		}
	}
	
	protected void setupGame()
	{
		LevelFlowContent levels = (LevelFlowContent)ContentManager.instance.findContent(1, ContentType.LevelFlow);


		levelList.Clear();
		addLevelFromLevelData(levels.level_flow, string.Empty);




		levelsRoot = new FContainer();
		levelsRoot.x = levelScrollerPos.x;
		levelsRoot.y = levelScrollerPos.y;
		AddChild(levelsRoot);


		levelScrollerContentHeight = 0;
		float distance = 40f;
		float y = 0f;
		for(int i=0; i<levelList.Count; i++)
		{
			LevelData item = levelList[i];

			FLabel label = new FLabel("FontNicotine40", item.name);

			label.anchorX = 0;
			label.anchorY = 1;
			label.x = 0f;
			label.y = y;
			// Each label's top sits one label height plus 40 below the previous one; with 40-high
			// labels, y goes 0, -80, -160.
			y = y - label.textRect.height - distance;
			item.label = label;

			// Labels start out detached; Update adds the ones on screen to levelsRoot.
			levelLabels.Add(label);
		}
		// With three 40-high labels, y ends at -240, giving a content height of 280.
		levelScrollerContentHeight = -y + distance;
	}
	
	protected void addLevelFromLevelData(LevelFlowContent.Level level, string space)
	{
		if(level.levels == null)
		{
			return;
		}
		
		for(int i=0; i<level.levels.Count; i++)
		{
			LevelFlowContent.Level item = level.levels[i];
			
			// Children follow their parent depth first, with four more spaces of indent per level.
			// The node passed in is not listed itself.
			addLevelData(item.id, space + item.id + " : " + item.getDisplayName());
			
			addLevelFromLevelData(item, space + "    ");
		}
	}

	protected void addLevelData(uint id, string name)
	{
		LevelData data = new LevelData();

		data.id = id;
		data.label = null;
		data.name = name;

		levelList.Add(data);
	}
	#endregion

	public override void Update()
	{
		// the level list is not set up until the level flow is loaded
		if(levelsRoot == null)
			return;

		// process drag move
		if(Mathf.Approximately(Mathf.Abs(totalMove), 0) == false)
		{
			// While totalMove is nonzero, each frame adds the last drag delta again and shrinks it
			// by 1%, so a released list coasts to a stop.
			levelsRoot.y += lastMove;
			lastMove *= 0.99f;		
			
			dragFixPosition();
		}

		// remove out of screen label from stage
		int childCount = levelsRoot.GetChildCount();
		// Walks backwards because RemoveChild shrinks the child list during the loop.
		for(int i=childCount - 1; i>=0; i--)
		{
			FLabel label = levelsRoot.GetChildAt(i) as FLabel;
			Vector2 p = levelsRoot.LocalToStage(label.GetPosition());
			if(p.y < 0 || p.y > Futile.screen.height)
			{
				levelsRoot.RemoveChild(label);
				if(!levelLabels.Contains(label))
					levelLabels.Add(label);
			}
		}

		// add in screen label to stage
		for(int i=0; i<levelLabels.Count; i++)
		{
			FLabel label = levelLabels[i];
			Vector2 p = levelsRoot.LocalToStage(label.GetPosition());
			if(p.y >= 0 && p.y <= Futile.screen.height)
			{
				levelsRoot.AddChild(label);
			}
		}
	}
	
	protected void dragFixPosition()
	{
		// The tween config is borrowed from the factory and handed back at the end.
		GoTweenConfig config = GalriVo.Utility.GoKitTween.Factory.PopConfig();
		
		// The list was pulled below its start, past the top, so it tweens back to the start.
		if(levelsRoot.y < levelScrollerPos.y)
		{      
			GalriVo.Utility.GoKitTween.Factory.CreateGoTo(levelsRoot, 0.1f, config.floatProp("y", levelScrollerPos.y));
		}
		else if(levelsRoot.y - levelScrollerContentHeight > levelScrollerPos.y - levelScrollerSize.height)
		{
			// When the content is shorter than the view, it snaps to the top. Otherwise its bottom
			// is lined up with the bottom of the view.
			if(levelScrollerContentHeight <= levelScrollerSize.height)
			{
				GalriVo.Utility.GoKitTween.Factory.CreateGoTo(levelsRoot, 0.1f, config.floatProp("y", levelScrollerPos.y));
			}
			else
			{
				GalriVo.Utility.GoKitTween.Factory.CreateGoTo(levelsRoot, 0.1f, config.floatProp("y", levelScrollerPos.y - levelScrollerSize.height + levelScrollerContentHeight));
			}
		}
		
		GalriVo.Utility.GoKitTween.Factory.PushConfig(config);
	}
	
	public void HandleMultiTouch(FTouch[] touches)
	{
		foreach(FTouch touch in touches)
		{
			if(touch.phase == TouchPhase.Began)
			{
				// totalMove adds up the absolute vertical travel of the touch, which tells a tap
				// from a drag.
				totalMove = 0f;
			}
			else if(touch.phase == TouchPhase.Ended)
			{
				// Up to 3 units of travel counts as a tap.
				if(Mathf.Abs(totalMove) <= 3f)
				{
					totalMove = 0f;
					
					foreach(LevelData dataItem in levelList)
					{
						// Hit-tests in each label's local space; it relies on every label having
						// been set in setupGame.
						Vector2 p = dataItem.label.StageToLocal(touch.position);
						if(dataItem.label.textRect.Contains(p))
						{
							// id = 0, is root id,not selectable;
							if(dataItem.id == 0)
							    break;

							UserData.Instance.data.currentLevel = dataItem.id;
							
							MainFrameScene mainScene = new MainFrameScene();
							SceneManager.instance.goScene(mainScene);
							mainScene.SwitchContentView(new SelectTeamMenu(mainScene), false);
							mainScene.HideSlidingMenu();
							mainScene.EnableSlidingMenu(false);

							break;
						}
					}
				}
				else
				{
					dragFixPosition();
					
					// Doubling keeps totalMove nonzero so that Update goes on coasting after
					// release.
					totalMove *= 2f;
				}
			}
			else if(touch.phase == TouchPhase.Moved)
			{
				totalMove += System.Math.Abs(touch.deltaPosition.y);
				
				lastMove = touch.deltaPosition.y;
				
				levelsRoot.y += lastMove;
			}
		}
	}
}
