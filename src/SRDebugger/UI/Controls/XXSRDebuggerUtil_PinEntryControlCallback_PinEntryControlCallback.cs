/*
 * Returns the entered digits as an integer list, together with a cancel flag.
 */
using System.Collections.Generic;
using System.Runtime.CompilerServices;

namespace SRDebugger.UI.Controls
{
	public delegate void PinEntryControlCallback(IList<int> result, bool didCancel);
}
