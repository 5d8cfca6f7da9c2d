/*
 * Swaps page content without flicker: Present turns off window painting with WM_SETREDRAW, applies
 * the change under suspended layout, forces layout through the first child's visible tree, then
 * re-enables painting and redraws the whole tree in one pass. The host window also carries
 * WS_EX_COMPOSITED so its descendants paint together. Native holds the user32 imports this relies
 * on.
 */
using System;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using static QuadaZo.Native;

namespace QuadaZo
{
    static class Native
    {
        [DllImport("user32.dll")]
        public static extern bool IsWindowVisible(IntPtr window);
        [DllImport("user32.dll")]
        public static extern IntPtr SendMessage(IntPtr window, int message, IntPtr wParam, IntPtr lParam);
        [DllImport("user32.dll")]
        public static extern bool RedrawWindow(IntPtr window, IntPtr update, IntPtr region, uint flags);
    }

    class Surface : Panel
    {
        public Surface() { DoubleBuffered = true; ResizeRedraw = true; }
    }

    sealed class PageHost : Surface
    {
        const int SetRedraw = 0x000B, Composited = 0x02000000;
        /// <summary>
        /// RDW_INVALIDATE, ERASE, ALLCHILDREN, UPDATENOW and FRAME: repaint every child and the
        /// frame immediately.
        /// </summary>
        const uint RedrawTree = 0x0001 | 0x0004 | 0x0080 | 0x0100 | 0x0400;
        protected override CreateParams CreateParams
        {
            get
            {
                var parameters = base.CreateParams;
                parameters.ExStyle |= Composited;
                return parameters;
            }
        }
        public void Present(Action change)
        {
            // Painting is only suspended for a window actually shown; otherwise the change runs
            // with layout suspended and no forced repaint.
            IntPtr handle = IsHandleCreated && Visible && IsWindowVisible(Handle) ? Handle : IntPtr.Zero;
            if (handle != IntPtr.Zero) SendMessage(handle, SetRedraw, IntPtr.Zero, IntPtr.Zero);
            try
            {
                SuspendLayout();
                // ResumeLayout sits in finally so a throwing change never leaves layout suspended.
                try { change(); } finally { ResumeLayout(true); }
                if (handle != IntPtr.Zero && Controls.Count > 0 && Controls[0].Visible)
                {
                    Control page = Controls[0];
                    // Creates handles for a freshly added page before its layout is forced.
                    page.CreateControl();
                    LayoutVisibleTree(page);
                }
            }
            finally
            {
                if (handle != IntPtr.Zero)
                {
                    SendMessage(handle, SetRedraw, (IntPtr)1, IntPtr.Zero);
                    RedrawWindow(handle, IntPtr.Zero, IntPtr.Zero, RedrawTree);
                }
            }
        }
        /// <summary>
        /// Lays out a control before and after its visible children, so the parent's second pass
        /// sees their settled sizes; hidden subtrees are skipped.
        /// </summary>
        static void LayoutVisibleTree(Control control)
        {
            control.PerformLayout();
            foreach (Control child in control.Controls) if (child.Visible) LayoutVisibleTree(child);
            control.PerformLayout();
        }
    }
}
