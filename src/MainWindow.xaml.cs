using System.Windows;
using System.Windows.Interop;
using System.Windows.Threading;

namespace UtopiaTracker
{
    // Tracker window. Its handle receives the Raw Input that InputActivityMonitor registers for,
    // and a timer shows the idle times once a second.
    public partial class MainWindow : Window
    {
        private readonly DispatcherTimer timer = new DispatcherTimer { Interval = TimeSpan.FromSeconds(1) };

        public MainWindow(bool startMinimized)
        {
            InitializeComponent();
            if (startMinimized) WindowState = WindowState.Minimized;
            SourceInitialized += MainWindow_SourceInitialized;
            Closed += MainWindow_Closed;
            timer.Tick += (s, e) => RefreshStatus();
        }

        // The handle exists from here on, so this is the first point where Raw Input can be
        // registered to it.
        private void MainWindow_SourceInitialized(object? sender, EventArgs e)
        {
            IntPtr handle = new WindowInteropHelper(this).Handle;
            HwndSource.FromHwnd(handle).AddHook(WndProc);
            InputActivityMonitor.Register(handle);
            // The user has just signed in; the ticks would otherwise date from process start.
            InputActivityMonitor.MarkActive();
            RefreshStatus();
            timer.Start();
        }

        // WM_INPUT is left unhandled so that Windows' default processing still runs for it.
        private IntPtr WndProc(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled)
        {
            if (msg == InputActivityMonitor.WM_INPUT) InputActivityMonitor.HandleRawInput(lParam);
            return IntPtr.Zero;
        }

        private void RefreshStatus()
        {
            StatusText.Text = InputActivityMonitor.RawInputRegistered
                ? $"Mouse idle {InputActivityMonitor.MouseIdleSeconds:F0} s, keyboard idle {InputActivityMonitor.KeyboardIdleSeconds:F0} s"
                : $"Idle {InputActivityMonitor.SystemIdleSeconds:F0} s";
        }

        private void MainWindow_Closed(object? sender, EventArgs e)
        {
            timer.Stop();
            InputActivityMonitor.Unregister();
            Application.Current.Shutdown();
        }
    }
}
