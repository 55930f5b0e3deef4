/*
 * Lists four shader targets, with normal as the default value 0.
 */
using System;

namespace ShaderWeaver
{
	[Serializable]
	public enum SWShaderType
	{
		normal,
		sprite,
		ui,
		uiFont
	}
}
