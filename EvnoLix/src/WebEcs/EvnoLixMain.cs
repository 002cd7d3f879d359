/*
 * Drives a browser session against a claims website, using settings handed over in a one-time XML
 * startup script. It signs on, uploads every file in the upload directory, and downloads new or
 * date-ranged report files, logging each step to activity, capture and error files. The
 * constructor reads the script, fills in defaults, and prepares directories and browser registry
 * settings. It then runs a viewer form until that form closes and finishes with QuitWebAgent.
 * AutomateWebSiteWithIe chains the site steps, each gated on the one before, and all steps share
 * the fields loaded from the script and the upload and download counters.
 */
using System;
using System.Xml;
using System.IO;
using System.Threading;
using System.Collections;
using System.Windows.Forms;
using static WebEcs.AutoDialog;
using WebEcs;
using IeDriver = WebEcs.WebDriver;

namespace WebEcs
{
	/// <summary>
	/// One instance holds all state for the run; Main builds it once, and its constructor does not
	/// return until the run is over.
	/// </summary>
	public class EvnoLixMain : AutoMOVEit
	{
        /// <summary>
        /// Every site step below sends its navigation, form, link and script calls through this
        /// driver; through the alias at the top it has the same type as webDriver.
        /// </summary>
        public IeDriver ieDriver;
        /// <summary>
        /// Created after the registry setup and given the capture log writer before the viewer form
        /// starts.
        /// </summary>
        public WebDriver webDriver;
        public WebViewer webViewer;
        public WebScript webScript;
        /// <summary>
        /// Dialog automation built in the constructor; InstallWizardAccountOption stops it for the
        /// wizard installation and restarts it once the wait ends.
        /// </summary>
        public AutoDialog.AutoIePopUp autoIePopUp;
        public WebEcsBase.CheckForUserAbort checkUserAbort;

        /// <summary>
        /// Starts from the startup script, is forced false in a 64-bit environment, and is replaced
        /// by the result of an installation attempt in the two setup methods.
        /// </summary>
        public bool bWizardInstall;
        public bool bUserIsAdmin;
        /// <summary>
        /// These are running totals for the whole run and are only ever incremented, so each
        /// download pass adds to what earlier passes counted.
        /// </summary>
        public int iFilesUploaded;
        public int iFilesDownloaded;
        /// <summary>
        /// Chooses the default download patterns, the folder path in NavigateToDownloadPage, and
        /// which download branch AutomateWebSiteWithIe takes.
        /// </summary>
        public bool bAnsi5010;
        /// <summary>
        /// Set only when the site shows its password-changed confirmation.
        /// </summary>
        public bool bPasswordChanged;

        // default for startup script tags
        public string sUsername = "";
        public string sPassword = "";
        public string sNewPassword = "";
        /// <summary>
        /// Only the value "1" is tested, and only in 5010 mode, where it selects the Test folder
        /// instead of Prod.
        /// </summary>
        public string sRunMode = "0";
        /// <summary>
        /// "0" uploads and downloads, "1" only uploads, "2" and "4" only download, and "4" also
        /// switches to the remittance folder and patterns. Any other value signs on and straight
        /// back out.
        /// </summary>
        public string sTransmitMode = "0";
        /// <summary>
        /// A date-ranged search needs both this and sDownloadThru to be non-empty; if either is
        /// empty, only new files are listed.
        /// </summary>
        public string sDownloadFrom = "";
        public string sDownloadThru = "";
        /// <summary>
        /// Filename patterns to search for; entries from the script accumulate, and the constructor
        /// adds defaults only when the script gave none.
        /// </summary>
        public ArrayList alDownloadTypeList = new ArrayList();
        /// <summary>
        /// Names collected from the download page and then walked by both download methods.
        /// </summary>
        public ArrayList alFileDownloadList = new ArrayList();
        public string sViewerFileLinkName = "";
        /// <summary>
        /// The constructor replaces this with "835" in transmit mode "4".
        /// </summary>
        public string sNextFileType = "AuditReports";

        /// <summary>
        /// Windows Forms needs a single-threaded apartment on the thread that runs its message
        /// loop.
        /// </summary>
        [STAThread]
        static void Main(string[] args)
        {
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            // All work, including the form message loop, happens inside the constructor, so Main
            // returns only after the run has ended.
            new EvnoLixMain();
        }

        public EvnoLixMain() 
        {
            WriteActivityFile("Blue Cross Blue Shield Vermont Web ECS Started");
            WriteCaptureFile("Blue Cross Blue Shield Vermont Web ECS Started", 1);

            WriteCaptureFile("Getting agent startup information from Norrimex", 0);
            // The script is deleted right after it is read, so it serves a single run. Without it
            // nothing else starts, and the method returns before QuitWebAgent, so no done file is
            // written.
            if (File.Exists(WEB_ECS_STARTUP_SCRIPT)) {
                GetStartupInformation();
                File.Delete(WEB_ECS_STARTUP_SCRIPT);
            }
            else {
                WriteCaptureFile("Agent startup script not found", 0);
                return;
            }

            // Defaults apply only when the script listed no download types. Transmit mode "4"
            // gives just ".x12". Any other mode with 5010 gives five patterns such as "_999_". Any
            // other mode without 5010 gives ".txt".
            if (alDownloadTypeList.Count == 0) {
                if (sTransmitMode.Equals("4")) {
                    alDownloadTypeList.Add(".x12");
                }
                else {
                    if (bAnsi5010) {
                        alDownloadTypeList.Add("_ACC.TXT");
                        alDownloadTypeList.Add("_999_");
                        alDownloadTypeList.Add("_277CA_");
                        alDownloadTypeList.Add("_TA1_");
                        alDownloadTypeList.Add("_ErrorReport_");
                    }
                    else {
                        alDownloadTypeList.Add(".txt");
                    }
                }
            }
            // This runs whether the type list came from the script or from the defaults above.
            if (sTransmitMode.Equals("4")) {
                sNextFileType = "835";
            }

            WriteCaptureFile("Initializing Web Script", 0);
            webScript = new WebScript();
            // The web script supplies the URLs, element names and page messages used by every
            // later step, so it is initialized before any of them; missing upload and download
            // directories are then created.
            webScript.InitializeWebScript();
            if (!Directory.Exists(webScript.sUploadDirectory)) {
                Directory.CreateDirectory(webScript.sUploadDirectory);
            }
            if (!Directory.Exists(webScript.sDownloadDirectory)) {
                Directory.CreateDirectory(webScript.sDownloadDirectory);
            }

            // A 64-bit environment overrides the wizard flag read from the script, and the setup
            // methods also refuse to attempt installation there.
            if (CheckIfRunning64Bit()) {
                WriteCaptureFile("The MOVEit Wizard 5.0.0 cannot be used in a 64-bit environment.", 0);
                bWizardInstall = false;
            }
            

            // If OS-specific setup fails, the registry changes, dialog helpers and viewer are all
            // skipped, and the run goes straight to QuitWebAgent.
            if (InitializeOsSpecifics()) {

                // The download directory, the trusted-site entry and the pop-up blocker setting
                // are written before the driver created below loads any page.
                SetDownloadDirectoryInRegistry(webScript.sDownloadDirectory);
                SetWebsiteAsTrustedSiteInRegistry(webScript.sEvraDexHost, webScript.sEvraDexDomain);
                DisableIePopupBlocker();

                autoIePopUp = new AutoIePopUp(this, null, "EvnoLix.exe", "EvnoLix.svchost.exe");
                checkUserAbort = new CheckForUserAbort(this, null);

                WriteCaptureFile("Initializing Web Driver", 0);
                webDriver = new WebDriver();
                webDriver.InitializeCaptureLog(XmlCaptureWriter);

                webViewer = new WebViewer(this);

                // Application.Run blocks until the viewer form closes; only then does QuitWebAgent
                // write the final status.
                Application.Run(webViewer);
            }

            QuitWebAgent();
        }

        /// <summary>
        /// Sign-on is tried only after navigation succeeds, and sign-out only after sign-on
        /// succeeds. Upload runs for transmit modes "0" and "1", and download for "0", "2" and "4".
        /// </summary>
        public void AutomateWebSiteWithIe()
        {
            if (NavigateToWebsite()) {
                if (SignOnToWebsite()) {
                    if (sTransmitMode.Equals("0") || sTransmitMode.Equals("1")) {
                        // Setup decides between the wizard and the plain form. If the wizard route
                        // returns false, the wizard is switched off, and the plain form is used
                        // only when the page shows the pick-a-file message, so a page without it
                        // gets no second attempt.
                        SetupWizardForFileUpload();
                        if (UploadWizardStatus()) {
                            if (!UploadClaimsFileViaWizard()) {
                                DisableWizardForFileUpload();
                                if (ieDriver.CheckPageForMessage(webScript.sPickAFileForUploadMessage)) {
                                    UploadClaimsFileViaPost();
                                }
                            }
                        }
                        else {
                            // With the wizard not in use, files go straight through the plain
                            // upload form.
                            UploadClaimsFileViaPost();
                        }
                    }
                    if (sTransmitMode.Equals("0") || sTransmitMode.Equals("2") || sTransmitMode.Equals("4")) {
                        if (bAnsi5010) {

                            autoIePopUp = new AutoIePopUp(this, null, "EvnoLix.exe", "EvnoLix.svchost.exe");
                            checkUserAbort = new CheckForUserAbort(this, null);

                            WriteCaptureFile("Initializing Web Driver", 0);
                            webDriver = new WebDriver();
                            webDriver.InitializeCaptureLog(XmlCaptureWriter);

                            webViewer = new WebViewer(this);
                            Application.Run(webViewer);
                        }
                        else {
                            // Setup configures the wizard and records its status. Listing and
                            // downloading happen only if the folder page is reached, and the same
                            // list feeds whichever download method the status selects.
                            SetupWizardForFileDownload();
                            if (NavigateToDownloadPage()) {
                                GenerateListOfFilesToDownload();
                                if (DownloadWizardStatus()) {
                                    DownloadEcsReportFilesViaWizard();
                                }
                                else {
                                    DownloadEcsReportFilesViaPost();
                                }
                            }
                        }
                    }
                    // Sign-out follows a successful sign-on whatever the upload and download
                    // results were.
                    SignOutFromWebsite();
                }
            }
        }

        /// <summary>
        /// Reads the script element by element and copies each known tag's text into its field. A
        /// repeated tag overwrites the earlier value, except download types, which accumulate.
        /// Flags become true only on the exact text "1" (wizard, admin) or "Y" (5010); any other
        /// text sets them false. The single Read before the loop consumes the first node, so that
        /// node is never compared with the tags.
        /// </summary>
        public void GetStartupInformation() 
        {
            XmlTextReader tr = new XmlTextReader(WEB_ECS_STARTUP_SCRIPT);
            // With no resolver, no external resources are fetched while the script is parsed.
            tr.XmlResolver = null;
            tr.Read();
            while (tr.Read()) {
                if (tr.IsStartElement()) {
                    if (tr.Name == LOGIN_NAME_XML_TAG) {
                        // Read steps from the start tag onto its text node, whose content
                        // ReadString then returns.
                        tr.Read();
                        sUsername = tr.ReadString();
                    }
                    if (tr.Name == PASSWORD_XML_TAG) {
                        tr.Read();
                        sPassword = tr.ReadString();
                    }
                    if (tr.Name == NEW_PASSWORD_XML_TAG) {
                        tr.Read();
                        sNewPassword = tr.ReadString();
                    }
                    if (tr.Name == RUN_MODE_XML_TAG) {
                        tr.Read();
                        sRunMode = tr.ReadString();
                    }
                    if (tr.Name == TRANSMIT_MODE_XML_TAG) {
                        tr.Read();
                        sTransmitMode = tr.ReadString();
                    }
                    if (tr.Name == FILE_DOWNLOAD_TYPE_TAG) {
                        tr.Read();
                        alDownloadTypeList.Add(tr.ReadString());
                    }
                    if (tr.Name == DOWNLOAD_FROM_XML_TAG) {
                        tr.Read();
                        sDownloadFrom = tr.ReadString();
                    }
                    if (tr.Name == DOWNLOAD_THRU_XML_TAG) {
                        tr.Read();
                        sDownloadThru = tr.ReadString();
                    }
                    if (tr.Name == WIZARD_INSTALL_XML_TAG) {
                        tr.Read();
                        String sWizardInstall = tr.ReadString();
                        if (sWizardInstall.Equals("1")) {
                            WriteCaptureFile("NORRIMEX reports that the MOVEit Wizard 5.0.0 is installed", 0);
                            bWizardInstall = true;
                        }
                        else {
                            WriteCaptureFile("NORRIMEX reports that the MOVEit Wizard 5.0.0 is NOT installed", 0);
                            bWizardInstall = false;
                        }
                    }
                    if (tr.Name == ADMIN_USER_XML_TAG) {
                        tr.Read();
                        String sAdminUser = tr.ReadString();
                        if (sAdminUser.Equals("1")) {
                            WriteCaptureFile("NORRIMEX reports that the Current User is an Administrator", 0);
                            bUserIsAdmin = true;
                        }
                        else {
                            WriteCaptureFile("NORRIMEX reports that the Current User is NOT an Administrator", 0);
                            bUserIsAdmin = false;
                        }
                    }
                    if (tr.Name == IE_VERSION_XML_TAG) {
                        tr.Read();
                        // ReadContentAsInt throws on non-numeric text; nothing here catches it, so
                        // the exception reaches the caller.
                        IeVersion = tr.ReadContentAsInt();
                    }
                    if (tr.Name == ANSI_5010_XML_TAG) {
                        tr.Read();
                        String sAnsi5010 = tr.ReadString();
                        if (sAnsi5010.Equals("Y")) {
                            WriteCaptureFile("NORRIMEX reports that Ansi 5010 is in use", 0);
                            bAnsi5010 = true;
                        }
                        else {
                            WriteCaptureFile("NORRIMEX reports that Ansi 4010 is in use", 0);
                            bAnsi5010 = false;
                        }
                    }
                }
            }
            tr.Close();
        }

        /// <summary>
        /// Loads the site's start URL, checks for a certificate error page, and returns false when
        /// the driver reports the URL was not retrieved or when any call throws.
        /// </summary>
        public bool NavigateToWebsite()
        {
            try {
                WriteActivityFile("Navigating to URL " + webScript.sEvraDexUrl);
                WriteCaptureFile("Navigating to URL " + webScript.sEvraDexUrl, 0);
                ieDriver.NavigateToUrl(webScript.sEvraDexUrl, true);
                // The pause gives the page time to load before the error checks read it.
                Thread.Sleep(1000);
                CheckForIe7SecurityCertificateError(ieDriver);
                if (CheckForUrlNotRetrievedError(ieDriver, webScript.sEvraDexUrl)) {
                    return false;
                }
                Thread.Sleep(1000);
                return true;
            }
            catch (Exception ex) {
                WriteExceptionError("Cannot access '" + webScript.sEvraDexUrl + "' ", ex);
                return false;
            }
        }

        /// <summary>
        /// Signs on with the script's credentials, or returns true at once when the home-page link
        /// is already visible. After submitting, a page still carrying the sign-on title means
        /// failure; if the invalid-credentials message is also shown, an entry goes to the error
        /// file as well.
        /// </summary>
        public bool SignOnToWebsite()
        {
            String sLocationName;

            try {
                sLocationName = ieDriver.GetLocationName();
                if (sLocationName.Equals(webScript.sNotSignedOnTitle)) {
                    WriteCaptureFile("Loaded Sign On page, user not yet signed on", 0);
                }
                else {
                    if (ieDriver.CheckPageForMessage(webScript.sReturnToHomePageLink)) {
                        WriteCaptureFile("Loaded Home page, user is already signed on", 0);
                        return true;
                    }
                }

                WriteActivityFile("Logging in to Blue Cross Blue Shield Vermont website");
                WriteCaptureFile("Setting username edit box '" + webScript.sUsernameEditBox +
                    "' with username '" + sUsername + "'", 0);
                ieDriver.SetEditBoxValue(webScript.sUsernameEditBox, sUsername);
                WriteCaptureFile("Setting password edit box '" + webScript.sPasswordEditBox +
                    "' with password '********'", 0);
                ieDriver.SetEditBoxValue(webScript.sPasswordEditBox, sPassword);
                WriteCaptureFile("Submitting form '" + webScript.sSignOnFormName +
                    "' to validate user and sign on to website", 0);
                // The two-second pause lets the page after submission load before its title is
                // read.
                ieDriver.SubmitFormByName(webScript.sSignOnFormName, true);
                Thread.Sleep(2000);
                sLocationName = ieDriver.GetLocationName();
                if (sLocationName.Equals(webScript.sNotSignedOnTitle)) {
                    if (ieDriver.CheckPageForMessage(webScript.sInvalidSignOnMessage)) {
                        WriteActivityFile("Sign On failed, username and/or password is invalid");
                        WriteCaptureFile("Sign On failed, username and/or password is invalid", 0);
                        WriteErrorFile("Sign On failed, username and/or password is invalid", 5);
                    }
                    return false;
                }
                // A password-change request is answered at most twice. If the message still shows
                // after the second attempt, sign-on is reported as failed.
                if (ieDriver.CheckPageForMessage(webScript.sChangePasswordMessage)) {
                    WriteActivityFile("Password change requested");
                    WriteCaptureFile("Password change requested", 0);
                    ChangePasswordAccountOption();
                    Thread.Sleep(2000);
                }
                if (ieDriver.CheckPageForMessage(webScript.sChangePasswordMessage)) {
                    WriteCaptureFile("Password change requested again", 0);
                    ChangePasswordAccountOption();
                    Thread.Sleep(2000);
                }
                if (ieDriver.CheckPageForMessage(webScript.sChangePasswordMessage)) {
                    WriteCaptureFile("Website is not accepting password change", 0);
                    return false;
                }
                // sLocationName still holds the title read right after the sign-on submit, before
                // any password change.
                WriteActivityFile("Sign on was successful, loaded home page " + sLocationName);
                WriteCaptureFile("Sign on was successful, loaded home page " + sLocationName, 0);
                return true;
            }
            catch (Exception ex) {
                WriteExceptionError("Cannot sign on to website", ex);
                return false;
            }
        }

        /// <summary>
        /// Enters the new password in both fields and submits it by button legend, with a second
        /// legend-based submit as fallback. Success is reported only when the confirmation message
        /// appears. Then the new password is recorded through the status file under the
        /// password-change key and bPasswordChanged is set; on failure neither happens.
        /// </summary>
        public bool ChangePasswordAccountOption()
        {
            try {
                WriteCaptureFile("Setting the new password edit box '" + webScript.sNewPasswordEditBox +
                    "' with new password '********'", 0);
                ieDriver.SetEditBoxValue(webScript.sNewPasswordEditBox, sNewPassword);
                WriteCaptureFile("Setting the confirm password edit box '" + webScript.sNewPasswordAgainEditBox +
                    "' with new password '********'", 0);
                ieDriver.SetEditBoxValue(webScript.sNewPasswordAgainEditBox, sNewPassword);
                WriteCaptureFile("Submit form with '" + webScript.sChangePasswordButton + 
                    "' button to change password", 0);
                // The fallback runs only when the first submit returns false; an exception goes to
                // the catch instead.
                if (!ieDriver.SubmitFormByLegend(webScript.sChangePasswordButton, true)) {
                    Thread.Sleep(1000);
                    WriteCaptureFile("SubmitFormByLegend() failed trying SubmitFormByLegend2()", 0);
                    ieDriver.SubmitFormByLegend2(webScript.sChangePasswordButton, true);
                }
                Thread.Sleep(2000);
                if (ieDriver.CheckPageForMessage(webScript.sChangePasswordOkMessage)) {
                    WriteCaptureFile("Password changed OK message seen.", 0);
                    WriteStatusFile(WEB_ECS_PASSWORD_CHANGE, sNewPassword);
                    bPasswordChanged = true;
                    return true;
                }
                WriteCaptureFile("Password changed OK message NOT seen.", 0);
                return false;
            }
            catch (Exception ex) {
                WriteExceptionError("Cannot Change Password", ex);
                return false;
            }
        }

        /// <summary>
        /// Returns the driver's navigation result; the extra pause follows a successful load only.
        /// </summary>
        public bool NavigateToAccountOptionsPage()
        {
            try {
                WriteActivityFile("Navigating to the ActiveX Wizard Account Options page");
                WriteCaptureFile("Navigating to the ActiveX Wizard Account Options page", 0);
                if (ieDriver.NavigateToUrl(webScript.sWizardAccountOptionsUrl, true)) {
                    Thread.Sleep(1000);
                    return true;
                }
                else {
                    WriteCaptureFile("Could not reach Account Options page", 0);
                }
                return false;
            }
            catch (Exception ex) {
                WriteExceptionError("Could not navigate to the account options page", ex);
                return false;
            }
        }

        /// <summary>
        /// SignOnToWebsite looks for this same home-page link when it decides the user is already
        /// signed on.
        /// </summary>
        public bool NavigateBackToHomePage()
        {
            try {
                WriteActivityFile("Clicking link to return back to BC/BS VT home page");
                WriteCaptureFile("Clicking link to return back to BC/BS VT home page", 0);
                if (ieDriver.ClickLink(webScript.sReturnToHomePageLink, true)) {
                    Thread.Sleep(1000);
                    return true;
                }
                else {
                    WriteCaptureFile("Could not return to Home page", 0);
                    Thread.Sleep(1000);
                }
                return false;
            }
            catch (Exception ex) {
                WriteExceptionError("Could not navigate back to the home page", ex);
                return false;
            }
        }

        /// <summary>
        /// Runs the web script's enable or disable JavaScript and returns true whenever that does
        /// not throw; whether the page accepted the change is not checked.
        /// </summary>
        public bool ChangeWizardStatusAccountOption(bool bEnableWizard)
        {
            try {
                if (bEnableWizard) {
                    Thread.Sleep(1000);
                    WriteActivityFile("Enabling the MOVEit ActiveX File Upload Wizard");
                    WriteCaptureFile("Enabling the MOVEit ActiveX File Upload Wizard", 0);
                    ieDriver.ExecuteJavaScript(webScript.sEnableWizardJavaScript, true);
                    Thread.Sleep(1000);
                }
                else {
                    Thread.Sleep(1000);
                    WriteActivityFile("Disabling the MOVEit ActiveX File Upload Wizard");
                    WriteCaptureFile("Disabling the MOVEit ActiveX File Upload Wizard", 0);
                    ieDriver.ExecuteJavaScript(webScript.sDisableWizardJavaScript, true);
                    Thread.Sleep(1000);
                }
                return true;
            }
            catch (Exception ex) {
                WriteExceptionError("Could not select account options to enable/disable wizard", ex);
                return false;
            }
        }

        /// <summary>
        /// Starts the wizard installation through its URL and watches for the success or the
        /// failure message. The pop-up automation is paused for the wait and restarted before the
        /// result is read.
        /// </summary>
        public bool InstallWizardAccountOption()
        {
            try {
                autoIePopUp.Stop();
                AutoSearchIeMessage autoWizardInstallSuccess;
                AutoSearchIeMessage autoWizardInstallFailure;

                autoWizardInstallSuccess = new AutoSearchIeMessage(this, ieDriver, WIZARD_INSTALL_SUCCESS_MESSAGE);
                autoWizardInstallFailure = new AutoSearchIeMessage(this, ieDriver, WIZARD_INSTALL_FAILURE_MESSAGE);

                Thread.Sleep(1000);
                WriteActivityFile("Installing the MOVEit ActiveX File Upload/Download Wizard");
                WriteCaptureFile("Installing the MOVEit ActiveX File Upload/Download Wizard", 0);
                ieDriver.NavigateToUrl(webScript.sWizardInstallationUrl, false);
                Thread.Sleep(2000);

                // After an initial two-second pause this polls once a second for up to 30 seconds,
                // and stops early as soon as either watcher has caught its message.
                for (int i = 0; !autoWizardInstallSuccess.CaughtSearchMessage() && !autoWizardInstallFailure.CaughtSearchMessage() && i < 30; i++) {
                    Thread.Sleep(1000);
                }

                autoWizardInstallSuccess.Stop();
                autoWizardInstallFailure.Stop();
                autoIePopUp.ReStart();

                // Success is checked first, so if both messages were caught the install counts as
                // successful. If neither was caught the result is false, and the setup methods
                // store it as the install flag.
                if (autoWizardInstallSuccess.CaughtSearchMessage()) {
                    WriteActivityFile("The MOVEit ActiveX File Upload/Download Wizard was installed");
                    WriteCaptureFile("The MOVEit ActiveX File Upload/Download Wizard was installed", 0);
                    return true;
                }
                if (autoWizardInstallFailure.CaughtSearchMessage()) {
                    WriteActivityFile("The MOVEit ActiveX File Upload/Download Wizard was NOT installed");
                    WriteCaptureFile("The MOVEit ActiveX File Upload/Download Wizard was NOT installed", 0);
                    return false;
                }
                WriteCaptureFile("The MOVEit ActiveX File Upload/Download Wizard installation is undetermined", 0);
                return false;
            }
            catch (Exception ex) {
                WriteExceptionError("Could not select account options to install wizard", ex);
                return false;
            }
        }

        /// <summary>
        /// The options automation is created before the configure script runs, and no reference to
        /// it is kept. The method returns true whenever nothing throws.
        /// </summary>
        public bool ConfigureWizardAccountOption()
        {
            try {
                AutoMOVEitOptions sendMoveitOptionsMessage;
                sendMoveitOptionsMessage = new AutoMOVEitOptions(this, ieDriver);
                Thread.Sleep(1000);
                WriteActivityFile("Configuring the MOVEit ActiveX File Upload/Download Wizard");
                WriteCaptureFile("Configuring the MOVEit ActiveX File Upload/Download Wizard", 0);
                ieDriver.ExecuteJavaScript(webScript.sConfigureWizardJavaScript, true);
                Thread.Sleep(1000);
                return true;
            }
            catch (Exception ex) {
                WriteExceptionError("Could not select account options to configure wizard", ex);
                return false;
            }
        }

        /// <summary>
        /// Installs the wizard when allowed, records its status, then enables or disables it on the
        /// site to match UploadWizardStatus before returning home. Returns true even when the
        /// account options page was not reached, which leaves the site setting unchanged.
        /// </summary>
        public bool SetupWizardForFileUpload()
        {
            try {
                if (NavigateToAccountOptionsPage()) {
                    // Installation is tried only on browser versions below 9, only when the
                    // wizard is not already present, and never in a 64-bit environment. The result
                    // replaces the install flag for the rest of the run.
                    if (IeVersion < 9 && !bWizardInstall && !CheckIfRunning64Bit()) {
                        bWizardInstall = InstallWizardAccountOption();
                    }
                    // The status is recorded from the install flag before UploadWizardStatus is
                    // read to choose enable or disable.
                    DetermineMoveItWizardStatus(bWizardInstall);
                    ChangeWizardStatusAccountOption(UploadWizardStatus());
                    NavigateBackToHomePage();
                }
                return true;
            }
            catch (Exception ex) {
                WriteExceptionError("Could not setup wizard for file upload", ex);
                return false;
            }
        }

        /// <summary>
        /// AutomateWebSiteWithIe calls this after a wizard upload returns false, and then looks for
        /// the plain upload form.
        /// </summary>
        public bool DisableWizardForFileUpload()
        {
            try {
                if (NavigateToAccountOptionsPage()) {
                    ChangeWizardStatusAccountOption(false);
                    NavigateBackToHomePage();
                }
                return true;
            }
            catch (Exception ex) {
                WriteExceptionError("Could not disable wizard for file upload", ex);
                return false;
            }
        }

        /// <summary>
        /// Follows the upload setup sequence with one extra step: an installed wizard is also
        /// configured before its status is recorded. The enable or disable choice then follows
        /// DownloadWizardStatus.
        /// </summary>
        public bool SetupWizardForFileDownload()
        {
            try {
                if (NavigateToAccountOptionsPage()) {
                    if (IeVersion < 9 && !bWizardInstall && !CheckIfRunning64Bit()) {
                        bWizardInstall = InstallWizardAccountOption();
                    }
                    if (bWizardInstall) {
                        ConfigureWizardAccountOption();
                    }
                    DetermineMoveItWizardStatus(bWizardInstall);
                    ChangeWizardStatusAccountOption(DownloadWizardStatus());
                    NavigateBackToHomePage();
                }
                return true;
            }
            catch (Exception ex) {
                WriteExceptionError("Could not setup wizard for file download", ex);
                return false;
            }
        }

        /// <summary>
        /// Uploads each file in the upload directory with one wizard run per file; the upload
        /// automation receives the directory and bare file name before the wizard script starts.
        /// Returns true unless something throws, whatever the per-file results, so false means the
        /// loop stopped partway and the caller falls back to the plain form.
        /// </summary>
        public bool UploadClaimsFileViaWizard()
        {
            try {
                DirectoryInfo dirInfo = new DirectoryInfo(webScript.sUploadDirectory);
                FileInfo[] files = dirInfo.GetFiles("*.*");
                foreach (FileInfo file in files) {
                    String sFileName = file.Name;
                    WriteActivityFile("Attempting to upload file '" + sFileName + "'");
                    WriteCaptureFile("Attempting to upload file '" + sFileName + "'", 0);
                    Thread.Sleep(1000);
                    AutoMOVEitUpload autoWizardUpload;
                    autoWizardUpload = new AutoMOVEitUpload(this, ieDriver, webScript.sUploadDirectory, sFileName);
                    WriteActivityFile("Launching MOVEit Upload Wizard");
                    WriteCaptureFile("Launching MOVEit Upload Wizard", 0);
                    ieDriver.ExecuteJavaScript(webScript.sRunUploadWizardJavaScript, true);
                    Thread.Sleep(2000);
                    if (autoWizardUpload.WizardUploadSuccessMessageSeen()) {
                        WriteCaptureFile("MOVEit Upload Wizard automation completed, upload was successful", 0);
                        WriteActivityFile("Upload completed successfully");
                        // The wizard automation has already removed the files it uploaded.
                        iFilesUploaded++;
                    }
                    else {
                        // On a failure message this method neither counts nor deletes the file.
                        if (autoWizardUpload.WizardUploadFailureMessageSeen()) {
                            WriteCaptureFile("MOVEit Upload Wizard automation was incomplete, upload failed", 0);
                            WriteActivityFile("Upload may not have been successful");
                        }
                        else {
                            // With neither success nor failure seen, the upload is counted and only
                            // this file is removed; files later in this loop wait for their turn.
                            WriteCaptureFile("MOVEit Upload Wizard automation completed, however success message not seen (check if disabled)", 0);
                            WriteActivityFile("Upload completed");
                            iFilesUploaded++;
                            WriteCaptureFile("Deleting '" + sFileName + "' from Norrimex upload folder", 0);
                            file.Delete();
                        }
                    }
                    // These completion lines are written once per file, inside the loop.
                    WriteActivityFile("BC/BS VT file upload process completed via MOVEit wizard");
                    WriteCaptureFile("BC/BS VT file upload process completed via MOVEit wizard", 0);
                    Thread.Sleep(1000);
                }
                return true;
            }
            catch (Exception ex) {
                WriteExceptionError("Could not upload file via wizard", ex);
                return false;
            }
        }

        /// <summary>
        /// For each file, clicks the browser's file field and gives the upload automation up to 30
        /// seconds to fill in the full path, then submits the main form. A file is counted and
        /// deleted only when the success message appears; otherwise it stays in the upload
        /// directory.
        /// </summary>
        public bool UploadClaimsFileViaPost()
        {
            AutoFileUpload autoFileUpload;

            try {
                DirectoryInfo dirInfo = new DirectoryInfo(webScript.sUploadDirectory);
                FileInfo[] files = dirInfo.GetFiles("*.*");
                foreach (FileInfo file in files) {
                    // The full path is used because it goes to the upload automation, unlike the
                    // wizard route, which takes the directory and the name separately.
                    String sFileName = file.FullName;
                    WriteActivityFile("Attempting to upload file '" + sFileName + "'");
                    WriteCaptureFile("Attempting to upload file '" + sFileName + "'", 0);
                    Thread.Sleep(1000);
                    autoFileUpload = new AutoFileUpload(this, ieDriver, sFileName);
                    WriteCaptureFile("Setting edit box '" + webScript.sFileUploadEditBox +
                        "' with upload file '" + sFileName + "'", 0);
                    // Clicking the field opens the file chooser that autoFileUpload, created just
                    // above, fills in.
                    ieDriver.ClickEditBox(webScript.sFileUploadEditBox);
                    Thread.Sleep(1000);
                    autoFileUpload.WaitForFileUpload(30);
                    Thread.Sleep(1000);
                    WriteCaptureFile("Submitting form '" + webScript.sMainFormName +
                        "' to upload file", 0);
                    ieDriver.SubmitFormByName(webScript.sMainFormName, true);
                    Thread.Sleep(1000);
                    if (ieDriver.CheckPageForMessage(webScript.sPostUploadSuccessMessage)) {
                        WriteActivityFile("File '" + sFileName + "' was successfully uploaded");
                        WriteCaptureFile("File '" + sFileName + "' was successfully uploaded", 0);
                        iFilesUploaded++;
                        Thread.Sleep(1000);
                        WriteActivityFile("Deleting '" + sFileName + "' from Norrimex upload folder");
                        WriteCaptureFile("Deleting '" + sFileName + "' from Norrimex upload folder", 0);
                        file.Delete();
                    }
                    else {
                        WriteCaptureFile("Upload may not have been successful", 0);
                    }
                }
                return true;
            }
            catch (Exception ex) {
                WriteExceptionError("Could not upload file via post", ex);
                return false;
            }
        }

        /// <summary>
        /// Walks the folder tree by link text: folder view, distribution, the user's folder, then
        /// the type level. In 5010 mode that level is Test (run mode "1") or Prod, with the
        /// remittance folder beneath it for transmit mode "4". Otherwise it is remittance for mode
        /// "4" and audit for the rest. Link results are ignored, so this returns true unless a call
        /// throws.
        /// </summary>
        public bool NavigateToDownloadPage()
        {
            try {
                WriteActivityFile("Navigating to file download page");
                WriteCaptureFile("Clicking link with '" + webScript.sFolderViewLink + "' to get to file download area", 0);
                ieDriver.ClickLink(webScript.sFolderViewLink, true);
                Thread.Sleep(200);
                WriteCaptureFile("Clicking link with '" + webScript.sDistributionLink + "' to get to file download area", 0);
                ieDriver.ClickLink(webScript.sDistributionLink, true);
                Thread.Sleep(200);
                WriteCaptureFile("Clicking link with '" + sUsername + "' to get to file download area", 0);
                // The user's own folder is reached by a link whose text is the sign-on username.
                ieDriver.ClickLink(sUsername, true);
                Thread.Sleep(200);
                if (bAnsi5010) {
                    if (sRunMode.Equals("1")) {
                        WriteCaptureFile("Clicking link with 'Test' to get to Audit file download area", 0);
                        ieDriver.ClickLink("Test", true);
                    }
                    else {
                        WriteCaptureFile("Clicking link with 'Prod' to get to Audit file download area", 0);
                        ieDriver.ClickLink("Prod", true);
                    }
                    // Example: 5010, run mode "0" and transmit mode "4" click folder view,
                    // distribution, the user, Prod, then the remittance folder.
                    if (sTransmitMode.Equals("4")) {
                        WriteCaptureFile("Clicking link with '" + webScript.sRemitFolderLink + "' to get to Remit file download area", 0);
                        ieDriver.ClickLink(webScript.sRemitFolderLink, true);
                    }
                }
                else {
                    if (sTransmitMode.Equals("4")) {
                        WriteCaptureFile("Clicking link with '" + webScript.sRemitFolderLink + "' to get to Remit file download area", 0);
                        ieDriver.ClickLink(webScript.sRemitFolderLink, true);
                    }
                    else {
                        WriteCaptureFile("Clicking link with '" + webScript.sAuditFolderLink + "' to get to Audit file download area", 0);
                        ieDriver.ClickLink(webScript.sAuditFolderLink, true);
                    }
                }
                Thread.Sleep(200);
                return true;
            }
            catch (Exception ex) {
                WriteExceptionError("Cannot navigate to folder for file retrieval", ex);
                return false;
            }
        }

        /// <summary>
        /// Opens one file-type folder, lists its files and downloads them with whichever method the
        /// wizard status selects. It then goes back so the next type can be opened from the same
        /// page; the download counter keeps growing across calls.
        /// </summary>
        public bool NavigateToFileTypePageAndDownload(String sFileType)
        {
            try {
                WriteActivityFile("Navigating to file type download page");
                WriteCaptureFile("Clicking link for file type '" + sFileType + "' to get to file download area", 0);
                ieDriver.ClickLink(sFileType, true);
                Thread.Sleep(200);
                GenerateListOfFilesToDownload();
                if (DownloadWizardStatus()) {
                    DownloadEcsReportFilesViaWizard();
                }
                else {
                    DownloadEcsReportFilesViaPost();
                }
                Thread.Sleep(200);
                ieDriver.GoBack(true);
                return true;
            }
            catch (Exception ex) {
                WriteExceptionError("Cannot navigate to folder for file retrieval", ex);
                return false;
            }
        }

        /// <summary>
        /// Fills alFileDownloadList from the current page. With both dates set, a range list is
        /// built from them and names are matched against the type patterns and that range.
        /// Otherwise the driver's bold-text search with the web script's filter is used, which the
        /// log describes as new files only.
        /// </summary>
        public bool GenerateListOfFilesToDownload()
        {
            try {
                ArrayList alInputRangeList = new ArrayList();
                if (sDownloadFrom.Length > 0 && sDownloadThru.Length > 0) {
                    WriteCaptureFile("Date range given, looking for files within range", 0);
                    GenerateDownloadDateRange(sDownloadFrom, sDownloadThru, alInputRangeList, 0);
                    ieDriver.GetFileNamesByTableAndRange(alFileDownloadList, alDownloadTypeList, alInputRangeList);
                }
                else {
                    WriteCaptureFile("No date range given, looking for new files only", 0);
                    ieDriver.GetFilteredFileNamesByBoldText(alFileDownloadList, alDownloadTypeList, webScript.sDownloadListFilter);
                }
                return true;
            }
            catch (Exception ex) {
                WriteExceptionError("Could not search for remittance files for downloading", ex);
                return false;
            }
        }

        /// <summary>
        /// For each listed name that CheckIfFileDownloaded does not yet find, this opens the file's
        /// page, creates the wizard download automation for the target directory and name, and
        /// clicks the download link. Only a file found in the directory afterwards is counted. One
        /// GoBack per clicked download link returns to the list for the next name.
        /// </summary>
        public bool DownloadEcsReportFilesViaWizard()
        {
            try {
                WriteCaptureFile("Begin looping through report file name links for downloading", 0);
                foreach (String sFileName in alFileDownloadList) {
                    // Null and empty entries are skipped, and a name CheckIfFileDownloaded already
                    // finds is not requested again.
                    if (sFileName != null && sFileName.Length > 0) {
                        WriteActivityFile("Attempting to download ECS report file '" + sFileName + "'");
                        WriteCaptureFile("Attempting to download ECS report file '" + sFileName + "'", 0);
                        if (!CheckIfFileDownloaded(webScript.sDownloadDirectory, sFileName)) {
                            WriteCaptureFile("Clicking file link '" + sFileName + "' for file options", 0);
                            if (ieDriver.ClickLink(sFileName, true)) {
                                WriteActivityFile("Attempting to download '" + sFileName + "' via MOVEit");
                                WriteCaptureFile("Clinking download file link '" + webScript.sDownloadFileLink + "'", 0);
                                // The automation object is created before the download click, and
                                // no reference to it is kept.
                                new AutoMOVEitDownload(this, ieDriver, webScript.sDownloadDirectory, sFileName);
                                if (ieDriver.ClickLink(webScript.sDownloadFileLink, false)) {
                                    Thread.Sleep(1000);
                                    if (CheckIfFileDownloaded(webScript.sDownloadDirectory, sFileName)) {
                                        WriteActivityFile("ECS report file '" + sFileName + "' downloaded");
                                        iFilesDownloaded++;
                                        WriteCaptureFile("" + iFilesDownloaded + " Files have now been downloaded", 0);
                                        Thread.Sleep(2000);
                                    }
                                    ieDriver.GoBack(true);
                                    Thread.Sleep(1000);
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex) {
                WriteExceptionError("Cannot complete download via wizard", ex);
                return false;
            }
            // The counter covers the whole run, so this message appears only while nothing at all
            // has been downloaded.
            if (iFilesDownloaded == 0) {
                WriteActivityFile("No report files available for download");
            }
            WriteCaptureFile("Report file download process completed, " + 
                iFilesDownloaded + " files have been downloaded", 0);
            Thread.Sleep(2000);
            return true;
        }

        /// <summary>
        /// Downloads each listed file through the plain page by comparing the URL before the
        /// download click with the URL after it. A change means a new page loaded; if its title
        /// contains the file name, ignoring case, that page's document is saved as the file.
        /// Otherwise, and whenever the URL did not change, the method waits on the dialog
        /// automation.
        /// </summary>
        public bool DownloadEcsReportFilesViaPost()
        {
            try {
                WriteCaptureFile("Begin looping through report file name links for downloading", 0);
                foreach (String sFileName in alFileDownloadList) {
                    if (sFileName != null && sFileName.Length > 0) {
                        WriteActivityFile("Attempting to download ECS report file '" + sFileName + "'");
                        WriteCaptureFile("Attempting to download ECS report file '" + sFileName + "'", 0);
                        if (!CheckIfFileDownloaded(webScript.sDownloadDirectory, sFileName)) {
                            WriteCaptureFile("Clicking file link '" + sFileName + "' for file options", 0);
                            if (ieDriver.ClickLink(sFileName, true)) {
                                String sCurrentUrl = ieDriver.GetLocationUrl();
                                if (ieDriver.ClickLink(webScript.sDownloadFileLink, false)) {
                                    Thread.Sleep(1000);
                                    ieDriver.CheckAndWaitForPageRefresh(10);
                                    Thread.Sleep(1000);
                                    String sDownloadUrl = ieDriver.GetLocationUrl();
                                    // Example: the list holds "a_999_1.txt" and the click loads a
                                    // page whose title contains "A_999_1.TXT". The document is
                                    // written into the download directory, and the browser goes
                                    // back twice, once from the report and once from the file
                                    // page.
                                    if (!sDownloadUrl.Equals(sCurrentUrl)) {
                                        WriteCaptureFile("The URL changed after clicking the download file link", 0);
                                        WriteCaptureFile("The original URL was '" + sCurrentUrl + "'", 0);
                                        WriteCaptureFile("The current URL is '" + sDownloadUrl + "'", 0);
                                        String sCurrentPageTitle = ieDriver.GetLocationName();
                                        WriteCaptureFile("The current page title is '" + sCurrentPageTitle + "'", 0);
                                        if (sCurrentPageTitle.ToUpper().IndexOf(sFileName.ToUpper()) >= 0) {
                                            WriteCaptureFile("The report must have been opened in the current HTML document", 0);
                                            WriteCaptureFile("Attempting to create a report file from the current HTML document", 0);

                                            // Download via the navigated page URL
                                            String sNavigateUrl = ieDriver.GetLocationUrl();
                                            WriteCaptureFile("Downloading file from '" + sNavigateUrl + "'", 0);
                                            // No separator is added here, so sDownloadDirectory
                                            // must already end with one for the file to land
                                            // inside it.
                                            String sActualName = webScript.sDownloadDirectory + sFileName;
                                            WriteCaptureFile("Downloading file to '" + sActualName + "'", 0);
                                            ieDriver.CreateTextFileFromDocument(sActualName);
                                            Thread.Sleep(1000);
                                            
                                            if (CheckIfFileDownloaded(webScript.sDownloadDirectory, sFileName)) {
                                                WriteActivityFile("ECS report file '" + sFileName + "' downloaded");
                                                iFilesDownloaded++;
                                                WriteCaptureFile("" + iFilesDownloaded + " Files have now been downloaded", 0);
                                                Thread.Sleep(2000);
                                            }
                                        }
                                        else {
                                            WriteCaptureFile("The report must not have been opened in the current HTML document", 0);
                                            WriteCaptureFile("Going to wait for the file download by dialog automation", 0);
                                            AutoFileDownload autoFileDownload;
                                            autoFileDownload = new AutoFileDownload(this, webScript.sDownloadDirectory, sFileName);
                                            if (autoFileDownload.FileDownloaded()) {
                                                WriteActivityFile("ECS report file '" + sFileName + "' downloaded");
                                                iFilesDownloaded++;
                                                WriteCaptureFile("" + iFilesDownloaded + " Files have now been downloaded", 0);
                                                Thread.Sleep(2000);
                                            }
                                        }
                                        WriteCaptureFile("Returning back to the file status and download page", 0);
                                        ieDriver.GoBack(true);
                                        Thread.Sleep(1000);
                                    }
                                    else {
                                        // With an unchanged URL only the dialog automation is
                                        // waited on, and the single GoBack below returns to the
                                        // list.
                                        AutoFileDownload autoFileDownload;
                                        autoFileDownload = new AutoFileDownload(this, webScript.sDownloadDirectory, sFileName);
                                        if (autoFileDownload.FileDownloaded()) {
                                            WriteActivityFile("ECS report file '" + sFileName + "' downloaded");
                                            iFilesDownloaded++;
                                            WriteCaptureFile("" + iFilesDownloaded + " Files have now been downloaded", 0);
                                            Thread.Sleep(2000);
                                        }
                                    }
                                    // This GoBack leaves the file's page; when the URL had
                                    // changed, the earlier GoBack already left the report page.
                                    ieDriver.GoBack(true);
                                    Thread.Sleep(1000);
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex) {
                WriteExceptionError("Cannot complete download via post", ex);
                return false;
            }
            if (iFilesDownloaded == 0) {
                WriteActivityFile("No report files available for download");
            }
            WriteCaptureFile("Report file download process completed, " + 
                iFilesDownloaded + " files have been downloaded", 0);
            Thread.Sleep(2000);
            return true;
        }

        /// <summary>
        /// Clicks the sign-out link and returns true unless the click throws; the result is not
        /// checked.
        /// </summary>
        public bool SignOutFromWebsite()
        {
            try {
                WriteActivityFile("Signing out from Blue Cross Blue Shield Vermont website");
                WriteCaptureFile("Clicking link " + webScript.sSignOutLink +
                    " to sign out from website", 0);
                ieDriver.ClickLink(webScript.sSignOutLink, false);
                Thread.Sleep(1000);
                return true;
            }
            catch (Exception ex) {
                WriteExceptionError("Accessing " + webScript.sSignOutLink + " to log out from website", ex);
                return false;
            }
        }

        /// <summary>
        /// Whether the error file exists, for example after a rejected sign-on, decides the final
        /// message; the done file is written on either path.
        /// </summary>
        public void QuitWebAgent()
        {
            if (File.Exists(WEB_ECS_ERROR_FILE)) {
                WriteCaptureFile("BCBS VT Web Agent Did NOT Finish Successfully", 2);
            }
            else {
                WriteCaptureFile("BCBS VT Web Agent Finished Successfully", 2);
            }
            WriteDoneFile();
        }
    }
}
