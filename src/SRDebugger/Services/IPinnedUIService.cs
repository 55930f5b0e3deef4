/*
 * Pins and unpins option definitions, checks whether one is pinned, and toggles profiler pinning;
 * an omitted order defaults to -1.
 */
using SRDebugger.Internal;

namespace SRDebugger.Services
{
	public interface IPinnedUIService
	{
		bool IsProfilerPinned { get; set; }

		void Pin(OptionDefinition option, int order = -1);

		void Unpin(OptionDefinition option);

		bool HasPinned(OptionDefinition option);
	}
}
