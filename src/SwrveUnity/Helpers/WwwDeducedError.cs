/*
 * Error kinds deduced from a web response: none at 0, network, header or body.
 */
using UnityEngine;

namespace SwrveUnity.Helpers
{
	public enum WwwDeducedError {
		NoError = 0,
		NetworkError,
		ApplicationErrorHeader,
		ApplicationErrorBody,
	}
}
