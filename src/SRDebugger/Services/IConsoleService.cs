/*
 * Exposes console entries, error, warning and info counts, a clear call, and an Updated event.
 */
using System.Collections.Generic;
using SRDebugger.Services;

namespace SRDebugger.Services
{
	public interface IConsoleService
	{
		int ErrorCount { get; }

		IList<ConsoleEntry> Entries { get; }

		IList<ConsoleEntry> AllEntries { get; }

		int WarningCount { get; }

		int InfoCount { get; }

		event ConsoleUpdatedEventHandler Updated;

		void Clear();
	}
}
