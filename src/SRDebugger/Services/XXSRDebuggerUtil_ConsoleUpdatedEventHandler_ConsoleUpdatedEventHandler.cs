/*
 * Notifies handlers by passing the console service that updated.
 */
using System.Runtime.CompilerServices;

namespace SRDebugger.Services
{
	public delegate void ConsoleUpdatedEventHandler(IConsoleService console);
}
