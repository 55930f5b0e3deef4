/*
 * Lists four data kinds, numbered 0 to 3; reordering them would change the serialized values.
 */
using System;

namespace ShaderWeaver
{
	[Serializable]
	public enum SWDataType
	{
		_Color,
		_UV,
		_Remap,
		_Alpha
	}
}
