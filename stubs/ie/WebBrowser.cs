// Stand-in for the Windows Forms WebBrowser control (Internet Explorer embedded in a form), which
// has no engine under Mono on Debian. Compiled into the driver's assembly, this class takes the
// place of the framework's one for WebDriver.cs. It is a Control, so a form can show it (it draws
// the page's title, address and text); its Document gives Url, Title and the mshtml DomDocument.
using System.Drawing;
using mshtml;

namespace System.Windows.Forms
{
    public class WebBrowser : Control
    {
        private readonly IeWindow ieWindow = new IeWindow(null);

        public WebBrowser()
        {
            BackColor = Color.White;
            ieWindow.onShow = OnDocumentShown;
            IeWindow.AddLiveWindow(ieWindow);
        }

        public WebBrowserDocument Document
        {
            get
            {
                HTMLDocumentClass htmlDocument = ieWindow.htmlDocument;
                return ((htmlDocument == null) ? null : new WebBrowserDocument(htmlDocument));
            }
        }

        public WebBrowserReadyState ReadyState
        {
            get { return (ieWindow.readyState); }
        }

        public bool IsBusy
        {
            get { return (ieWindow.bBusy); }
        }

        public void Navigate(string sUrl)
        {
            ieWindow.Navigate(sUrl, "GET", null, null);
        }

        // Loading is synchronous, so there is nothing to stop.
        public void Stop()
        {
        }

        public override void Refresh()
        {
            ieWindow.Reload();
        }

        public bool GoBack()
        {
            return (ieWindow.GoBack());
        }

        public bool GoForward()
        {
            return (ieWindow.GoForward());
        }

        private void OnDocumentShown()
        {
            try
            {
                if (IsHandleCreated)
                    BeginInvoke(new MethodInvoker(Invalidate));
            }
            catch (InvalidOperationException)
            {
            }
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);

            HTMLDocumentClass htmlDocument = ieWindow.htmlDocument;
            if (htmlDocument == null)
                return;

            try
            {
                string sPage = htmlDocument.title + "\r\n" + htmlDocument.uriDocument.AbsoluteUri + "\r\n\r\n" + htmlDocument.body.innerText;
                e.Graphics.DrawString(sPage, Font, Brushes.Black, ClientRectangle);
            }
            catch (Exception)
            {
                // The page may change under the painting thread; the next paint shows it.
            }
        }

        protected override void Dispose(bool bDisposing)
        {
            IeWindow.RemoveLiveWindow(ieWindow);
            base.Dispose(bDisposing);
        }
    }

    public class WebBrowserDocument
    {
        private readonly HTMLDocumentClass htmlDocument;

        internal WebBrowserDocument(HTMLDocumentClass htmlDomDocument)
        {
            htmlDocument = htmlDomDocument;
        }

        public Uri Url
        {
            get { return (htmlDocument.uriDocument); }
        }

        public string Title
        {
            get { return (htmlDocument.title); }
        }

        public object DomDocument
        {
            get { return (htmlDocument); }
        }
    }
}
