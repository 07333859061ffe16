/*
 * Finds the desktop icon list window by walking from Progman through SHELLDLL_DefView to
 * SysListView32, and builds a borderless form sized to the last screen in Screen.AllScreens and
 * owned by that window. OwnerWindow wraps the raw handle so WinForms accepts it as an owner in
 * Show. It also holds the user32 imports that DreamScape uses for the same lookup and for
 * repainting the desktop.
 */
namespace DreamScapes {
    using System;
    using System.Runtime.InteropServices;
    using System.Windows.Forms;
    using MediaFramework.DirectShow.Renderers;

    public class DesktopWindow : System.Windows.Forms.Form {

        [DllImport("user32.dll")]
        internal static extern IntPtr GetDesktopWindow();
        [DllImport("user32.dll")]
        internal static extern IntPtr FindWindowA(string className, IntPtr windowName);
        [DllImport("user32.dll")]
        internal static extern IntPtr FindWindowExA(IntPtr parent, IntPtr childAfter, string className, IntPtr windowName);
        [DllImport("user32.dll")]
        internal static extern IntPtr GetParent(IntPtr ptr);
        [DllImport("user32.dll")]
        internal static extern IntPtr GetDCEx(IntPtr hWnd, IntPtr hrgnClip, int flags);
        [DllImport("user32.dll")]
        internal static extern IntPtr GetDC(IntPtr hWnd);
        [DllImport("user32.dll")]
        internal static extern int ReleaseDC(IntPtr hWnd, IntPtr hDC);
        [DllImport("user32.dll")]
        internal static extern bool StretchBlt(IntPtr dest, int xDest, int yDest, int wDest, int hDest, IntPtr src, int xSrc, int ySrc, int wSrc, int hSrc, int op);
        [DllImport("user32.dll")]
        internal static extern bool SetWindowPos(IntPtr hWnd, IntPtr hWndInsertAfter, int X, int Y, int cx, int cy, uint uFlags);
        [DllImport("user32.dll")]
        internal static extern int GetClientRect(IntPtr hWnd, out MediaFramework.Native.RECT wndRect);
        [DllImport("user32.dll")]
        internal static extern int UpdateWindow(IntPtr hWnd);
        [DllImport("user32.dll")]
        internal static extern int InvalidateRect(IntPtr hWnd, IntPtr hRgn, bool bErase);

        /// <summary>
        /// Wraps the list view handle found in the constructor; Show passes it as the form's owner.
        /// </summary>
        private OwnerWindow wnd;

        public DesktopWindow() {

            // If no top-level Progman window exists, the search starts from the desktop window
            // instead.
            IntPtr ptrDesktop = FindWindowA("Progman", IntPtr.Zero); //get the desktop window of Windows
            if (ptrDesktop == IntPtr.Zero) {
                ptrDesktop = GetDesktopWindow();
            }
            // Each FindWindowExA returns the first child of the given class under the previous
            // result, so the chain ends at the icon list view.
            ptrDesktop = FindWindowExA(ptrDesktop, IntPtr.Zero, "SHELLDLL_DefView", IntPtr.Zero);
            ptrDesktop = FindWindowExA(ptrDesktop, IntPtr.Zero, "SysListView32", IntPtr.Zero);

            // A zero handle here means the icon list view was not found.
            if (ptrDesktop == IntPtr.Zero) {
                throw new NotSupportedException();
            }

            this.wnd = new OwnerWindow(ptrDesktop);
            this.FormBorderStyle = FormBorderStyle.None;
            
            // Uses the last entry in AllScreens; with two screens that is index 1.
            System.Drawing.Rectangle bounds = System.Windows.Forms.Screen.AllScreens[System.Windows.Forms.Screen.AllScreens.Length - 1].Bounds;
            this.Location = bounds.Location; 
            this.Size = bounds.Size;
            // Reading Handle creates the window. Insert-after 1 is HWND_BOTTOM and flags 3 are
            // SWP_NOSIZE | SWP_NOMOVE, so the form drops to the bottom of the z-order and keeps
            // the location and size set above.
            SetWindowPos(this.Handle, new IntPtr(1), 0, 0, 0, 0, 3);
        }

        /// <summary>
        /// Hides Form.Show with 'new', so it only runs through a DesktopWindow-typed reference. It
        /// clears Visible, then shows the form owned by the desktop list view.
        /// </summary>
        public new void Show() {
            this.Visible = false;
            base.Show(this.wnd);
        }

        /// <summary>
        /// Adapts a raw window handle to IWin32Window. It holds no other state.
        /// </summary>
        internal class OwnerWindow : System.Windows.Forms.IWin32Window {

            private IntPtr handle;

            public OwnerWindow(IntPtr handle) {
                this.handle = handle;
            }

            public IntPtr Handle {
                get { return this.handle; }
            }
        }
    }
}
