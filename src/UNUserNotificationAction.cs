/// <summary>
/// Three action options, implicitly numbered 0, 1 and 2 in order.
/// </summary>
public enum UNUserNotificationAction {
	UNNotificationActionOptionAuthenticationRequired,
	UNNotificationActionOptionDestructive,
	UNNotificationActionOptionForeground
}
