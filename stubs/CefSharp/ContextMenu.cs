// Stand-in for CefSharp (the Chromium Embedded Framework wrapper), which is not served here and is not
// rebuilt: only the context menu types DisabledCefSharpContextMenu implements and takes.
using System.Collections.Generic;

namespace CefSharp
{
    /// <summary>
    /// Handles the right-click menu of a browser.
    /// </summary>
    public interface IContextMenuHandler
    {
        /// <summary>Called before the menu is shown; the model may be changed.</summary>
        void OnBeforeContextMenu(IWebBrowser browserControl, IBrowser browser, IFrame frame, IContextMenuParams parameters, IMenuModel model);

        /// <summary>Called when a menu command is chosen; true when handled.</summary>
        bool OnContextMenuCommand(IWebBrowser browserControl, IBrowser browser, IFrame frame, IContextMenuParams parameters, CefMenuCommand commandId, CefEventFlags eventFlags);

        /// <summary>Called when the menu is closed.</summary>
        void OnContextMenuDismissed(IWebBrowser browserControl, IBrowser browser, IFrame frame);

        /// <summary>True when the handler shows the menu itself.</summary>
        bool RunContextMenu(IWebBrowser browserControl, IBrowser browser, IFrame frame, IContextMenuParams parameters, IMenuModel model, IRunContextMenuCallback callback);
    }

    /// <summary>The browser control.</summary>
    public interface IWebBrowser
    {
    }

    /// <summary>A browser instance.</summary>
    public interface IBrowser
    {
    }

    /// <summary>A frame of a page.</summary>
    public interface IFrame
    {
    }

    /// <summary>Where and on what the menu was asked for.</summary>
    public interface IContextMenuParams
    {
    }

    /// <summary>Lets a handler that shows the menu itself report the choice.</summary>
    public interface IRunContextMenuCallback
    {
    }

    /// <summary>
    /// The items of a context menu.
    /// </summary>
    public interface IMenuModel
    {
        /// <summary>Removes all items; true when done.</summary>
        bool Clear();
    }

    /// <summary>
    /// Plain menu model holding its items, for the host to fill.
    /// </summary>
    public class MenuModel : IMenuModel
    {
        private readonly List<KeyValuePair<CefMenuCommand, string>> m_items = new List<KeyValuePair<CefMenuCommand, string>>();

        /// <summary>The number of items.</summary>
        public int Count
        {
            get { return m_items.Count; }
        }

        /// <summary>Adds an item; true when added.</summary>
        public bool AddItem(CefMenuCommand commandId, string label)
        {
            m_items.Add(new KeyValuePair<CefMenuCommand, string>(commandId, label));
            return true;
        }

        public bool Clear()
        {
            m_items.Clear();
            return true;
        }
    }

    /// <summary>
    /// Context menu commands (CefSharp's values).
    /// </summary>
    public enum CefMenuCommand
    {
        Back = 100,
        Reload = 102,
        Copy = 113,
        Print = 131
    }

    /// <summary>
    /// Keys and buttons held during an event (CefSharp's values).
    /// </summary>
    [System.Flags]
    public enum CefEventFlags
    {
        None = 0
    }
}

namespace CefSharp.DevTools.CSS
{
}

namespace CefSharp.Handler
{
}
