/// <summary>
/// Holds the client version as a const string, so callers embed it at compile time.
/// </summary>
public static class ClientVersionNumber
{
	public const string version = "1.6.146";
}
