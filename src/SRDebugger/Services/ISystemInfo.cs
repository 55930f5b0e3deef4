/*
 * Describes one system info item by its title, its value and a privacy flag.
 */
namespace SRDebugger.Services
{
	public interface ISystemInfo
	{
		string Title { get; }

		object Value { get; }

		bool IsPrivate { get; }
	}
}
