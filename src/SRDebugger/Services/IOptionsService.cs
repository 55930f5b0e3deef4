/*
 * Scans an object and exposes a collection of option definitions.
 */
using System.Collections.Generic;
using SRDebugger.Internal;

namespace SRDebugger.Services
{
	public interface IOptionsService
	{
		ICollection<OptionDefinition> Options { get; }

		void Scan(object obj);
	}
}
