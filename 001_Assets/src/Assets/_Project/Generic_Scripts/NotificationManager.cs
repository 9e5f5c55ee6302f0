using System.Collections.Generic;
using GalriVo.UIFramework;

// In-game notifications: messages shown one at a time in a notification box; a message's action runs when the
// player dismisses it, then the next message shows.
public class NotificationManager
{
	public class Notification
	{
		public delegate void Action();

		public string message;
		public Action onDismissed;
	}

	static NotificationManager s_Instance;

	readonly Queue<Notification> m_Queue = new Queue<Notification>();
	Notification m_Showing;

	public static NotificationManager Instance
	{
		get
		{
			if (s_Instance == null)
			{
				s_Instance = new NotificationManager();
			}
			return s_Instance;
		}
	}

	public void QueueNotification(string message, Notification.Action onDismissed = null)
	{
		Notification notification = new Notification();
		notification.message = message;
		notification.onDismissed = onDismissed;
		m_Queue.Enqueue(notification);

		if (m_Showing == null)
		{
			ShowNext();
		}
	}

	public void QueueNotificationWithCode(string message, string code)
	{
		QueueNotification(message + "\nCode:" + code);
	}

	void ShowNext()
	{
		m_Showing = m_Queue.Count > 0 ? m_Queue.Dequeue() : null;
		if (m_Showing == null)
		{
			return;
		}

		Notification notification = m_Showing;
		UINotificationBox box = new UINotificationBox(notification.message, string.Empty);
		box.SetOnOK(delegate(UIObject receiver)
		{
			// The back key calls the OK handler twice: the notification ends once.
			if (m_Showing != notification)
			{
				return;
			}
			if (notification.onDismissed != null)
			{
				notification.onDismissed();
			}
			ShowNext();
		});
		box.Start(true, true);
	}
}
