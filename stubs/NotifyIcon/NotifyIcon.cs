// Stand-in for the Windows tray icon library (NotifyIcon and ContextMenuStrip in namespace System.Windows).
// There is no tray here: the icon keeps its settings and menu, and Click/RightClick/menu items can be raised.
using System;
using System.Collections.Generic;
using System.Drawing;

namespace System.Windows
{
    public class NotifyIcon : IDisposable
    {
        public Icon Icon { get; set; }
        public string Text { get; set; } = "";
        public bool Visible { get; set; }
        public bool IsDisposed { get; private set; }
        public ContextMenuStrip ContextMenuStrip { get; } = new ContextMenuStrip();

        public event EventHandler Click;
        public event EventHandler RightClick;

        public static NotifyIcon Create() => new NotifyIcon();

        /// <summary>What the tray does when the user clicks the icon.</summary>
        public void RaiseClick(bool right)
        {
            if (right) RightClick?.Invoke(this, EventArgs.Empty);
            else Click?.Invoke(this, EventArgs.Empty);
        }

        public void Dispose()
        {
            Visible = false;
            IsDisposed = true;
        }
    }

    public class ContextMenuStrip
    {
        public List<MenuItem> Items { get; } = new List<MenuItem>();

        public class MenuItem
        {
            public string Text { get; set; }
            public bool Visible { get; set; }
            public event EventHandler Click;

            /// <summary>What the tray does when the user picks the item.</summary>
            public void PerformClick() => Click?.Invoke(this, EventArgs.Empty);
        }
    }
}
