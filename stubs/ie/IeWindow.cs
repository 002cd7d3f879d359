// Stand-in for an Internet Explorer window (the browser behind the WebBrowser control, or a frame):
// it loads pages over HTTP with one cookie jar for the whole process, follows redirects, keeps the
// history, shows a text/plain response as a page and an unreachable address as IE's "cannot
// display the webpage" page. Loading is synchronous on the calling thread; ReadyState is Complete
// and IsBusy false once it is done. No script engine: execScript runs nothing.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;
using System.Windows.Forms;

namespace mshtml
{
    internal class IeRequest
    {
        internal string sUrl;
        internal string sMethod = "GET";
        internal byte[] abBody;
        internal string sContentType;
    }

    internal class IePage
    {
        internal IeRequest ieRequest;
        internal string sUrl;
        internal string sHtml;
        internal string sTitle;     // set for text pages, whose title is their address
    }

    public class IeWindow : HTMLWindow2, SHDocVw.WebBrowser
    {
        private const string IE_USER_AGENT = "Mozilla/4.0 (compatible; MSIE 8.0; Windows NT 6.1; Trident/4.0)";
        private const string IE_ERROR_URL = "res://ieframe.dll/dnserrordiagoff.htm#";

        private static readonly CookieContainer cookieJar = new CookieContainer();
        private static readonly List<IeWindow> alLiveWindows = new List<IeWindow>();

        internal readonly IeWindow ieParent;
        internal readonly int iDepth;
        internal volatile HTMLDocumentClass htmlDocument;
        internal volatile bool bBusy;
        internal volatile WebBrowserReadyState readyState = WebBrowserReadyState.Uninitialized;
        internal Action onShow;

        private readonly List<IePage> alHistory = new List<IePage>();
        private int iHistoryIndex = -1;
        private IePage iePageCurrent;

        internal IeWindow(IeWindow ieParentWindow)
        {
            ieParent = ieParentWindow;
            iDepth = (ieParentWindow == null) ? 0 : ieParentWindow.iDepth + 1;
        }

        internal static void AddLiveWindow(IeWindow ieWindow)
        {
            lock (alLiveWindows)
                alLiveWindows.Add(ieWindow);
        }

        internal static void RemoveLiveWindow(IeWindow ieWindow)
        {
            lock (alLiveWindows)
                alLiveWindows.Remove(ieWindow);
        }

        internal static List<IeWindow> GetLiveWindows()
        {
            lock (alLiveWindows)
                return (new List<IeWindow>(alLiveWindows));
        }

        internal IeWindow Top
        {
            get { return ((ieParent == null) ? this : ieParent.Top); }
        }

        internal void Navigate(string sUrl, string sMethod, byte[] abBody, string sContentType)
        {
            IeRequest ieRequest = new IeRequest();
            ieRequest.sUrl = sUrl;
            ieRequest.sMethod = sMethod;
            ieRequest.abBody = abBody;
            ieRequest.sContentType = sContentType;
            Load(ieRequest, true);
        }

        internal void Reload()
        {
            if (iePageCurrent != null)
                Load(iePageCurrent.ieRequest, false);
        }

        internal bool GoBack()
        {
            return (GoTo(iHistoryIndex - 1));
        }

        internal bool GoForward()
        {
            return (GoTo(iHistoryIndex + 1));
        }

        // Back and forward show the page as it came in (IE's cache); its frames load again.
        private bool GoTo(int iIndex)
        {
            if ((iIndex < 0) || (iIndex >= alHistory.Count))
                return (false);

            readyState = WebBrowserReadyState.Loading;
            bBusy = true;
            try
            {
                iHistoryIndex = iIndex;
                Show(alHistory[iIndex]);
            }
            finally
            {
                bBusy = false;
                readyState = WebBrowserReadyState.Complete;
            }
            return (true);
        }

        private void Load(IeRequest ieRequest, bool bNewEntry)
        {
            readyState = WebBrowserReadyState.Loading;
            bBusy = true;
            try
            {
                IePage iePage = Fetch(ieRequest);

                // Anything but a page (a download) leaves the current page as it is.
                if (iePage == null)
                    return;

                if (ieParent == null)
                {
                    if (bNewEntry || (iHistoryIndex < 0))
                    {
                        alHistory.RemoveRange(iHistoryIndex + 1, alHistory.Count - iHistoryIndex - 1);
                        alHistory.Add(iePage);
                        iHistoryIndex = alHistory.Count - 1;
                    }
                    else
                        alHistory[iHistoryIndex] = iePage;
                }

                Show(iePage);
            }
            finally
            {
                bBusy = false;
                readyState = WebBrowserReadyState.Complete;
            }
        }

        private void Show(IePage iePage)
        {
            iePageCurrent = iePage;
            htmlDocument = new HTMLDocumentClass(this, iePage.sUrl, iePage.sHtml, iePage.sTitle);

            if (onShow != null)
                onShow();
        }

        private IePage Fetch(IeRequest ieRequest)
        {
            IePage iePage = new IePage();
            iePage.ieRequest = ieRequest;
            iePage.sUrl = ieRequest.sUrl;

            Uri uriRequest;
            if (!Uri.TryCreate(ieRequest.sUrl, UriKind.Absolute, out uriRequest))
                return (ErrorPage(iePage));

            if (uriRequest.Scheme == "about")
            {
                iePage.sHtml = "<html><head></head><body></body></html>";
                return (iePage);
            }

            if (uriRequest.IsFile)
            {
                if (!File.Exists(uriRequest.LocalPath))
                    return (ErrorPage(iePage));

                string sExtension = Path.GetExtension(uriRequest.LocalPath).ToLowerInvariant();
                string sFileType = ((sExtension == ".htm") || (sExtension == ".html")) ? "text/html" : "text/plain";
                return (MakePage(iePage, uriRequest.AbsoluteUri, sFileType, File.ReadAllText(uriRequest.LocalPath)));
            }

            HttpWebResponse httpResponse;
            try
            {
                HttpWebRequest httpRequest = (HttpWebRequest)WebRequest.Create(uriRequest);
                httpRequest.CookieContainer = cookieJar;
                httpRequest.AllowAutoRedirect = true;
                httpRequest.UserAgent = IE_USER_AGENT;
                httpRequest.Method = ieRequest.sMethod;
                httpRequest.Timeout = 60000;
                httpRequest.ServicePoint.Expect100Continue = false;
                if ((htmlDocument != null) && htmlDocument.uriDocument.Scheme.StartsWith("http"))
                    httpRequest.Referer = htmlDocument.uriDocument.AbsoluteUri;

                if (ieRequest.abBody != null)
                {
                    httpRequest.ContentType = ieRequest.sContentType;
                    httpRequest.ContentLength = ieRequest.abBody.Length;
                    using (Stream sRequest = httpRequest.GetRequestStream())
                        sRequest.Write(ieRequest.abBody, 0, ieRequest.abBody.Length);
                }

                httpResponse = (HttpWebResponse)httpRequest.GetResponse();
            }
            catch (WebException exWeb)
            {
                // An error status still shows the server's page; no answer at all shows IE's own.
                httpResponse = exWeb.Response as HttpWebResponse;
                if (httpResponse == null)
                    return (ErrorPage(iePage));
            }

            using (httpResponse)
            {
                MemoryStream msBody = new MemoryStream();
                using (Stream sResponse = httpResponse.GetResponseStream())
                    sResponse.CopyTo(msBody);

                string sContentType = (httpResponse.ContentType ?? "").ToLowerInvariant();
                return (MakePage(iePage, httpResponse.ResponseUri.AbsoluteUri, sContentType, GetEncoding(sContentType).GetString(msBody.ToArray())));
            }
        }

        private static IePage MakePage(IePage iePage, string sUrl, string sContentType, string sText)
        {
            iePage.sUrl = sUrl;

            if ((sContentType.Length == 0) || sContentType.StartsWith("text/html"))
            {
                iePage.sHtml = sText;
                return (iePage);
            }

            // IE shows a plain text file in a PRE element, titled with its address.
            if (sContentType.StartsWith("text/"))
            {
                iePage.sTitle = sUrl;
                iePage.sHtml = "<html><head></head><body><pre>" + WebUtility.HtmlEncode(sText) + "</pre></body></html>";
                return (iePage);
            }

            return (null);
        }

        private static IePage ErrorPage(IePage iePage)
        {
            iePage.sUrl = IE_ERROR_URL + iePage.ieRequest.sUrl;
            iePage.sHtml = "<html><head><title>Internet Explorer cannot display the webpage</title></head><body>" +
                "<h1>Internet Explorer cannot display the webpage</h1>" +
                "<p>Most likely causes:</p><ul><li>You are not connected to the Internet.</li>" +
                "<li>The website is encountering problems.</li><li>There might be a typing error in the address.</li></ul>" +
                "</body></html>";
            return (iePage);
        }

        private static Encoding GetEncoding(string sContentType)
        {
            // Only the charset in the response header is used here. IE also takes one from a meta
            // tag in the page, and this stub never reads it.
            int iCharset = sContentType.IndexOf("charset=");
            if (iCharset >= 0)
            {
                try
                {
                    return (Encoding.GetEncoding(sContentType.Substring(iCharset + 8).Trim(' ', '"', ';')));
                }
                catch (ArgumentException)
                {
                }
            }
            return (Encoding.UTF8);
        }

        // HTMLWindow2: there is no script engine.
        public object execScript(string sCode, string sLanguage)
        {
            return (null);
        }

        // SHDocVw.WebBrowser
        public object Document
        {
            get { return (htmlDocument); }
        }

        public string LocationName
        {
            get
            {
                HTMLDocumentClass htmlCurrent = htmlDocument;
                if (htmlCurrent == null)
                    return ("");
                return ((htmlCurrent.title.Length > 0) ? htmlCurrent.title : htmlCurrent.uriDocument.AbsoluteUri);
            }
        }

        public string LocationURL
        {
            get
            {
                HTMLDocumentClass htmlCurrent = htmlDocument;
                return ((htmlCurrent == null) ? "" : htmlCurrent.uriDocument.AbsoluteUri);
            }
        }

        public void Quit()
        {
            RemoveLiveWindow(this);
        }
    }
}
