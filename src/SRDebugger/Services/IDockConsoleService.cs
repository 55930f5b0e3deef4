/*
 * Gets and sets the docked console's expanded flag, visible flag and alignment.
 */
namespace SRDebugger.Services
{
	public interface IDockConsoleService
	{
		bool IsExpanded { get; set; }

		bool IsVisible { get; set; }

		ConsoleAlignment Alignment { get; set; }
	}
}
