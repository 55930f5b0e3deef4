/*
 * Lists six output operations, numbered 0 to 5 in declaration order.
 */
using System;

namespace ShaderWeaver
{
	[Serializable]
	public enum SWOutputOP
	{
		blend,
		blendInner,
		add,
		addInner,
		mul,
		mulIntersect
	}
}
