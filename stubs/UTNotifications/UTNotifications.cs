// Stand-in for the UTNotifications push/local notification plugin: no notification service here, so nothing is enabled or delivered.
using System;
using System.Collections.Generic;

namespace UTNotifications
{
	public class ReceivedNotification
	{
		public string title;
		public string text;
		public int id;
		public DateTime triggerTime;
	}

	public class Manager
	{
		static Manager sInstance;
		public static Manager Instance {
			get {
				if (sInstance == null) {
					sInstance = new Manager();
				}
				return sInstance;
			}
		}

		public event Action<string, string> OnSendRegistrationId;
		public event Action<ReceivedNotification> OnNotificationClicked;
		public event Action<IList<ReceivedNotification>> OnNotificationsReceived;

		public bool Initialized { get; private set; }

		public bool Initialize(bool willHandleReceivedNotifications, int startId, bool incrementalId)
		{
			Initialized = true;
			return Initialized;
		}

		public List<ReceivedNotification> ScheduledNotifications = new List<ReceivedNotification>();

		public void ScheduleNotification(int triggerInSeconds, string title, string text, int id)
		{
			// A notification with the same id replaces the earlier one; in this stub it is only
			// kept in this list and never fires.
			ScheduledNotifications.RemoveAll(n => n.id == id);
			ReceivedNotification notification = new ReceivedNotification();
			notification.title = title;
			notification.text = text;
			notification.id = id;
			notification.triggerTime = DateTime.UtcNow.AddSeconds(triggerInSeconds);
			ScheduledNotifications.Add(notification);
		}

		public void CancelAllNotifications()
		{
			ScheduledNotifications.Clear();
		}

		public bool NotificationsEnabled() { return false; }
		public bool NotificationsAllowed() { return false; }
		public bool PushNotificationsEnabled() { return false; }
	}
}
