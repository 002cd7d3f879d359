// Stand-in for the MOVEit file-transfer web site (EvraDex) that the EvnoLix agent drives through
// Internet Explorer. Written from the agent's side only (EvnoLixMain.cs, WebScript.cs defaults and
// the WebDriver calls it makes): the pages hold the texts, names and links those calls look for.
// A small HttpListener server on http://127.0.0.1:PORT/ over a data folder that it reads and writes:
//   users.txt                                "user password mustchange(0/1)" a line, # comments
//   Distribution/<user>/Audit|835/...        4010 report files
//   Distribution/<user>/Test|Prod/AuditReports|835/...   5010 report files
//   <any folder>/.dates                      optional "filename date" lines (else last-write time)
//   <any folder>/.downloaded                 names already downloaded (not bold); appended on download
//   Inbox/<user>/<filename>                  uploaded files
// Usage: mono MoveItStub.exe PORT DATAFOLDER   (runs until killed)
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Net;
using System.Text;
using System.Threading;

namespace MoveItStub
{
    public class MoveItServer
    {
        // Texts the agent's WebScript defaults look for.
        public const string SIGN_ON_TITLE = "LorlaLor and TalmeRio of Vermont";
        public const string INVALID_SIGN_ON = "Invalid username/password or not allowed to sign on from this location.";
        public const string CHANGE_PASSWORD = "You are required to change your password now.";
        public const string CHANGE_PASSWORD_OK = "Changed password OK.";
        public const string UPLOADED = "Uploaded new file";
        // The date form of the file tables' date cells; the date part is MM/dd/yyyy.
        public const string TABLE_DATE_FORMAT = "MM/dd/yyyy HH:mm:ss";

        private const string SESSION_COOKIE = "EvraDexSession";
        private const string SITE_TITLE = "EvraDex File Transfer";

        private readonly string sDataFolder;
        private readonly int iPort;
        private readonly object oLock = new object();
        private readonly Dictionary<string, Session> dSessions = new Dictionary<string, Session>();
        private HttpListener hlListener;
        private Thread thListen;

        private class Session
        {
            public string sUser;
            public bool bMustChange;
        }

        public MoveItServer(string sDataFolder, int iPort)
        {
            this.sDataFolder = Path.GetFullPath(sDataFolder);
            this.iPort = iPort;
        }

        public string BaseUrl
        {
            get { return "http://127.0.0.1:" + iPort + "/"; }
        }

        public void Start()
        {
            hlListener = new HttpListener();
            hlListener.Prefixes.Add(BaseUrl);
            hlListener.Start();
            thListen = new Thread(Listen);
            thListen.IsBackground = true;
            thListen.Start();
        }

        public void Stop()
        {
            HttpListener hl = hlListener;
            hlListener = null;
            if (hl != null)
            {
                try { hl.Stop(); } catch (Exception) { }
                try { hl.Close(); } catch (Exception) { }
            }
            if (thListen != null) thListen.Join(2000);
        }

        static void Main(string[] args)
        {
            if (args.Length < 2)
            {
                Console.Error.WriteLine("usage: MoveItStub.exe PORT DATAFOLDER");
                Environment.Exit(2);
            }
            MoveItServer server = new MoveItServer(args[1], int.Parse(args[0], CultureInfo.InvariantCulture));
            server.Start();
            Console.WriteLine("MoveItStub listening on " + server.BaseUrl + " over " + server.sDataFolder);
            Thread.Sleep(Timeout.Infinite);
        }

        private void Listen()
        {
            while (true)
            {
                HttpListener hl = hlListener;
                if (hl == null) return;
                HttpListenerContext ctx;
                try { ctx = hl.GetContext(); }
                catch (Exception) { return; }
                try
                {
                    lock (oLock) { Handle(ctx); }
                }
                catch (Exception ex)
                {
                    try { Send(ctx, 500, "text/plain; charset=utf-8", Encoding.UTF8.GetBytes(ex.ToString())); }
                    catch (Exception) { }
                }
            }
        }

        //------------------------------------------------------------ routing

        private void Handle(HttpListenerContext ctx)
        {
            HttpListenerRequest req = ctx.Request;
            string sPath = req.Url.AbsolutePath;
            Dictionary<string, string> dQuery = ParseUrlEncoded(req.Url.Query.TrimStart('?'));
            Session session = GetSession(req);

            if (sPath.Equals("/MOVEitISAPI/MOVEitISAPI.dll", StringComparison.OrdinalIgnoreCase))
            {
                if (session == null) { SendHtml(ctx, SignOnPage(null)); return; }
                if (session.bMustChange) { SendHtml(ctx, ChangePasswordPage(null)); return; }
                if (Get(dQuery, "action").Equals("upload_nowiz", StringComparison.OrdinalIgnoreCase)
                    && req.HttpMethod == "POST")
                {
                    SendHtml(ctx, Upload(req, session));
                    return;
                }
                SendHtml(ctx, HomePage(session, null));
                return;
            }

            if (sPath.StartsWith("/download/", StringComparison.OrdinalIgnoreCase))
            {
                if (session == null) { SendHtml(ctx, SignOnPage(null)); return; }
                if (session.bMustChange) { SendHtml(ctx, ChangePasswordPage(null)); return; }
                Download(ctx, session, sPath.Substring("/download/".Length));
                return;
            }

            if (!(sPath == "/" || sPath.Equals("/human.aspx", StringComparison.OrdinalIgnoreCase)))
            {
                Send(ctx, 404, "text/html; charset=utf-8", Encoding.UTF8.GetBytes(Page("Not Found", "<p>Not found.</p>")));
                return;
            }

            string sArg12 = Get(dQuery, "Arg12").ToLowerInvariant();

            if (sArg12 == "signon" && req.HttpMethod == "POST")
            {
                SignOn(ctx, ParseUrlEncoded(ReadBodyText(req)));
                return;
            }
            if (sArg12 == "signout")
            {
                if (session != null) dSessions.Remove(SessionId(req));
                ctx.Response.AppendHeader("Set-Cookie", SESSION_COOKIE + "=; path=/; expires=Thu, 01 Jan 1970 00:00:00 GMT");
                SendHtml(ctx, SignOnPage("You have been signed out."));
                return;
            }
            if (session == null)
            {
                SendHtml(ctx, SignOnPage(null));
                return;
            }
            if (sArg12 == "passchange" && req.HttpMethod == "POST")
            {
                SendHtml(ctx, ChangePassword(session, ParseUrlEncoded(ReadBodyText(req))));
                return;
            }
            if (session.bMustChange)
            {
                SendHtml(ctx, ChangePasswordPage(null));
                return;
            }
            switch (sArg12)
            {
                case "account":
                    SendHtml(ctx, AccountOptionsPage());
                    return;
                case "wizchangeactivex":
                    SendHtml(ctx, WizardOptionsPage());
                    return;
                case "wizinstallactivex":
                    SendHtml(ctx, WizardInstallPage());
                    return;
                case "folder":
                    SendHtml(ctx, FolderPage(session, Get(dQuery, "Arg03")));
                    return;
                case "filedetails":
                    SendHtml(ctx, FilePage(session, Get(dQuery, "Arg03"), Get(dQuery, "Arg05")));
                    return;
                default:
                    SendHtml(ctx, HomePage(session, null));
                    return;
            }
        }

        //------------------------------------------------------------ sign on, password

        private void SignOn(HttpListenerContext ctx, Dictionary<string, string> dForm)
        {
            string sUser = Get(dForm, "Username");
            string sPassword = Get(dForm, "Password");
            UserEntry ue = FindUser(sUser);
            if (ue == null || sUser.Length == 0 || ue.sPassword != sPassword)
            {
                SendHtml(ctx, SignOnPage(INVALID_SIGN_ON));
                return;
            }
            string sId = Guid.NewGuid().ToString("N");
            Session s = new Session();
            s.sUser = ue.sUser;
            s.bMustChange = ue.bMustChange;
            dSessions[sId] = s;
            ctx.Response.AppendHeader("Set-Cookie", SESSION_COOKIE + "=" + sId + "; path=/");
            SendHtml(ctx, s.bMustChange ? ChangePasswordPage(null) : HomePage(s, null));
        }

        private string ChangePassword(Session session, Dictionary<string, string> dForm)
        {
            string sNew = Get(dForm, "passchange1");
            string sAgain = Get(dForm, "passchange2");
            UserEntry ue = FindUser(session.sUser);
            if (sNew.Length == 0 || sNew.IndexOf(' ') >= 0 || sNew.IndexOf('\t') >= 0)
                return ChangePasswordPage("The new password may not be empty or hold spaces.");
            if (sNew != sAgain)
                return ChangePasswordPage("The two new passwords do not match.");
            if (ue != null && sNew == ue.sPassword)
                return ChangePasswordPage("The new password must differ from the old one.");
            SaveUser(session.sUser, sNew, false);
            session.bMustChange = false;
            return HomePage(session, CHANGE_PASSWORD_OK);
        }

        //------------------------------------------------------------ upload, download

        private string Upload(HttpListenerRequest req, Session session)
        {
            string sName = null;
            byte[] baContent = null;
            string sBoundary = Boundary(req.ContentType);
            if (sBoundary != null)
                ParseMultipartFile(ReadBody(req), sBoundary, "Arg02", out sName, out baContent);
            if (sName != null)
            {
                int i = Math.Max(sName.LastIndexOf('\\'), sName.LastIndexOf('/'));
                sName = sName.Substring(i + 1);
            }
            if (string.IsNullOrEmpty(sName) || baContent == null)
                return HomePage(session, "No file was picked; nothing was uploaded.");
            string sInbox = Path.Combine(Path.Combine(sDataFolder, "Inbox"), session.sUser);
            Directory.CreateDirectory(sInbox);
            File.WriteAllBytes(Path.Combine(sInbox, sName), baContent);
            return HomePage(session, UPLOADED + " " + sName + " (" + baContent.Length + " bytes) into your Inbox folder.");
        }

        private void Download(HttpListenerContext ctx, Session session, string sRelPath)
        {
            string[] saParts = sRelPath.Split('/');
            for (int i = 0; i < saParts.Length; i++) saParts[i] = Uri.UnescapeDataString(saParts[i]);
            string sName = saParts[saParts.Length - 1];
            string sFolder = string.Join("/", saParts, 0, saParts.Length - 1);
            string sDir = FileFolderDir(session, sFolder);
            if (sDir == null || !ValidName(sName) || !File.Exists(Path.Combine(sDir, sName)))
            {
                Send(ctx, 404, "text/html; charset=utf-8", Encoding.UTF8.GetBytes(Page("Not Found", Nav() + "<p>No such file.</p>")));
                return;
            }
            byte[] baContent = File.ReadAllBytes(Path.Combine(sDir, sName));
            MarkDownloaded(sDir, sName);
            ctx.Response.AppendHeader("Content-Disposition", "inline; filename=\"" + sName + "\"");
            Send(ctx, 200, "text/plain", baContent);
        }

        //------------------------------------------------------------ pages

        private static string Page(string sTitle, string sBody)
        {
            return "<html>\n<head><title>" + Html(sTitle) + "</title></head>\n<body>\n" + sBody + "\n</body>\n</html>\n";
        }

        // The links every signed-on page starts with; their hrefs hold none of the words the agent
        // looks for elsewhere (folder names, "Download").
        private static string Nav()
        {
            return "<p class=\"nav\"><a href=\"/human.aspx?Arg12=home\">Home</a> | " +
                "<a href=\"/human.aspx?Arg12=folder\">Folders</a> | " +
                "<a href=\"/human.aspx?Arg12=account\">Account Options</a> | " +
                "<a href=\"/human.aspx?Arg12=signout\">Sign Out</a></p>\n";
        }

        private static string Message(string sMessage)
        {
            return sMessage == null ? "" : "<p class=\"message\">" + Html(sMessage) + "</p>\n";
        }

        private static string SignOnPage(string sMessage)
        {
            return Page(SIGN_ON_TITLE,
                "<h2>Sign On</h2>\n" + Message(sMessage) +
                "<form name=\"form_signon\" method=\"post\" action=\"/human.aspx?Arg12=signon\">\n" +
                "<p>Username: <input type=\"text\" name=\"Username\" value=\"\"></p>\n" +
                "<p>Password: <input type=\"password\" name=\"Password\" value=\"\"></p>\n" +
                "<p><input type=\"submit\" value=\"Sign On\"></p>\n" +
                "</form>");
        }

        private static string ChangePasswordPage(string sError)
        {
            return Page(SITE_TITLE + " - Password Change",
                "<h2>Password Change</h2>\n" + Message(sError) +
                "<p>" + Html(CHANGE_PASSWORD) + "</p>\n" +
                "<form name=\"transaction\" method=\"post\" action=\"/human.aspx?Arg12=passchange\">\n" +
                "<p>New password: <input type=\"password\" name=\"passchange1\" value=\"\"></p>\n" +
                "<p>New password again: <input type=\"password\" name=\"passchange2\" value=\"\"></p>\n" +
                "<p><input type=\"submit\" value=\"Change Password\"></p>\n" +
                "</form>\n" +
                "<p><a href=\"/human.aspx?Arg12=signout\">Sign Out</a></p>");
        }

        private static string HomePage(Session session, string sMessage)
        {
            return Page(SITE_TITLE + " - Home",
                Nav() + Message(sMessage) +
                "<h2>Welcome, " + Html(session.sUser) + "</h2>\n" +
                "<form name=\"main\" method=\"post\" enctype=\"multipart/form-data\" action=\"/MOVEitISAPI/MOVEitISAPI.dll?action=upload_nowiz\">\n" +
                "<p>Pick a file to upload into your Inbox folder:</p>\n" +
                "<p><input type=\"file\" name=\"Arg02\" size=\"50\"></p>\n" +
                "<p><input type=\"submit\" value=\"Upload This File\"></p>\n" +
                "</form>");
        }

        private static string AccountOptionsPage()
        {
            return Page(SITE_TITLE + " - Account Options",
                Nav() + "<h2>Account Options</h2>\n" +
                "<p><a href=\"/human.aspx?Arg12=wizchangeactivex\">Wizard options</a></p>\n" +
                "<p>The password is changed when the site asks for it at sign on.</p>");
        }

        private static string WizardOptionsPage()
        {
            return Page(SITE_TITLE + " - Wizard Options",
                Nav() + "<h2>Upload/Download Wizard</h2>\n" +
                "<p>The Upload/Download Wizard is not offered here; files are sent with the form on the home page.</p>");
        }

        private static string WizardInstallPage()
        {
            return Page(SITE_TITLE + " - Wizard Installation",
                Nav() + "<h2>Upload/Download Wizard Installation</h2>\n" +
                "<p>The Upload/Download Wizard cannot be installed from this site.</p>");
        }

        // Breadcrumb: every part of the folder path is a link, the current folder included.
        private static string Breadcrumb(string sFolder)
        {
            StringBuilder sb = new StringBuilder("<p class=\"path\">Folder: / ");
            if (sFolder.Length > 0)
            {
                string[] saParts = sFolder.Split('/');
                for (int i = 0; i < saParts.Length; i++)
                {
                    string sPart = string.Join("/", saParts, 0, i + 1);
                    if (i > 0) sb.Append(" / ");
                    sb.Append("<a href=\"" + FolderHref(sPart) + "\">" + Html(saParts[i]) + "</a>");
                }
            }
            sb.Append("</p>\n");
            return sb.ToString();
        }

        private string FolderPage(Session session, string sFolder)
        {
            sFolder = sFolder.Trim('/');
            string sDir = FolderDir(session, sFolder);
            if (sDir == null)
                return Page(SITE_TITLE + " - Folders", Nav() + "<p>No such folder.</p>");

            StringBuilder sb = new StringBuilder();
            sb.Append(Nav());
            sb.Append(Breadcrumb(sFolder));

            List<string> lFolders = new List<string>();
            if (sFolder.Length == 0)
                lFolders.Add("Distribution");
            else if (sFolder.Equals("Distribution", StringComparison.OrdinalIgnoreCase))
            {
                if (Directory.Exists(Path.Combine(sDir, session.sUser))) lFolders.Add(session.sUser);
            }
            else
            {
                foreach (string sSub in Directory.GetDirectories(sDir))
                    lFolders.Add(Path.GetFileName(sSub));
                lFolders.Sort(StringComparer.Ordinal);
            }
            if (lFolders.Count > 0)
            {
                sb.Append("<table class=\"folders\" border=\"1\">\n<tr><th>Folder</th></tr>\n");
                foreach (string sSub in lFolders)
                {
                    string sSubPath = sFolder.Length == 0 ? sSub : sFolder + "/" + sSub;
                    sb.Append("<tr><td><a href=\"" + FolderHref(sSubPath) + "\">" + Html(sSub) + "</a></td></tr>\n");
                }
                sb.Append("</table>\n");
            }

            if (sFolder.Length > 0 && !sFolder.Equals("Distribution", StringComparison.OrdinalIgnoreCase))
            {
                List<string> lFiles = new List<string>();
                foreach (string sFile in Directory.GetFiles(sDir))
                {
                    string sName = Path.GetFileName(sFile);
                    if (!sName.StartsWith(".")) lFiles.Add(sName);
                }
                lFiles.Sort(StringComparer.Ordinal);
                Dictionary<string, DateTime> dDates = ReadDates(sDir);
                HashSet<string> hsDownloaded = ReadDownloaded(sDir);
                // A row per file: its link (bold until downloaded), then the date cell, then size.
                if (lFiles.Count > 0)
                    sb.Append("<table class=\"files\" border=\"1\">\n<tr><th>Name</th><th>Created</th><th>Size</th></tr>\n");
                foreach (string sName in lFiles)
                {
                    string sFull = Path.Combine(sDir, sName);
                    DateTime dt;
                    if (!dDates.TryGetValue(sName, out dt)) dt = File.GetLastWriteTime(sFull);
                    string sLabel = hsDownloaded.Contains(sName) ? Html(sName) : "<b>" + Html(sName) + "</b>";
                    sb.Append("<tr><td><a href=\"/human.aspx?Arg12=filedetails&amp;Arg03=" + PathArg(sFolder) +
                        "&amp;Arg05=" + Uri.EscapeDataString(sName) + "\">" + sLabel + "</a></td>" +
                        "<td>" + dt.ToString(TABLE_DATE_FORMAT, CultureInfo.InvariantCulture) + "</td>" +
                        "<td>" + new FileInfo(sFull).Length.ToString(CultureInfo.InvariantCulture) + "</td></tr>\n");
                }
                if (lFiles.Count > 0) sb.Append("</table>\n");
                else if (lFolders.Count == 0) sb.Append("<p>This folder is empty.</p>\n");
            }
            string sTitleName = sFolder.Length == 0 ? "Folders" : sFolder.Substring(sFolder.LastIndexOf('/') + 1);
            return Page(SITE_TITLE + " - " + sTitleName, sb.ToString());
        }

        private string FilePage(Session session, string sFolder, string sName)
        {
            sFolder = sFolder.Trim('/');
            string sDir = FileFolderDir(session, sFolder);
            if (sDir == null || !ValidName(sName) || !File.Exists(Path.Combine(sDir, sName)))
                return Page(SITE_TITLE + " - File", Nav() + "<p>No such file.</p>");
            string sFull = Path.Combine(sDir, sName);
            Dictionary<string, DateTime> dDates = ReadDates(sDir);
            DateTime dt;
            if (!dDates.TryGetValue(sName, out dt)) dt = File.GetLastWriteTime(sFull);
            bool bDownloaded = ReadDownloaded(sDir).Contains(sName);
            string sDownloadHref = "/download/" + PathArg(sFolder) + "/" + Uri.EscapeDataString(sName);
            return Page(SITE_TITLE + " - File " + sName,
                Nav() + Breadcrumb(sFolder) +
                "<h3>File: " + Html(sName) + "</h3>\n" +
                "<table class=\"details\" border=\"1\">\n" +
                "<tr><td>Created</td><td>" + dt.ToString(TABLE_DATE_FORMAT, CultureInfo.InvariantCulture) + "</td></tr>\n" +
                "<tr><td>Size</td><td>" + new FileInfo(sFull).Length.ToString(CultureInfo.InvariantCulture) + "</td></tr>\n" +
                "<tr><td>Status</td><td>" + (bDownloaded ? "Downloaded" : "New") + "</td></tr>\n" +
                "</table>\n" +
                "<p><a href=\"" + sDownloadHref + "\">Download</a></p>");
        }

        //------------------------------------------------------------ data folder

        private class UserEntry
        {
            public string sUser;
            public string sPassword;
            public bool bMustChange;
        }

        private string UsersFile
        {
            get { return Path.Combine(sDataFolder, "users.txt"); }
        }

        private List<UserEntry> ReadUsers()
        {
            List<UserEntry> lUsers = new List<UserEntry>();
            if (!File.Exists(UsersFile)) return lUsers;
            foreach (string sLine in File.ReadAllLines(UsersFile))
            {
                string sTrim = sLine.Trim();
                if (sTrim.Length == 0 || sTrim.StartsWith("#")) continue;
                string[] sa = sTrim.Split(new char[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
                if (sa.Length < 2) continue;
                UserEntry ue = new UserEntry();
                ue.sUser = sa[0];
                ue.sPassword = sa[1];
                ue.bMustChange = sa.Length > 2 && sa[2] == "1";
                lUsers.Add(ue);
            }
            return lUsers;
        }

        private UserEntry FindUser(string sUser)
        {
            foreach (UserEntry ue in ReadUsers())
                if (ue.sUser.Equals(sUser, StringComparison.OrdinalIgnoreCase)) return ue;
            return null;
        }

        private void SaveUser(string sUser, string sPassword, bool bMustChange)
        {
            List<string> lLines = new List<string>();
            lLines.Add("# user password mustchange(0/1)");
            foreach (UserEntry ue in ReadUsers())
            {
                if (ue.sUser.Equals(sUser, StringComparison.OrdinalIgnoreCase))
                {
                    ue.sPassword = sPassword;
                    ue.bMustChange = bMustChange;
                }
                lLines.Add(ue.sUser + " " + ue.sPassword + " " + (ue.bMustChange ? "1" : "0"));
            }
            File.WriteAllLines(UsersFile, lLines.ToArray());
        }

        // The folder's directory when the user may see it: the root, Distribution, and what is
        // under Distribution/<user>. Null otherwise.
        private string FolderDir(Session session, string sFolder)
        {
            if (sFolder.Length == 0) return sDataFolder;
            string[] saParts = sFolder.Split('/');
            foreach (string sPart in saParts)
                if (!ValidName(sPart)) return null;
            if (!saParts[0].Equals("Distribution", StringComparison.OrdinalIgnoreCase)) return null;
            if (saParts.Length > 1 && !saParts[1].Equals(session.sUser, StringComparison.OrdinalIgnoreCase)) return null;
            string sDir = Path.Combine(sDataFolder, string.Join(Path.DirectorySeparatorChar.ToString(), saParts));
            return Directory.Exists(sDir) ? sDir : null;
        }

        // A folder whose files the user may see: Distribution/<user> and below.
        private string FileFolderDir(Session session, string sFolder)
        {
            if (sFolder.Split('/').Length < 2) return null;
            return FolderDir(session, sFolder);
        }

        private static bool ValidName(string sName)
        {
            return !string.IsNullOrEmpty(sName) && sName != "." && sName != ".." &&
                sName.IndexOf('/') < 0 && sName.IndexOf('\\') < 0 && !sName.StartsWith(".");
        }

        // .dates: "filename date" a line; the date is read by DateTime.Parse (invariant culture),
        // e.g. 2024-01-05 or 2024-01-05 10:30.
        private static Dictionary<string, DateTime> ReadDates(string sDir)
        {
            Dictionary<string, DateTime> d = new Dictionary<string, DateTime>(StringComparer.Ordinal);
            string sFile = Path.Combine(sDir, ".dates");
            if (!File.Exists(sFile)) return d;
            foreach (string sLine in File.ReadAllLines(sFile))
            {
                string sTrim = sLine.Trim();
                int i = sTrim.IndexOfAny(new char[] { ' ', '\t' });
                if (sTrim.StartsWith("#") || i <= 0) continue;
                DateTime dt;
                if (DateTime.TryParse(sTrim.Substring(i).Trim(), CultureInfo.InvariantCulture, DateTimeStyles.None, out dt))
                    d[sTrim.Substring(0, i)] = dt;
            }
            return d;
        }

        private static HashSet<string> ReadDownloaded(string sDir)
        {
            HashSet<string> hs = new HashSet<string>(StringComparer.Ordinal);
            string sFile = Path.Combine(sDir, ".downloaded");
            if (!File.Exists(sFile)) return hs;
            foreach (string sLine in File.ReadAllLines(sFile))
                if (sLine.Trim().Length > 0) hs.Add(sLine.Trim());
            return hs;
        }

        private static void MarkDownloaded(string sDir, string sName)
        {
            if (!ReadDownloaded(sDir).Contains(sName))
                File.AppendAllText(Path.Combine(sDir, ".downloaded"), sName + "\n");
        }

        //------------------------------------------------------------ HTTP helpers

        private static string FolderHref(string sFolder)
        {
            return "/human.aspx?Arg12=folder&amp;Arg03=" + PathArg(sFolder);
        }

        // A folder path for a query or path: each part escaped, joined by '/'.
        private static string PathArg(string sFolder)
        {
            string[] sa = sFolder.Split('/');
            for (int i = 0; i < sa.Length; i++) sa[i] = Uri.EscapeDataString(sa[i]);
            return string.Join("/", sa);
        }

        private static string Html(string s)
        {
            return WebUtility.HtmlEncode(s);
        }

        private static string Get(Dictionary<string, string> d, string sKey)
        {
            string s;
            return d.TryGetValue(sKey, out s) ? s : "";
        }

        private Session GetSession(HttpListenerRequest req)
        {
            string sId = SessionId(req);
            Session s;
            if (sId != null && dSessions.TryGetValue(sId, out s)) return s;
            return null;
        }

        private static string SessionId(HttpListenerRequest req)
        {
            string sHeader = req.Headers["Cookie"];
            if (sHeader == null) return null;
            foreach (string sPart in sHeader.Split(';'))
            {
                string sTrim = sPart.Trim();
                if (sTrim.StartsWith(SESSION_COOKIE + "=", StringComparison.Ordinal))
                    return sTrim.Substring(SESSION_COOKIE.Length + 1);
            }
            return null;
        }

        private static Dictionary<string, string> ParseUrlEncoded(string sText)
        {
            Dictionary<string, string> d = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            if (string.IsNullOrEmpty(sText)) return d;
            foreach (string sPair in sText.Split('&'))
            {
                if (sPair.Length == 0) continue;
                int i = sPair.IndexOf('=');
                string sKey = WebUtility.UrlDecode(i < 0 ? sPair : sPair.Substring(0, i));
                string sValue = i < 0 ? "" : WebUtility.UrlDecode(sPair.Substring(i + 1));
                if (!d.ContainsKey(sKey)) d[sKey] = sValue;
            }
            return d;
        }

        private static byte[] ReadBody(HttpListenerRequest req)
        {
            using (MemoryStream ms = new MemoryStream())
            {
                req.InputStream.CopyTo(ms);
                return ms.ToArray();
            }
        }

        private static string ReadBodyText(HttpListenerRequest req)
        {
            return Encoding.UTF8.GetString(ReadBody(req));
        }

        private static string Boundary(string sContentType)
        {
            if (sContentType == null || sContentType.IndexOf("multipart/form-data", StringComparison.OrdinalIgnoreCase) < 0)
                return null;
            foreach (string sPart in sContentType.Split(';'))
            {
                string sTrim = sPart.Trim();
                if (sTrim.StartsWith("boundary=", StringComparison.OrdinalIgnoreCase))
                    return sTrim.Substring("boundary=".Length).Trim('"');
            }
            return null;
        }

        // Finds the part named sField with a filename; gives its file name and raw contents.
        private static void ParseMultipartFile(byte[] baBody, string sBoundary, string sField, out string sFileName, out byte[] baContent)
        {
            sFileName = null;
            baContent = null;
            Encoding latin1 = Encoding.GetEncoding(28591);  // one char a byte, so indexes are byte offsets
            string sBody = latin1.GetString(baBody);
            string sDelim = "--" + sBoundary;
            int iPos = sBody.IndexOf(sDelim, StringComparison.Ordinal);
            while (iPos >= 0)
            {
                int iStart = iPos + sDelim.Length;
                if (iStart + 2 <= sBody.Length && sBody.Substring(iStart, 2) == "--") return;
                int iHeadEnd = sBody.IndexOf("\r\n\r\n", iStart, StringComparison.Ordinal);
                if (iHeadEnd < 0) return;
                int iNext = sBody.IndexOf("\r\n" + sDelim, iHeadEnd, StringComparison.Ordinal);
                if (iNext < 0) return;
                string sHeaders = sBody.Substring(iStart, iHeadEnd - iStart);
                string sName = HeaderParam(sHeaders, "name");
                string sFile = HeaderParam(sHeaders, "filename");
                if (sName != null && sName.Equals(sField, StringComparison.OrdinalIgnoreCase) && sFile != null)
                {
                    sFileName = Encoding.UTF8.GetString(latin1.GetBytes(sFile));
                    int iDataStart = iHeadEnd + 4;
                    baContent = new byte[iNext - iDataStart];
                    Array.Copy(baBody, iDataStart, baContent, 0, baContent.Length);
                    return;
                }
                iPos = iNext + 2;
            }
        }

        private static string HeaderParam(string sHeaders, string sParam)
        {
            foreach (string sLine in sHeaders.Split(new string[] { "\r\n" }, StringSplitOptions.RemoveEmptyEntries))
            {
                if (!sLine.StartsWith("Content-Disposition", StringComparison.OrdinalIgnoreCase)) continue;
                foreach (string sPart in sLine.Split(';'))
                {
                    string sTrim = sPart.Trim();
                    if (sTrim.StartsWith(sParam + "=", StringComparison.OrdinalIgnoreCase))
                    {
                        string sValue = sTrim.Substring(sParam.Length + 1);
                        if (sValue.Length >= 2 && sValue[0] == '"' && sValue[sValue.Length - 1] == '"')
                            sValue = sValue.Substring(1, sValue.Length - 2);
                        return sValue;
                    }
                }
            }
            return null;
        }

        private static void SendHtml(HttpListenerContext ctx, string sHtml)
        {
            Send(ctx, 200, "text/html; charset=utf-8", Encoding.UTF8.GetBytes(sHtml));
        }

        private static void Send(HttpListenerContext ctx, int iStatus, string sContentType, byte[] baBody)
        {
            HttpListenerResponse resp = ctx.Response;
            resp.StatusCode = iStatus;
            resp.ContentType = sContentType;
            resp.AppendHeader("Cache-Control", "no-cache");
            resp.ContentLength64 = baBody.Length;
            resp.OutputStream.Write(baBody, 0, baBody.Length);
            resp.OutputStream.Close();
        }
    }
}
