/*
 * Reports bug report progress as a float.
 */
using System.Runtime.CompilerServices;

namespace SRDebugger.Services
{
	public delegate void BugReportProgressCallback(float progress);
}
