using UnityEngine;
using Rect = GalriVo.Utility.Math.Rect;

namespace GalriVo.UIFramework
{
	/// <summary>
	/// A window of the level's HUD, made by UIBuilder from a UIdata window and kept by DWUIManager under its EID: a
	/// node on a layer of the scene, the rectangle it takes touches in (in its container's coordinates, from the
	/// node's position), and the UIBuilder commands bound to it by the UIdata (Start, Action, Touch).
	/// </summary>
	public abstract class BaseWnd
	{
		public delegate void HandleStartDelegate(BaseWnd wnd, string[] parameters);
		public delegate void HandleUpdateDelegate(BaseWnd wnd, string[] parameters);
		public delegate void HandleActionDelegate(BaseWnd wnd, string[] parameters);
		public delegate void HandleTouchEVentDelegate(BaseWnd wnd, FTouch touch);

		private static readonly string[] m_NoParameters = new string[0];

		private bool m_IsTouched = false;

		public event HandleStartDelegate HandleStart;
		public event HandleUpdateDelegate HandleUpdate;
		public event HandleActionDelegate HandleAction;
		public event HandleTouchEVentDelegate HandleTouch;

		public uint EID { get; set; }

		public FNode node { get; set; }

		public Rect rect { get; set; }

		public bool visable
		{
			get { return node.isVisible; }
			set { node.isVisible = value; }
		}

		public Vector2 Position
		{
			get { return node.GetPosition(); }
		}

		// The window goes into its layer (or its parent window's container) and runs its Start command.
		public void HandleAddContainer(FContainer container)
		{
			container.AddChild(node);

			if (HandleStart != null)
			{
				HandleStart(this, m_NoParameters);
			}
		}

		public void SetPosition(Vector2 position)
		{
			node.SetPosition(position);
			rect = new Rect(position.x, position.y, rect.width, rect.height);
		}

		// The scene's data for the window (hp, time, turns...): its Action command shows it.
		public void Action(string[] parameters)
		{
			if (HandleAction != null)
			{
				HandleAction(this, parameters);
			}
		}

		public void Update()
		{
			if (HandleUpdate != null)
			{
				HandleUpdate(this, m_NoParameters);
			}
		}

		// A touch begins: a shown window with a Touch command takes it when it is inside its rectangle.
		public bool CheckRect(FTouch touch)
		{
			m_IsTouched = HandleTouch != null && node.IsVisibleOnStage() && Contains(touch.position);
			return m_IsTouched;
		}

		// The touch ends: the Touch command runs when the touch began and ended on the window.
		public void HandleTouchEvent(FTouch touch)
		{
			bool isTapped = m_IsTouched && Contains(touch.position);
			m_IsTouched = false;

			if (isTapped && HandleTouch != null)
			{
				HandleTouch(this, touch);
			}
		}

		public void Remove()
		{
			node.RemoveFromContainer();
		}

		private bool Contains(Vector2 stagePosition)
		{
			Vector2 localPosition = (node.container != null) ? node.container.StageToLocal(stagePosition) : stagePosition;
			return rect.Contains(localPosition);
		}
	}
}
