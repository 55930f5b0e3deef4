/*
 * Lists the loop and single play modes, with loop as the default value 0.
 */
using System;

namespace ShaderWeaver
{
	[Serializable]
	public enum SWLoopMode
	{
		loop,
		single
	}
}
