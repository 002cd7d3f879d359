using System;
using System.Runtime.InteropServices;

namespace WebEcs
{
	/// <summary>
	/// The user32, kernel32 and oleacc calls that the IE driver and the agent's pop-up helpers make,
	/// declared as for Windows. Strings use CharSet.Auto: Unicode on Windows, and on Mono under Linux
	/// UTF-8 char*, which the Win32 stand-in (stubs/win32) takes.
	/// </summary>
	public class NativeWin32
	{
		// Window messages
		public const UInt32 WM_SETTEXT				= 0x000C;
		/// <summary>
		/// WM_COMMAND with BN_CLICKED in the high word of wParam and a control id such as IDOK in
		/// the low word acts as a press of that dialog button.
		/// </summary>
		public const UInt32 WM_COMMAND				= 0x0111;
		public const UInt32 WM_LBUTTONDOWN			= 0x0201;
		public const UInt32 WM_LBUTTONUP			= 0x0202;

		// Button notification and standard dialog control IDs
		public const Int32 BN_CLICKED				= 0;
		public const Int32 IDOK						= 1;
		public const Int32 IDCANCEL					= 2;

		// ShowWindow command
		public const Int32 SW_RESTORE				= 9;

		// SendMessageTimeout flag
		public const UInt32 SMTO_ABORTIFHUNG		= 0x0002;

		// CreateToolhelp32Snapshot flags
		public const UInt32 TH32CS_SNAPPROCESS		= 0x00000002;
		public const UInt32 TH32CS_SNAPTHREAD		= 0x00000004;

		/// <summary>
		/// The callback runs on the calling thread during the enumeration call. Returning false
		/// from it stops the enumeration early.
		/// </summary>
		public delegate Boolean EnumThreadProc(IntPtr hWnd, IntPtr lParam);
		public delegate Boolean WndEnumProc(IntPtr hWnd, IntPtr lParam);

		[StructLayout(LayoutKind.Sequential, CharSet=CharSet.Auto)]
		public struct STRINGBUFFER
		{
			/// <summary>
			/// The buffer is fixed at 256 characters, so the nMaxCount passed with it must be 256
			/// or less.
			/// </summary>
			[MarshalAs(UnmanagedType.ByValTStr, SizeConst=256)]
			public String szText;
		}

		[StructLayout(LayoutKind.Sequential, CharSet=CharSet.Auto)]
		public struct PROCESSENTRY32
		{
			/// <summary>
			/// dwSize must hold the struct's marshaled size before Process32First is called, or the
			/// call fails.
			/// </summary>
			public UInt32 dwSize;
			public UInt32 cntUsage;
			public UInt32 th32ProcessID;
			public IntPtr th32DefaultHeapID;
			public UInt32 th32ModuleID;
			public UInt32 cntThreads;
			public UInt32 th32ParentProcessID;
			public Int32  pcPriClassBase;
			public UInt32 dwFlags;
			/// <summary>
			/// 260 is MAX_PATH, the fixed length of the native file name field.
			/// </summary>
			[MarshalAs(UnmanagedType.ByValTStr, SizeConst=260)]
			public String szExeFile;
		}

		[StructLayout(LayoutKind.Sequential)]
		public struct THREADENTRY32
		{
			/// <summary>
			/// As with PROCESSENTRY32, dwSize must be set before Thread32First is called.
			/// </summary>
			public UInt32 dwSize;
			public UInt32 cntUsage;
			public UInt32 th32ThreadId;
			public UInt32 th32OwnerProcessID;
			public Int32  tpBasePri;
			public Int32  tpDeltaPri;
			public UInt32 dwFlags;
		}

		// user32: finding and reading windows
		[DllImport("user32.dll", CharSet=CharSet.Auto)]
		public static extern IntPtr FindWindowEx(IntPtr hwndParent, IntPtr hwndChildAfter, String lpszClass, String lpszWindow);

		[DllImport("user32.dll", CharSet=CharSet.Auto)]
		public static extern Int32 GetWindowText(IntPtr hWnd, out STRINGBUFFER lpString, Int32 nMaxCount);

		[DllImport("user32.dll", CharSet=CharSet.Auto)]
		public static extern Int32 GetClassName(IntPtr hWnd, out STRINGBUFFER lpClassName, Int32 nMaxCount);

		[DllImport("user32.dll")]
		public static extern IntPtr GetParent(IntPtr hWnd);

		[DllImport("user32.dll")]
		public static extern Boolean IsWindow(IntPtr hWnd);

		[DllImport("user32.dll")]
		public static extern Int32 GetDlgCtrlID(IntPtr hWnd);

		[DllImport("user32.dll")]
		public static extern Boolean EnumThreadWindows(UInt32 dwThreadId, EnumThreadProc lpfn, IntPtr lParam);

		/// <summary>
		/// The signed overload matches the Int32 thread ids that GetCurrentThreadId and
		/// GetWindowThreadProcessId return in these declarations.
		/// </summary>
		[DllImport("user32.dll")]
		public static extern Boolean EnumThreadWindows(Int32 dwThreadId, EnumThreadProc lpfn, IntPtr lParam);

		[DllImport("user32.dll")]
		public static extern Boolean EnumChildWindows(IntPtr hWndParent, WndEnumProc lpEnumFunc, IntPtr lParam);

		// user32: messages
		[DllImport("user32.dll", CharSet=CharSet.Auto)]
		public static extern IntPtr SendMessage(IntPtr hWnd, UInt32 Msg, Int32 wParam, Int32 lParam);

		/// <summary>
		/// The String overload passes a pointer to the text, which is the form WM_SETTEXT expects.
		/// </summary>
		[DllImport("user32.dll", CharSet=CharSet.Auto)]
		public static extern IntPtr SendMessage(IntPtr hWnd, UInt32 Msg, Int32 wParam, String lParam);

		[DllImport("user32.dll", CharSet=CharSet.Auto)]
		public static extern IntPtr SendMessage(IntPtr hWnd, UInt32 Msg, Int32 wParam, IntPtr lParam);

		[DllImport("user32.dll", CharSet=CharSet.Auto)]
		public static extern Boolean PostMessage(IntPtr hWnd, UInt32 Msg, Int32 wParam, IntPtr lParam);

		/// <summary>
		/// A zero return means the call failed or timed out, and lpdwResult is then not a reply
		/// from the window.
		/// </summary>
		[DllImport("user32.dll", CharSet=CharSet.Auto)]
		public static extern IntPtr SendMessageTimeout(IntPtr hWnd, UInt32 Msg, IntPtr wParam, IntPtr lParam, UInt32 fuFlags, UInt32 uTimeout, out UIntPtr lpdwResult);

		/// <summary>
		/// The same string yields the same message id in every process of the session, so sender
		/// and receiver agree on it.
		/// </summary>
		[DllImport("user32.dll", CharSet=CharSet.Auto)]
		public static extern UInt32 RegisterWindowMessage(String lpString);

		// user32: foreground and threads
		[DllImport("user32.dll")]
		public static extern IntPtr GetForegroundWindow();

		[DllImport("user32.dll")]
		public static extern Boolean SetForegroundWindow(IntPtr hWnd);

		[DllImport("user32.dll")]
		public static extern IntPtr SetActiveWindow(IntPtr hWnd);

		[DllImport("user32.dll")]
		public static extern Boolean BringWindowToTop(IntPtr hWnd);

		[DllImport("user32.dll")]
		public static extern Boolean ShowWindow(IntPtr hWnd, Int32 nCmdShow);

		[DllImport("user32.dll")]
		public static extern Boolean AttachThreadInput(Int32 idAttach, Int32 idAttachTo, Boolean fAttach);

		// The callers pass 0 for the process id pointer, so it is declared as a plain value.
		[DllImport("user32.dll")]
		public static extern Int32 GetWindowThreadProcessId(IntPtr hWnd, Int32 lpdwProcessId);

		// kernel32
		[DllImport("kernel32.dll")]
		public static extern Int32 GetCurrentThreadId();

		/// <summary>
		/// The snapshot handle must be released with CloseHandle. Failure is signalled by
		/// INVALID_HANDLE_VALUE, not by zero.
		/// </summary>
		[DllImport("kernel32.dll")]
		public static extern IntPtr CreateToolhelp32Snapshot(UInt32 dwFlags, UInt32 th32ProcessID);

		[DllImport("kernel32.dll", CharSet=CharSet.Auto)]
		public static extern Boolean Process32First(IntPtr hSnapshot, ref PROCESSENTRY32 lppe);

		[DllImport("kernel32.dll", CharSet=CharSet.Auto)]
		public static extern Boolean Process32Next(IntPtr hSnapshot, ref PROCESSENTRY32 lppe);

		[DllImport("kernel32.dll")]
		public static extern Boolean Thread32First(IntPtr hSnapshot, ref THREADENTRY32 lpte);

		[DllImport("kernel32.dll")]
		public static extern Boolean Thread32Next(IntPtr hSnapshot, ref THREADENTRY32 lpte);

		[DllImport("kernel32.dll")]
		public static extern Boolean CloseHandle(IntPtr hObject);

		// oleacc. The call returns the HRESULT and hands the object out; the wrapper below gives the
		// object as the driver casts it, and throws on a failing HRESULT.
		[DllImport("oleacc.dll", EntryPoint="ObjectFromLresult")]
		private static extern Int32 ObjectFromLresultRaw(UIntPtr lResult, ref Guid riid, IntPtr wParam, out IntPtr ppvObject);

		public static Object ObjectFromLresult(UIntPtr lResult, Guid riid, IntPtr wParam)
		{
			IntPtr pUnknown;
			Int32 hResult = ObjectFromLresultRaw(lResult, ref riid, wParam, out pUnknown);
			if (hResult < 0 || pUnknown == IntPtr.Zero)
				throw new COMException("ObjectFromLresult failed", hResult);

			try
			{
				// GetObjectForIUnknown takes its own reference, so the reference handed out by the
				// native call is released in the finally.
				return Marshal.GetObjectForIUnknown(pUnknown);
			}
			finally
			{
				Marshal.Release(pUnknown);
			}
		}
	}
}
