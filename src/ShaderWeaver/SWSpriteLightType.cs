/*
 * Lists the no and diffuse sprite lighting options, with no as the default value 0.
 */
using System;

namespace ShaderWeaver
{
	[Serializable]
	public enum SWSpriteLightType
	{
		no,
		diffuse
	}
}
