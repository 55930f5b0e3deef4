/*
 * Lists three blend kinds, with blend as the default value 0.
 */
using System;

namespace ShaderWeaver
{
	[Serializable]
	public enum SWShaderBlend
	{
		blend,
		add,
		mul
	}
}
