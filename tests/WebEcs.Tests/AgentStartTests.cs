using System;
using System.Collections;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Microsoft.Win32;
using WebEcs;
using Xunit;

namespace WebEcs.Tests
{
    public class AgentStartTests
    {
        /// <summary>
        /// FINISHED is not part of NOT_FINISHED, so a test can check that one is present and the
        /// other absent.
        /// </summary>
        private const string FINISHED = "BCBS VT Web Agent Finished Successfully";
        private const string NOT_FINISHED = "BCBS VT Web Agent Did NOT Finish Successfully";

        /// <summary>Runs the agent in this process, as EvnoLixMain.Main does, in the run's folder.</summary>
        private static EvnoLixMain RunInProcess(AgentRun run)
        {
            string sOldDir = Directory.GetCurrentDirectory();
            // The agent opens its files by relative name, so the current folder is switched for
            // the constructor. This is only sound because the assembly turns off parallel tests.
            Directory.SetCurrentDirectory(run.sRunDir);
            try
            {
                EvnoLixMain agent = new EvnoLixMain();
                // Both are stopped so nothing the constructor started keeps running in the test
                // process afterwards.
                if (agent.autoIePopUp != null) agent.autoIePopUp.Stop();
                if (agent.checkUserAbort != null) agent.checkUserAbort.Stop();
                return agent;
            }
            finally
            {
                // This is restored in finally so a throwing constructor does not leave later tests
                // in the run folder.
                Directory.SetCurrentDirectory(sOldDir);
            }
        }

        [Fact]
        public void AgentOnClosedSiteEndsWithDoneFileAndFinishLine()
        {
            using (AgentRun run = new AgentRun())
            {
                // Nothing listens at this address, yet the run must still exit with 0, write the
                // done file and log the finish line.
                run.WriteSettings(AgentRun.ClosedSiteUrl());
                run.WriteStartupScript("<LoginName>clinic1</LoginName><Password>pw</Password><TransmitMode>0</TransmitMode><IeVersion>11</IeVersion>");

                run.RunToEnd(AgentRun.AgentExe, 120);

                // The agent removes the startup script once it has read it.
                Assert.False(File.Exists(run.PathOf(WebEcsBase.WEB_ECS_STARTUP_SCRIPT)));
                Assert.True(File.Exists(run.PathOf(WebEcsBase.WEB_ECS_DONE_FILE)));
                Assert.True(Directory.Exists(run.sUploadDir) && Directory.Exists(run.sDownloadDir));
                string sCapture = run.Read(WebEcsBase.WEB_ECS_CAPTURE_FILE);
                Assert.Contains("Navigating to URL http://127.0.0.1:", sCapture);
                Assert.Contains(FINISHED, sCapture);
            }
        }

        [Fact]
        public void AddOnStartRunsTheAgent()
        {
            using (AgentRun run = new AgentRun())
            {
                run.WriteSettings(AgentRun.ClosedSiteUrl());
                run.WriteStartupScript("<LoginName>clinic1</LoginName><IeVersion>11</IeVersion>");

                // This needs the add-on's Debug net48 build to be present in the checkout.
                run.RunToEnd(AgentRun.AddOnExe, 120);

                Assert.True(File.Exists(run.PathOf(WebEcsBase.WEB_ECS_DONE_FILE)));
                Assert.Contains(FINISHED, run.Read(WebEcsBase.WEB_ECS_CAPTURE_FILE));
            }
        }

        [Fact]
        public void NoStartupScriptStopsWithoutDoneFile()
        {
            using (AgentRun run = new AgentRun())
            {
                // Neither a settings file nor a startup script is written; RunToEnd still requires
                // exit code 0.
                run.RunToEnd(AgentRun.AgentExe, 60);

                Assert.False(File.Exists(run.PathOf(WebEcsBase.WEB_ECS_DONE_FILE)));
                Assert.Contains("Agent startup script not found", run.Read(WebEcsBase.WEB_ECS_CAPTURE_FILE));
            }
        }

        [Fact]
        public void ErrorFileTurnsFinishLineToNotFinished()
        {
            using (AgentRun run = new AgentRun())
            {
                run.WriteSettings(AgentRun.ClosedSiteUrl());
                run.WriteStartupScript("<LoginName>clinic1</LoginName><IeVersion>11</IeVersion>");
                // An error file left from before the run is enough to turn the last line to
                // NOT_FINISHED.
                File.WriteAllText(run.PathOf(WebEcsBase.WEB_ECS_ERROR_FILE), "<WebEcsError/>");

                RunInProcess(run);

                string sCapture = run.Read(WebEcsBase.WEB_ECS_CAPTURE_FILE);
                Assert.Contains(NOT_FINISHED, sCapture);
                Assert.DoesNotContain(FINISHED, sCapture);
                Assert.True(File.Exists(run.PathOf(WebEcsBase.WEB_ECS_DONE_FILE)));
            }
        }

        [Fact]
        public void StartupTagsReachFieldsAndDownloadTypesFollowTheMode()
        {
            // One closed address serves all four runs below.
            string sClosedSite = AgentRun.ClosedSiteUrl();
            using (AgentRun run = new AgentRun())
            {
                run.WriteSettings(sClosedSite);
                run.WriteStartupScript("<LoginName>clinic1</LoginName><Password>pw1</Password><NewPassword>pw2</NewPassword>" +
                    "<RunMode>1</RunMode><TransmitMode>4</TransmitMode><DownloadFrom>12/01/2026</DownloadFrom><DownloadThru>12/03/2026</DownloadThru>" +
                    "<WizardInstall>1</WizardInstall><AdminUser>1</AdminUser><IeVersion>11</IeVersion><Ansi5010>Y</Ansi5010>");

                EvnoLixMain agent = RunInProcess(run);

                Assert.Equal("clinic1", agent.sUsername);
                Assert.Equal("pw1", agent.sPassword);
                Assert.Equal("pw2", agent.sNewPassword);
                Assert.Equal("1", agent.sRunMode);
                Assert.Equal("12/01/2026", agent.sDownloadFrom);
                Assert.Equal("12/03/2026", agent.sDownloadThru);
                // AdminUser 1 and Ansi5010 Y are both read as true.
                Assert.True(agent.bUserIsAdmin);
                Assert.Equal(11, agent.IeVersion);
                Assert.True(agent.bAnsi5010);
                // Remittance mode: .x12 files from the 835 folder, 5010 or not.
                Assert.Equal(new ArrayList { ".x12" }, agent.alDownloadTypeList);
                Assert.Equal("835", agent.sNextFileType);
            }
            using (AgentRun run = new AgentRun())
            {
                run.WriteSettings(sClosedSite);
                // In mode 2 with 5010, the list holds five name parts and the next file type is
                // "AuditReports".
                run.WriteStartupScript("<LoginName>clinic1</LoginName><TransmitMode>2</TransmitMode><IeVersion>11</IeVersion><Ansi5010>Y</Ansi5010>");

                EvnoLixMain agent = RunInProcess(run);

                Assert.Equal(new ArrayList { "_ACC.TXT", "_999_", "_277CA_", "_TA1_", "_ErrorReport_" }, agent.alDownloadTypeList);
                Assert.Equal("AuditReports", agent.sNextFileType);
            }
            using (AgentRun run = new AgentRun())
            {
                run.WriteSettings(sClosedSite);
                // The same mode without 5010 looks only for ".txt".
                run.WriteStartupScript("<LoginName>clinic1</LoginName><TransmitMode>2</TransmitMode><IeVersion>11</IeVersion><Ansi5010>N</Ansi5010>");

                EvnoLixMain agent = RunInProcess(run);

                Assert.False(agent.bAnsi5010);
                Assert.Equal(new ArrayList { ".txt" }, agent.alDownloadTypeList);
            }
            using (AgentRun run = new AgentRun())
            {
                run.WriteSettings(sClosedSite);
                run.WriteStartupScript("<LoginName>clinic1</LoginName><TransmitMode>4</TransmitMode><FileDownloadType>.rmt</FileDownloadType><IeVersion>11</IeVersion>");

                EvnoLixMain agent = RunInProcess(run);

                // A list from the startup script takes the place of the defaults.
                Assert.Equal(new ArrayList { ".rmt" }, agent.alDownloadTypeList);
            }
        }

        [Fact]
        public void SettingsFileOverridesWebScriptDefaults()
        {
            using (AgentRun run = new AgentRun())
            {
                // Only Url, SignOutLink and RemitFolderLink are set; an unknown tag must not stop
                // the read.
                File.WriteAllText(run.PathOf(@"c:\norrimex\ecs\EvraDex\EvraDexScript.ccs"),
                    "<?xml version=\"1.0\"?>\n<Script>\n<Url>http://127.0.0.1:9/</Url>\n<SignOutLink>Log Off</SignOutLink>\n" +
                    "<UnknownSetting>x</UnknownSetting>\n<RemitFolderLink>Remit</RemitFolderLink>\n</Script>\n");
                string sOldDir = Directory.GetCurrentDirectory();
                // InitializeWebScript reads the settings file by relative name from the current
                // folder.
                Directory.SetCurrentDirectory(run.sRunDir);
                WebScript webScript = new WebScript();
                try
                {
                    webScript.InitializeWebScript();
                }
                finally
                {
                    Directory.SetCurrentDirectory(sOldDir);
                }

                Assert.Equal("http://127.0.0.1:9/", webScript.sEvraDexUrl);
                Assert.Equal("Log Off", webScript.sSignOutLink);
                Assert.Equal("Remit", webScript.sRemitFolderLink);
                Assert.Equal("form_signon", webScript.sSignOnFormName);
                // A setting absent from the file keeps the value a new WebScript starts with.
                Assert.Equal(new WebScript().sSignOnFormName, webScript.sSignOnFormName);
            }
        }

        [Fact]
        public void WizardStatusFollowsIeVersionNorrimexAndRegistry()
        {
            AutoMOVEit autoMoveIt = new AutoMOVEit();

            autoMoveIt.IeVersion = 9;
            // With the argument true, IeVersion alone decides: 9 gives neither wizard and 8 gives
            // both.
            Assert.True(autoMoveIt.DetermineMoveItWizardStatus(true));
            Assert.False(autoMoveIt.UploadWizardStatus() || autoMoveIt.DownloadWizardStatus());

            autoMoveIt.IeVersion = 8;
            Assert.True(autoMoveIt.DetermineMoveItWizardStatus(true));
            Assert.True(autoMoveIt.UploadWizardStatus() && autoMoveIt.DownloadWizardStatus());

            string sWizardKey = @"Software\Microsoft\Windows\CurrentVersion\ModuleUsage\C:/WINDOWS/Downloaded Program Files/MOVEitUploadWizard5.0.0.ocx";
            // With the argument false, the registry key decides. Deleting it first means no key is
            // left from an earlier run; with false, a missing key raises no error.
            Registry.LocalMachine.DeleteSubKeyTree(sWizardKey, false);
            Assert.True(autoMoveIt.DetermineMoveItWizardStatus(false));
            Assert.False(autoMoveIt.UploadWizardStatus() || autoMoveIt.DownloadWizardStatus());

            // Close releases the handle that CreateSubKey returns.
            Registry.LocalMachine.CreateSubKey(sWizardKey).Close();
            try
            {
                Assert.True(autoMoveIt.DetermineMoveItWizardStatus(false));
                Assert.True(autoMoveIt.UploadWizardStatus() && autoMoveIt.DownloadWizardStatus());
            }
            finally
            {
                // The key is removed even when an assertion fails.
                Registry.LocalMachine.DeleteSubKeyTree(sWizardKey, false);
            }
        }

        [Fact]
        public void WizardUploadRemovesEachFileOnlyInItsOwnTurn()
        {
            using (TestPageServer testServer = new TestPageServer())
            using (AgentRun run = new AgentRun())
            {
                // Without a startup script the agent stops at once; the upload runs on from there.
                EvnoLixMain agent = RunInProcess(run);
                // These fields are set by hand after the constructor has stopped early.
                agent.webScript = new WebScript();
                agent.webScript.sUploadDirectory = run.sUploadDir;
                Directory.CreateDirectory(run.sUploadDir);
                File.WriteAllText(run.sUploadDir + "claims0105.txt", "ISA*00*CLAIMS 0105*~");
                File.WriteAllText(run.sUploadDir + "claims0106.txt", "ISA*00*CLAIMS 0106*~");
                testServer.AddPage("home", "<html><head><title>Home</title></head><body>Upload Wizard</body></html>");
                agent.ieDriver = new WebDriver();
                agent.ieDriver.NavigateToUrl(testServer.Url("home"), true);

                string sOldDir = Directory.GetCurrentDirectory();
                // The upload and WriteCaptureFile write the capture file by relative name.
                Directory.SetCurrentDirectory(run.sRunDir);
                try
                {
                    // The wizard shows no message here, so each upload counts as done.
                    Assert.True(agent.UploadClaimsFileViaWizard());
                    agent.WriteCaptureFile("Test finished", 2);
                }
                finally
                {
                    Directory.SetCurrentDirectory(sOldDir);
                }

                string sCapture = run.Read(WebEcsBase.WEB_ECS_CAPTURE_FILE);
                foreach (string sFile in new string[] { "claims0105.txt", "claims0106.txt" })
                    Assert.True(sCapture.IndexOf("Deleting '" + sFile + "'") > sCapture.IndexOf("Attempting to upload file '" + sFile + "'"), sFile);
                Assert.Equal(2, agent.iFilesUploaded);
                Assert.Empty(Directory.GetFiles(run.sUploadDir));
            }
        }

        [Fact]
        public void DateRangeHasOneEntryADayInTheFileTableForm()
        {
            WebEcsBase webBase = new WebEcsBase();
            ArrayList alRange = new ArrayList();

            // Both ends are included and the range crosses the year: 12/30 to 01/02 gives four
            // days.
            webBase.GenerateDownloadDateRange("12/30/2026", "01/02/2027", alRange, 0);

            Assert.Equal(new ArrayList { "12/30/2026", "12/31/2026", "01/01/2027", "01/02/2027" }, alRange);
        }

        [Fact]
        public void DownloadChecksLookInTheDownloadFolder()
        {
            using (AgentRun run = new AgentRun())
            {
                WebEcsBase webBase = new WebEcsBase();
                Directory.CreateDirectory(run.sDownloadDir);
                File.WriteAllText(run.sDownloadDir + "R1_ACC.TXT", "report");
                // This empty file stands for a download still being written.
                File.WriteAllText(run.sDownloadDir + "EMPTY.TXT", "");

                Assert.True(webBase.CheckIfFileDownloaded(run.sDownloadDir, "R1_ACC.TXT"));
                Assert.False(webBase.CheckIfFileDownloaded(run.sDownloadDir, "R2_ACC.TXT"));
                // The browser may save under another name; the match finds it.
                Assert.True(webBase.CheckIfFileDownloaded(run.sDownloadDir, "R1.TXT", "r1_acc"));
                Assert.False(webBase.CheckIfFileDownloaded(run.sDownloadDir, "R2.TXT", "R2_"));
                // A file still empty is not taken for a finished download.
                Assert.False(webBase.CheckIfExactFileDownloaded(run.sDownloadDir, "EMPTY.TXT"));
                Assert.True(webBase.CheckIfExactFileDownloaded(run.sDownloadDir, "R1_ACC.TXT"));
            }
        }

        [Fact]
        public void AbortFileEndsTheRun()
        {
            // A site that takes the connection and never answers keeps the agent busy.
            TcpListener tlSite = new TcpListener(IPAddress.Loopback, 0);
            tlSite.Start();
            using (AgentRun run = new AgentRun())
            {
                try
                {
                    run.WriteSettings("http://127.0.0.1:" + ((IPEndPoint)tlSite.LocalEndpoint).Port + "/");
                    run.WriteStartupScript("<LoginName>clinic1</LoginName><IeVersion>11</IeVersion>");
                    System.Diagnostics.Process pAgent = run.Start(AgentRun.AgentExe);
                    // This waits up to 300 × 100 ms = 30 s for the activity file to show the agent
                    // is working, and carries on regardless.
                    for (int i = 0; i < 300 && !File.Exists(run.PathOf(WebEcsBase.WEB_ECS_ACTIVITY_FILE)); i++)
                        Thread.Sleep(100);

                    File.WriteAllText(run.PathOf(WebEcsBase.WEB_ECS_ABORT_FILE), "abort");

                    Assert.True(pAgent.WaitForExit(30000), "The agent did not end: " + run.sbErrors);
                    Assert.Contains("<ErrorCode>" + WebEcsBase.WEB_ECS_USER_ABORT_ERROR + "</ErrorCode>", run.Read(WebEcsBase.WEB_ECS_ERROR_FILE));
                    Assert.True(File.Exists(run.PathOf(WebEcsBase.WEB_ECS_DONE_FILE)));
                    Assert.Contains("aborted by the user", run.Read(WebEcsBase.WEB_ECS_CAPTURE_FILE));
                }
                finally
                {
                    // The listener is stopped even when an assertion fails.
                    tlSite.Stop();
                }
            }
        }
    }
}
