/*
 * Reports whether a bug report succeeded, along with an error message.
 */
using System.Runtime.CompilerServices;

namespace SRDebugger.Services
{
	public delegate void BugReportCompleteCallback(bool didSucceed, string errorMessage);
}
