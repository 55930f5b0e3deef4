/*
 * Reports whether a valid PIN was entered.
 */
using System.Runtime.CompilerServices;

namespace SRDebugger.Services
{
	public delegate void PinEntryCompleteCallback(bool validPinEntered);
}
