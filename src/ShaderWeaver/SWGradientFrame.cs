/*
 * A serializable gradient key that pairs a time with a value, which defaults to 1.
 */
using UnityEngine;

namespace ShaderWeaver
{
	[System.Serializable]
	public class SWGradientFrame
	{
		[SerializeField]
		public float time;

		[SerializeField]
		public float value = 1;
	}
}
