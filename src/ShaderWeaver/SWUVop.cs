/*
 * Lists the add and lerp UV operations, numbered 0 and 1.
 */
using System;

namespace ShaderWeaver
{
	[Serializable]
	public enum SWUVop
	{
		add,
		lerp
	}
}
