/*
 * Lists categories and their info items, and builds a nested string-keyed report; its
 * includePrivate flag defaults to false.
 */
using System.Collections.Generic;
using SRDebugger.Services;

namespace SRDebugger.Services
{
	public interface ISystemInformationService
	{
		Dictionary<string, Dictionary<string, object>> CreateReport(bool includePrivate = false);

		IEnumerable<string> GetCategories();

		IList<ISystemInfo> GetInfo(string category);
	}
}
