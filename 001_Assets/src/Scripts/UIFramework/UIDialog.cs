/*
 * A base dialog kept in one static stack ordered by priority, where a dialog goes below any
 * dialogs of strictly higher priority. Start inserts the dialog, registers it for single touches
 * and calls OnStart. Only the top dialog handles touches or can Destroy itself. Destroy pops it,
 * unregisters it, and runs OnDestroy followed by the optional callback. Subclasses set m_Priority
 * before Start and override OnStart, the auto-scale hooks and OnDestroy.
 */
using System.Collections.Generic;

namespace GalriVo.UIFramework
{
	public class UIDialog : UIFrame
	{
		public delegate void Action();
		protected enum DialogPriority
		{
			Lowest = 0,
			Medium = 50,
			Heighest = 99
		};

		private Action m_OnDestory;
		protected int m_Priority;
		protected bool m_AutoScaleYAxis;
		protected bool m_AutoScaleXAxis;

		public UIDialog()
			: base()
		{
			m_Priority = (int)DialogPriority.Medium;
		}

		static private System.Collections.Generic.Stack<UIDialog> m_DialogStack = new System.Collections.Generic.Stack<UIDialog>();
		static public System.Collections.Generic.Stack<UIDialog> DialogStack { get { return m_DialogStack; } }

		public void Start(bool auto_scale_y = false, bool auto_scale_x = false)
		{
			// Starting a dialog that is already on the stack does nothing, so OnStart runs once
			// per stay on the stack.
			if (!m_DialogStack.Contains(this))
			{
				// A dialog goes on top unless the current top has strictly higher priority; a
				// dialog of equal priority is pushed on top.
				if (m_DialogStack.Count > 0 && (m_DialogStack.Peek()).m_Priority > m_Priority)
				{
					InsertDialogIntoStackList();
				}
				else
				{
					m_DialogStack.Push(this);
				}

				Futile.touchManager.AddSingleTouchTarget(this);

				m_AutoScaleYAxis = auto_scale_y;
				m_AutoScaleXAxis = auto_scale_x;

				OnStart();
			}
		}

		/// <summary>
		/// Pops every higher-priority dialog into a temporary stack, pushes this one, then pushes
		/// them back in their original order. Example: a stack of 50, 99, 99 (bottom to top) plus a
		/// new 50 gives 50, 50, 99, 99.
		/// </summary>
		private void InsertDialogIntoStackList()
		{
			Stack<UIDialog> tmpStack = new Stack<UIDialog>(2);
			while (m_DialogStack.Count > 0 && (m_DialogStack.Peek()).m_Priority > m_Priority)
			{
				tmpStack.Push(m_DialogStack.Pop());
			}
			m_DialogStack.Push(this);
			while (tmpStack.Count > 0)
			{
				m_DialogStack.Push(tmpStack.Pop());
			}
		}

		public virtual void HandleOnBackButtonUp()
		{
			Destroy();
		}
		protected virtual void OnStart()
		{
			if (m_AutoScaleXAxis == true)
			{
				DialogAutoScaleXAxis();
			}

			if (m_AutoScaleYAxis == true)
			{
				DialogAutoScaleYAxis();
			}
		}

		protected virtual void DialogAutoScaleXAxis()
		{
		}

		protected virtual void DialogAutoScaleYAxis()
		{
		}

		public void Destroy()
		{
			// Only the top dialog can be destroyed; any other call just logs an error, so dialogs
			// must close from the top down.
			if (CheckExecuteCondition())
			{
				m_DialogStack.Pop();
				Futile.touchManager.RemoveSingleTouchTarget(this);
				// OnDestroy runs after the pop, so inside it the stack already shows the next
				// dialog on top.
				OnDestroy();
				if (m_OnDestory != null)
				{
					m_OnDestory();
				}
			}
			else
			{
				GalriVo.Utility.DebugUtils.LogError("ERROR!! Please check dialog's destroy sequence!");
			}
		}

		public void SetOnDestoryCallback(Action func)
		{
			m_OnDestory = func;
		}

		protected virtual void OnDestroy()
		{
		}

		private bool CheckExecuteCondition()
		{
			return m_DialogStack.Count > 0 && (m_DialogStack.Peek()) == this;
		}

		override public bool HandleSingleTouchBegan(FTouch touch)
		{
			// A dialog that is not on top declines the touch by returning false.
			if (!CheckExecuteCondition())
			{
				return false;
			}

			UnityEngine.Vector2 position = new UnityEngine.Vector2(touch.position.x, touch.position.y);
			List<UIObject> touchList = new List<UIObject>();
			PickTest(position, touchList);

			if (touchList.Count > 0)
			{
				// The last picked object receives the touch-began event and becomes the focused
				// object, held through a weak reference.
				UIObject curTarget = touchList.GetLastObject();

				curTarget.DispatchEvent(new UIMouseEvent(UIMouseEvent.MouseStates.TouchBegan, position));

				m_FocusedObject = new System.WeakReference(curTarget);
				ExecutePostponedExecutionEvents();
			}
			else
			{
				// A touch that hits nothing clears a live focus. The touch is still claimed,
				// except while the current scene is a LevelScene that is grabbing a selected gem.
				if (m_FocusedObject != null && m_FocusedObject.IsAlive)
				{
					m_FocusedObject = null;
				}
                if( SceneManager.instance.currentScene is LevelScene)
                {
                    LevelScene levelScene = SceneManager.instance.currentScene as LevelScene;
                    if (levelScene.IsGrabSelectedGem)
                        return false;
                }						
			}
			return true;
		}

		
	}
}
