using UnityEngine;

namespace GalriVo.UIFramework
{
	/// <summary>
	/// The "please wait" box of the whole game: a dimmed screen with an optional message, above every other dialog,
	/// taking every touch while an operation (login, purchase, sync...) runs. Open or Start shows it, PostOpen shows
	/// it on the next frame, Close ends it (and a pending PostOpen). The back key doesn't close it.
	/// </summary>
	public class UIWaitingMessageBox : UIDialog
	{
		private const string m_FontName = "FontDroid32";
		private static readonly Color m_DimmerColor = new Color(0f, 0f, 0f, 0.5f);

		private static UIWaitingMessageBox m_Instance = null;

		private readonly UIColorSprite m_Dimmer;
		private readonly UIText m_Text;
		private bool m_IsOpenPosted = false;

		public static UIWaitingMessageBox instance
		{
			get
			{
				if (m_Instance == null)
				{
					m_Instance = new UIWaitingMessageBox();
				}

				return m_Instance;
			}
		}

		private UIWaitingMessageBox()
		{
			m_Priority = (int)DialogPriority.Heighest;

			m_Dimmer = new UIColorSprite();
			m_Dimmer.Name = "dimmer";
			m_Dimmer.color = m_DimmerColor;
			AddObject(m_Dimmer);

			m_Text = new UIText();
			m_Text.Name = "text";
			m_Text.FontName = m_FontName;
			AddObject(m_Text);
		}

		public void Open()
		{
			Open(string.Empty);
		}

		public void Open(string message)
		{
			CancelPostedOpen();
			m_Text.Text = message ?? string.Empty;
			Start();
		}

		public void PostOpen()
		{
			if (!m_IsOpenPosted)
			{
				m_IsOpenPosted = true;
				Futile.instance.SignalUpdate += OpenPosted;
			}
		}

		public void Close()
		{
			CancelPostedOpen();

			if (DialogStack.Contains(this))
			{
				Destroy();
			}
		}

		public override void HandleOnBackButtonUp()
		{
			// The box ends with its operation, not at the player's wish.
		}

		protected override void OnStart()
		{
			FScreen screen = Futile.screen;
			m_Dimmer.SetRectSize(0f, 0f, screen.width, screen.height);
			SetPosition(screen.halfWidth, screen.halfHeight);
			Futile.stage.AddChild(this);

			base.OnStart();
		}

		protected override void OnDestroy()
		{
			RemoveFromContainer();
		}

		private void OpenPosted()
		{
			Open(string.Empty);
		}

		private void CancelPostedOpen()
		{
			if (m_IsOpenPosted)
			{
				m_IsOpenPosted = false;
				Futile.instance.SignalUpdate -= OpenPosted;
			}
		}
	}
}
