/*
 * Gives a view an arbitrary object to use as its data context.
 */
namespace SRF.UI.Layout
{
	public interface IVirtualView
	{
		void SetDataContext(object data);
	}
}
