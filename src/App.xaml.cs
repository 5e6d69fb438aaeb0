/*
 * Keeps the launcher to a single running copy. The first process owns a named system-wide mutex
 * for its lifetime, and any later process brings the existing window forward and then exits. The
 * native helper looks for another process with the same name and restores and focuses that
 * process's main window.
 */
using System;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Threading;
using System.Threading;
using System.Diagnostics;

namespace MelreZa
{
    public partial class App : Application
    {
        private static Mutex? _mutex;

        protected override void OnStartup(StartupEventArgs e)
        {
            // The Global\ prefix makes the name visible across sessions; because the mutex is
            // created owned, the first instance holds it until OnExit.
            _mutex = new Mutex(true, @"Global\MelreZa_SingleInstance", out bool isFirstInstance);

            if (!isFirstInstance)
            {
                NativeMethods.BringExistingWindowToFront();
                // The reference is cleared so that OnExit, which runs after Shutdown, does not
                // release a mutex this process never owned.
                _mutex = null;
                Current.Shutdown();
                return;
            }

            base.OnStartup(e);
        }

        protected override void OnExit(ExitEventArgs e)
        {
            _mutex?.ReleaseMutex();
            _mutex?.Dispose();
            base.OnExit(e);
        }
    }

    internal static class NativeMethods
    {
        [DllImport("user32.dll")]
        private static extern bool SetForegroundWindow(IntPtr hWnd);

        [DllImport("user32.dll")]
        private static extern bool ShowWindow(IntPtr hWnd, int nCmdShow);

        internal static void BringExistingWindowToFront()
        {
            try
            {
                var currentProcess = Process.GetCurrentProcess();
                // Processes are matched by executable name, and the first other process that has a
                // main window is the one brought forward.
                foreach (var proc in Process.GetProcessesByName(currentProcess.ProcessName))
                {
                    if (proc.Id != currentProcess.Id && proc.MainWindowHandle != IntPtr.Zero)
                    {
                        // Restoring first makes a minimised window visible before focus is
                        // requested.
                        ShowWindow(proc.MainWindowHandle, 9); // SW_RESTORE
                        SetForegroundWindow(proc.MainWindowHandle);
                        break;
                    }
                }
            }
            catch { }
        }
    }
}
