/*
 * Holds the version string as a const, which calling assemblies copy at compile time.
 */
using System;

namespace SRDebugger
{
	public static class VersionInfo
	{
		public const string Version = "1.4.9";
	}
}
