/*
 * A text element exposing its shared material, a canvas rebuild call and an instance id.
 */
using UnityEngine;
using UnityEngine.UI;

namespace TMPro
{
	public interface ITextElement
	{
		Material sharedMaterial { get; }

		void Rebuild( CanvasUpdate update );
		int GetInstanceID();
	}
}
