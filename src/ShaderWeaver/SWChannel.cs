/*
 * Names the four color channels, numbered 0 to 3, so reordering them changes the serialized
 * values.
 */
using System;

namespace ShaderWeaver
{
	[Serializable]
	public enum SWChannel
	{
		r,
		g,
		b,
		a
	}
}
