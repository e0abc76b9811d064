/*
 * Wraps a raw native window handle so Windows Forms code that expects an IWin32Window, such as an
 * owner window, can use it.
 */
using System;
using System.Windows.Forms;

namespace SetupBusiness.Helpers
{
    public class WindowWrapper : IWin32Window
    {
        public WindowWrapper(IntPtr handle)
        {
            handlerWnd = handle;
        }
        private IntPtr handlerWnd;
        public IntPtr Handle
        {
            get
            {
                return this.handlerWnd;
            }
        }
    }
}
