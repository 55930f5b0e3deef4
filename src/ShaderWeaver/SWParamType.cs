/*
 * Lists the range and float parameter kinds, numbered 0 and 1.
 */
using System;

namespace ShaderWeaver
{
	[Serializable]
	public enum SWParamType
	{
		RANGE,
		FLOAT
	}
}
