/*
 * Lists shader model choices: auto is 0, and m10 to m50 follow as 1 to 5.
 */
using System;

namespace ShaderWeaver
{
	[Serializable]
	public enum SWShaderModel
	{
		auto,
		m10,
		m20,
		m30,
		m40,
		m50
	}
}
