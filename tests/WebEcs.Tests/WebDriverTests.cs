using System;
using System.Collections;
using System.IO;
using System.Linq;
using System.Threading;
using Xunit;

namespace WebEcs.Tests
{
    /// <summary>
    /// The IE driver's public calls on pages that a TestPageServer serves.
    /// </summary>
    public class WebDriverTests : IDisposable
    {
        /// <summary>
        /// xUnit builds a new instance for each test, so every test gets its own server, browser
        /// and work folder.
        /// </summary>
        private readonly TestPageServer testServer = new TestPageServer();
        private readonly WebDriver webDriver;
        /// <summary>
        /// "N" gives 32 hex digits with no hyphens, so parallel runs never share a folder.
        /// </summary>
        private readonly string sWorkFolder = Path.Combine(Path.GetTempPath(), "WebDriverTests-" + Guid.NewGuid().ToString("N"));

        public WebDriverTests()
        {
            Directory.CreateDirectory(sWorkFolder);
            webDriver = new WebDriver();
        }

        public void Dispose()
        {
            // The browser goes first, before the server it talks to; the folder is deleted with
            // everything in it.
            webDriver.GetWebBrowser().Dispose();
            testServer.Dispose();
            Directory.Delete(sWorkFolder, true);
        }

        private static string Page(string sTitle, string sBody)
        {
            return ("<html><head><title>" + sTitle + "</title></head><body>" + sBody + "</body></html>");
        }

        private void Open(string sPath)
        {
            webDriver.NavigateToUrl(testServer.Url(sPath), true);
            // Every test starts from a fully loaded page, or it fails here.
            Assert.True(webDriver.WaitForPage());
        }

        // A call that could loop forever runs on a thread of its own, so a hang fails the test.
        private static T Within<T>(int iSeconds, Func<T> fCall)
        {
            T tResult = default(T);
            Thread thCall = new Thread(() => tResult = fCall());
            thCall.IsBackground = true;
            thCall.Start();
            // A hung call leaves its background thread running, but the test fails instead of
            // blocking the run.
            Assert.True(thCall.Join(iSeconds * 1000), "The call did not return within " + iSeconds + " s");
            return tResult;
        }

        private void AddFileTable()
        {
            // Only R1001.835 and R1003.999 are bold; R1001 and R1003 share the date 12/01/2024.
            testServer.AddPage("folder", Page("Audit", "<table>" +
                "<tr><th>Name</th><th>Date</th></tr>" +
                "<tr><td><a href='/file?id=1'><b>R1001.835</b></a></td><td>12/01/2024</td></tr>" +
                "<tr><td><a href='/file?id=2'>R1002.835</a></td><td>12/02/2024</td></tr>" +
                "<tr><td><a href='/file?id=3'><b>R1003.999</b></a></td><td>12/01/2024</td></tr>" +
                "</table>"));
            Open("folder");
        }

        [Fact]
        public void NavigateShowsTitleAndUrl()
        {
            testServer.AddPage("home", Page("EvraDex Home", "<p>Welcome</p>"));

            Open("home");

            Assert.Equal("EvraDex Home", webDriver.GetLocationName());
            Assert.Equal(testServer.Url("home"), webDriver.GetLocationUrl());
        }

        [Fact]
        public void ClickLinkTakesTheFirstMatchingAnchor()
        {
            // Two anchors read "Reports"; the title check shows that the first, /reports, is the
            // one taken over /reports/old.
            testServer.AddPage("home", Page("Home", "<a href='/files'>Files</a> <a href='/reports'>Reports</a> <a href='/reports/old'>Reports</a>"));
            testServer.AddPage("reports", Page("Reports", ""));
            testServer.AddPage("reports/old", Page("Old reports", ""));
            Open("home");

            Assert.True(webDriver.ClickLink("reports", true));

            Assert.Equal("Reports", webDriver.GetLocationName());
        }

        [Fact]
        public void SetEditBoxValueAndSubmitFormByNamePostTheValues()
        {
            testServer.AddPage("signon", Page("Sign On", "<form name='signon' method='post' action='/signon/check'>" +
                "<input type='text' name='username'><input type='password' name='password'>" +
                "<input type='hidden' name='transaction' value='signon'><input type='submit' name='go' value='Sign On'></form>"));
            // The post lands on a redirect, so the body is recorded at signon/check while the
            // browser ends up on home.
            testServer.AddRedirect("signon/check", "home");
            testServer.AddPage("home", Page("Home", "Signed on"));
            Open("signon");

            webDriver.SetEditBoxValue("username", "bob");
            webDriver.SetEditBoxValue("password", "s&cret 1");
            Assert.True(webDriver.SubmitFormByName("signon", true));

            // Fields come in document order, form-urlencoded ("&" as %26, space as "+"); the
            // hidden field is sent, but the submit button is not, since no button was clicked.
            Assert.Equal("username=bob&password=s%26cret+1&transaction=signon", testServer.Requests("signon/check").Single().sBody);
            Assert.Equal("Home", webDriver.GetLocationName());
        }

        [Fact]
        public void SubmitFormByLegend2ClicksTheInputWithTheLegend()
        {
            testServer.AddPage("password", Page("Change Password", "<form method='post' action='/password/change'>" +
                "<input type='password' name='newpw1'><input type='password' name='newpw2'>" +
                "<input type='submit' name='cancel' value='Cancel'><input type='submit' name='change' value='Change Password'></form>"));
            testServer.AddPage("password/change", Page("Password changed", "Your password has been changed."));
            Open("password");
            webDriver.SetEditBoxValue("newpw1", "N3wPass");
            webDriver.SetEditBoxValue("newpw2", "N3wPass");

            // The lower-case legend still matches "Change Password", and only the clicked submit
            // adds its name and value, so "cancel" is missing from the body.
            Assert.True(webDriver.SubmitFormByLegend2("change password", true));

            Assert.Equal("newpw1=N3wPass&newpw2=N3wPass&change=Change+Password", testServer.Requests("password/change").Single().sBody);
            Assert.True(webDriver.CheckPageForMessage("password has been changed"));
        }

        [Fact]
        public void WaitForPageLoadGivesUpOnAPageThatNeverLoads()
        {
            // No page was opened, so the browser never reaches Complete.
            Within(90, () => { webDriver.WaitForPageLoad(); return true; });

            testServer.AddPage("home", Page("Home", ""));
            Open("home");
        }

        [Fact]
        public void SubmitFormByLegendPostsOnlyTheFirstFormWithTheLegend()
        {
            // The second form's text also holds the legend, but it must not be posted.
            testServer.AddPage("password", Page("Change Password",
                "<form method='post' action='/password/change'><input type='password' name='newpw1'><input type='submit' value='Change Password'></form>" +
                "<form method='post' action='/password/help'>Forgot how to Change Password?<input type='submit' value='Help'></form>"));
            testServer.AddPage("password/change", Page("Password changed", ""));
            testServer.AddPage("password/help", Page("Help", ""));
            Open("password");

            Assert.True(webDriver.SubmitFormByLegend("Change Password", true));

            Assert.Single(testServer.Requests("password/change"));
            Assert.Empty(testServer.Requests("password/help"));
            Assert.Equal("Password changed", webDriver.GetLocationName());
        }

        [Fact]
        public void SetDropBoxWithFilterFindsTheOptionOrGivesUp()
        {
            testServer.AddPage("plans", Page("Plans",
                "<select name='plan'><option>Blue Basic (NH)</option><option>Blue Plus (VT)</option></select>" +
                "<select name='region'><option selected></option><option>North (VT)</option></select>"));
            Open("plans");

            // Both filters must appear in the option text; the text of the chosen option is
            // returned.
            Assert.Equal("Blue Plus (VT)", webDriver.SetDropBoxWithFilter("plan", "Blue Plus", "VT", false));
            // Reopening resets the selection before the next call.
            Open("plans");
            // No option holds all three filters, so the call must return "" instead of looping.
            Assert.Equal("", Within(30, () => webDriver.SetDropBoxWithFilters("plan", "Blue Plus", "VT", "NH", false)));
            Open("plans");
            Assert.Equal("", Within(30, () => webDriver.SetDropBoxWithFilter("plan", "Gold", "VT", false)));
            // A blank selected option ends the search.
            Assert.Equal("", Within(30, () => webDriver.SetDropBoxWithFilter("region", "North", "VT", false)));
        }

        [Fact]
        public void CheckPageForMessageSearchesThePageText()
        {
            testServer.AddPage("home", Page("Home", "<div><p>Your password will <b>expire</b> in 5 days.</p></div>"));
            Open("home");

            // Matching ignores case and runs over the page text, where "<b>expire</b>" reads as
            // "expire".
            Assert.True(webDriver.CheckPageForMessage("PASSWORD WILL EXPIRE"));
            Assert.False(webDriver.CheckPageForMessage("Invalid credentials"));
        }

        [Fact]
        public void GetFilteredFileNamesByBoldTextGivesTheNewFiles()
        {
            AddFileTable();
            ArrayList alFileNames = new ArrayList();

            // Of the bold names, R1003.999 is left out because of its "999" ending, which leaves
            // R1001.835.
            webDriver.GetFilteredFileNamesByBoldText(alFileNames, new ArrayList { "835", "999" }, "999");

            Assert.Equal(new object[] { "R1001.835" }, alFileNames.ToArray());
        }

        [Fact]
        public void GetFileNamesByTableAndRangeGivesTheFilesOfTheDates()
        {
            AddFileTable();
            ArrayList alFileNames = new ArrayList();

            // Both dates match R1001 and R1002; R1003.999 has a matching date but fails the "835"
            // filter.
            webDriver.GetFileNamesByTableAndRange(alFileNames, new ArrayList { "835" }, new ArrayList { "12/01/2024", "12/02/2024" });

            Assert.Equal(new object[] { "R1001.835", "R1002.835" }, alFileNames.ToArray());
        }

        [Fact]
        public void CheckFrameForMessageReadsTheFramesPage()
        {
            testServer.AddPage("frames", "<html><head><title>Folders</title></head><frameset cols='20%,80%'>" +
                "<frame name='menu' src='/menu'><frame name='main' src='/audit'></frameset></html>");
            testServer.AddPage("menu", Page("Menu", "<a href='/audit'>Audit</a>"));
            testServer.AddPage("audit", Page("Audit", "<p>3 files in folder Audit</p>"));
            Open("frames");

            // The message is in the main frame only; the menu frame must not match.
            Assert.True(webDriver.CheckFrameForMessage("main", "files in folder"));
            Assert.False(webDriver.CheckFrameForMessage("menu", "files in folder"));
        }

        [Fact]
        public void FrameClicksTakeOneMatchingElement()
        {
            testServer.AddPage("frames", "<html><head><title>Folders</title></head><frameset cols='20%,80%'>" +
                "<frame name='menu' src='/menu'><frame name='main' src='/files'></frameset></html>");
            testServer.AddPage("menu", Page("Menu", "<a href='/audit'>Audit</a> <a href='/audit/old'>Old Audit</a>"));
            testServer.AddPage("files", Page("Files", "<form method='post' action='/files/act'>" +
                "<input type='submit' name='act' value='Delete'><input type='submit' name='act' value='Download'></form>"));
            testServer.AddPage("files/act", Page("Done", ""));
            testServer.AddPage("audit", Page("Audit", ""));
            testServer.AddPage("audit/old", Page("Old Audit", ""));
            Open("frames");

            // Both submits are named "act", so the value alone chooses Download, and the form
            // posts once.
            Assert.True(webDriver.ClickButtonWithValueInFrame("main", "act", "Download", false));
            // "audit" matches both menu links; only the first, /audit, may be requested.
            Assert.True(webDriver.ClickLinkInFrame("menu", "audit", false));

            Assert.Single(testServer.Requests("files/act"));
            Assert.Single(testServer.Requests("audit"));
            Assert.Empty(testServer.Requests("audit/old"));
        }

        [Fact]
        public void CreateTextFileFromDocumentSavesATextReport()
        {
            // Padding spaces, "&", "<x>" and CRLF endings must survive the save byte for byte.
            string sReport = "ISA*00*          *00*~\r\nGS*HP*EVRADEX*20241201~\r\n   CLP*1001*1*100 & 50*<x>~\r\n";
            testServer.AddPage("report.txt", "text/plain", sReport);
            Open("report.txt");
            string sFile = Path.Combine(sWorkFolder, "report.txt");

            webDriver.CreateTextFileFromDocument(sFile);

            Assert.Equal(sReport, File.ReadAllText(sFile));
            // A plain-text document has no title, so its URL serves as its location name.
            Assert.Equal(testServer.Url("report.txt"), webDriver.GetLocationName());
        }

        [Fact]
        public void GoBackReturnsToThePreviousPage()
        {
            testServer.AddPage("first", Page("First", ""));
            testServer.AddPage("second", Page("Second", ""));
            Open("first");
            Open("second");

            Assert.True(webDriver.GoBack(true));

            Assert.Equal("First", webDriver.GetLocationName());
            Assert.Equal(testServer.Url("first"), webDriver.GetLocationUrl());
        }

        [Fact]
        public void UploadFileAndDownloadFileMoveTheFiles()
        {
            string sUpload = Path.Combine(sWorkFolder, "claims.837");
            File.WriteAllText(sUpload, "ST*837*0001~");
            testServer.AddPage("upload", Page("Uploaded", ""));
            testServer.AddPage("files/R1001.835", "application/octet-stream", "CLP*1001~");
            string sDownload = Path.Combine(sWorkFolder, "R1001.835");

            webDriver.UploadFile(testServer.Url("upload"), sUpload);
            webDriver.DownloadFile(testServer.Url("files/R1001.835"), sDownload);

            TestPageServer.Request request = testServer.Requests("upload").Single();
            // UploadFile posts as multipart, and the body carries both the file name and its
            // content.
            Assert.StartsWith("multipart/form-data", request.sContentType);
            Assert.Contains("claims.837", request.sBody);
            Assert.Contains("ST*837*0001~", request.sBody);
            Assert.Equal("CLP*1001~", File.ReadAllText(sDownload));
        }
    }
}
