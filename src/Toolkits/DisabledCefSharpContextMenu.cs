/*
 * Suppresses the embedded browser's right-click menu by emptying the menu model before it is
 * built. Commands are left unhandled, and showing the menu is not taken over, so the default
 * runner receives an empty model.
 */
using CefSharp;
using System.Windows.Forms;

namespace Selmevex.Core.Component.Render.Implementation.Toolkits
{
	public class DisabledCefSharpContextMenu : IContextMenuHandler
	{
		public void OnBeforeContextMenu(IWebBrowser browserControl, IBrowser browser, IFrame frame, IContextMenuParams parameters, IMenuModel model)
		{
			// Removing every entry here is what hides the menu; the other handlers do nothing.
			model.Clear();
		}

		public bool OnContextMenuCommand(IWebBrowser browserControl, IBrowser browser, IFrame frame, IContextMenuParams parameters, CefMenuCommand commandId, CefEventFlags eventFlags)
		{
			return false;
		}

		public void OnContextMenuDismissed(IWebBrowser browserControl, IBrowser browser, IFrame frame)
		{
		}

		public bool RunContextMenu(IWebBrowser browserControl, IBrowser browser, IFrame frame, IContextMenuParams parameters, IMenuModel model, IRunContextMenuCallback callback)
		{
			return false; //if set to true menu will not open since we have handled it
		}
	}
}
