// Stand-in for Internet Explorer's "Choose File to Upload" dialog, opened by a click on a file
// input. It is made in the Win32 stand-in's window table (stubs/win32) as IE's dialog is: a
// "#32770" window with the file name box (a ComboBoxEx32, control id 1148) and the Open (IDOK) and
// Cancel (IDCANCEL) buttons, on the clicking thread, and the click waits until the dialog is
// answered. The Win32 stand-in keeps the answer in the dialog's window long 0 (1 = Open).
using System;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;

namespace mshtml
{
    internal static class UploadDialog
    {
        private const uint WS_POPUP = 0x80000000;
        private const uint WS_CHILD = 0x40000000;
        private const uint WS_VISIBLE = 0x10000000;
        private const uint WS_CAPTION = 0x00C00000;
        private const uint WS_SYSMENU = 0x00080000;
        private const int IDC_FILE_NAME = 1148;
        private const int IDOK = 1;
        private const int IDCANCEL = 2;

        [DllImport("user32.dll", CharSet = CharSet.Ansi)]
        private static extern IntPtr CreateWindowEx(uint dwExStyle, string lpClassName, string lpWindowName, uint dwStyle,
            int x, int y, int nWidth, int nHeight, IntPtr hWndParent, IntPtr hMenu, IntPtr hInstance, IntPtr lpParam);

        [DllImport("user32.dll")]
        private static extern bool IsWindowVisible(IntPtr hWnd);

        [DllImport("user32.dll", CharSet = CharSet.Ansi)]
        private static extern int GetWindowText(IntPtr hWnd, StringBuilder lpString, int nMaxCount);

        [DllImport("user32.dll")]
        private static extern int GetWindowLong(IntPtr hWnd, int nIndex);

        [DllImport("user32.dll")]
        private static extern bool DestroyWindow(IntPtr hWnd);

        // The chosen file's path, or null when the dialog is cancelled (or cannot be made).
        internal static string ChooseFile()
        {
            try
            {
                IntPtr hDialog = CreateWindowEx(0, "#32770", "Choose File to Upload", WS_POPUP | WS_CAPTION | WS_SYSMENU | WS_VISIBLE,
                    100, 100, 560, 400, IntPtr.Zero, IntPtr.Zero, IntPtr.Zero, IntPtr.Zero);
                if (hDialog == IntPtr.Zero)
                    return (null);

                IntPtr hFileName = CreateWindowEx(0, "ComboBoxEx32", "", WS_CHILD | WS_VISIBLE,
                    90, 300, 300, 24, hDialog, (IntPtr)IDC_FILE_NAME, IntPtr.Zero, IntPtr.Zero);
                CreateWindowEx(0, "Button", "&Open", WS_CHILD | WS_VISIBLE, 400, 300, 75, 24, hDialog, (IntPtr)IDOK, IntPtr.Zero, IntPtr.Zero);
                CreateWindowEx(0, "Button", "Cancel", WS_CHILD | WS_VISIBLE, 400, 330, 75, 24, hDialog, (IntPtr)IDCANCEL, IntPtr.Zero, IntPtr.Zero);

                while (IsWindowVisible(hDialog))
                    Thread.Sleep(50);

                StringBuilder sbFileName = new StringBuilder(1024);
                GetWindowText(hFileName, sbFileName, sbFileName.Capacity);
                bool bOpen = GetWindowLong(hDialog, 0) == IDOK;
                DestroyWindow(hDialog);

                return ((bOpen && (sbFileName.Length > 0)) ? sbFileName.ToString() : null);
            }
            catch (DllNotFoundException)
            {
                return (null);
            }
            catch (EntryPointNotFoundException)
            {
                return (null);
            }
        }
    }
}
