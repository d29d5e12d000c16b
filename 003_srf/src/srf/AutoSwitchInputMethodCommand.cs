/*
 * Rhino command that installs a system-wide low-level mouse hook and keeps it after the command
 * returns. On each left-button press, the hook finds the window under the cursor and asks
 * SetInputMethod whether that window belongs to Rhino's own process and matches certain
 * window-class names. It then turns Caps Lock on or off to match the answer. The hook handle,
 * running flag, callback delegate and process id are all static, so they are shared across the
 * application. Stop removes the hook and is reached through StopZysrfCommand or Cleanup.
 */
using System;
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.Text;
using Rhino;
using Rhino.Commands;
using Resources;

namespace srf
{
    public class AutoSwitchInputMethodCommand : Command
    {
        #region Win32 API

        private delegate IntPtr LowLevelMouseProc(int nCode, IntPtr wParam, IntPtr lParam);

        [DllImport("user32.dll")]
        private static extern IntPtr SetWindowsHookEx(int idHook, LowLevelMouseProc lpfn, IntPtr hMod, uint dwThreadId);

        [DllImport("user32.dll")]
        private static extern bool UnhookWindowsHookEx(IntPtr hhk);

        [DllImport("user32.dll")]
        private static extern IntPtr CallNextHookEx(IntPtr hhk, int nCode, IntPtr wParam, IntPtr lParam);

        [DllImport("user32.dll")]
        private static extern IntPtr WindowFromPoint(POINT pt);

        [DllImport("user32.dll")]
        private static extern int GetClassName(IntPtr hWnd, StringBuilder lpClassName, int nMaxCount);

        [DllImport("user32.dll")]
        private static extern IntPtr GetParent(IntPtr hWnd);

        [DllImport("user32.dll")]
        private static extern uint GetWindowThreadProcessId(IntPtr hWnd, out uint lpdwProcessId);

        [DllImport("user32.dll")]
        private static extern short GetKeyState(int keyCode);

        [DllImport("user32.dll")]
        private static extern void keybd_event(byte bVk, byte bScan, uint dwFlags, UIntPtr dwExtraInfo);

        [DllImport("kernel32.dll")]
        private static extern IntPtr GetModuleHandle(string lpModuleName);

        #endregion

        #region Constants

        private const int WH_MOUSE_LL = 14;
        private const int WM_LBUTTONDOWN = 0x0201;
        private const int HC_ACTION = 0;

        // Virtual key codes
        private const int VK_CAPITAL = 0x14; // Caps Lock
        private const uint KEYEVENTF_KEYUP = 0x0002;
        private const uint KEYEVENTF_EXTENDEDKEY = 0x0001;

        #endregion

        #region Structures

        [StructLayout(LayoutKind.Sequential)]
        private struct POINT
        {
            public int X;
            public int Y;
        }

        [StructLayout(LayoutKind.Sequential)]
        private struct MSLLHOOKSTRUCT
        {
            public POINT Point;
            public uint MouseData;
            public uint Flags;
            public uint Time;
            public IntPtr ExtraInfo;
        }

        #endregion

        #region Properties

        public static AutoSwitchInputMethodCommand Instance { get; private set; }

        /// <summary>
        /// The delegate handed to native code is kept in a static field. This stops the garbage
        /// collector from freeing it while the hook can still call it.
        /// </summary>
        private static LowLevelMouseProc _mouseProc = HookCallback;
        private static IntPtr _hookID = IntPtr.Zero;
        private static bool _isRunning = false;
        /// <summary>
        /// Read once when the type is initialized, then compared against the owner of every clicked
        /// window.
        /// </summary>
        private static readonly uint _currentProcessId = (uint)Process.GetCurrentProcess().Id;

        #endregion

        public AutoSwitchInputMethodCommand()
        {
            Instance = this;
        }

        public override string EnglishName => StringTable.GetString0();

        protected override Result RunCommand(RhinoDoc doc, RunMode mode)
        {
            // A second run while the hook is active only prints a message. This keeps at most one
            // hook installed.
            if (_isRunning)
            {
                RhinoApp.WriteLine(StringTable.GetString1());
                return Result.Success;
            }

            IntPtr moduleHandle = GetModuleHandle(Process.GetCurrentProcess().MainModule.ModuleName);
            // A thread id of 0 together with WH_MOUSE_LL makes the hook receive mouse events from
            // the whole desktop, not only from Rhino's windows.
            _hookID = SetWindowsHookEx(WH_MOUSE_LL, _mouseProc, moduleHandle, 0);

            // A zero handle means the hook was not installed. _isRunning stays false, so running
            // the command again tries once more.
            if (_hookID == IntPtr.Zero)
            {
                RhinoApp.WriteLine(StringTable.GetString2());
                return Result.Failure;
            }

            _isRunning = true;
            RhinoApp.WriteLine(StringTable.GetString3());
            return Result.Success;
        }

        /// <summary>
        /// Reacts only to left-button presses reported with HC_ACTION. Every event, handled or not,
        /// is passed to CallNextHookEx, so other hooks and the target window still get the click.
        /// </summary>
        private static IntPtr HookCallback(int nCode, IntPtr wParam, IntPtr lParam)
        {
            if (nCode == HC_ACTION && wParam == (IntPtr)WM_LBUTTONDOWN)
            {
                MSLLHOOKSTRUCT hookStruct = (MSLLHOOKSTRUCT)Marshal.PtrToStructure(lParam, typeof(MSLLHOOKSTRUCT));
                IntPtr hwnd = WindowFromPoint(hookStruct.Point);

                if (hwnd != IntPtr.Zero)
                {
                    // The answer from SetInputMethod becomes the wanted Caps Lock state, where
                    // true means on.
                    SetCapsLock(SetInputMethod(hwnd));
                }
            }

            return CallNextHookEx(_hookID, nCode, wParam, lParam);
        }

        /// <summary>
        /// Returns true only for a window owned by this process that matches one of two name rules.
        /// Windows of other processes and windows whose class name cannot be read return false, so
        /// clicking them switches Caps Lock off.
        /// </summary>
        private static bool SetInputMethod(IntPtr hwnd)
        {
            GetWindowThreadProcessId(hwnd, out uint processId);
            if (processId != _currentProcessId)
                return false;

            string className = GetClassNameText(hwnd);
            if (string.IsNullOrEmpty(className))
                return false;

            // The walk tests the clicked window first and then each ancestor, stopping when
            // GetParent returns zero. Three names are matched as substrings and one as an exact
            // name.
            IntPtr topLevel = hwnd;
            while (topLevel != IntPtr.Zero)
            {
                string parentClassName = GetClassNameText(topLevel);
                if (!string.IsNullOrEmpty(parentClassName))
                {
                    if (parentClassName.Contains(StringTable.GetString4(), StringComparison.OrdinalIgnoreCase) ||
                        parentClassName.Contains(StringTable.GetString5(), StringComparison.OrdinalIgnoreCase) ||
                        parentClassName.Contains(StringTable.GetString6(), StringComparison.OrdinalIgnoreCase) ||
                        parentClassName.Equals(StringTable.GetString7(), StringComparison.OrdinalIgnoreCase))
                        {
                        return true;
                        }
                }
                topLevel = GetParent(topLevel);
            }

            // This rule is reached only when nothing in the chain matched above. Its walk starts
            // at the parent, so the clicked window's own class is checked only against the prefix.
            if (className.StartsWith(StringTable.GetString8(), StringComparison.OrdinalIgnoreCase))
            {
                IntPtr child = GetParent(hwnd);
                while (child != IntPtr.Zero)
                {
                    string childClassName = GetClassNameText(child);
                    if (!string.IsNullOrEmpty(childClassName) && childClassName.Contains(StringTable.GetString9(), StringComparison.OrdinalIgnoreCase))
                    {
                        return true;
                    }
                    child = GetParent(child);
                }
            }

            return false;
        }

        private static void SetCapsLock(bool onOrOff)
        {
            // The low bit of GetKeyState holds the toggle state of the key.
            bool isCapsLockOn = (GetKeyState(VK_CAPITAL) & 1) != 0;
            // A key press and release is sent only when the state differs from the wanted one, so
            // repeated clicks on the same kind of window send no keys and print nothing.
            if (isCapsLockOn != onOrOff)
            {
                keybd_event((byte)VK_CAPITAL, 0x45, KEYEVENTF_EXTENDEDKEY, UIntPtr.Zero);
                keybd_event((byte)VK_CAPITAL, 0x45, KEYEVENTF_KEYUP | KEYEVENTF_EXTENDEDKEY, UIntPtr.Zero);
                // The suffix of the message is chosen by the new state, so it names the state just
                // set.
                RhinoApp.WriteLine(StringTable.GetString10() + (onOrOff ? StringTable.GetString12() : StringTable.GetString11()));
            }
        }

        private static string GetClassNameText(IntPtr hwnd)
        {
            // The buffer holds up to 255 characters plus the terminator. Null comes back when
            // GetClassName returns 0.
            StringBuilder sb = new StringBuilder(256);
            int result = GetClassName(hwnd, sb, 256);
            return result > 0 ? sb.ToString() : null;
        }

        /// <summary>
        /// Can be called when no hook is installed: it then skips the unhook but still clears the
        /// flag and prints the message. Zeroing _hookID keeps a later call from unhooking the same
        /// handle twice.
        /// </summary>
        public static void Stop()
        {
            if (_hookID != IntPtr.Zero)
            {
                UnhookWindowsHookEx(_hookID);
                _hookID = IntPtr.Zero;
            }

            _isRunning = false;
            RhinoApp.WriteLine(StringTable.GetString13());
        }

        /// <summary>
        /// Instance wrapper that calls the static Stop.
        /// </summary>
        public void Cleanup()
        {
            Stop();
        }
    }
}
