/*
 * Reports whether an action succeeded.
 */
using System.Runtime.CompilerServices;

namespace SRDebugger
{
	public delegate void ActionCompleteCallback(bool success);
}
