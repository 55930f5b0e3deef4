/// <summary>
/// Two activation modes, Foreground being 0 and Background 1 by default.
/// </summary>
public enum UIUserNotificationActivationMode {
	UIUserNotificationActivationModeForeground,
	UIUserNotificationActivationModeBackground
}
