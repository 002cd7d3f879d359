using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using MoveItStub;
using WebEcs;
using Xunit;

namespace WebEcs.Tests
{
    /// <summary>
    /// The agent's site jobs, run as the practice software starts EvnoLix.exe, on the MOVEit
    /// stand-in serving a copy of its sample data.
    /// </summary>
    public class SiteJobTests : IDisposable
    {
        private const string FINISHED = "BCBS VT Web Agent Finished Successfully";
        /// <summary>
        /// xUnit makes a new instance for each test, so every test gets a fresh run folder, site
        /// copy and server.
        /// </summary>
        private readonly AgentRun run = new AgentRun();
        private readonly string sSiteData;
        private readonly MoveItServer moveItServer;

        public SiteJobTests()
        {
            DirectoryInfo diTop = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory);
            while (!File.Exists(Path.Combine(diTop.FullName, "WebEcs.slnx")))
                diTop = diTop.Parent;
            sSiteData = Path.Combine(run.sRunDir, "site");
            // The site writes to its data (Inbox, users.txt), so it works on a copy and the sample
            // data stays unchanged.
            CopyFolder(Path.Combine(diTop.FullName, "stubs/moveit/data"), sSiteData);

            // A free port is picked as in ClosedSiteUrl and then handed to the server.
            TcpListener tlPort = new TcpListener(IPAddress.Loopback, 0);
            tlPort.Start();
            int iPort = ((IPEndPoint)tlPort.LocalEndpoint).Port;
            tlPort.Stop();
            moveItServer = new MoveItServer(sSiteData, iPort);
            moveItServer.Start();
            run.WriteSettings(moveItServer.BaseUrl);
            // Both folders are made here because tests put files in them before the agent starts.
            Directory.CreateDirectory(run.sUploadDir);
            Directory.CreateDirectory(run.sDownloadDir);
        }

        public void Dispose()
        {
            // The server is stopped before the run folder holding its data is deleted.
            moveItServer.Stop();
            run.Dispose();
        }

        private static void CopyFolder(string sFrom, string sTo)
        {
            Directory.CreateDirectory(sTo);
            foreach (string sFile in Directory.GetFiles(sFrom))
                File.Copy(sFile, Path.Combine(sTo, Path.GetFileName(sFile)));
            foreach (string sFolder in Directory.GetDirectories(sFrom))
                CopyFolder(sFolder, Path.Combine(sTo, Path.GetFileName(sFolder)));
        }

        private void RunAgent(string sTags)
        {
            // Every job runs with IeVersion 11; the wizard test writes its own script with 8.
            run.WriteStartupScript(sTags + "<IeVersion>11</IeVersion>");
            run.RunToEnd(AgentRun.AgentExe, 600);
            Assert.True(File.Exists(run.PathOf(WebEcsBase.WEB_ECS_DONE_FILE)));
        }

        private string SiteFile(string sPath)
        {
            return File.ReadAllText(Path.Combine(sSiteData, sPath));
        }

        [Fact]
        public void WrongPasswordWritesErrorCode5AndUploadsNothing()
        {
            // After a failed sign-on this file must stay in the upload folder, and no Inbox may
            // appear on the site.
            File.WriteAllText(run.sUploadDir + "claims0105.txt", "ISA*00*~");

            RunAgent("<LoginName>lorlaprov</LoginName><Password>wrong</Password><TransmitMode>0</TransmitMode>");

            Assert.Contains("<ErrorCode>5</ErrorCode>", run.Read(WebEcsBase.WEB_ECS_ERROR_FILE));
            Assert.Contains("Did NOT Finish Successfully", run.Read(WebEcsBase.WEB_ECS_CAPTURE_FILE));
            Assert.True(File.Exists(run.sUploadDir + "claims0105.txt"));
            Assert.False(Directory.Exists(Path.Combine(sSiteData, "Inbox")));
        }

        [Fact]
        public void ForcedPasswordChangeReportsTheNewPasswordAndSignsOn()
        {
            RunAgent("<LoginName>talmeprov</LoginName><Password>talme2024</Password><NewPassword>talme2025</NewPassword><TransmitMode>1</TransmitMode>");

            Assert.Contains("<PasswordChange>talme2025</PasswordChange>", run.Read(WebEcsBase.WEB_ECS_STATUS_FILE));
            Assert.Contains("talmeprov talme2025 0", SiteFile("users.txt"));
            string sCapture = run.Read(WebEcsBase.WEB_ECS_CAPTURE_FILE);
            Assert.Contains("Sign on was successful", sCapture);
            Assert.Contains(FINISHED, sCapture);
        }

        [Fact]
        public void UploadByPostSendsEveryFileAndEmptiesTheUploadFolder()
        {
            File.WriteAllText(run.sUploadDir + "claims0105.txt", "ISA*00*CLAIMS 0105*~");
            File.WriteAllText(run.sUploadDir + "claims0106.txt", "ISA*00*CLAIMS 0106*~");

            RunAgent("<LoginName>lorlaprov</LoginName><Password>lorla2024</Password><TransmitMode>1</TransmitMode>");

            Assert.Equal("ISA*00*CLAIMS 0105*~", SiteFile("Inbox/lorlaprov/claims0105.txt"));
            Assert.Equal("ISA*00*CLAIMS 0106*~", SiteFile("Inbox/lorlaprov/claims0106.txt"));
            Assert.Empty(Directory.GetFiles(run.sUploadDir));
            // Mode 1 only uploads, so nothing arrives in the download folder.
            Assert.Empty(Directory.GetFiles(run.sDownloadDir));
        }

        [Fact]
        public void WizardIsNotInstalledWhenTheAgentRuns64Bit()
        {
            File.WriteAllText(run.sUploadDir + "claims0105.txt", "ISA*00*CLAIMS 0105*~");
            run.WriteStartupScript("<LoginName>lorlaprov</LoginName><Password>lorla2024</Password><TransmitMode>1</TransmitMode>" +
                "<WizardInstall>1</WizardInstall><IeVersion>8</IeVersion>");

            // RunToEnd is called directly, so no done file is required here.
            run.RunToEnd(AgentRun.AgentExe, 600);

            string sCapture = run.Read(WebEcsBase.WEB_ECS_CAPTURE_FILE);
            Assert.Contains("cannot be used in a 64-bit environment", sCapture);
            Assert.DoesNotContain("Installing the MOVEit ActiveX", sCapture);
            Assert.Equal("ISA*00*CLAIMS 0105*~", SiteFile("Inbox/lorlaprov/claims0105.txt"));
        }

        [Fact]
        public void NewReportsDownloadSkippingFilesAlreadyThereThenSignOut()
        {
            // A report already in the download folder is skipped and keeps its local content.
            File.WriteAllText(run.sDownloadDir + "CLM0112A.txt", "kept");

            RunAgent("<LoginName>lorlaprov</LoginName><Password>lorla2024</Password><TransmitMode>2</TransmitMode>");

            Assert.Equal(SiteFile("Distribution/lorlaprov/Audit/CLM0105A.txt"), File.ReadAllText(run.sDownloadDir + "CLM0105A.txt"));
            Assert.Equal("kept", File.ReadAllText(run.sDownloadDir + "CLM0112A.txt"));
            Assert.False(File.Exists(run.sDownloadDir + "CLM0108A.txt"));
            string sCapture = run.Read(WebEcsBase.WEB_ECS_CAPTURE_FILE);
            Assert.Contains("Clicking link Sign Out", sCapture);
            // "\r" is removed so the check holds for either line ending; the finish line must be
            // the last message.
            Assert.EndsWith(FINISHED + "</CapMessage>\n</WebEcsCapture>", sCapture.Replace("\r", "").TrimEnd() );
        }

        [Fact]
        public void DateRangeDownloadsTheReportsOfThoseDays()
        {
            RunAgent("<LoginName>lorlaprov</LoginName><Password>lorla2024</Password><TransmitMode>2</TransmitMode>" +
                "<DownloadFrom>01/08/2024</DownloadFrom><DownloadThru>01/12/2024</DownloadThru>");

            Assert.Equal(SiteFile("Distribution/lorlaprov/Audit/CLM0108A.txt"), File.ReadAllText(run.sDownloadDir + "CLM0108A.txt"));
            // Both range ends are included: 01/08 and 01/12 both arrive, and 01/05 does not.
            Assert.True(File.Exists(run.sDownloadDir + "CLM0112A.txt"));
            Assert.False(File.Exists(run.sDownloadDir + "CLM0105A.txt"));
        }

        [Fact]
        public void Ansi5010ReportsDownloadThroughTheSecondViewer()
        {
            RunAgent("<LoginName>lorlaprov</LoginName><Password>lorla2024</Password><TransmitMode>2</TransmitMode><RunMode>0</RunMode><Ansi5010>Y</Ansi5010>");

            Assert.Equal(SiteFile("Distribution/lorlaprov/Prod/AuditReports/P0105_ACC.TXT"), File.ReadAllText(run.sDownloadDir + "P0105_ACC.TXT"));
            foreach (string sFile in new string[] { "P0105_999_A.txt", "P0105_277CA_A.txt", "P0108_ErrorReport_A.txt" })
                Assert.True(File.Exists(run.sDownloadDir + sFile), sFile);
            Assert.False(File.Exists(run.sDownloadDir + "P0106_TA1_A.txt"));
            Assert.Contains("Returning to the website for the 'AuditReports' files", run.Read(WebEcsBase.WEB_ECS_CAPTURE_FILE));
        }

        [Fact]
        public void RemittancesDownloadInTransmitMode4()
        {
            RunAgent("<LoginName>lorlaprov</LoginName><Password>lorla2024</Password><TransmitMode>4</TransmitMode>");

            Assert.Equal(SiteFile("Distribution/lorlaprov/835/ERA0105.x12"), File.ReadAllText(run.sDownloadDir + "ERA0105.x12"));
            // Only the one remittance file may arrive.
            Assert.Single(Directory.GetFiles(run.sDownloadDir));
        }
    }
}
