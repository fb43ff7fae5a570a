using System.Runtime.InteropServices;

namespace UtopiaTracker
{
    // Keyboard/mouse activity detection.
    //
    // Raw Input's WM_INPUT messages arrive per event, in addition to the
    // system-wide GetLastInputInfo fallback.
    //
    // We register with RIDEV_INPUTSINK, which means this process receives Raw
    // Input for ALL keyboard/mouse events system-wide — even when this window
    // is not the foreground window. No keystroke content is inspected — only
    // the time of each event is recorded.
    internal static class InputActivityMonitor
    {
        public const int WM_INPUT = 0x00FF;

        private const uint RID_HEADER = 0x10000005;
        private const uint RIDEV_INPUTSINK = 0x00000100;
        private const uint RIDEV_REMOVE = 0x00000001;
        private const uint RIM_TYPEMOUSE = 0;
        private const uint RIM_TYPEKEYBOARD = 1;
        private const ushort HID_USAGE_PAGE_GENERIC = 0x01;
        private const ushort HID_USAGE_GENERIC_MOUSE = 0x02;
        private const ushort HID_USAGE_GENERIC_KEYBOARD = 0x06;

        // GetLastInputInfo's tick counter and our Environment.TickCount64-based
        // timestamps are on the same monotonic clock, so comparisons are safe.
        private static long lastMouseTick = Environment.TickCount64;
        private static long lastKeyboardTick = Environment.TickCount64;

        [StructLayout(LayoutKind.Sequential)]
        private struct LASTINPUTINFO
        {
            public uint cbSize;
            public uint dwTime;
        }

        [StructLayout(LayoutKind.Sequential)]
        private struct RAWINPUTDEVICE
        {
            public ushort usUsagePage;
            public ushort usUsage;
            public uint dwFlags;
            public IntPtr hwndTarget;
        }

        [StructLayout(LayoutKind.Sequential)]
        private struct RAWINPUTHEADER
        {
            public uint dwType;
            public uint dwSize;
            public IntPtr hDevice;
            public IntPtr wParam;
        }

        [DllImport("user32.dll")]
        private static extern bool GetLastInputInfo(ref LASTINPUTINFO plii);

        [DllImport("user32.dll", SetLastError = true)]
        private static extern bool RegisterRawInputDevices(RAWINPUTDEVICE[] pRawInputDevices, uint uiNumDevices, uint cbSize);

        [DllImport("user32.dll", SetLastError = true)]
        private static extern uint GetRawInputData(IntPtr hRawInput, uint uiCommand, out RAWINPUTHEADER pData, ref uint pcbSize, uint cbSizeHeader);

        public static bool RawInputRegistered { get; private set; }

        // Registers for keyboard+mouse input with RIDEV_INPUTSINK so WM_INPUT is
        // delivered to the given hwnd regardless of foreground state. Returns
        // false if registration fails so callers can fall back to GetLastInputInfo.
        public static bool Register(IntPtr hwnd)
        {
            var devices = new[]
            {
                new RAWINPUTDEVICE
                {
                    usUsagePage = HID_USAGE_PAGE_GENERIC,
                    usUsage = HID_USAGE_GENERIC_MOUSE,
                    dwFlags = RIDEV_INPUTSINK,
                    hwndTarget = hwnd
                },
                new RAWINPUTDEVICE
                {
                    usUsagePage = HID_USAGE_PAGE_GENERIC,
                    usUsage = HID_USAGE_GENERIC_KEYBOARD,
                    dwFlags = RIDEV_INPUTSINK,
                    hwndTarget = hwnd
                }
            };

            // Both devices are registered in one call, so the pair succeeds or fails together and
            // the flag reflects that single result.
            RawInputRegistered = RegisterRawInputDevices(devices, (uint)devices.Length, (uint)Marshal.SizeOf<RAWINPUTDEVICE>());
            if (!RawInputRegistered)
            {
                // GetLastWin32Error is meaningful here only because the import sets SetLastError;
                // it must be read before any other interop call overwrites it.
                Log.Warn($"RegisterRawInputDevices failed, error {Marshal.GetLastWin32Error()}. Falling back to GetLastInputInfo only.");
            }
            return RawInputRegistered;
        }

        public static void Unregister()
        {
            // Nothing to remove when registration never succeeded; calling RIDEV_REMOVE then would
            // only produce an error.
            if (!RawInputRegistered) return;
            var devices = new[]
            {
                new RAWINPUTDEVICE { usUsagePage = HID_USAGE_PAGE_GENERIC, usUsage = HID_USAGE_GENERIC_MOUSE, dwFlags = RIDEV_REMOVE, hwndTarget = IntPtr.Zero },
                new RAWINPUTDEVICE { usUsagePage = HID_USAGE_PAGE_GENERIC, usUsage = HID_USAGE_GENERIC_KEYBOARD, dwFlags = RIDEV_REMOVE, hwndTarget = IntPtr.Zero }
            };
            RegisterRawInputDevices(devices, (uint)devices.Length, (uint)Marshal.SizeOf<RAWINPUTDEVICE>());
            // Cleared regardless of the removal result, so a later Register call starts from a
            // known state.
            RawInputRegistered = false;
        }

        // Handles WM_INPUT. We only look at the header type (keyboard vs mouse) —
        // we never inspect key codes, scan codes, or mouse coordinates, so no
        // keystroke/cursor content is read or stored; only the timestamp of the
        // last event is kept.
        public static void HandleRawInput(IntPtr hRawInput)
        {
            uint size = (uint)Marshal.SizeOf<RAWINPUTHEADER>();
            // Only the header is requested, so the buffer size and header size are the same struct
            // size; the payload is never copied.
            uint result = GetRawInputData(hRawInput, RID_HEADER, out RAWINPUTHEADER header, ref size, size);
            // uint.MaxValue signals an error from GetRawInputData and zero means no bytes were
            // copied; in both cases header is unusable.
            if (result == uint.MaxValue || result == 0) return;

            long now = Environment.TickCount64;
            // Interlocked keeps the 64-bit write atomic, since the idle properties may read these
            // ticks from another thread.
            if (header.dwType == RIM_TYPEMOUSE) Interlocked.Exchange(ref lastMouseTick, now);
            else if (header.dwType == RIM_TYPEKEYBOARD) Interlocked.Exchange(ref lastKeyboardTick, now);
        }

        // Forces both live timestamps to "now".
        public static void MarkActive()
        {
            long now = Environment.TickCount64;
            Interlocked.Exchange(ref lastMouseTick, now);
            Interlocked.Exchange(ref lastKeyboardTick, now);
        }

        /// <summary>
        /// Both idle values start at zero, because the ticks are initialised to process start; a
        /// value of 2500 ms elapsed reads as 2.5.
        /// </summary>
        public static double MouseIdleSeconds => (Environment.TickCount64 - Interlocked.Read(ref lastMouseTick)) / 1000.0;
        public static double KeyboardIdleSeconds => (Environment.TickCount64 - Interlocked.Read(ref lastKeyboardTick)) / 1000.0;

        // Fallback: idle time since any input at all.
        public static double SystemIdleSeconds
        {
            get
            {
                LASTINPUTINFO lii = new LASTINPUTINFO { cbSize = (uint)Marshal.SizeOf<LASTINPUTINFO>() };
                // A failed call reports zero idle, which reads as "active" rather than as a long
                // absence.
                if (!GetLastInputInfo(ref lii)) return 0;
                // Both counters are 32-bit millisecond ticks that wrap after about 49.7 days;
                // subtracting as int and casting to uint keeps the difference correct across a
                // wrap, e.g. now 5 after wrap, last 0xFFFFFFFB gives 10 ms.
                return (uint)(Environment.TickCount - (int)lii.dwTime) / 1000.0;
            }
        }
    }
}
