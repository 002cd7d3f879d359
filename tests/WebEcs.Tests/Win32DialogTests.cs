using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Threading;
using WebEcs;
using Xunit;

namespace WebEcs.Tests
{
    /// <summary>
    /// The agent's dialog helpers answering windows in the Win32 stand-in's table.
    /// </summary>
    public class Win32DialogTests
    {
        /// <summary>
        /// These imports create and read the windows that the dialog helpers look for.
        /// </summary>
        [DllImport("libwin32stub.so")]
        private static extern IntPtr CreateWindowEx(uint dwExStyle, string lpClassName, string lpWindowName, uint dwStyle,
            int x, int y, int nWidth, int nHeight, IntPtr hWndParent, IntPtr hMenu, IntPtr hInstance, IntPtr lpParam);

        [DllImport("libwin32stub.so")]
        private static extern bool IsWindowVisible(IntPtr hWnd);

        [DllImport("libwin32stub.so")]
        private static extern int GetWindowLong(IntPtr hWnd, int nIndex);

        [DllImport("libwin32stub.so")]
        private static extern bool DestroyWindow(IntPtr hWnd);

        [Fact]
        public void AutoFileUploadAnswersTheChooserAndTheFormPostsTheFile()
        {
            using (TestPageServer testServer = new TestPageServer())
            using (AgentRun run = new AgentRun())
            {
                testServer.AddPage("home", "<html><head><title>Home</title></head><body>" +
                    "<form name='main' method='post' enctype='multipart/form-data' action='/upload'>Pick a file " +
                    "<input type='file' name='Arg02'><input type='submit' value='Upload This File'></form></body></html>");
                testServer.AddPage("upload", "<html><head><title>Done</title></head><body>Uploaded new file</body></html>");
                string sClaimsFile = Path.Combine(run.sRunDir, "claims0105.txt");
                File.WriteAllText(sClaimsFile, "ISA*00*CLAIMS 0105*~");
                WebDriver webDriver = new WebDriver();
                webDriver.NavigateToUrl(testServer.Url("home"), true);

                // The helper is made before the click, so it is already watching when the file
                // chooser opens.
                AutoDialog.AutoFileUpload autoFileUpload = new AutoDialog.AutoFileUpload(new WebEcsBase(), webDriver, sClaimsFile);
                webDriver.ClickEditBox("Arg02");

                // The chooser must be answered within 30 s before the form can post the chosen
                // file.
                Assert.True(autoFileUpload.WaitForFileUpload(30));
                Assert.True(webDriver.SubmitFormByName("main", true));
                Assert.Contains("ISA*00*CLAIMS 0105*~", testServer.Requests("upload")[0].sBody);
                Assert.True(webDriver.CheckPageForMessage("Uploaded new file"));
            }
        }

        [Fact]
        public void AutoIePopUpClicksOkOnMessageFromWebpage()
        {
            // The stand-in lists a Mono process by the .exe it runs, as Windows lists the agent.
            string sProcessName = Path.GetFileName(Environment.GetCommandLineArgs()[0]);
            // "#32770" is the Win32 dialog window class, and this top-level window carries the
            // expected caption.
            IntPtr hDialog = CreateWindowEx(0, "#32770", AutoDialog.sMessageFromWebPageDialog, 0, 0, 0, 300, 120, IntPtr.Zero, IntPtr.Zero, IntPtr.Zero, IntPtr.Zero);
            // 0x10000000 is WS_VISIBLE; the text and the button are children of the dialog.
            CreateWindowEx(0, "Static", "Are you sure?", 0x10000000, 10, 10, 200, 20, hDialog, (IntPtr)65535, IntPtr.Zero, IntPtr.Zero);
            // Control id 1 is IDOK, the id the dialog reports when OK is pressed.
            CreateWindowEx(0, "Button", AutoDialog.sOkButton, 0x10000000, 10, 40, 80, 24, hDialog, (IntPtr)1, IntPtr.Zero, IntPtr.Zero);

            AutoDialog.AutoIePopUp autoIePopUp = new AutoDialog.AutoIePopUp(new WebEcsBase(), null, sProcessName, "EvnoLix.svchost.exe");
            try
            {
                // The helper gets up to 100 × 100 ms = 10 s to close the dialog.
                for (int i = 0; i < 100 && IsWindowVisible(hDialog); i++)
                    Thread.Sleep(100);

                Assert.False(IsWindowVisible(hDialog));
                // Slot 0 holds the id of the pressed button, so 1 means OK, not some other button.
                Assert.Equal(1, GetWindowLong(hDialog, 0));
            }
            finally
            {
                // The helper is stopped and the window removed even when an assertion fails.
                autoIePopUp.Stop();
                DestroyWindow(hDialog);
            }
        }

        [Fact]
        public void AutoFileDownloadGivesUpWhenNoDownloadDialogComes()
        {
            using (AgentRun run = new AgentRun())
            {
                // The folder exists but stays empty, so no download ever shows up.
                Directory.CreateDirectory(run.sDownloadDir);
                DateTime dtStart = DateTime.Now;

                AutoDialog.AutoFileDownload autoFileDownload = new AutoDialog.AutoFileDownload(new WebEcsBase(), run.sDownloadDir, "R1_ACC.TXT", "R1_", 2);

                Assert.False(autoFileDownload.FileDownloaded());
                // The helper must wait at least 1.5 s before giving up, and give up in under 10 s.
                Assert.InRange((DateTime.Now - dtStart).TotalSeconds, 1.5, 10);
            }
        }
    }
}
