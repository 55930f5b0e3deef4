/*
 * Names five debugger tabs, with SystemInformation as the default value 0.
 */
using System;
using System.Runtime.CompilerServices;

namespace SRDebugger
{
	public enum DefaultTabs
	{
		SystemInformation,
		Options,
		Console,
		Profiler,
		BugReporter
	}
}
