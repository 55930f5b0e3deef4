/// <summary>
/// Three category options, implicitly numbered 0, 1 and 2 in order.
/// </summary>
public enum UNNotificationCategoryOptions {
	UNNotificationCategoryOptionNone,
	UNNotificationCategoryOptionCustomDismissAction,
	UNNotificationCategoryOptionAllowInCarPlay
}
