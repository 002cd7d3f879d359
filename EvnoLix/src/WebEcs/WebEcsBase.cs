using System;
using System.IO;
using System.Xml;
using System.Timers;
using System.Diagnostics;
using System.Collections;
using System.Globalization;
using Microsoft.Win32;
using IeDriver = WebEcs.WebDriver;

namespace WebEcs
{
	/// <summary>
	/// Base of the agent: the files shared with Norrimex under c:\norrimex\ecs\, the capture log,
	/// the registry settings for IE and the download checks that the agent and its dialog helpers use.
	/// </summary>
	public class WebEcsBase
	{
		//**************** Files shared with Norrimex *************************
		public const string WEB_ECS_STARTUP_SCRIPT   = "c:\\norrimex\\ecs\\WebEcsStartup.ccs";
		public const string WEB_ECS_ERROR_FILE       = "c:\\norrimex\\ecs\\WebEcsError.ccs";
		public const string WEB_ECS_DONE_FILE        = "c:\\norrimex\\ecs\\WebEcsDone.ccs";
		public const string WEB_ECS_STATUS_FILE      = "c:\\norrimex\\ecs\\WebEcsStatus.ccs";
		public const string WEB_ECS_ACTIVITY_FILE    = "c:\\norrimex\\ecs\\WebEcsActivity.ccs";
		public const string WEB_ECS_CAPTURE_FILE     = "c:\\norrimex\\ecs\\WebEcsCapture.ccs";
		public const string WEB_ECS_ABORT_FILE       = "c:\\norrimex\\ecs\\WebEcsAbort.ccs";

		//**** Startup script tags
		public const string LOGIN_NAME_XML_TAG       = "LoginName";
		public const string PASSWORD_XML_TAG         = "Password";
		public const string NEW_PASSWORD_XML_TAG     = "NewPassword";
		public const string RUN_MODE_XML_TAG         = "RunMode";
		public const string TRANSMIT_MODE_XML_TAG    = "TransmitMode";
		public const string FILE_DOWNLOAD_TYPE_TAG   = "FileDownloadType";
		public const string DOWNLOAD_FROM_XML_TAG    = "DownloadFrom";
		public const string DOWNLOAD_THRU_XML_TAG    = "DownloadThru";
		public const string WIZARD_INSTALL_XML_TAG   = "WizardInstall";
		public const string ADMIN_USER_XML_TAG       = "AdminUser";
		public const string IE_VERSION_XML_TAG       = "IeVersion";
		public const string ANSI_5010_XML_TAG        = "Ansi5010";

		//**** Status file tags
		public const string WEB_ECS_PASSWORD_CHANGE  = "PasswordChange";

		//**** Error code when the user aborts the run
		public const int    WEB_ECS_USER_ABORT_ERROR = 9;

		//**** Date forms of the site's file table, picked by GenerateDownloadDateRange's format
		private static readonly string[] saDownloadDateFormats = { "MM/dd/yyyy" };

		//**** Registry paths
		private const string REGISTRY_PATH_IE_MAIN      = @"Software\Microsoft\Internet Explorer\Main";
		private const string REGISTRY_PATH_IE_NEW_WIN   = @"Software\Microsoft\Internet Explorer\New Windows";
		private const string REGISTRY_PATH_ZONE_DOMAINS = @"Software\Microsoft\Windows\CurrentVersion\Internet Settings\ZoneMap\Domains\";

		public XmlTextWriter XmlCaptureWriter;
		public int IeVersion;

		private bool bOsIsWindowsVista;
		private readonly object oCaptureLock = new object();

		/// <summary>
		/// Writes one entry to the capture log. Mode 1 opens the log first, mode 2 closes it after
		/// the entry; once closed further entries are dropped.
		/// </summary>
		public void WriteCaptureFile(string sMessage, int iMode)
		{
			lock (oCaptureLock)
			{
				try
				{
					if (iMode == 1)
					{
						XmlCaptureWriter = new XmlTextWriter(WEB_ECS_CAPTURE_FILE, null);
						XmlCaptureWriter.Formatting = Formatting.Indented;
						XmlCaptureWriter.WriteStartElement("WebEcsCapture");
					}
					if (XmlCaptureWriter == null)
						return;

					XmlCaptureWriter.WriteElementString("CapMessage", "[" + DateTime.Now.ToLongTimeString() + "] " + sMessage);
					XmlCaptureWriter.Flush();

					if (iMode == 2)
					{
						XmlCaptureWriter.WriteEndElement();
						XmlCaptureWriter.Close();
						XmlCaptureWriter = null;
					}
				}
				catch (System.Exception)
				{
					// The capture log is only a trace; a write that fails must not stop the agent.
				}
			}
		}

		public void WriteCaptureFile(string sMessage, EventLogEntryType eltType)
		{
			WriteCaptureFile(eltType.ToString() + ": " + sMessage, 0);
		}

		public void WriteExceptionError(string sMessage, System.Exception ex)
		{
			WriteCaptureFile("** Exception Error: " + sMessage + "!", 0);
			WriteCaptureFile("** " + ex.Message, 0);
		}

		/// <summary>
		/// The same file and rule as WebDriver.WriteActivityFile: written only while absent, since
		/// Norrimex takes each message by deleting the file.
		/// </summary>
		public void WriteActivityFile(string sMessage)
		{
			try
			{
				if (!File.Exists(WEB_ECS_ACTIVITY_FILE))
				{
					XmlTextWriter XmlActivityWriter = new XmlTextWriter(WEB_ECS_ACTIVITY_FILE, null);
					XmlActivityWriter.Formatting = Formatting.Indented;
					XmlActivityWriter.WriteElementString("ActMessage", sMessage);
					XmlActivityWriter.Close();
				}
			}
			catch (System.Exception ex)
			{
				WriteExceptionError("Cannot write activity file", ex);
			}
		}

		public void WriteErrorFile(string sMessage, int iErrorCode)
		{
			try
			{
				XmlTextWriter XmlErrorWriter = new XmlTextWriter(WEB_ECS_ERROR_FILE, null);
				XmlErrorWriter.Formatting = Formatting.Indented;
				XmlErrorWriter.WriteStartElement("WebEcsError");
				XmlErrorWriter.WriteElementString("ErrorCode", iErrorCode.ToString());
				XmlErrorWriter.WriteElementString("ErrorMessage", sMessage);
				XmlErrorWriter.WriteEndElement();
				XmlErrorWriter.Close();
			}
			catch (System.Exception ex)
			{
				WriteExceptionError("Cannot write error file", ex);
			}
		}

		public void WriteStatusFile(string sTag, string sValue)
		{
			try
			{
				XmlTextWriter XmlStatusWriter = new XmlTextWriter(WEB_ECS_STATUS_FILE, null);
				XmlStatusWriter.Formatting = Formatting.Indented;
				XmlStatusWriter.WriteStartElement("WebEcsStatus");
				XmlStatusWriter.WriteElementString(sTag, sValue);
				XmlStatusWriter.WriteEndElement();
				XmlStatusWriter.Close();
			}
			catch (System.Exception ex)
			{
				WriteExceptionError("Cannot write status file", ex);
			}
		}

		public void WriteDoneFile()
		{
			try
			{
				XmlTextWriter XmlDoneWriter = new XmlTextWriter(WEB_ECS_DONE_FILE, null);
				XmlDoneWriter.Formatting = Formatting.Indented;
				XmlDoneWriter.WriteElementString("WebEcsDone", DateTime.Now.ToString());
				XmlDoneWriter.Close();
			}
			catch (System.Exception ex)
			{
				WriteExceptionError("Cannot write done file", ex);
			}
		}

		public bool CheckIfRunning64Bit()
		{
			return (IntPtr.Size == 8);
		}

		public bool InitializeOsSpecifics()
		{
			try
			{
				OperatingSystem osInfo = Environment.OSVersion;
				WriteCaptureFile("Operating system is " + osInfo.VersionString, 0);

				//**** Vista and later (NT 6.x) name their dialog controls differently from XP
				bOsIsWindowsVista = (osInfo.Platform == PlatformID.Win32NT) && (osInfo.Version.Major >= 6);
				return true;
			}
			catch (System.Exception ex)
			{
				WriteExceptionError("Cannot determine the operating system", ex);
				return false;
			}
		}

		public bool OsIsWindowsVista()
		{
			return bOsIsWindowsVista;
		}

		public bool SetDownloadDirectoryInRegistry(string sDownloadDirectory)
		{
			try
			{
				WriteCaptureFile("Setting IE download directory to '" + sDownloadDirectory + "'", 0);
				RegistryKey regKey = Registry.CurrentUser.CreateSubKey(REGISTRY_PATH_IE_MAIN);
				regKey.SetValue("Default Download Directory", sDownloadDirectory);
				regKey.Close();
				return true;
			}
			catch (System.Exception ex)
			{
				WriteExceptionError("Cannot set the download directory in the registry", ex);
				return false;
			}
		}

		public bool SetWebsiteAsTrustedSiteInRegistry(string sHost, string sDomain)
		{
			try
			{
				WriteCaptureFile("Adding '" + sHost + "." + sDomain + "' to the IE trusted sites", 0);
				//**** Zone 2 is Trusted sites
				RegistryKey regKey = Registry.CurrentUser.CreateSubKey(REGISTRY_PATH_ZONE_DOMAINS + sDomain + "\\" + sHost);
				regKey.SetValue("https", 2, RegistryValueKind.DWord);
				regKey.Close();
				return true;
			}
			catch (System.Exception ex)
			{
				WriteExceptionError("Cannot add the website to the trusted sites in the registry", ex);
				return false;
			}
		}

		public bool DisableIePopupBlocker()
		{
			try
			{
				WriteCaptureFile("Disabling the IE pop-up blocker", 0);
				RegistryKey regKey = Registry.CurrentUser.CreateSubKey(REGISTRY_PATH_IE_NEW_WIN);
				regKey.SetValue("PopupMgr", "no");
				regKey.Close();
				return true;
			}
			catch (System.Exception ex)
			{
				WriteExceptionError("Cannot disable the IE pop-up blocker in the registry", ex);
				return false;
			}
		}

		/// <summary>
		/// IE7 blocks a site whose certificate it doubts with its own page; the link on that page
		/// goes on to the site.
		/// </summary>
		public bool CheckForIe7SecurityCertificateError(IeDriver ieDriver)
		{
			try
			{
				if (ieDriver.GetLocationName().IndexOf("Certificate Error") >= 0)
				{
					WriteCaptureFile("IE security certificate error page seen, continuing to the website", 0);
					return ieDriver.ClickLink("Continue to this website", true);
				}
				return false;
			}
			catch (System.Exception ex)
			{
				WriteExceptionError("Cannot check for the IE security certificate error", ex);
				return false;
			}
		}

		public bool CheckForUrlNotRetrievedError(IeDriver ieDriver, string sUrl)
		{
			if (ieDriver.CheckPageForMessage(AutoMOVEit.URL_NOT_RETRIEVED_MESSAGE))
			{
				WriteActivityFile("The website '" + sUrl + "' could not be retrieved");
				WriteCaptureFile("The website '" + sUrl + "' could not be retrieved", 0);
				return true;
			}
			return false;
		}

		public void EmptyFolderOfAllFiles(string sFolder)
		{
			try
			{
				foreach (FileInfo fiFile in new DirectoryInfo(sFolder).GetFiles())
				{
					WriteCaptureFile("Deleting '" + fiFile.Name + "' from '" + sFolder + "'", 0);
					fiFile.Delete();
				}
			}
			catch (System.Exception ex)
			{
				WriteExceptionError("Cannot empty folder '" + sFolder + "'", ex);
			}
		}

		/// <summary>
		/// True when the file is in the folder; the folder path ends with a separator and the name is
		/// joined to it, as the download code joins them.
		/// </summary>
		public bool CheckIfFileDownloaded(string sDirectory, string sFileName)
		{
			return File.Exists(sDirectory + sFileName);
		}

		/// <summary>
		/// True when the file is in the folder, or, where the browser saved it under another name, a
		/// file whose name holds sFileMatch.
		/// </summary>
		public bool CheckIfFileDownloaded(string sDirectory, string sFileName, string sFileMatch)
		{
			if (CheckIfFileDownloaded(sDirectory, sFileName))
				return true;
			try
			{
				foreach (FileInfo fiFile in new DirectoryInfo(sDirectory).GetFiles())
				{
					if (fiFile.Name.ToUpper().IndexOf(sFileMatch.ToUpper()) >= 0)
						return true;
				}
			}
			catch (System.Exception ex)
			{
				WriteExceptionError("Cannot search folder '" + sDirectory + "' for '" + sFileMatch + "'", ex);
			}
			return false;
		}

		/// <summary>
		/// True only for a file of exactly that name that is not empty, so a download still being
		/// written is not taken for done.
		/// </summary>
		public bool CheckIfExactFileDownloaded(string sDirectory, string sFileName)
		{
			FileInfo fiFile = new FileInfo(sDirectory + sFileName);
			return fiFile.Exists && (fiFile.Length > 0);
		}

		/// <summary>
		/// Adds one entry a day from sFrom through sThru, in the date form of the site's file table.
		/// </summary>
		public void GenerateDownloadDateRange(string sFrom, string sThru, ArrayList alRange, int iFormat)
		{
			try
			{
				DateTime dtFrom = DateTime.Parse(sFrom, CultureInfo.InvariantCulture);
				DateTime dtThru = DateTime.Parse(sThru, CultureInfo.InvariantCulture);

				for (DateTime dtDay = dtFrom.Date; dtDay <= dtThru.Date; dtDay = dtDay.AddDays(1))
				{
					alRange.Add(dtDay.ToString(saDownloadDateFormats[iFormat], CultureInfo.InvariantCulture));
				}
				WriteCaptureFile("Download date range " + sFrom + " thru " + sThru + " has " + alRange.Count + " days", 0);
			}
			catch (System.Exception ex)
			{
				WriteExceptionError("Cannot generate the download date range from '" + sFrom + "' thru '" + sThru + "'", ex);
			}
		}

		//-----------------------------------------------------------------------------//
		//--------------------------- CheckForUserAbort -------------------------------//
		//-----------------------------------------------------------------------------//

		public class CheckForUserAbort
		{
			/// <summary>
			/// Looks once a second for the abort file that Norrimex leaves when the user cancels the
			/// transfer, and ends the run: error file, finish line, done file and exit.
			/// </summary>
			private System.Timers.Timer AutoTimer;
			private WebEcsBase webBase;
			private IeDriver ieDriver;

			public CheckForUserAbort(WebEcsBase setWebEcsBase, IeDriver setIeDriver)
			{
				webBase  = setWebEcsBase;
				ieDriver = setIeDriver;

				// Create a timer to check for the abort file
				AutoTimer = new System.Timers.Timer();
				AutoTimer.Elapsed += new ElapsedEventHandler(this.OnTimerCheckForUserAbort);

				// Start timer at 1000ms = 1s
				AutoTimer.Interval = 1000;
				AutoTimer.Start();
			}

			private void OnTimerCheckForUserAbort(Object oSender, ElapsedEventArgs argElapsedEvent)
			{
				if (File.Exists(WEB_ECS_ABORT_FILE))
				{
					AutoTimer.Stop();
					File.Delete(WEB_ECS_ABORT_FILE);

					webBase.WriteActivityFile("Web agent aborted by the user");
					webBase.WriteErrorFile("Web agent aborted by the user", WEB_ECS_USER_ABORT_ERROR);
					webBase.WriteCaptureFile("Web Agent aborted by the user, Did NOT Finish Successfully", 2);
					webBase.WriteDoneFile();
					Environment.Exit(WEB_ECS_USER_ABORT_ERROR);
				}
			}

			public void Stop()
			{
				AutoTimer.Stop();
			}

			public void ReStart()
			{
				AutoTimer.Start();
			}
		}
	}
}
