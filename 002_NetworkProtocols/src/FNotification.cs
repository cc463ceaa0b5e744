using UTNotifications;

/// <summary>
/// Schedules the device's local notifications through the notifications plugin.
/// </summary>
public static class FNotification
{
	public static void Create(string message, float secondsFromNow, int id) {
		Manager.Instance.ScheduleNotification((int)secondsFromNow, string.Empty, message, id);
	}

	public static void ClearAll() {
		Manager.Instance.CancelAllNotifications();
	}
}
