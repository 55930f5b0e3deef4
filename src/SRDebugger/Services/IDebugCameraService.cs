/*
 * Exposes the Unity Camera used for debugging.
 */
using UnityEngine;

namespace SRDebugger.Services
{
	public interface IDebugCameraService
	{
		Camera Camera { get; }
	}
}
