using Microsoft.Win32;
using System.Diagnostics;

namespace WebEcs
{
	/// <summary>
	/// Handles performing the actions that a site de/registered user would see as steps in the MOVEit Wizard.
	/// </summary>
	public class AutoMOVEit : WebEcsBase
	{
		//**************** Constants ******************************************
		//**** Registry paths
		private const string REGISTRY_PATH_MOVEIT_5_0_0 = @"Software\Microsoft\Windows\CurrentVersion\ModuleUsage\C:/WINDOWS/Downloaded Program Files/MOVEitUploadWizard5.0.0.ocx";

		//**** Strings that ObveRo looks for to see whether the Wizard is properly installed on the client
		public const string WIZARD_INSTALL_SUCCESS_MESSAGE = "The Upload/Download Wizard installed OK.";
		public const string WIZARD_INSTALL_FAILURE_MESSAGE = "The Wizard was NOT installed on your computer.";
		public const string URL_NOT_RETRIEVED_MESSAGE      = "The requested URL could not be retrieved";

		//**************** Private *************************************************
		private  bool bEnableUploadWizard;
		private  bool bEnableDownloadWizard;

		public bool UploadWizardStatus()
		{
			// False until DetermineMoveItWizardStatus has set it.
			return bEnableUploadWizard;
		}

		public bool DownloadWizardStatus()
		{
			return bEnableDownloadWizard;
		}

		/// <summary>
		/// Checks the registry to see if the correct version of MOVEit is installed
		/// </summary>
		/// <returns>Boolean - true if the version of MOVEit is installed</returns>
		public bool CheckIfMoveItWizardIsInstalled()
		{
			RegistryKey regKey = null;

			try
			{
				WriteCaptureFile("Checking the registry to see if the MOVEit ActiveX Wizard 5.0.0 is installed", EventLogEntryType.Information);

				//**** Check for the registry entry for the 5.0.0 version of the ActiveX control
				regKey = Registry.LocalMachine.OpenSubKey(REGISTRY_PATH_MOVEIT_5_0_0, false);
				// Only the key's presence counts; no version value is read, and the key is opened
				// read-only, so a standard user without write rights still finds it.
				if (regKey != null)
				{
					//*** Found it
					regKey.Close();

					WriteCaptureFile("The MOVEit ActiveX Wizard 5.0.0 is installed", EventLogEntryType.Information);
					return true;
				}
				else
				{
					//**** Couldn't find the MOVEit 5.0.0 version
					WriteCaptureFile("The MOVEit ActiveX Wizard 5.0.0 is NOT installed, or registry check failed", EventLogEntryType.Information);
					return false;
				}
			}
			catch (System.Exception ex)
			{
				WriteExceptionError("Cannot check if the MOVEit ActiveX Wizard 5.0.0 is installed", ex);
				// Any failure reads as not installed, so the caller turns the wizard off rather
				// than stopping.
				return false;
			}
			finally
			{
				// The key may already be closed in the found branch; closing it again here covers
				// the exception path too.
				if (regKey != null)
					regKey.Close();
			}
		}

		/// <summary>
		/// Checks the registry to see of the Wizard is installed, and if the installed version matches the
		/// expected version.
		/// </summary>
		/// <returns>Bool - true if the file version matches the expected version</returns>
		public bool DetermineMoveItWizardStatus(bool bCheckFromNorrimex)
		{
			try
			{
				// The browser check runs before the Norrimex report and the registry, so on
				// version 9 or above both wizards stay off even when the control is installed.
				if (IeVersion >= 9)
				{
					//**** IE9 with security updates is stricter about untrusted downloads for ActiveX controls
					bEnableUploadWizard   = false;
					bEnableDownloadWizard = false;

					WriteCaptureFile("The agent will NOT use the wizard for upload or download with IE9 or greater", EventLogEntryType.Information);
				}
				else if (bCheckFromNorrimex)
				{
					//*** Already found it with the Norrimex command earlier, so don't bother checking the registry
					WriteCaptureFile("Norrimex AdminService reports wizard installed", EventLogEntryType.Information);

					//**** Installed
					bEnableUploadWizard   = true;
					bEnableDownloadWizard = true;

					WriteCaptureFile("The agent will use the wizard for upload and download", EventLogEntryType.Information);
				}
				else if (CheckIfMoveItWizardIsInstalled())
				{
					//**** Installed
					bEnableUploadWizard   = true;
					bEnableDownloadWizard = true;

					WriteCaptureFile("The agent will use the wizard for upload and download", EventLogEntryType.Information);
				}
				else
				{
					//**** Not Installed
					bEnableUploadWizard   = false;
					bEnableDownloadWizard = false;

					WriteCaptureFile("The agent will NOT use the wizard for upload or download", EventLogEntryType.Information);
				}

				// True only means the status was decided; read the outcome from UploadWizardStatus
				// and DownloadWizardStatus.
				return true;
			}
			catch (System.Exception ex)
			{
				WriteExceptionError("Could not determine MOVEit Wizard status", ex);
				// If an exception is thrown, the two flags may keep values from an earlier call.
				return false;
			}
		}
	}
}
