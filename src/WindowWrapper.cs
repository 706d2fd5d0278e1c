using System;
using System.Windows.Forms;

namespace QuataVik
{
    /// <summary>
    /// Wraps a native window handle so it can be passed as an owner (e.g. to MessageBox.Show).
    /// </summary>
    public class WindowWrapper : IWin32Window
    {
        private IntPtr _hwnd;

        public WindowWrapper(IntPtr handle)
        {
            _hwnd = handle;
        }

        public IntPtr Handle
        {
            get { return _hwnd; }
        }
    }
}
