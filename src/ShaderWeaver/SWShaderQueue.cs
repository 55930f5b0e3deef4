/*
 * Gives members explicit ascending numbers, so default(SWShaderQueue) is 0, which matches no
 * member.
 */
using System;
using System.Runtime.CompilerServices;

namespace ShaderWeaver
{
	[Serializable]
	public enum SWShaderQueue
	{
		Background = 1000,
		Geometry = 2000,
		AlphaTest = 2450,
		Transparent = 3000,
		Overlay = 4000
	}
}
