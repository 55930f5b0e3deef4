/// <summary>
/// Two behaviors, implicitly 0 and 1; the Default member is 0.
/// </summary>
public enum UIUserNotificationActionBehavior {
	UIUserNotificationActionBehaviorDefault,
	UIUserNotificationActionBehaviorTextInput
}
