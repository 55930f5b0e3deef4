/*
 * Reports whether a service has loaded.
 */
using SRF.Service;

namespace SRF.Service
{
	public interface IAsyncService
	{
		bool IsLoaded { get; }
	}
}
