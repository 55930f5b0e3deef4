/*
 * Shows a PIN keypad with a message and a completion callback, and reports whether the keypad is
 * showing.
 */
using System;
using System.Collections.Generic;

namespace SRDebugger.Services
{
	public interface IPinEntryService
	{
		bool IsShowingKeypad { get; }

		/// <summary>
		/// Four-argument calls bind here, with the fourth argument as allowCancel; five-argument
		/// calls reach the obsolete overload and raise a compiler warning.
		/// </summary>
		void ShowPinEntry(IList<int> requiredPin, string message, PinEntryCompleteCallback callback, bool allowCancel = true);

		[Obsolete("blockInput param is deprecated (and ignored), please use overload without it.")]
		void ShowPinEntry(IList<int> requiredPin, string message, PinEntryCompleteCallback callback, bool blockInput, bool allowCancel);
	}
}
