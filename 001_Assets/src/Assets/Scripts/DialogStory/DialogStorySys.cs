/*
 * Runs the single active dialog story. setupDialogStory builds the story and its text and skip
 * windows, and TriggerDialogStory starts a script step. Update then advances through
 * DialogAction.scripts by creating each step's action, running it and leaving the previous one.
 * The shared state is the story EID, the current index, a one-shot index offset and the running
 * action. isLockGamePlayTouch stays true while a story is in progress.
 */
using System;
using GalriVo.Utility;
using GalriVo.Utility.Tools;
using GalriVo.DialogStoryFramework;
using GalriVo.DialogStoryComponents;
using GalriVo.ComponentSys;
using GalriVo.UIFramework;

namespace GalriVo.DialogStoryFramework
{
	/// <summary>
	/// DialogStory Serivce
	/// </summary>
	public class DialogStorySys : Singleton<DialogStorySys>
	{
		/// <summary>
		/// Settings for RunSkip: jumpScriptTag is looked up in DialogAction.tagview, and the two
		/// flags decide whether the text window and the layer sprites are hidden on a skip.
		/// </summary>
		public class SkipData
		{
			public int jumpScriptTag = 0;
			public bool isCloseWnd = true;
			public bool isCloseSprite = true;
		}

		UInt32				_currDialogStoryEID = 0;
		/// <summary>
		/// A value of -1 means no step has run yet, so the first advance by 1 lands on script 0.
		/// </summary>
		Int32				_currScriptIndex = -1;
		/// <summary>
		/// Added once to the next computed index, then reset to 0 by setScriptInitialization.
		/// </summary>
		Int32				_offsetScriptIndex = 0; // if offset script ,please change it.
		BaseDialogStoryAction _currRunAction = null;
		private SkipData	_skipdata = new SkipData();
		private bool		_isSetupStory = false;
		private bool		_isShowText = false;
		public bool			isRunSkipMessageBox = false;
		public DialogStoryFormual dialogStoryFormula = new DialogStoryFormual();

		public bool isReadyRunStory { get; private set; }
		public bool isLockGamePlayTouch { get; private set; }
		public bool isWaitEnemyAttack { get; set; }

		public UInt32 EID{
			get{
				return _currDialogStoryEID;
			}
		}

		public Int32 offsetScriptIndex
		{
			get{
				return _offsetScriptIndex;
			}
			set{
				_offsetScriptIndex = value;
			}
		}

		public DialogStorySys()
		{
			isLockGamePlayTouch = false;
		}

		public void SetSkipData(SkipData data)
		{
			if (null != data)
			{
				_skipdata = data;
			}
		}
 
		#region Interface for DialogStory

		public Boolean CheckVersion()
		{
			string[] xmlstr = "1.0.0.0".Split('.');
			string[] vstr = DialogStoryManager.Instance.GetEnitybyEID<DialogStory>(_currDialogStoryEID).version.Split('.');
			if (xmlstr.Length != vstr.Length)
			{
				return false;
			}
			bool re = true;
			for (int i = 0; i < xmlstr.Length; ++i)
			{
				DebugUtils.Log("[" + i + "] xmlVersion :" + vstr[i] + " nowVersion :" + xmlstr[i]);
				if (Int32.Parse(vstr[i]) < Int32.Parse(xmlstr[i]))
				{
					return true;
				}
				else
				{
					re &= (vstr[i] == xmlstr[i]);
				}
			}
			return re;
		}

		/// <summary>
		/// Leaves the running action first so that its SynchronousUpdate handler is removed from
		/// the update signal.
		/// </summary>
		public override void Release ()
		{  
			if (null != _currRunAction)
			{
				_currRunAction.Leave();
			}
			
			base.Release ();
		}

		public void InitDialogStory(UInt32 storyID, UInt32 sceneID)
		{
			setupDialogStory(storyID, sceneID);
		}

		public void InitDialogStoryAndRun(UInt32 storyID, UInt32 sceneID)
		{
			setupDialogStory(storyID, sceneID);
			DebugUtils.Log("storyID :" + storyID + " sceneID:" + sceneID);
			bool isShowText = true;
			if (null != DialogStoryManager.Instance.GetEnitybyEID<DialogStory>(_currDialogStoryEID))
			{
				isShowText = DialogStoryManager.Instance.GetEnitybyEID<DialogStory>(_currDialogStoryEID).InitShowText;
			}
			TriggerDialogStory(isShowText);
		}

		public void UninstallDialogStory()
		{
			if (null != _currRunAction)
			{
				_currRunAction.Leave();
			}
			DialogStoryManager.Instance.DestroyDialogStory(_currDialogStoryEID);
			_isSetupStory = false;
			_currScriptIndex = -1;
			_currRunAction = null;
		}

		/// <summary>
		/// Does nothing until setup has succeeded. The flags are set only when the step starts, and
		/// Update then shows the text window once if showtext is true.
		/// </summary>
		public void TriggerDialogStory(bool showtext = true, Int32 addNumber = 1)
		{
			if (false == _isSetupStory)
			{
				return;
			}
			DebugUtils.Log("TriggerDialogStory");
			if (setScriptInitialization(addNumber))
			{
				isReadyRunStory = true;
				isLockGamePlayTouch = true;
				_isShowText = showtext;
				isWaitEnemyAttack = true;
			}
		}

		/// <summary>
		/// Returns true while the current step keeps running and false when nothing runs or the
		/// story ends. When the story ends, it hides both windows and sends the closed command
		/// once.
		/// </summary>
		public bool Update()
		{
			if (null == _currRunAction)
			{
				return false;
			}

			if (false == _isSetupStory)
			{
				return false;
			}

			if (isReadyRunStory){
				isReadyRunStory = false;
			}

			if (_isShowText)
			{
				_isShowText = false;
				ShowDialogStoryWnd();
			}

			// After the story has ended, or after a skip found no step to start, updates stop here
			// without touching the action.
			if (false == isLockGamePlayTouch)
			{
				return false;
			}

			// The next script starts before AsynchronousUpdate, so that call reaches the new
			// action. Running past the last script ends the story.
			if (_currRunAction.ShouldChangeAction())
			{
				DebugUtils.Log("Update setScriptInitialization");
				if (!setScriptInitialization(1))
				{
					isLockGamePlayTouch = false;
					CloseDialogStoryWnd();
					CloseSkipButton();
					CheckDialogStoryClosed();
					return false;
				}
			}

			if (_currRunAction.AsynchronousUpdate())
			{
				return true;
			}
			else
			{
				isLockGamePlayTouch = false;
				CloseDialogStoryWnd();
				CloseSkipButton();
				CheckDialogStoryClosed();
				return false;
			}
		}

		public void HandleTouch(FTouch touch)
		{
			DebugUtils.Log("HandleTouch in DialogStorySys");
			if (false == _isSetupStory)
			{
				return;
			}

			if (null != _currRunAction)
			{
				_currRunAction.TouchEvent(touch);
			}
		}
		#endregion

		#region script Suppported
		/// <summary>
		/// Returns the distance from index to the script registered for tag: a tag at 7 with index
		/// 3 gives 4. Asserts that the story and the tag exist.
		/// </summary>
		public Int32 GetOffsetScriptIndexByTag(Int32 tag, Int32 index)
		{
			DialogAction daction = DialogStoryManager.Instance.GetEnitybyEID<DialogAction>(_currDialogStoryEID);
			DebugUtils.Assert(null != daction, "something happend");
			DebugUtils.Assert(daction.tagview.ContainsKey(tag), "should found tag");
			return daction.tagview[tag] - index;
		}
		#endregion

		#region private method

		/// <summary>
		/// The next index is current + addNumber + offset, clamped to at least 0: from the start,
		/// -1 + 1 gives 0, and at step 2 with offset 3 it gives 6. Returns false when the index
		/// equals the script count or when the new action's Start fails, keeping the current
		/// action.
		/// </summary>
		private bool setScriptInitialization(Int32 addNumber = 1)
		{
			// get DStoryAction
			DialogAction daction = DialogStoryManager.Instance.GetEnitybyEID<DialogAction>(_currDialogStoryEID);

			Int32 index = _currScriptIndex + addNumber + _offsetScriptIndex;
			if (index < 0)
			{
				index = 0;
			}

			// offsetScriptIndex must is 0
			_offsetScriptIndex = 0;
			
			// when Action should be changed, but no any Action
			if (daction.scripts.Count == index)
			{
				return false;
			}

			string name = daction.scripts[index].Name;
			BaseDialogStoryAction action = DialogStoryActionCreate.GetAction(name, _currDialogStoryEID, index);
			DebugUtils.Assert(null != action, "no found Action : " + name);
			// The old action is left only after the new one has started, so a failed Start keeps
			// the old one running.
			if (action.Start())
			{
				// To next action , leave the first action.
				if (null != _currRunAction)
				{
					_currRunAction.Leave();
				}
				_currRunAction = action;
				_currScriptIndex = index;
				return true;
			}
			else
			{
				return false;
			}
		}

		public void ShowDialogStoryWnd()
		{
			UInt32 ceid = DialogStoryManager.Instance.GetEnitybyEID<DialogBackground>(_currDialogStoryEID).WndEID;
			DWUIManager.Instance.FindWndInstance(ceid).visable = true;
			((Wnds)DWUIManager.Instance.FindWndInstance(ceid)).text.text = String.Empty;
		}

		public void CloseDialogStoryWnd()
		{
			UInt32 ceid = DialogStoryManager.Instance.GetEnitybyEID<DialogBackground>(_currDialogStoryEID).WndEID;
			DWUIManager.Instance.FindWndInstance(ceid).visable = false;
			((Wnds)DWUIManager.Instance.FindWndInstance(ceid)).text.text = String.Empty;
		}

		public void ShowSkipButton()
		{
			UInt32 ceid = DialogStoryManager.Instance.GetEnitybyEID<SkipButton>(_currDialogStoryEID).WndEID;
			DWUIManager.Instance.FindWndInstance(ceid).visable = true;
		}

		public void CloseSkipButton()
		{
			UInt32 ceid = DialogStoryManager.Instance.GetEnitybyEID<SkipButton>(_currDialogStoryEID).WndEID;
			DWUIManager.Instance.FindWndInstance(ceid).visable = false;
		}

		/// <summary>
		/// Each trigger sets isWaitEnemyAttack, so the command is sent at most once per triggered
		/// run.
		/// </summary>
		private void CheckDialogStoryClosed()
		{
			if (isWaitEnemyAttack)
			{
				isWaitEnemyAttack = false;
				// let attacked enemy to do sth
				 GMTool.HandleSingleCommand("CheckDialogStoryClosed", new string[0]);
			}
		}

		/// <summary>
		/// Uninstalls any earlier story first. Each early return leaves _isSetupStory false, so
		/// TriggerDialogStory, Update and HandleTouch then do nothing.
		/// </summary>
		private void setupDialogStory(UInt32 storyID, UInt32 sceneID)
		{
			if (_isSetupStory)
			{
				UninstallDialogStory();
			}

			_currDialogStoryEID = DialogStoryBuilder.Instance.CreatDialogStory(storyID, sceneID);
			if (_currDialogStoryEID == 0)
			{
				return;
			}

			// CheckVersion
			if (false == CheckVersion())
			{
				return;
			}

			// Init Window
			UInt32 ceid = DialogStoryManager.Instance.GetEnitybyEID<DialogBackground>(_currDialogStoryEID).WndEID;
			DebugUtils.Log("WndEID:" + ceid);
			// A WndEID of 0 means there is no window yet, so one is built from WID on the level's
			// dialog layer and given an empty label anchored at its left top.
			if (ceid == 0)
			{
				uint winid = DialogStoryManager.Instance.GetEnitybyEID<DialogBackground>(_currDialogStoryEID).WID;
				LevelScene lscene = SceneManager.instance.currentScene as LevelScene;
				ceid = UIBuilder.CreateUI(winid, lscene.DialogLayer);
				if (ceid == 0)
				{
					return;
				}

				DialogStoryManager.Instance.GetEnitybyEID<DialogBackground>(_currDialogStoryEID).WndEID = ceid;

				FLabel label = new FLabel("FontDroid32",string.Empty);
				label.x = 100;
				label.y = 250;
				label.sortZ = 778;
				label.anchorX = 0f;
				label.anchorY = 1f;
				((Wnds)(DWUIManager.Instance.FindWndInstance(ceid))).AddText(label);
			}
			
			UInt32 neid = DialogStoryManager.Instance.GetEnitybyEID<SkipButton>(_currDialogStoryEID).WndEID;
			if (neid == 0)
			{
				uint winid = DialogStoryManager.Instance.GetEnitybyEID<SkipButton>(_currDialogStoryEID).WID;
				LevelScene lscene = SceneManager.instance.currentScene as LevelScene;
				neid = UIBuilder.CreateUI(winid, lscene.DialogLayer);
				if (neid == 0)
				{
					return;
				}

				DialogStoryManager.Instance.GetEnitybyEID<SkipButton>(_currDialogStoryEID).WndEID = neid;
			}

			DWUIManager.Instance.FindWndInstance(ceid).visable = false;
			DWUIManager.Instance.FindWndInstance(neid).visable = false;
			_isSetupStory = true;
		}
		#endregion

		#region SkipMessageBox

		/// <summary>
		/// Opens a yes/no box on the level's topmost layer; isRunSkipMessageBox is set while it is
		/// open and cleared by either answer.
		/// </summary>
		public void RunSkip()
		{
			isRunSkipMessageBox = true;
			
			if (UserData.Instance.data.UITutorialState == 1)
					UIBackButtonManager.EnableBackButton(true);
				
			UIMessageBox messageBox = new UIMessageBox("Do you really want to skip the story?", UIMessageBox.ShowButton.YesNo);
			messageBox.SetOnYES(delegate(UIObject obj)  
			{
				if (UserData.Instance.data.UITutorialState == 1)
					UIBackButtonManager.EnableBackButton(false);
				
				Int32 offsetindex = GetOffsetScriptIndexByTag(_skipdata.jumpScriptTag, _currScriptIndex);
				// A tag at or before the current step gives 0 or less, so the skip is refused.
				if (offsetindex <= 0)
				{
					isRunSkipMessageBox = false;
					DebugUtils.LogWarning("Skip can't jump Number["+offsetindex+"]");
					return;
				}

				if (_skipdata.isCloseWnd)
				{
					CloseDialogStoryWnd();
				}
				if (_skipdata.isCloseSprite)
				{
					DialogStoryManager.Instance.GetEnitybyEID<DSSpriteInLayer>(_currDialogStoryEID).CloseAllSprite();
				}


				// One is subtracted because setScriptInitialization adds 1: with current index 3
				// and the tag at 7, the next index is 3 + 1 + 3 = 7.
				_offsetScriptIndex = offsetindex - 1;
				// If the tagged step cannot start, the lock is released and Update stops
				// advancing.
				if (!setScriptInitialization(1))
				{
					isLockGamePlayTouch = false;
				}
				CloseSkipButton();
				isRunSkipMessageBox = false;
			});
			
			messageBox.SetOnNO(delegate(UIObject obj) 
			{
				if (UserData.Instance.data.UITutorialState == 1)
					UIBackButtonManager.EnableBackButton(false);
				
				isRunSkipMessageBox = false;
			});
			
			LevelScene lscene = SceneManager.instance.currentScene as LevelScene;
			if(lscene != null)
			{
				messageBox.TargetContainer = lscene.topMostLayer;
				messageBox.MoveToFront();
				messageBox.Start(false, false);
			}
			
		}
		
		#endregion
	}
}
