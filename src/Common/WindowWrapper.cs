using System;
using System.Windows.Forms;

namespace SC.Common
{
    /// <summary>
    /// Lets a raw window handle act as the owner of dialogs and message boxes.
    /// </summary>
    public class WindowWrapper : System.Windows.Forms.IWin32Window
    {
        private IntPtr _hwnd;

        public WindowWrapper(IntPtr handle)
        {
            _hwnd = handle;
        }

        /// <summary>
        /// The window handle of the window represented by this object.
        /// </summary>
        public IntPtr Handle
        {
            get { return _hwnd; }
        }
    }
}
