/*
 * Reports loaded and visible state and the active tab, which may be null, and can open a tab or
 * unload.
 */
using System;
using SRDebugger;

namespace SRDebugger.Services
{
	public interface IDebugPanelService
	{
		DefaultTabs? ActiveTab { get; }

		bool IsLoaded { get; }

		bool IsVisible { get; set; }

		event Action<IDebugPanelService, bool> VisibilityChanged;

		void Unload();

		void OpenTab(DefaultTabs tab);
	}
}
