using System;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Controls;
using System.Windows.Threading;
using System.Windows.Media.Animation;

namespace Velocity.Windows
{
    /// <summary>
    /// This class is used to hide the windows title bar, without giving up
    /// alt tab functionality.
    /// </summary>
    public class VelocityFullscreenWindow : Window
    {
        const int SC_KEYMENU = 0xF100;
        const int WM_SYSCOMMAND = 0x0112;

        static VelocityFullscreenWindow()
        {
            FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(typeof(VelocityFullscreenWindow), new FrameworkPropertyMetadata(typeof(VelocityFullscreenWindow)));
        }

        public VelocityFullscreenWindow()
        {

        }

        /// <summary>
        /// Adds a hook to listen for the windows messages.
        /// </summary>
        protected override void OnSourceInitialized(EventArgs e)
        {
            base.OnSourceInitialized(e);

            // The hook needs the window handle, which exists only once the source is initialized.
            HwndSource source = PresentationSource.FromVisual(this) as HwndSource;

            if (source != null)
                source.AddHook(WinProc);   // hook into Windows msg loop
        }

        /// <summary>
        /// Listens for the alt + space combination. If found, cancels the default alt and space key action.
        /// </summary>
        IntPtr WinProc(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref Boolean handled)
        {
            switch (msg)
            {
                case WM_SYSCOMMAND:
                    // The low four bits of the SC_ value are reserved, so they are masked off
                    // before comparing; 0xF105 still matches SC_KEYMENU.
                    int command = LOWORD(wParam.ToInt32()) & 0xfff0;
                    // Only the Alt+Space key menu is swallowed; every other system command,
                    // including Alt+Tab handling, still reaches the default procedure.
                    handled = command == SC_KEYMENU;
                    break;
            }

            return new IntPtr(1);
        }

        public static int LOWORD(int n)
        {
            return n & 0xffff;
        }
    }
}
