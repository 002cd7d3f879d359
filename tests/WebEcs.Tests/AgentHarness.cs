using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using WebEcs;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace WebEcs.Tests
{
    /// <summary>
    /// A working folder for one agent run. On Linux the agent's c:\norrimex\ecs\... names are plain
    /// file names in the working folder, so each run gets its own folder; the settings file points
    /// the site addresses and the upload and download folders at this machine.
    /// </summary>
    public class AgentRun : IDisposable
    {
        public string sRunDir;
        public string sUploadDir;
        public string sDownloadDir;
        public System.Text.StringBuilder sbErrors = new System.Text.StringBuilder();

        public AgentRun()
        {
            // The "N" form gives 32 hex digits with no hyphens, so every run gets a folder of its
            // own and no two runs share agent files.
            sRunDir = Path.Combine(Path.GetTempPath(), "webecs-" + Guid.NewGuid().ToString("N"));
            // Both folders end in "/" because tests add file names straight on (sUploadDir +
            // "claims0105.txt"), and the settings file carries the folder exactly as written here.
            sUploadDir = Path.Combine(sRunDir, "Upload") + "/";
            sDownloadDir = Path.Combine(sRunDir, "Download") + "/";
            // Only the run folder is made here; the Upload and Download folders are made by the
            // agent or by the test itself.
            Directory.CreateDirectory(sRunDir);
        }

        public string PathOf(string sAgentFile)
        {
            return Path.Combine(sRunDir, sAgentFile);
        }

        public string Read(string sAgentFile)
        {
            return File.Exists(PathOf(sAgentFile)) ? File.ReadAllText(PathOf(sAgentFile)) : null;
        }

        public void WriteStartupScript(string sTags)
        {
            File.WriteAllText(PathOf(WebEcsBase.WEB_ECS_STARTUP_SCRIPT), "<?xml version=\"1.0\"?>\n<WebEcsStartup>\n" + sTags + "\n</WebEcsStartup>\n");
        }

        public void WriteSettings(string sSiteUrl)
        {
            string sSite = sSiteUrl.TrimEnd('/');
            File.WriteAllText(PathOf(@"c:\norrimex\ecs\EvraDex\EvraDexScript.ccs"),
                "<?xml version=\"1.0\"?>\n<Script>\n" +
                "<ScriptVersion>2</ScriptVersion>\n" +
                "<UploadDirectory>" + sUploadDir + "</UploadDirectory>\n" +
                "<DownloadDirectory>" + sDownloadDir + "</DownloadDirectory>\n" +
                "<Url>" + sSite + "/</Url>\n<Domain>127.0.0.1</Domain>\n<Host>moveit</Host>\n" +
                "<AccountOptionsHomeUrl>" + sSite + "/human.aspx?Arg12=account</AccountOptionsHomeUrl>\n" +
                "<WizardAccountOptionsUrl>" + sSite + "/human.aspx?Arg12=wizchangeactivex</WizardAccountOptionsUrl>\n" +
                "<WizardInstallationUrl>" + sSite + "/human.aspx?arg12=wizinstallactivex</WizardInstallationUrl>\n" +
                "<FileUploadUrl>" + sSite + "/MOVEitISAPI/MOVEitISAPI.dll?action=upload_nowiz</FileUploadUrl>\n" +
                "</Script>\n");
        }

        /// <summary>Runs the agent as the practice software starts it: EvnoLix.exe in this folder.</summary>
        public Process Start(string sExePath)
        {
            ProcessStartInfo psiAgent = new ProcessStartInfo("mono", "\"" + sExePath + "\"");
            psiAgent.WorkingDirectory = sRunDir;
            psiAgent.UseShellExecute = false;
            psiAgent.RedirectStandardOutput = true;
            psiAgent.RedirectStandardError = true;
            Process pAgent = Process.Start(psiAgent);
            // Standard output is redirected and must be read, or the agent can block once the pipe
            // is full; its lines are dropped.
            pAgent.OutputDataReceived += delegate { };
            // These events arrive on other threads, so the builder is locked; e.Data is null at
            // end of stream and adds an empty line.
            pAgent.ErrorDataReceived += delegate(object oSender, DataReceivedEventArgs e) { lock (sbErrors) sbErrors.AppendLine(e.Data); };
            pAgent.BeginOutputReadLine();
            pAgent.BeginErrorReadLine();
            return pAgent;
        }

        public void RunToEnd(string sExePath, int iMaxSeconds)
        {
            Process pAgent = Start(sExePath);
            // Seconds are turned into milliseconds: 120 becomes 120000.
            if (!pAgent.WaitForExit(iMaxSeconds * 1000))
            {
                // The agent is killed before the throw so it does not run on and keep files in the
                // run folder open.
                pAgent.Kill();
                throw new TimeoutException("The agent did not end within " + iMaxSeconds + " s: " + sbErrors);
            }
            Assert.True(pAgent.ExitCode == 0, "The agent ended with " + pAgent.ExitCode + ": " + sbErrors);
        }

        public static string AgentExe
        {
            get { return Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "EvnoLix.exe"); }
        }

        /// <summary>The add-on build of the agent, beside its project in the checkout.</summary>
        public static string AddOnExe
        {
            get
            {
                DirectoryInfo diDir = new DirectoryInfo(Path.GetDirectoryName(AgentExe));
                // This walks up from the test output folder to the folder holding WebEcs.slnx; if
                // no such folder exists, Parent becomes null at the root and the loop throws.
                while (!File.Exists(Path.Combine(diDir.FullName, "WebEcs.slnx")))
                    diDir = diDir.Parent;
                return Path.Combine(diDir.FullName, "EvnoLix/src/AddOn/bin/Debug/net48/EvnoLix.exe");
            }
        }

        /// <summary>An address on this machine where nothing listens.</summary>
        public static string ClosedSiteUrl()
        {
            // Port 0 lets the system pick a free port; stopping the listener leaves that port with
            // nothing listening, so connections to it are refused.
            TcpListener tlPort = new TcpListener(IPAddress.Loopback, 0);
            tlPort.Start();
            int iPort = ((IPEndPoint)tlPort.LocalEndpoint).Port;
            tlPort.Stop();
            return "http://127.0.0.1:" + iPort + "/";
        }

        public void Dispose()
        {
            // The delete may fail while files are still held; the error is dropped so Dispose
            // never throws.
            try { Directory.Delete(sRunDir, true); } catch (Exception) { }
        }
    }
}
