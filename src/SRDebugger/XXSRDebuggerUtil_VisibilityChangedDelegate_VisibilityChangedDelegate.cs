/*
 * Reports visibility as a bool.
 */
using System.Runtime.CompilerServices;

namespace SRDebugger
{
	public delegate void VisibilityChangedDelegate(bool isVisible);
}
