/*
 * Lists three gradient modes, numbered 0 to 2, with no as the default.
 */
using System;

namespace ShaderWeaver
{
	[Serializable]
	public enum SWGradientMode
	{
		no,
		select,
		move
	}
}
