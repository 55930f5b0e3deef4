/*
 * Reports whether a tab is enabled.
 */
namespace SRDebugger.UI.Other
{
	public interface IEnableTab
	{
		bool IsEnabled { get; }
	}
}
