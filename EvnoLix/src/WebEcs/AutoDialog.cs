using System;
using System.IO;
using System.Windows.Forms;
using System.Threading;
using System.Timers;
using System.Diagnostics;
using System.Runtime;
using System.Runtime.InteropServices;
using IeDriver = WebEcs.WebDriver;

namespace WebEcs
{
	/// <summary>
	/// Locates Internet Explorer pop-ups by window title and drives them with window messages.
	/// Titles, button captions and class names must match the displayed text exactly, so a
	/// localized or differently worded dialog is not found.
	/// </summary>
	public class AutoDialog
	{
		public const String sAutoCompleteDialog			= "AutoComplete Passwords";
		public const String sDigitalCertDialog			= "Choose a digital certificate";
		public const String sMsIeWarningDialog			= "Microsoft Internet Explorer";
		public const String sIeMessageDialog			= "Internet Explorer";
		public const String sWindowsIeDialog			= "Windows Internet Explorer";
		public const String sMessageFromWebPageDialog	= "Message from webpage";
		public const String sSecurityAlertDialog		= "Security Alert";
		public const String sSecurityInformation		= "Security Information";
		public const String sInformationBarDialog		= "Information Bar";

		public const String sChooseFileDialog			= "Choose file";
		public const String sChooseFileToUploadDialog	= "Choose File to Upload";
		public const String sOpenFileDialog				= "Open";

		public const String sFileDownloadDialog			= "File Download";
		public const String sFileSecurityDialog			= "File Download - Security Warning";
		public const String sFileSaveAsDialog			= "Save As";
		public const String sDownloadCompleteDialog		= "Download complete";

		/// <summary>
		/// The ampersand marks the access key in the button caption, and FindWindowEx matches the
		/// caption text with it included, so "&amp;Open" finds a button that shows as "Open".
		/// </summary>
		public const String sOpenButton					= "&Open";
		public const String sCancelButton   			= "Cancel";
		public const String sOkButton					= "OK";
		public const String sYesButton					= "&Yes";
		public const String sNoButton					= "&No";
		public const String sSaveButton					= "&Save";
		public const String sCloseButton				= "Close";
		public const String sAmpCloseButton				= "&Close";

		/// <summary>
		/// Cancel and Close share control ID 2, so one value serves any dialog whose dismiss button
		/// uses that standard ID.
		/// </summary>
		public const Int32 CONTROL_ID_CANCEL_BUTTON		= 2;				// Cancel
		public const Int32 CONTROL_ID_CLOSE_BUTTON		= 2;				// Close

		/// <summary>
		/// The Save button carries a different control ID on XP and on Vista. The overload that
		/// takes both IDs picks one at run time from the OS check.
		/// </summary>
		public const Int32 CONTROL_ID_XP_SAVE_BUTTON	= 0x1138;			// Save XP (xp	dialog) 4424
		public const Int32 CONTROL_ID_VISTA_SAVE_BUTTON	= 0x113B;			// Save Vista (WinVistaDialog) 4427

		public const Int32 CONTROL_ID_SAVE_AS_BUTTON	= 0x0001;			// Save As (XP and Windows Vista) 1


		protected WebEcsBase webBase;
		protected IeDriver ieDriver;

		public delegate Boolean EnumThreadWindowsProc(IntPtr hWnd, IntPtr lParam);

		public String sProcessName       = "";
		public String sDebugName         = "";
		public Boolean bStartFromIeBrowser;

		/// <summary>
		/// hStart is the parent passed to FindWindowEx. It stays IntPtr.Zero, meaning the desktop,
		/// until StartFromIeBrowser is set. hDeskTop and hIeBrowser are never assigned here, so
		/// either branch of the setter copies IntPtr.Zero.
		/// </summary>
		private IntPtr hStart            = IntPtr.Zero;
		private IntPtr hDeskTop          = IntPtr.Zero;
		private IntPtr hIeBrowser        = IntPtr.Zero;

		public String CLASS_ATOM_EDIT		       = "Edit";
		public String CLASS_ATOM_COMBO_BOX	       = "ComboBox";
		public String CLASS_ATOM_COMBO_BOX_EX32    = "ComboBoxEx32";
		public String CLASS_ATOM_BUTTON		       = "Button";
		public String CLASS_ATOM_IE_SERVER         = "Internet Explorer_Server";


		public AutoDialog()
		{
		}

		public AutoDialog(WebEcsBase setWebEcsBase)
		{
			webBase = setWebEcsBase;
		}

		public AutoDialog(WebEcsBase setWebEcsBase, IeDriver setIeDriver)
		{
			webBase  = setWebEcsBase;
			ieDriver = setIeDriver;
		}

		public AutoDialog(WebEcsBase setWebEcsBase, IeDriver setIeDriver, String sProcessNameIn, String sDebugNameIn)
		{
			webBase      = setWebEcsBase;
			ieDriver     = setIeDriver;
			sProcessName = sProcessNameIn;
			sDebugName   = sDebugNameIn;
		}

		public void SetWebEcsBase(WebEcsBase setWebEcsBase)
		{
			webBase = setWebEcsBase;
		}

		public void SetIeDriver(IeDriver setIeDriver)
		{
			ieDriver = setIeDriver;
		}

		/// <summary>
		/// Setting this property swaps the search root used by the AutomateDialog* methods. Reading
		/// it only returns the flag.
		/// </summary>
		public Boolean StartFromIeBrowser
		{
			get 
			{
				return bStartFromIeBrowser;
			}
			set 
			{
				bStartFromIeBrowser = value;
				if (bStartFromIeBrowser)
					hStart = hIeBrowser;
				else
					hStart = hDeskTop;
			}
		}

		/// <summary>
		/// Packs two 16-bit words into one Int32. The low word is masked and the high word is
		/// shifted up, so MakeLParam(0x1138, 0) gives 0x00001138, and a high word of 1 gives
		/// 0x00011138.
		/// </summary>
		public Int32 MakeLParam(Int32 LoWord, Int32 HiWord) 
		{
			return ((HiWord << 16) | (LoWord & 0xffff));
		}

		/// <summary>
		/// Same packing as MakeLParam. It builds the WM_COMMAND wParam, with the control ID in the
		/// low word and the notification code in the high word.
		/// </summary>
		public Int32 MakeWParam(Int32 LoWord, Int32 HiWord) 
		{
			return ((HiWord << 16) | (LoWord & 0xffff));
		}

		/// <summary>
		/// Windows may refuse SetForegroundWindow from a thread that does not own the current
		/// foreground window. Attaching input queues to the foreground thread first lets the
		/// restore, bring-to-top and activate calls take effect. The detach must always follow, or
		/// the two threads keep a shared input state.
		/// </summary>
		public void BringWindowToForeground(IntPtr hWnd)
		{
			// Get current thread for IE browser
			Int32 iCurrentThreadId = NativeWin32.GetCurrentThreadId();

			// Get thread for foreground window of IE pop-up
			Int32 iWindowThreadId = NativeWin32.GetWindowThreadProcessId(NativeWin32.GetForegroundWindow(), 0);

			// Attach current thread to foreground IE pop-up thread
			NativeWin32.AttachThreadInput(iCurrentThreadId, iWindowThreadId, true);

			// Restore, bring to top and activate IE pop-up
			NativeWin32.ShowWindow(hWnd, NativeWin32.SW_RESTORE);
			NativeWin32.BringWindowToTop(hWnd);
			NativeWin32.SetForegroundWindow(hWnd);

			// Detach threads
			NativeWin32.AttachThreadInput(iCurrentThreadId, iWindowThreadId, false);
		}

		/// <summary>
		/// Same attach-and-detach pattern as BringWindowToForeground, but it attaches to the thread
		/// that owns hWnd rather than to the foreground window's thread. It only activates the
		/// window and does not restore or raise it.
		/// </summary>
		public void ActivateForegroundWindow(IntPtr hWnd)
		{
			// Get current thread for IE browser
			Int32 iCurrentThreadId = NativeWin32.GetCurrentThreadId();

			// Get thread for foreground window of IE pop-up
			Int32 iWindowThreadId = NativeWin32.GetWindowThreadProcessId(hWnd, 0);

			// Attach current thread to foreground IE pop-up thread
			NativeWin32.AttachThreadInput(iCurrentThreadId, iWindowThreadId, true);

			// Activate Foreground window
			NativeWin32.SetActiveWindow(hWnd);

			// Detach threads
			NativeWin32.AttachThreadInput(iCurrentThreadId, iWindowThreadId, false);
		}

		/// <summary>
		/// Returns true if any top-level window has exactly this title. It searches from the
		/// desktop root regardless of hStart, and any exception is logged and reported as false.
		/// </summary>
		public Boolean SearchForDialog(String sDialogTitle)
		{
			try
			{
				IntPtr hForeGround = IntPtr.Zero;
				IntPtr hChildWnd   = IntPtr.Zero;

				hChildWnd = NativeWin32.FindWindowEx(hForeGround, hChildWnd, null, sDialogTitle);
				if (!hChildWnd.Equals(IntPtr.Zero))
					return true;
				else
					return false;
			}
			catch(System.Exception e)
			{
				webBase.WriteExceptionError("SearchForDialog() by title '" + sDialogTitle + "'", e);
				return false;
			}
		}

		/// <summary>
		/// Finds the dialog under hStart, then the child whose caption is sButton, and sends a
		/// press and release to that child. It returns true once both are found, even if the click
		/// has no effect. Only the first window with the title is examined.
		/// </summary>
		public Boolean AutomateDialogButton(String sDialog, String sButton)
		{
			try
			{
				IntPtr hForeGround = IntPtr.Zero;
				IntPtr hChildWnd   = IntPtr.Zero;

				hForeGround = NativeWin32.FindWindowEx(hStart, hForeGround, null, sDialog);
				if (!hForeGround.Equals(IntPtr.Zero))
				{
					hChildWnd = NativeWin32.FindWindowEx(hForeGround, hChildWnd, null, sButton);
					if (!hChildWnd.Equals(IntPtr.Zero))
					{
						BringWindowToForeground(hForeGround);
						// The down and up messages are posted with zero coordinates, so the click
						// lands at the button's own origin rather than at the cursor position.
						NativeWin32.SendMessage(hChildWnd, NativeWin32.WM_LBUTTONDOWN, 0, 0);
						NativeWin32.SendMessage(hChildWnd, NativeWin32.WM_LBUTTONUP, 0, 0);
						return true;
					}
				}
				return false;
			}
			catch(System.Exception e)
			{
				webBase.WriteExceptionError("AutomateDialogButton() for dialog '" + sDialog + "' and button '" + sButton + "'", e);
				return false;
			}
		}

		/// <summary>
		/// Clicks like the two-argument overload, then, if the dialog still exists after 500 ms,
		/// also sends WM_COMMAND/BN_CLICKED with the given control ID. This is a second route for
		/// dialogs that ignore synthetic mouse messages.
		/// </summary>
		public Boolean AutomateDialogButton(String sDialog, String sButton, Int32 iControlId)
		{
			try
			{
				IntPtr hForeGround = IntPtr.Zero;
				IntPtr hChildWnd   = IntPtr.Zero;

				hForeGround = NativeWin32.FindWindowEx(hStart, hForeGround, null, sDialog);
				if (!hForeGround.Equals(IntPtr.Zero))
				{
					hChildWnd = NativeWin32.FindWindowEx(hForeGround, hChildWnd, null, sButton);
					if (!hChildWnd.Equals(IntPtr.Zero))
					{
						BringWindowToForeground(hForeGround);
						NativeWin32.SendMessage(hChildWnd, NativeWin32.WM_LBUTTONDOWN, 0, 0);
						NativeWin32.SendMessage(hChildWnd, NativeWin32.WM_LBUTTONUP, 0, 0);
						System.Threading.Thread.Sleep(500);

						// The IsWindow check keeps the WM_COMMAND from going to a handle whose
						// dialog already closed on the mouse click.
						if (NativeWin32.IsWindow(hForeGround))
							NativeWin32.SendMessage(hForeGround, NativeWin32.WM_COMMAND, MakeWParam(iControlId, NativeWin32.BN_CLICKED), hChildWnd);
						return true;
					}
				}
				return false;
			}
			catch(System.Exception e)
			{
				webBase.WriteExceptionError("AutomateDialogButtonControlId() for dialog '" + sDialog + "' and button '" + sButton + "'", e);
				return false;
			}
		}

		/// <summary>
		/// Chooses between the XP and Vista control IDs through webBase.OsIsWindowsVista(), then
		/// behaves like the three-argument overload. webBase must be set, or the
		/// NullReferenceException is caught and its logging call fails as well.
		/// </summary>
		public Boolean AutomateDialogButton(String sDialog, String sButton, Int32 iXpControlId, Int32 iVistaControlId)
		{
			try
			{
				IntPtr hForeGround = IntPtr.Zero;
				IntPtr hChildWnd   = IntPtr.Zero;

				Int32 iControlId = 0;

				if (webBase.OsIsWindowsVista())
					iControlId = iVistaControlId;
				else
					iControlId = iXpControlId;

				hForeGround = NativeWin32.FindWindowEx(hStart, hForeGround, null, sDialog);
				if (!hForeGround.Equals(IntPtr.Zero))
				{
					hChildWnd = NativeWin32.FindWindowEx(hForeGround, hChildWnd, null, sButton);
					if (!hChildWnd.Equals(IntPtr.Zero))
					{
						BringWindowToForeground(hForeGround);
						NativeWin32.SendMessage(hChildWnd, NativeWin32.WM_LBUTTONDOWN, 0, 0);
						NativeWin32.SendMessage(hChildWnd, NativeWin32.WM_LBUTTONUP, 0, 0);
						System.Threading.Thread.Sleep(500);

						if (NativeWin32.IsWindow(hForeGround))
							NativeWin32.SendMessage(hForeGround, NativeWin32.WM_COMMAND, MakeWParam(iControlId, NativeWin32.BN_CLICKED), hChildWnd);
						return true;
					}
				}
				return false;
			}
			catch(System.Exception e)
			{
				webBase.WriteExceptionError("AutomateDialogButtonControlId() for dialog '" + sDialog + "' and button '" + sButton + "'", e);
				return false;
			}
		}

		/// <summary>
		/// Variant of the click that searches from the desktop root instead of hStart. It reads the
		/// control ID from the button with GetDlgCtrlID instead of taking it as a parameter, and
		/// logs a capture line on success.
		/// </summary>
		public Boolean AutomateDialogButtonEx(String sDialog, String sButton)
		{
			try
			{
				IntPtr hForeGround = IntPtr.Zero;
				IntPtr hParent     = IntPtr.Zero;
				IntPtr hChildWnd   = IntPtr.Zero;

				hParent = NativeWin32.FindWindowEx(hForeGround, hParent, null, sDialog);
				if (!hParent.Equals(IntPtr.Zero))
				{
					hChildWnd = NativeWin32.FindWindowEx(hParent, hChildWnd, null, sButton);
					if (!hChildWnd.Equals(IntPtr.Zero))
					{
						// Foregrounds the button's direct parent, which may differ from hParent
						// when the button is nested deeper than one level.
						BringWindowToForeground(NativeWin32.GetParent(hChildWnd));
						NativeWin32.SendMessage(hChildWnd, NativeWin32.WM_LBUTTONDOWN, 0, 0);
						NativeWin32.SendMessage(hChildWnd, NativeWin32.WM_LBUTTONUP, 0, 0);
						System.Threading.Thread.Sleep(500);

						if (NativeWin32.IsWindow(hParent))
						{
							Int32 iChildControlId = NativeWin32.GetDlgCtrlID(hChildWnd);
							NativeWin32.SendMessage(hParent, NativeWin32.WM_COMMAND, MakeWParam(iChildControlId, NativeWin32.BN_CLICKED), hChildWnd);
						}

						webBase.WriteCaptureFile("AutomateDialogButton() for dialog '" + sDialog + "' and button '" + sButton + "'", 0);
						return true;
					}
				}
				return false;
			}
			catch(System.Exception e)
			{
				webBase.WriteExceptionError("AutomateDialogButton() for dialog '" + sDialog + "' and button '" + sButton + "'", e);
				return false;
			}
		}

		/// <summary>
		/// Sets the text of the first child of class sClass with WM_SETTEXT, for example writing a
		/// path into a ComboBoxEx32. It returns true on finding the control, not on confirming the
		/// text was accepted.
		/// </summary>
		public Boolean AutomateDialogText(String sDialog, String sClass, String sText)
		{
			try
			{
				IntPtr hForeGround = IntPtr.Zero;
				IntPtr hChildWnd   = IntPtr.Zero;

				hForeGround = NativeWin32.FindWindowEx(hStart, hForeGround, null, sDialog);
				if (!hForeGround.Equals(IntPtr.Zero))
				{
					hChildWnd = NativeWin32.FindWindowEx(hForeGround, hChildWnd, sClass, null);
					if (!hChildWnd.Equals(IntPtr.Zero))
					{
						BringWindowToForeground(hForeGround);
						NativeWin32.SendMessage(hChildWnd, NativeWin32.WM_SETTEXT, 0, sText);
						return true;
					}
				}
				return false;
			}
			catch(System.Exception e)
			{
				webBase.WriteExceptionError("AutomateDialogText() for dialog '" + sDialog + "' and class '" + sClass + "' with text '" + sText + "'", e);
				return false;
			}
		}

		/// <summary>
		/// The Save As file name box lies five levels deep: DUIViewWndClassName, then DirectUIHWND,
		/// then FloatNotifySink, then ComboBox, then Edit. Each level takes the first match only. A
		/// dialog with a different layout makes this return false without setting any text.
		/// </summary>
		public Boolean AutomateSaveAsDialogText(String sText)
		{
			try
			{
				IntPtr hForeGround = IntPtr.Zero;
				IntPtr hChildWnd01 = IntPtr.Zero;
				IntPtr hChildWnd02 = IntPtr.Zero;
				IntPtr hChildWnd03 = IntPtr.Zero;
				IntPtr hChildWnd04 = IntPtr.Zero;
				IntPtr hChildWnd05 = IntPtr.Zero;

				hForeGround = NativeWin32.FindWindowEx(hStart, hForeGround, null, sFileSaveAsDialog);
				if (!hForeGround.Equals(IntPtr.Zero))
				{
					hChildWnd01 = NativeWin32.FindWindowEx(hForeGround, hChildWnd01, "DUIViewWndClassName", null);
					if (!hChildWnd01.Equals(IntPtr.Zero))
					{
						hChildWnd02 = NativeWin32.FindWindowEx(hChildWnd01, hChildWnd02, "DirectUIHWND", null);
						if (!hChildWnd02.Equals(IntPtr.Zero))
						{
							hChildWnd03 = NativeWin32.FindWindowEx(hChildWnd02, hChildWnd03, "FloatNotifySink", null);
							if (!hChildWnd03.Equals(IntPtr.Zero))
							{
								hChildWnd04 = NativeWin32.FindWindowEx(hChildWnd03, hChildWnd04, "ComboBox", null);
								if (!hChildWnd04.Equals(IntPtr.Zero))
								{
									hChildWnd05 = NativeWin32.FindWindowEx(hChildWnd04, hChildWnd05, "Edit", null);
									if (!hChildWnd05.Equals(IntPtr.Zero))
									{
										BringWindowToForeground(hForeGround);
										NativeWin32.SendMessage(hChildWnd05, NativeWin32.WM_SETTEXT, 0, sText);
										return true;
									}
								}
							}
						}
					}
				}
				return false;
			}
			catch(System.Exception e)
			{
				webBase.WriteExceptionError("AutomateSaveAsDialogText() with text '" + sText + "'", e);
				return false;
			}
		}

		/// <summary>
		/// Walks a process snapshot. For each process named iexplore.exe, sProcessName or
		/// sDebugName, compared without case, it enumerates the top-level windows of threads
		/// through SearchCallBack. The snapshot handle is always closed in finally, even after an
		/// exception.
		/// </summary>
		public void SearchForIeProcess(EnumThreadWindowsProc SearchCallBack)
		{
			// List all Ie processes associated with the website
			IntPtr hProcessSnapShot = IntPtr.Zero;

			try
			{
				// Snapshot of all processes and threads
				hProcessSnapShot = NativeWin32.CreateToolhelp32Snapshot(NativeWin32.TH32CS_SNAPPROCESS | NativeWin32.TH32CS_SNAPTHREAD, 0);

				NativeWin32.PROCESSENTRY32 peProcessEntry;
				peProcessEntry           = new NativeWin32.PROCESSENTRY32();
				// dwSize must be set to the struct size before Process32First, or the call fails
				// and the loop never runs.
				peProcessEntry.dwSize    = (UInt32) Marshal.SizeOf(typeof(NativeWin32.PROCESSENTRY32));
				
				if (NativeWin32.Process32First(hProcessSnapShot, ref peProcessEntry))
				{
					do
					{
						if (String.Compare(peProcessEntry.szExeFile, "iexplore.exe", true) == 0)
							SearchForIeWindows(hProcessSnapShot, SearchCallBack);

						// If sProcessName or sDebugName is empty, or equals "iexplore.exe", a
						// matching process triggers more than one thread walk. The callback then
						// runs again for the same windows within one tick.
						if (String.Compare(peProcessEntry.szExeFile, sProcessName, true) == 0)
							SearchForIeWindows(hProcessSnapShot, SearchCallBack);

						if (String.Compare(peProcessEntry.szExeFile, sDebugName, true) == 0)
							SearchForIeWindows(hProcessSnapShot, SearchCallBack);
					}
					while(NativeWin32.Process32Next(hProcessSnapShot, ref peProcessEntry));
				}
			}
			catch (System.Exception e)
			{
				webBase.WriteExceptionError("Could not get handle to IE process or enumerate IE pop-up threads for Vista", e);
			}
			finally
			{
				NativeWin32.CloseHandle(hProcessSnapShot);
				hProcessSnapShot = IntPtr.Zero;
			}
		}

		/// <summary>
		/// Walks every thread entry in the snapshot, not only the threads of the matched process,
		/// so the callback sees windows from all processes. Callers filter by window title alone.
		/// </summary>
		private void SearchForIeWindows(IntPtr hSnapshot, EnumThreadWindowsProc SearchCallBack)
		{
			try
			{
				NativeWin32.THREADENTRY32 teThreadEntry;
				teThreadEntry = new NativeWin32.THREADENTRY32();
				teThreadEntry.dwSize = (UInt32) Marshal.SizeOf(typeof(NativeWin32.THREADENTRY32));

				if (NativeWin32.Thread32First(hSnapshot, ref teThreadEntry))
				{
					do
					{
						// The delegate wraps SearchCallBack for the native enumeration. It only
						// has to stay alive for the duration of the synchronous EnumThreadWindows
						// call.
						NativeWin32.EnumThreadProc threadCallBack = new NativeWin32.EnumThreadProc(SearchCallBack);
						NativeWin32.EnumThreadWindows(teThreadEntry.th32ThreadId, threadCallBack, IntPtr.Zero);
					}
					while(NativeWin32.Thread32Next(hSnapshot, ref teThreadEntry));
				}
			}
			catch
			{
				throw;
			}
		}

		// Search thru windows using alternative methods
		protected void SearchForIeProcessAlt(EnumThreadWindowsProc SearchCallBack)
		{
			// List all Ie processes associated with the website
			try
			{
				Process[] pProcesses = Process.GetProcessesByName("IEXPLORE");
				foreach (Process pProcess in pProcesses)
				{
					SearchForIeWindowsAlt(pProcess, SearchCallBack);
				}
			}
			catch (System.Exception e)
			{
				webBase.WriteCaptureFile("** Exception Error: Could not get handle to IE process or enumerate IE pop-up threads for XP!", 0);
				webBase.WriteCaptureFile("** " + e.Message, 0);
			}
		}

		// Search thru windows using alternative methods
		protected void SearchForIeWindowsAlt(Process pProcess, EnumThreadWindowsProc SearchCallBack)
		{
			try
			{
				foreach (System.Diagnostics.ProcessThread pProcessThread in pProcess.Threads)
				{
					Int32 iThreadId                         = pProcessThread.Id;
					NativeWin32.EnumThreadProc threadCallBack = new NativeWin32.EnumThreadProc(SearchCallBack);
					NativeWin32.EnumThreadWindows(iThreadId, threadCallBack, IntPtr.Zero);
				}
			}
			catch
			{
				throw;
			}
		}

		//-----------------------------------------------------------------------------//
		//--------------------------- AutoIePopUp -------------------------------------//
		//-----------------------------------------------------------------------------//

		public class AutoIePopUp : AutoDialog
		{
			/// <summary>
			/// Watches once a second for known IE prompts and dismisses them: "No" to saving
			/// passwords, "Cancel" to choosing a certificate, "OK"/"Yes" to message boxes and
			/// security prompts, and "&amp;Close" on the Information Bar. The timer starts in the
			/// constructor.
			/// </summary>
			private System.Timers.Timer AutoTimer;
			private Boolean bCaughtInformationBarDialog;

			public AutoIePopUp(WebEcsBase setWebEcsBase, IeDriver setIeDriver, String sProcessNameIn, String sDebugNameIn)
			{
				webBase      = setWebEcsBase;
				ieDriver     = setIeDriver;
				sProcessName = sProcessNameIn;
				sDebugName   = sDebugNameIn;
				InitializeTimer();
			}

			public AutoIePopUp(WebEcsBase setWebEcsBase, IeDriver setIeDriver)
			{
				webBase      = setWebEcsBase;
				ieDriver     = setIeDriver;
				InitializeTimer();
			}

			/// <summary>
			/// Copies only webBase and ieDriver. The process and debug names keep their empty
			/// defaults, so only iexplore.exe processes are matched.
			/// </summary>
			public AutoIePopUp(AutoDialog autoDialogIn)
			{
				webBase     = autoDialogIn.webBase;
				ieDriver    = autoDialogIn.ieDriver;
				InitializeTimer();
			}

			private void InitializeTimer()
			{
				// Create a timer to automatically check for the IE pop-up dialogs
				AutoTimer = new System.Timers.Timer();

				// Add status event handler to automate checking dialogs
				AutoTimer.Elapsed += new ElapsedEventHandler(this.OnTimerAutomateIePopUp);

				// Start timer at 1000ms = 1s
				AutoTimer.Interval = 1000;

				// Start timer
				AutoTimer.Start();
			}

			private void OnTimerAutomateIePopUp(Object oSender, ElapsedEventArgs argElapsedEvent)
			{
				// Search thru windows using Callback
				SearchForIeProcess(new EnumThreadWindowsProc(SearchForIePopUpDialog));
			}

			private Boolean SearchForIePopUpDialog(IntPtr hWnd, IntPtr lParam)
			{
				NativeWin32.STRINGBUFFER wTitle;
				NativeWin32.GetWindowText(hWnd, out wTitle, 256);
				String sTitle = wTitle.szText;

				// Untitled windows are skipped early so that EnumChildWindows runs only on pop-ups
				// whose title matches one of the known titles.
				if (sTitle.Length == 0) return true;

				// If titles match check thread window(s) otherwise skip
				if 
				(
					sTitle.Equals(sAutoCompleteDialog)		||
					sTitle.Equals(sDigitalCertDialog)		||
					sTitle.Equals(sMsIeWarningDialog)		||
					sTitle.Equals(sIeMessageDialog)			||
					sTitle.Equals(sWindowsIeDialog)			||
					sTitle.Equals(sMessageFromWebPageDialog)||
					sTitle.Equals(sSecurityAlertDialog)     ||
					sTitle.Equals(sSecurityInformation)		||
					sTitle.Equals(sInformationBarDialog)
				)
				{
					// Create callback function to search thru child windows
					NativeWin32.WndEnumProc wndCallBack = new NativeWin32.WndEnumProc(EnumThreadChildWindowsProc);
					NativeWin32.EnumChildWindows(hWnd, wndCallBack, IntPtr.Zero);
				}
				return true;
			}

			/// <summary>
			/// Called for every descendant of a matched pop-up. The decision rests on the parent's
			/// title together with the child's caption. sButton holds any child's text, not only a
			/// button's.
			/// </summary>
			protected Boolean EnumThreadChildWindowsProc(IntPtr hWnd, IntPtr lParam)
			{
				NativeWin32.STRINGBUFFER wParentTitle;
				NativeWin32.GetWindowText(NativeWin32.GetParent(hWnd), out wParentTitle, 256);

				NativeWin32.STRINGBUFFER wClass;
				NativeWin32.GetClassName(hWnd, out wClass, 256);

				NativeWin32.STRINGBUFFER wTitle;
				NativeWin32.GetWindowText(hWnd, out wTitle, 256);

				String sParentTitle = wParentTitle.szText;
				String sButton      = wTitle.szText;

				// Click 'No' to password autofill
				if ((sParentTitle.Equals(sAutoCompleteDialog)) && (sButton.Equals(sNoButton)))
				{
					BringWindowToForeground(NativeWin32.GetParent(hWnd));
					NativeWin32.SendMessage(hWnd, NativeWin32.WM_LBUTTONDOWN, 0, 0);
					NativeWin32.SendMessage(hWnd, NativeWin32.WM_LBUTTONUP, 0, 0);
				}

				// Click 'Cancel' to CAC client certificate selection
				if ((sParentTitle.Equals(sDigitalCertDialog)) && (sButton.Equals(sCancelButton)))
				{
					BringWindowToForeground(NativeWin32.GetParent(hWnd));
					NativeWin32.SendMessage(hWnd, NativeWin32.WM_LBUTTONDOWN, 0, 0);
					NativeWin32.SendMessage(hWnd, NativeWin32.WM_LBUTTONUP, 0, 0);
				}
                               
				// Click 'Ok' or 'Yes' to IE MessageBox dialog
				if 
				(
					(sParentTitle.Equals(sMsIeWarningDialog))         ||
					(sParentTitle.Equals(sIeMessageDialog))           ||
					(sParentTitle.Equals(sWindowsIeDialog))           ||
					(sParentTitle.Equals(sMessageFromWebPageDialog))
				)
				{
					if (sButton.Equals(sOkButton))
					{
						BringWindowToForeground(NativeWin32.GetParent(hWnd));
						NativeWin32.SendMessage(hWnd, NativeWin32.WM_LBUTTONDOWN, 0, 0);
						NativeWin32.SendMessage(hWnd, NativeWin32.WM_LBUTTONUP, 0, 0);
					}

					if (sButton.Equals(sYesButton))
					{
						BringWindowToForeground(NativeWin32.GetParent(hWnd));
						NativeWin32.SendMessage(hWnd, NativeWin32.WM_LBUTTONDOWN, 0, 0);
						NativeWin32.SendMessage(hWnd, NativeWin32.WM_LBUTTONUP, 0, 0);
					}
				}
                               
				// Click 'Ok' or 'Yes' to IE Security Warning dialog
				if ((sParentTitle.Equals(sSecurityAlertDialog)) || (sParentTitle.Equals(sSecurityInformation)))
				{
					if (sButton.Equals(sOkButton))
					{
						BringWindowToForeground(NativeWin32.GetParent(hWnd));
						NativeWin32.SendMessage(hWnd, NativeWin32.WM_LBUTTONDOWN, 0, 0);
						NativeWin32.SendMessage(hWnd, NativeWin32.WM_LBUTTONUP, 0, 0);
					}

					if (sButton.Equals(sYesButton))
					{
						BringWindowToForeground(NativeWin32.GetParent(hWnd));
						NativeWin32.SendMessage(hWnd, NativeWin32.WM_LBUTTONDOWN, 0, 0);
						NativeWin32.SendMessage(hWnd, NativeWin32.WM_LBUTTONUP, 0, 0);
					}
				}

				// Click 'Close' to IE Information Bar
				if ((sParentTitle.Equals(sInformationBarDialog)) && (sButton.Equals(sAmpCloseButton)))
				{
					BringWindowToForeground(NativeWin32.GetParent(hWnd));
					NativeWin32.SendMessage(hWnd, NativeWin32.WM_LBUTTONDOWN, 0, 0);
					NativeWin32.SendMessage(hWnd, NativeWin32.WM_LBUTTONUP, 0, 0);

					// Latched to true and never cleared, so CaughtInformationBarDialog reports
					// whether an Information Bar has ever been closed during this object's
					// lifetime.
					bCaughtInformationBarDialog = true;
				}

				return true;
			}

			public Boolean CaughtInformationBarDialog()
			{
				return bCaughtInformationBarDialog;
			}

			/// <summary>
			/// Stop only pauses the timer. ReStart resumes it on the same instance, and the timer
			/// is never disposed here.
			/// </summary>
			public void Stop()
			{
				//Stop timer
				AutoTimer.Stop();
			}

			public void ReStart()
			{
				AutoTimer.Start();
			}
		}


		//-----------------------------------------------------------------------------//
		//--------------------------- AutoSearchIeMessage -----------------------------//
		//-----------------------------------------------------------------------------//

		public class AutoSearchIeMessage : AutoDialog
		{
			private System.Timers.Timer AutoTimer;

			private Boolean bCaughtMessageDialog;
			private Boolean bCaughtButtonOk;
			private Boolean bCaughtButtonYes;
			private Boolean bCaughtSearchMessage;
			private Boolean bCaughtMessageInDialog;
			private IntPtr hWndChildButton          = IntPtr.Zero;
			private String sSearchMessage           = "";

			public AutoSearchIeMessage(WebEcsBase setWebEcsBase, IeDriver setIeDriver, String sSearchMessageIn)
			{
				webBase        = setWebEcsBase;
				ieDriver       = setIeDriver;
				sSearchMessage = sSearchMessageIn;
				InitializeTimer();
			}

			public AutoSearchIeMessage(AutoDialog autoDialogIn, String sSearchMessageIn)
			{
				webBase        = autoDialogIn.webBase;
				ieDriver       = autoDialogIn.ieDriver;
				sSearchMessage = sSearchMessageIn;
				InitializeTimer();
			}

			private void InitializeTimer()
			{
				// Create a timer to automatically search for the IE pop-up dialogs
				AutoTimer = new System.Timers.Timer();

				// Add status event handler to automate button checking
				AutoTimer.Elapsed += new ElapsedEventHandler(this.OnTimerAutomateIePopUp);

				// Start timer at 1000ms = 1s
				AutoTimer.Interval = 1000;

				// Start timer
				AutoTimer.Start();
			}

			private void OnTimerAutomateIePopUp(Object oSender, ElapsedEventArgs argElapsedEvent)
			{
				// Search thru windows using Callback
				SearchForIeProcess(new EnumThreadWindowsProc(SearchForIePopUpDialog));
			}

			private Boolean SearchForIePopUpDialog(IntPtr hWnd, IntPtr lParam)
			{
				NativeWin32.STRINGBUFFER wTitle;
				NativeWin32.GetWindowText(hWnd, out wTitle, 256);
				String sTitle = wTitle.szText;

				if (sTitle.Length == 0) return true;

				// If titles match check thread window(s) otherwise skip
				if 
				(
					sTitle.Equals(sMsIeWarningDialog)		||
					sTitle.Equals(sIeMessageDialog)			||
					sTitle.Equals(sWindowsIeDialog)			||
					sTitle.Equals(sMessageFromWebPageDialog)
				)
				{
					bCaughtMessageDialog = true;
					// Each dialog is judged on its own children: buttons and message seen in it.
					bCaughtButtonOk = bCaughtButtonYes = bCaughtMessageInDialog = false;
					NativeWin32.WndEnumProc wndCallBack = new NativeWin32.WndEnumProc(EnumThreadChildWindowsProc);
					NativeWin32.EnumChildWindows(hWnd, wndCallBack, IntPtr.Zero);
				}
				return true;
			}

			protected Boolean EnumThreadChildWindowsProc(IntPtr hWnd, IntPtr lParam)
			{
				NativeWin32.STRINGBUFFER wParentTitle;
				NativeWin32.GetWindowText(NativeWin32.GetParent(hWnd), out wParentTitle, 256);

				NativeWin32.STRINGBUFFER wClass;
				NativeWin32.GetClassName(hWnd, out wClass, 256);

				NativeWin32.STRINGBUFFER wTitle;
				NativeWin32.GetWindowText(hWnd, out wTitle, 256);

				String sParentTitle = wParentTitle.szText;
				String sButton      = wTitle.szText;

				// Check for message
				if 
				(
					(sParentTitle.Equals(sMsIeWarningDialog))         ||
					(sParentTitle.Equals(sIeMessageDialog))           ||
					(sParentTitle.Equals(sWindowsIeDialog))           ||
					(sParentTitle.Equals(sMessageFromWebPageDialog))
				)
				{
					if (sButton.Equals(sOkButton))
					{
						bCaughtButtonOk = true;
						hWndChildButton = hWnd;
					}

					if (sButton.Equals(sYesButton))
					{
						bCaughtButtonYes = true;
						hWndChildButton = hWnd;
					}

					// Search for message
					if (sButton.ToUpper().IndexOf(sSearchMessage.ToUpper()) >= 0)
						bCaughtSearchMessage = bCaughtMessageInDialog = true;

					// Click OK or YES button once the message was found in this dialog
					if (bCaughtMessageInDialog)
					{
						if (bCaughtButtonOk || bCaughtButtonYes)
						{
							BringWindowToForeground(NativeWin32.GetParent(hWnd));
							NativeWin32.SendMessage(hWndChildButton, NativeWin32.WM_LBUTTONDOWN, 0, 0);
							NativeWin32.SendMessage(hWndChildButton, NativeWin32.WM_LBUTTONUP, 0, 0);
						}
					}
				}
				return true;
			}

			public Boolean CaughtMessageDialog()
			{
				return bCaughtMessageDialog;
			}

			public Boolean CaughtSearchMessage()
			{
				return bCaughtSearchMessage;
			}

			public void Stop()
			{
				//Stop timer
				AutoTimer.Stop();
			}

			public void ReStart()
			{
				AutoTimer.Start();
			}
		}

		//-----------------------------------------------------------------------------//
		//--------------------------- AutoIeModalDialog -------------------------------//
		//-----------------------------------------------------------------------------//

		public class AutoIeModalDialog : AutoDialog
		{
			private System.Timers.Timer AutoTimer;

			private Boolean bCaughtDialog;
			private IntPtr hDialogWindow          = IntPtr.Zero;
			private String sDialogTitle           = "";

			public AutoIeModalDialog(WebEcsBase setWebEcsBase, IeDriver setIeDriver, String sDialogTitleIn)
			{
				webBase       = setWebEcsBase;
				ieDriver      = setIeDriver;
				sDialogTitle  = sDialogTitleIn;
				InitializeTimer();
			}

			public AutoIeModalDialog(AutoDialog autoDialogIn, String sDialogTitleIn)
			{
				webBase       = autoDialogIn.webBase;
				ieDriver      = autoDialogIn.ieDriver;
				sDialogTitle  = sDialogTitleIn;
				InitializeTimer();
			}

			private void InitializeTimer()
			{
				// Create a timer to automatically search for the IE pop-up dialogs
				AutoTimer = new System.Timers.Timer();

				// Add status event handler to automate button checking
				AutoTimer.Elapsed += new ElapsedEventHandler(this.OnTimerAutomateIeDialog);

				// Start timer at 1000ms = 1s
				AutoTimer.Interval = 1000;

				// Start timer
				AutoTimer.Start();
			}

			private void OnTimerAutomateIeDialog(Object oSender, ElapsedEventArgs argElapsedEvent)
			{
				// Search thru windows using Callback
				SearchForIeProcess(new EnumThreadWindowsProc(SearchForDialog));
			}

			private Boolean SearchForDialog(IntPtr hWnd, IntPtr lParam)
			{
				NativeWin32.STRINGBUFFER wTitle;
				NativeWin32.GetWindowText(hWnd, out wTitle, 256);
				String sTitle = wTitle.szText;

				if (sTitle.Length == 0) return true;

				// If titles match check thread window(s) otherwise skip
				if (sTitle.StartsWith(sDialogTitle))
				{
					hDialogWindow = hWnd;

					NativeWin32.WndEnumProc wndCallBack = new NativeWin32.WndEnumProc(EnumThreadSearchForDialogProc);
					NativeWin32.EnumChildWindows(hWnd, wndCallBack, IntPtr.Zero);
				}
				return true;
			}

			protected Boolean EnumThreadSearchForDialogProc(IntPtr hWnd, IntPtr lParam)
			{
				NativeWin32.STRINGBUFFER wParentTitle;
				NativeWin32.GetWindowText(NativeWin32.GetParent(hWnd), out wParentTitle, 256);

				NativeWin32.STRINGBUFFER wClass;
				NativeWin32.GetClassName(hWnd, out wClass, 256);

				NativeWin32.STRINGBUFFER wTitle;
				NativeWin32.GetWindowText(hWnd, out wTitle, 256);

				String sParentTitle = wParentTitle.szText;
				String sClass       = wClass.szText;

				// Default click
				if (sParentTitle.StartsWith(sDialogTitle) && sClass.Equals(CLASS_ATOM_IE_SERVER))
				{
					bCaughtDialog = true;

					// Click thru IE driver
					ieDriver.ClickActiveElementFromHwnd(hWnd);
				}

				return true;
			}

			public Boolean CaughtDialog()
			{
				return bCaughtDialog;
			}

			public void Stop()
			{
				//Stop timer
				AutoTimer.Stop();
			}

			public void ReStart()
			{
				AutoTimer.Start();
			}
		}



		//-----------------------------------------------------------------------------//
		//-------------------------- AutoFileUpload -----------------------------------//
		//-----------------------------------------------------------------------------//

		public class AutoFileUpload : AutoDialog
		{
			private System.Timers.Timer AutoTimer;

			private Boolean bFilePathSet;
			private Boolean bOpenButtonClicked;
			private String sFilePath             = "";

			public AutoFileUpload(WebEcsBase setWebEcsBase, IeDriver setIeDriver, String sUploadPath)
			{
				webBase    = setWebEcsBase;
				ieDriver   = setIeDriver;
				sFilePath  = sUploadPath;
				InitializeTimer();
			}

			public AutoFileUpload(AutoDialog autoDialogIn, String sUploadPath)
			{
				webBase    = autoDialogIn.webBase;
				ieDriver   = autoDialogIn.ieDriver;
				sFilePath  = sUploadPath;
				InitializeTimer();
			}

			private void InitializeTimer()
			{
				// Create a timer to automatically finish the file upload dialog
				AutoTimer = new System.Timers.Timer();

				// Add status event handler to automate button checking
				AutoTimer.Elapsed += new ElapsedEventHandler(this.OnTimerAutomateFileUpload);

				// Start timer at 1000ms = 1s
				AutoTimer.Interval = 1000;

				// Start timer
				AutoTimer.Start();
			}

			private void OnTimerAutomateFileUpload(Object oSender, ElapsedEventArgs argElapsedEvent)
			{
				// Configure for both XP and Windows Vista
				System.Threading.Thread.Sleep(100);

				// Retype path name
				if 
				(
					AutomateDialogText(sChooseFileDialog,			CLASS_ATOM_COMBO_BOX_EX32, sFilePath) ||
					AutomateDialogText(sChooseFileToUploadDialog,	CLASS_ATOM_COMBO_BOX_EX32, sFilePath) ||
					AutomateDialogText(sOpenFileDialog,				CLASS_ATOM_COMBO_BOX_EX32, sFilePath)
				)
				{
					bFilePathSet = true;
				}

				System.Threading.Thread.Sleep(100);

				// Click open
				if 
				(
					AutomateDialogButton(sChooseFileDialog,			sOpenButton) ||
					AutomateDialogButton(sChooseFileToUploadDialog,	sOpenButton) ||
					AutomateDialogButton(sOpenFileDialog,			sOpenButton)
				)
				{
					bOpenButtonClicked = true;
				}

				// Both click routes run on every tick. If the first route already closed the
				// dialog, the Ex searches find nothing and leave the flag as it was.
				System.Threading.Thread.Sleep(100);

				// Click open Extended
				if 
				(
					AutomateDialogButtonEx(sChooseFileDialog,			sOpenButton) ||
					AutomateDialogButtonEx(sChooseFileToUploadDialog,	sOpenButton) ||
					AutomateDialogButtonEx(sOpenFileDialog,				sOpenButton)
				)
				{
					bOpenButtonClicked = true;
				}
			}

			/// <summary>
			/// Polls once a second until the path has been set, Open has been clicked and no upload
			/// dialog remains, then stops the timer. iMaxWait is a count of seconds, and -1 waits
			/// without limit. With iMaxWait 10, the loop runs at most 11 times, about 11 seconds,
			/// before returning false.
			/// </summary>
			public Boolean WaitForFileUpload(Int32 iMaxWait)
			{
				Boolean bFileUploaded     = false;
				Boolean bWaitFlag    = true;
				Int32 iWaitCounter   = 0;

				// Wait for the file upload to finish
				while (bWaitFlag)
				{
					if (bFilePathSet && bOpenButtonClicked)
					{
						// Search for Upload file dialog before continuing
						if 
						(
							!SearchForDialog(sChooseFileDialog)			&&
							!SearchForDialog(sChooseFileToUploadDialog)	&&
							!SearchForDialog(sOpenFileDialog)
						)
						{
							bFileUploaded = true;
							bWaitFlag = false;
						}
					}

					System.Threading.Thread.Sleep(1000);
					++iWaitCounter;

					// Stop loop counter
					if ((iMaxWait != -1) && (iWaitCounter > iMaxWait))
						bWaitFlag = false;
				}

				// Stop event handler connection
				AutoTimer.Stop();

				return bFileUploaded;
			}
		}

		//-----------------------------------------------------------------------------//
		//-------------------------- AutoFileDownload ---------------------------------//
		//-----------------------------------------------------------------------------//

		public class AutoFileDownload : AutoDialog
		{
			private String sDirectory              = "";
			private String sFileName               = "";
			private String sFileMatch              = "";
			private Boolean bWaitFlag              = true;
			private Int32 iInitialWait             = 30;
			private Boolean bUseFileMatch;
			private Boolean bFileDownloaded;

			private Int32 iTimeCounter;

			private Int32 iFileDownloadDialogAttempt;
			private Boolean bFileDownloadDialogSeen;
			private Boolean bFileDownloadDialogStuck;

			private Int32 iFileSaveAsDialogAttempt;
			private Boolean bFileSaveAsDialogSeen;
			private Boolean bFileSaveAsDialogStuck;
			
			private Int32 iDownloadCompleteAttempt;
			private Boolean bDownloadCompleteDialogSeen;
			private Boolean bDownloadCompleteDialogStuck;

			public AutoFileDownload(WebEcsBase setWebEcsBase, String sDirectoryIn, String sFileNameIn)
			{
				webBase    = setWebEcsBase;
				sDirectory = sDirectoryIn;
				sFileName  = sFileNameIn;			
				AutomateFileDownload();
			}

			public AutoFileDownload(WebEcsBase setWebEcsBase, String sDirectoryIn, String sFileNameIn, String sFileMatchIn)
			{
				webBase    = setWebEcsBase;
				sDirectory = sDirectoryIn;
				sFileName  = sFileNameIn;
				sFileMatch = sFileMatchIn;
				bUseFileMatch = true;
				AutomateFileDownload();
			}

			public AutoFileDownload(WebEcsBase setWebEcsBase, String sDirectoryIn, String sFileNameIn, String sFileMatchIn, Int32 iInitialWaitIn)
			{
				webBase     = setWebEcsBase;
				sDirectory  = sDirectoryIn;
				sFileName   = sFileNameIn;
				sFileMatch  = sFileMatchIn;
				bUseFileMatch = true;
				iInitialWait = iInitialWaitIn;
				AutomateFileDownload();
			}

			/// <summary>
			/// Each pass handles every dialog that is present, then checks the target directory.
			/// After more than 5 attempts on one dialog it asks for a manual click in the activity
			/// log each pass and keeps retrying. Once a File Download dialog has been seen there is
			/// no timeout, so the loop runs until the file exists.
			/// </summary>
			private void AutomateFileDownload()
			{
				while (bWaitFlag)
				{
					// Handle attempting to save a file
					if (SearchForDialog(sFileDownloadDialog) || SearchForDialog(sFileSecurityDialog))
					{
						bFileDownloadDialogSeen = true;
						System.Threading.Thread.Sleep(100);
						AutomateDialogButton(sFileDownloadDialog,  sSaveButton, CONTROL_ID_XP_SAVE_BUTTON, CONTROL_ID_VISTA_SAVE_BUTTON);
						AutomateDialogButton(sFileSecurityDialog,  sSaveButton, CONTROL_ID_XP_SAVE_BUTTON, CONTROL_ID_VISTA_SAVE_BUTTON);

						++iFileDownloadDialogAttempt;
						if (iFileDownloadDialogAttempt > 5)
						{
							bFileDownloadDialogStuck = true;
							webBase.WriteActivityFile("Please click the Save button for the File Download dialog");
						}
					}

					if (SearchForDialog(sFileSaveAsDialog))
					{
						bFileSaveAsDialogSeen = true;
						System.Threading.Thread.Sleep(100);
						// The Save As name is typed before Save is pressed. sFileName goes into
						// the box as given, so it may be a bare name or a full path.
						AutomateSaveAsDialogText(sFileName);
						System.Threading.Thread.Sleep(100);
						AutomateDialogButton(sFileSaveAsDialog,    sSaveButton, CONTROL_ID_SAVE_AS_BUTTON);

						++iFileSaveAsDialogAttempt;
						if (iFileSaveAsDialogAttempt > 5)
						{
							bFileSaveAsDialogStuck = true;
							webBase.WriteActivityFile("Please click the Save button for the Save As dialog");
						}
					}

					// Handle download complete dialog
					if (SearchForDialog(sDownloadCompleteDialog))
					{
						bDownloadCompleteDialogSeen = true;
						System.Threading.Thread.Sleep(100);
						AutomateDialogButton(sDownloadCompleteDialog, 	 sCloseButton, CONTROL_ID_CLOSE_BUTTON);

						++iDownloadCompleteAttempt;
						if (iDownloadCompleteAttempt > 5)
						{
							bDownloadCompleteDialogStuck = true;
							webBase.WriteActivityFile("Please click the Close button for the Download Complete dialog");
						}
					}

					// Check if file has been downloaded in Target Directory

					if (bUseFileMatch)
						bFileDownloaded = webBase.CheckIfFileDownloaded(sDirectory, sFileName, sFileMatch);
					else
						bFileDownloaded = webBase.CheckIfExactFileDownloaded(sDirectory, sFileName);
						

					// Once the file is present, any Download complete dialog still open is closed,
					// up to 50 tries 100 ms apart, about 5 seconds, before the loop ends.
					if (bFileDownloaded)
					{
						// Always close the download complete dialog
						System.Threading.Thread.Sleep(500);
						Int32 i;
						for (i = 0; SearchForDialog(sDownloadCompleteDialog) && (i < 50); ++i)
						{
							AutomateDialogButton(sDownloadCompleteDialog, sCloseButton, CONTROL_ID_CLOSE_BUTTON);

							if (i > 5)
								webBase.WriteActivityFile("Please click the Close button for the Download Complete dialog");

							System.Threading.Thread.Sleep(100);
						}

						webBase.WriteCaptureFile("File '" + sFileName + "' downloaded to '" + sDirectory + "'", 0);
						bWaitFlag = false;
					}
					
					// Quit if didn't even see file download dialog
					if (!bFileDownloadDialogSeen)
					{
						++iTimeCounter;
						if (iTimeCounter >= (iInitialWait * 2))
						{
							webBase.WriteCaptureFile("Time out waiting for download process to start", 0);
							bWaitFlag = false;
						}

						System.Threading.Thread.Sleep(500);
					}
				}
			}

			public Boolean FileDownloaded()
			{
				return bFileDownloaded;
			}
		}
	}
}
