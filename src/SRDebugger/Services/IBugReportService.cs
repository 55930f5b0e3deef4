/*
 * Sends a bug report with a completion handler; when called through this interface, an omitted
 * progress callback is passed as null.
 */
namespace SRDebugger.Services
{
	public interface IBugReportService
	{
		void SendBugReport(BugReport report, BugReportCompleteCallback completeHandler, BugReportProgressCallback progressCallback = null);
	}
}
