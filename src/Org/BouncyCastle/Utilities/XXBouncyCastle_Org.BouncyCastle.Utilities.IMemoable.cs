/*
 * Copies a memoable object, and resets one from another.
 */
namespace Org.BouncyCastle.Utilities
{
	public interface IMemoable
	{
		IMemoable Copy();

		void Reset(IMemoable other);
	}
}
