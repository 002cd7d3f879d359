/*
 * Automates web pages inside an embedded Windows Forms WebBrowser control through the MSHTML
 * document model. It navigates, waits for loading, finds elements by name, id, text or markup,
 * clicks them, fills fields and drop boxes, and submits forms. It also collects file names and
 * links, saves page text or HTML, downloads files, and reaches other Internet Explorer windows.
 * Nearly every method reads the page currently held by ieMain, and the frame methods first resolve
 * the document inside a named frame. Waiting is shared: WaitForPage and WaitForPageLoad poll the
 * control while a 5-second progress timer and a one-shot 60-second cancel timer run, and the click
 * and submit methods save the URL beforehand so the WaitForPageFor... recovery can compare it.
 * Progress goes to an XmlTextWriter set through InitializeCaptureLog, and logging is skipped until
 * one is set.
 */
using System;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using System.Xml;
using System.Timers;
using System.Threading;
using System.IO;
using System.Collections;
using System.Net;
using SHDocVw;
using mshtml;

namespace WebEcs
{

    /// <summary>
    /// Each instance owns one WebBrowser control, created in the constructor and never replaced, so
    /// every page, frame and element method works on whatever document that control holds at the
    /// moment of the call. Callers navigate first: most methods read ieMain.Document, which is null
    /// until a page has loaded, and they then throw NullReferenceException.
    /// </summary>
    public class WebDriver
    {
        /// <summary>
        /// Bit flags: each member is a distinct power of two, so several can be combined with a
        /// bitwise OR, for example navNoHistory | navNoReadFromCache gives 0x6 and navOpenInNewTab
        /// | navOpenBackgroundTab gives 0x1800.
        /// </summary>
        public enum BrowserNavConstants
        {
            navOpenInNewWindow = 0x1,
            navNoHistory = 0x2,
            navNoReadFromCache = 0x4,
            navNoWriteToCache = 0x8,
	        navAllowAutosearch = 0x10,
            navBrowserBar = 0x20,
            navHyperlink = 0x40,
            navEnforceRestricted = 0x80,
	        navNewWindowsManaged = 0x0100,
            navUntrustedForDownload = 0x0200,
            navTrustedForActiveX = 0x0400,
            navOpenInNewTab = 0x0800,
	        navOpenBackgroundTab = 0x1000,
            navKeepWordWheelText = 0x2000
        }

        /// <summary>
        /// Element name under which WriteCaptureLogMessage writes each timestamped log entry.
        /// </summary>
        private const string IED_LOG_MESSAGE = "IedMessage";
        /// <summary>
        /// Fixed path of the activity file; WriteActivityFile only creates the file when it is
        /// missing, so a new message appears there only after the file has been removed.
        /// </summary>
        private const string IED_ACTIVITY_FILE = "c:\\norrimex\\ecs\\WebEcsActivity.ccs";
        /// <summary>
        /// Element name of the single element the activity file holds.
        /// </summary>
        private const string IED_ACTIVITY_MESSAGE = "ActMessage";

        /// <summary>
        /// The browser control every page method works on; GetWebBrowser hands out this same
        /// instance, so a caller can host it on a form or drive it directly.
        /// </summary>
        private System.Windows.Forms.WebBrowser ieMain;
        /// <summary>
        /// Capture log target, null until InitializeCaptureLog sets it; while null,
        /// WriteCaptureLogMessage writes nothing. Entries are written and flushed here but the
        /// writer is never closed, so its lifetime and any enclosing root element belong to the
        /// caller.
        /// </summary>
        public XmlTextWriter IedXmlCaptureWriter;

        /// <summary>
        /// Set by OnCancelTimer, which System.Timers.Timer runs on a thread-pool thread, and read
        /// by the waiting loops on the caller's thread; volatile makes each loop pass read the
        /// current value instead of one cached earlier.
        /// </summary>
        private volatile bool bWaitTimerCanceled;

        /// <summary>
        /// Only the control is created here; the capture log stays off until InitializeCaptureLog
        /// is called.
        /// </summary>
        public WebDriver()
        {
            ieMain = new System.Windows.Forms.WebBrowser();
        }

        ~WebDriver()
        {
        }

        /// <summary>
        /// Stores the caller's writer as it is; entries are appended wherever that writer currently
        /// stands. Passing null turns logging off again.
        /// </summary>
        public void InitializeCaptureLog(System.Xml.XmlTextWriter XmlCaptureWriter )
        {
            IedXmlCaptureWriter = XmlCaptureWriter;
        }

        // Timer callbacks log from pool threads, so one entry is written at a time.
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
        public void WriteCaptureLogMessage(string szLogMessage, int iMode)
        {
            // Logging is optional: with no writer set the call returns at once, which lets every
            // method in the class log without checking first.
            if (IedXmlCaptureWriter == null)
            {
                return;
            }

            // ToLongTimeString follows the current culture and carries no date, for example
            // "[3:04:05 PM] " on an English (United States) system.
            string szTimeStamp = "[" + DateTime.Now.ToLongTimeString() + "] ";

            // Each entry is one element named by IED_LOG_MESSAGE whose text is the timestamp
            // followed by the message.
            IedXmlCaptureWriter.WriteElementString(IED_LOG_MESSAGE, szTimeStamp + szLogMessage);

            // Flushing after every entry puts it on disk at once, so the log is complete up to the
            // last call even if the process stops during a long wait.
            IedXmlCaptureWriter.Flush();
        }

        /// <summary>
        /// Writes a one-element XML file holding szMessage, but only when the file does not exist
        /// yet; an existing file is left untouched, so the first message stays until the file is
        /// removed. For example, during a slow load OnWaitTimer calls this every 5 seconds and only
        /// the first call creates the file.
        /// </summary>
        public void WriteActivityFile(string szMessage)
        {
            if (!System.IO.File.Exists(IED_ACTIVITY_FILE))
            {
                // A null encoding makes XmlTextWriter write UTF-8; the directory of
                // IED_ACTIVITY_FILE has to exist already, or the constructor throws.
                System.Xml.XmlTextWriter XmlActivityWriter = new System.Xml.XmlTextWriter(IED_ACTIVITY_FILE, null);
                XmlActivityWriter.Formatting = System.Xml.Formatting.Indented;

                XmlActivityWriter.WriteElementString(IED_ACTIVITY_MESSAGE, szMessage);

                // Close flushes the element to disk and releases the file, so a later Exists check
                // finds it.
                XmlActivityWriter.Close();
            }
        }

        public int GetWebHandle()
        {
            return (0);
        }

        /// <summary>
        /// Returns the very control the driver uses, so whatever the caller does to it, such as
        /// navigating or disposing it, changes what every other method reads.
        /// </summary>
        public System.Windows.Forms.WebBrowser GetWebBrowser()
        {
            return( ieMain );
        }

        public void Quit()
        {
        }

        /// <summary>
        /// Stops any navigation in progress; the WaitForPageFor... recovery methods call it before
        /// a refresh.
        /// </summary>
        public void Stop()
        {
            ieMain.Stop();
        }

        /// <summary>
        /// Reloads the current page. With bWait false the method returns true at once; with bWait
        /// true the result is that of WaitForPage, false when the 60-second cancel timer ends the
        /// wait.
        /// </summary>
        public bool Refresh(bool bWait)
        {
            bool bSuccess = true;

            ieMain.Refresh();

            if( bWait )
                bSuccess = WaitForPage();

            return( bSuccess );
        }

        /// <summary>
        /// Goes one step back in history with the same wait pattern as Refresh; the returned value
        /// reflects only the wait, true whenever bWait is false.
        /// </summary>
        public bool GoBack(bool bWait)
        {
            bool bSuccess = true;

            ieMain.GoBack();

            if (bWait)
                bSuccess = WaitForPage();

            return (bSuccess);
        }

        /// <summary>
        /// Goes one step forward in history; with bWait true the result is that of WaitForPage,
        /// otherwise true.
        /// </summary>
        public bool GoForward(bool bWait)
        {
            bool bSuccess = true;

            ieMain.GoForward();

            if (bWait)
                bSuccess = WaitForPage();

            return (bSuccess);
        }

        /// <summary>
        /// Reads the URL of the main document, never of a frame. The click and submit methods save
        /// it before acting so that the recovery can compare it afterwards and tell whether the
        /// page moved.
        /// </summary>
        public string GetLocationUrl()
        {
            return( ieMain.Document.Url.AbsoluteUri );
        }

        /// <summary>
        /// Title of the main document as the page declares it.
        /// </summary>
        public string GetLocationName()
        {
            return( ieMain.Document.Title );
        }

        /// <summary>
        /// Shows or hides the control; loading and the DOM methods do not depend on it being
        /// visible.
        /// </summary>
        public void MakeVisible(bool Visible)
        {
            ieMain.Visible = Visible;
        }

        /// <summary>
        /// Opens a web page.
        /// </summary>
        public bool NavigateToUrl(string sUrl, bool bWait)
        {
            WriteCaptureLogMessage("IE Driver method NavigateToUrl() accessed", 0);

            bool bSuccess = true;

            WriteCaptureLogMessage("Attempting to access URL '" + sUrl + "'", 0);

            // Navigate only starts the load and returns; without bWait the method reports true
            // before the page exists, and with bWait the result is that of WaitForPage.
            ieMain.Navigate(sUrl);

            if (bWait)
                bSuccess = WaitForPage();

            WriteCaptureLogMessage("IE Driver method NavigateToUrl() complete", 0);

            return( bSuccess );
        }

        /// <summary>
        /// Starts loading sUrl and returns at once with no wait and no result; a caller that needs
        /// the page follows it with WaitForPage, WaitForPageLoad or CheckAndWaitForPageRefresh.
        /// </summary>
        public void NavigateToUrl(string sUrl)
        {
            WriteCaptureLogMessage("IE Driver method simple NavigateToUrl() accessed", 0);

            WriteCaptureLogMessage("Attempting to access URL '" + sUrl + "'", 0);

            ieMain.Navigate(sUrl);

            WriteCaptureLogMessage("IE Driver method simple NavigateToUrl() complete", 0);
        }

        /// <summary>
        /// Calls the open method of the current MSHTML document with only the URL argument set; the
        /// name, features and replace arguments are passed as null.
        /// </summary>
        public void OpenUrl(string sUrlToOpen, bool bWait)
        {
            object oName = null;
            object oFeatures = null;
            object oReplace = null;

	        // The as-cast gives null when the DOM document is not an HTMLDocument, and the call on
	        // the next line then throws NullReferenceException.
	        HTMLDocument doc = ieMain.Document.DomDocument as HTMLDocument;
	        doc.open( sUrlToOpen, oName, oFeatures, oReplace );

            // The outcome of the wait is not reported; the caller learns nothing about whether the
            // page loaded.
            if( bWait )
                WaitForPage();
        }

        /// <summary>
        /// Suspends the driver until the page is done loading.
        /// </summary>
        public void WaitForPageLoad()
        {
            WriteCaptureLogMessage("IE Driver method WaitForPageLoad() accessed", 0);

            // Cleared before the timers start so that a cancel left over from an earlier wait does
            // not end this one at once.
            bWaitTimerCanceled = false;
            // Progress timer: AutoReset defaults to true, so it fires every 5 seconds for as long
            // as the wait lasts and each firing runs OnWaitTimer; a 12-second load gives two
            // firings, at about 5 and 10 seconds.
            System.Timers.Timer aTimer = new System.Timers.Timer();
            aTimer.Elapsed += new ElapsedEventHandler(OnWaitTimer);
            aTimer.Interval = 5000;
            aTimer.Start();

            // Cancel timer: it fires once, after 60 seconds, and the flag it sets is the only way
            // out of the loop when the page never settles.
            System.Timers.Timer aCancelTimer = new System.Timers.Timer();
            aCancelTimer.Elapsed += new ElapsedEventHandler(OnCancelTimer);
            aCancelTimer.Interval = 60000;
            aCancelTimer.AutoReset = false;
            aCancelTimer.Start();

            // The 5-second timer only logs; the one-shot 60-second cancel timer ends the wait if
            // the page never reaches Complete.
            do
            {
            }
            while (((ieMain.ReadyState != WebBrowserReadyState.Complete) || (ieMain.IsBusy)) && !bWaitTimerCanceled);

            // Both timers are stopped on either exit. Unlike WaitForPage this method returns
            // nothing and leaves the flag as it is, so after a canceled wait it stays set until
            // the next wait clears it.
            aTimer.Stop();
            aCancelTimer.Stop();

            WriteCaptureLogMessage("IE Driver method WaitForPageLoad() complete", 0);
        }

        /// <summary>
        /// Blocks until the main control reports ReadyState Complete with IsBusy false, returning
        /// true, or until the 60-second cancel timer fires, returning false. It is the common wait
        /// behind Refresh, GoBack, GoForward, NavigateToUrl, the recovery methods and most bWait
        /// options. The loop has no sleep, so it re-checks the control continuously, and one call
        /// lasts at most about 60 seconds.
        /// </summary>
        public bool WaitForPage()
        {
            WriteCaptureLogMessage("IE Driver method WaitForPage() accessed", 0);

            bWaitTimerCanceled = false;
            // Same pair of timers as WaitForPageLoad, created anew for each call and local to it:
            // a repeating 5-second progress timer and a one-shot 60-second cancel timer.
            System.Timers.Timer aTimer = new System.Timers.Timer();
            aTimer.Elapsed += new ElapsedEventHandler(OnWaitTimer);
            aTimer.Interval = 5000;
            aTimer.Start();

            System.Timers.Timer aCancelTimer = new System.Timers.Timer();
            aCancelTimer.Elapsed += new ElapsedEventHandler(OnCancelTimer);
            aCancelTimer.Interval = 60000;
            aCancelTimer.AutoReset = false;
            aCancelTimer.Start();

            // Complete alone does not end the wait; IsBusy must also be false. A page that is
            // already loaded when the call starts skips the loop and returns true at once.
            while ((ieMain.ReadyState != WebBrowserReadyState.Complete) || (ieMain.IsBusy))
            {
                // Checked only while the page is still loading: if the cancel timer fires after
                // the page has completed, the loop has already ended and the result is true.
                if( bWaitTimerCanceled )
                {
                    aTimer.Stop();
                    aCancelTimer.Stop();
                    // The flag is reset here, and again when a wait starts, so a cancel timer
                    // that fired after the page finished loading does not end the next wait.
                    bWaitTimerCanceled = false;
                    WriteCaptureLogMessage("IE Driver method WaitForPage() canceled", 0);
                    return( false );
                }
            }

            aTimer.Stop();
            aCancelTimer.Stop();

            WriteCaptureLogMessage("IE Driver method WaitForPage() complete", 0);

            return( true );
        }

        /// <summary>
        /// Runs on a thread-pool thread every 5 seconds during a wait; it only reports progress and
        /// never changes the outcome of the wait.
        /// </summary>
        private void OnWaitTimer( object oSender, ElapsedEventArgs argElapsedEvent )
        {
            WriteCaptureLogMessage( "Waiting for page to load/refresh ...", 0 );
            WriteActivityFile( "Web page loading" );
        }

        /// <summary>
        /// Runs once, 60 seconds after a wait starts. Because the flag is set last, the failure is
        /// logged and the activity file attempted before the waiting loop can return.
        /// </summary>
        private void OnCancelTimer( object oSender, ElapsedEventArgs argElapsedEvent )
        {
            WriteCaptureLogMessage("Could not load the web page", 0 );
            WriteActivityFile("Web page not loading, aborting wait operation");
            bWaitTimerCanceled = true;
        }

        /// <summary>
        /// Polls once a second without timers: returns true as soon as the control is Complete and
        /// not busy, and after iWaitTimeInSeconds checks makes one last check. With 5 it checks at
        /// about 0, 1, 2, 3 and 4 seconds, sleeping after each, and makes the final check at about
        /// 5 seconds. With 0 or a negative value the loop is skipped and only the final check runs.
        /// </summary>
        public bool CheckAndWaitForPageRefresh(int iWaitTimeInSeconds)
        {
            WriteCaptureLogMessage("IE Driver method CheckAndWaitForPageRefresh() accessed", 0);

            for (int iTimerTick = 0; iTimerTick < iWaitTimeInSeconds; iTimerTick++)
            {
                if ((ieMain.ReadyState == WebBrowserReadyState.Complete) && (!ieMain.IsBusy))
                {
                    WriteCaptureLogMessage("Refreshed, IE is ready", 0);
                    WriteCaptureLogMessage("IE Driver method CheckAndWaitForPageRefresh() complete", 0);
                    return (true);
                }

                Thread.Sleep(1000);
            }

            // The final check catches a page that became ready during the last sleep; that case
            // still returns true, logged as stationary instead of refreshed.
            if ((ieMain.ReadyState != WebBrowserReadyState.Complete) || (ieMain.IsBusy))
            {
                WriteCaptureLogMessage("Time out waiting for refresh (wait time: " + iWaitTimeInSeconds + " seconds)", 0);
                WriteCaptureLogMessage("IE Driver method CheckAndWaitForPageRefresh() complete", 0);
                return (false);
            }

            WriteCaptureLogMessage("Stationary, IE is ready", 0);

            WriteCaptureLogMessage("IE Driver method CheckAndWaitForPageRefresh() complete", 0);

            return (true);
        }

        /// <summary>
        /// Wait-and-recover step after a link or image click. If WaitForPage succeeds it returns
        /// true. After a timeout it compares the current URL with sOriginalUrl, saved before the
        /// click: a changed URL leads to Stop and a waited Refresh, an unchanged URL to a second
        /// click on htmlElement and one more wait. One call can thus take about 60 seconds for the
        /// first wait plus about 60 for the retry.
        /// </summary>
        public bool WaitForPageForElementClick(string sOriginalUrl, IHTMLElement htmlElement)
        {
            if (!WaitForPage())
            {
                WriteCaptureLogMessage("WaitForPage() timed out for ClickLink()", 0);

                // Read only after the failed wait, so it shows where the load got to; the
                // comparison below is an exact, case-sensitive string match.
                string sCurrentUrl = GetLocationUrl();
                WriteCaptureLogMessage("Current URL is " + sCurrentUrl + "", 0);
         
                //
                // If the page has a different URL then nothing can be done (for now),
                // so simply refresh and check for newly displayed data
                // 
                if (!sCurrentUrl.Equals(sOriginalUrl))
                {
                    WriteCaptureLogMessage("Attempting to refresh page", 0);

                    // Stop halts the load still running before Refresh reloads; Refresh(true) then
                    // waits again, and its result becomes the result of this method.
                    Stop();

                    if (Refresh(true))
                    {
                        WriteCaptureLogMessage("Refresh successful", 0);
                        return (true);
                    }
                    else
                    {
                        WriteCaptureLogMessage("Page cannot currently load", 0);
                        return (false);
                    }
                }

                //
                // To be sure, click again on the link and check for newly displayed data,
                // since the URL is still the same at this point
                // 
                WriteCaptureLogMessage("Attempting to re-click link", 0);

                // htmlElement is the element clicked before, from the document that was current
                // then; this second click is the only retry on an unchanged URL, there is no
                // third.
                htmlElement.click();

                if (WaitForPage())
                {
                    WriteCaptureLogMessage("Page loaded successfully", 0);
                    return (true);
                }
                else
                {
                    WriteCaptureLogMessage("Page cannot currently load", 0);
                    return (false);
                }
            }
            else
                return (true);
        }

        /// <summary>
        /// Same timeout recovery as WaitForPageForElementClick, for an input element: a refresh
        /// when the URL has changed, otherwise a second click on the input and one more wait.
        /// ClickButton, ClickButtonWithValue, SubmitFormByLegend2 and the button-in-frame methods
        /// rely on it.
        /// </summary>
        public bool WaitForPageForInputElementClick(string sOriginalUrl, HTMLInputElement htmlInputElement)
        {
            if (!WaitForPage())
            {
                WriteCaptureLogMessage("WaitForPage() timed out for ClickButton()", 0);

                string sCurrentUrl = GetLocationUrl();
                WriteCaptureLogMessage("Current URL is " + sCurrentUrl + "", 0);

                //
                // If the page has a different URL then nothing can be done (for now),
                // so simply refresh and check for newly displayed data
                // 
                if (!sCurrentUrl.Equals(sOriginalUrl))
                {
                    WriteCaptureLogMessage("Attempting to refresh page", 0);

                    Stop();

                    // Refresh reloads the page now showing, which after a URL change is the new
                    // page, not the one the button was clicked on.
                    if (Refresh(true))
                    {
                        WriteCaptureLogMessage("Refresh successful", 0);
                        return (true);
                    }
                    else
                    {
                        WriteCaptureLogMessage("Page cannot currently load", 0);
                        return (false);
                    }
                }

                //
                // To be sure, click again on the button and check for newly displayed data,
                // since the URL is still the same at this point
                // 
                WriteCaptureLogMessage("Attempting to re-click button", 0);

                // For a submit button, this repeated click submits its form once more.
                htmlInputElement.click();

                if (WaitForPage())
                {
                    WriteCaptureLogMessage("Page loaded successfully", 0);
                    return (true);
                }
                else
                {
                    WriteCaptureLogMessage("Page cannot currently load", 0);
                    return (false);
                }
            }
            else
                return (true);
        }

        /// <summary>
        /// Form version of the recovery, used by the SubmitForm... methods: a changed URL after a
        /// timeout leads to a refresh, an unchanged URL to a second submit of the same form and one
        /// more wait.
        /// </summary>
        public bool WaitForPageForFormElementSubmit(string sOriginalUrl, IHTMLFormElement htmlFormElement)
        {
            if (!WaitForPage())
            {
                WriteCaptureLogMessage("WaitForPage() timed out for ClickButton()", 0);

                string sCurrentUrl = GetLocationUrl();
                WriteCaptureLogMessage("Current URL is " + sCurrentUrl + "", 0);

                //
                // If the page has a different URL then nothing can be done (for now),
                // so simply refresh and check for newly displayed data
                // 
                if (!sCurrentUrl.Equals(sOriginalUrl))
                {
                    WriteCaptureLogMessage("Attempting to refresh page", 0);

                    Stop();

                    if (Refresh(true))
                    {
                        WriteCaptureLogMessage("Refresh successful", 0);
                        return (true);
                    }
                    else
                    {
                        WriteCaptureLogMessage("Page cannot currently load", 0);
                        return (false);
                    }
                }

                //
                // To be sure, submit the form again and check for newly displayed data,
                // since the URL is still the same at this point
                // 
                WriteCaptureLogMessage("Attempting to re-submit form", 0);

                // The form is submitted a second time with its fields as they stand now, so the
                // server can receive the same form twice.
                htmlFormElement.submit();

                if (WaitForPage())
                {
                    WriteCaptureLogMessage("Page loaded successfully", 0);
                    return (true);
                }
                else
                {
                    WriteCaptureLogMessage("Page cannot currently load", 0);
                    return (false);
                }
            }
            else
                return (true);
        }

        /// <summary>
        /// Returns the first item of document.all whose name or id is sElementName, cast to
        /// HTMLInputElement. A missing element gives null, which the cast lets through, so callers
        /// fail only when they use it; an element of that name that is not an input throws
        /// InvalidCastException here.
        /// </summary>
        private HTMLInputElement GetElement(string sElementName)
        {
            WriteCaptureLogMessage("IE Driver method GetElement() accessed", 0);

	        HTMLDocument htmlDocument = (HTMLDocument) ieMain.Document.DomDocument;

            WriteCaptureLogMessage("IE Driver method GetElement() complete", 0);

            return( (HTMLInputElement) htmlDocument.all.item( sElementName, 0 ) );
        }

        /// <summary>
        /// Same lookup as GetElement written out in place, followed by assigning the value
        /// property; unlike SetEditBoxValue and ClickAndSetEditBox, the field gets neither focus
        /// nor a click.
        /// </summary>
        public void SetElement(string sElementName, string sValue)
        {
            WriteCaptureLogMessage("IE Driver method SetElement() accessed", 0);

            HTMLDocument htmlDocument = (HTMLDocument)ieMain.Document.DomDocument;
            HTMLInputElement htmlElement = (HTMLInputElement)htmlDocument.all.item(sElementName, 0);
            htmlElement.value = sValue;

            WriteCaptureLogMessage("IE Driver method SetElement() complete", 0);
        }

        /// <summary>
        /// Tries getElementById once and, while the result is null, up to ten more times one second
        /// apart, so a missing element costs about 10 seconds before null is returned. The document
        /// reference is taken once, before the retries, and each retry searches it again.
        /// </summary>
        public IHTMLElement GetElementById(string sElementId)
        {
            WriteCaptureLogMessage("IE Driver method GetElementById() accessed", 0);

            HTMLDocument htmlDocument = (HTMLDocument)ieMain.Document.DomDocument;
            IHTMLElement htmlElement = htmlDocument.getElementById(sElementId);

            // The loop condition tests the result first, so an element found at once skips every
            // sleep.
            for( int iCount = 0; (htmlElement == null) && iCount < 10; iCount++ )
            {
                System.Threading.Thread.Sleep(1000);
                htmlElement = htmlDocument.getElementById(sElementId);
            }

            WriteCaptureLogMessage("IE Driver method GetElementById() complete", 0);

            return (htmlElement);
        }

        /// <summary>
        /// Clicks the element GetElementById found, with no wait afterwards; if it is still missing
        /// after the retries, the null result makes the click throw NullReferenceException.
        /// </summary>
        public void ClickElementById(string sElementId)
        {
            WriteCaptureLogMessage("IE Driver method ClickElementById() accessed", 0);

            IHTMLElement htmlElement = GetElementById(sElementId);
            htmlElement.click();

            WriteCaptureLogMessage("IE Driver method ClickElementById() complete", 0);
        }

        /// <summary>
        /// One pass over the elements with tag sTagName, returning the first whose outerText equals
        /// sElementValue exactly, with case and blanks counting, or null when none does. With "A"
        /// and "Next", &lt;a href="x"&gt;Next&lt;/a&gt; matches, but an anchor reading "next" or
        /// "Next " does not.
        /// </summary>
        private IHTMLElement GetElementByValueOnce(string sTagName, string sElementValue)
        {
            WriteCaptureLogMessage("IE Driver method GetElementByValueOnce() accessed", 0);

            HTMLDocument htmlDocument = (HTMLDocument)ieMain.Document.DomDocument;
            IHTMLElementCollection htmlElementCollection = htmlDocument.getElementsByTagName(sTagName);

            foreach (IHTMLElement htmlElement in htmlElementCollection)
            {
                if (htmlElement.outerText == sElementValue)
                {
                    WriteCaptureLogMessage("IE Driver method GetElementByValueOnce() complete", 0);
                    return (htmlElement);
                }
            }

            WriteCaptureLogMessage("IE Driver method GetElementByValueOnce() complete", 0);

            return (null);
        }

        /// <summary>
        /// Retry wrapper around GetElementByValueOnce: one search and up to ten more, one second
        /// apart, so at most 11 passes and about 10 seconds of sleep before null is returned.
        /// </summary>
        protected IHTMLElement GetElementByValue(string sTagName, string sElementValue)
        {
            WriteCaptureLogMessage("IE Driver method GetElementByValue() accessed", 0);

            int iCount = 0;
            IHTMLElement htmlElement = GetElementByValueOnce(sTagName, sElementValue);

            while ((htmlElement == null) && (iCount < 10))
            {
                System.Threading.Thread.Sleep(1000);
                htmlElement = GetElementByValueOnce(sTagName, sElementValue);
                iCount++;
            }

            WriteCaptureLogMessage("IE Driver method GetElementByValue() complete", 0);

            return (htmlElement);
        }
        /// <summary>
        /// Same search as GetElementByValueOnce, but foreach casts every element with that tag to
        /// HTMLInputElement, so sTagName has to name a tag whose elements are input elements, such
        /// as INPUT; any other element makes the cast throw InvalidCastException.
        /// </summary>
        private HTMLInputElement GetInputElementByValueOnce(string sTagName, string sElementValue)
        {
            WriteCaptureLogMessage("IE Driver method GetInputElementByValueOnce() accessed", 0);

            HTMLDocument htmlDocument = (HTMLDocument)ieMain.Document.DomDocument;
            IHTMLElementCollection htmlElementCollection = htmlDocument.getElementsByTagName(sTagName);

            foreach (HTMLInputElement htmlElement in htmlElementCollection)
            {
                if (htmlElement.outerText == sElementValue)
                {
                    WriteCaptureLogMessage("IE Driver method GetInputElementByValueOnce() complete", 0);
                    return (htmlElement);
                }
            }

            WriteCaptureLogMessage("IE Driver method GetInputElementByValueOnce() complete", 0);

            return (null);
        }

        /// <summary>
        /// Same 11-pass retry as GetElementByValue, around GetInputElementByValueOnce;
        /// ClickButtonWithValue gets its element here.
        /// </summary>
        protected HTMLInputElement GetInputElementByValue(string sTagName, string sElementValue)
        {
            WriteCaptureLogMessage("IE Driver method GetInputElementByValue() accessed", 0);

            int iCount = 0;
            HTMLInputElement htmlElement = GetInputElementByValueOnce(sTagName, sElementValue);

            while ((htmlElement == null) && (iCount < 10))
            {
                System.Threading.Thread.Sleep(1000);
                htmlElement = GetInputElementByValueOnce(sTagName, sElementValue);
                iCount++;
            }

            WriteCaptureLogMessage("IE Driver method GetInputElementByValue() complete", 0);

            return (htmlElement);
        }

        /// <summary>
        /// Finds the element through the retrying search and clicks it with no wait; when nothing
        /// matches after about 10 seconds, the null result makes the click throw.
        /// </summary>
        public void ClickElementByValue(string sTagName, string sElementValue)
        {
            WriteCaptureLogMessage("IE Driver method ClickElementByValue() accessed", 0);

            IHTMLElement htmlElement = GetElementByValue(sTagName, sElementValue);
            htmlElement.click();

            WriteCaptureLogMessage("IE Driver method ClickElementByValue() complete", 0);
        }

        /// <summary>
        /// Walks elementCollectionIn and counts, from 1, the elements whose tag is sHtmlTag,
        /// returning the children of the iOccurance-th one. With three TABLE elements and
        /// iOccurance 2 the children of the second are returned; with 5 the children of the third,
        /// the last match; with none, null.
        /// </summary>
        public IHTMLElementCollection GetNextElementCollection(IHTMLElementCollection elementCollectionIn, string sHtmlTag, int iOccurance)
        {
            int iIndex = 1;
            IHTMLElementCollection elementCollectionOut = null;
            foreach (IHTMLElement element in elementCollectionIn)
            {
                // tagName is upper-cased but sHtmlTag is not, so sHtmlTag has to be given in upper
                // case, for example "TABLE".
                if (element.tagName.ToUpper().Equals(sHtmlTag))
                {
                    elementCollectionOut = (IHTMLElementCollection)element.children;
                    // Each match overwrites the result before this test, which is why stopping
                    // here keeps that match's children and running out of matches keeps the last
                    // one's.
                    if (iIndex == iOccurance)
                        break;
                    iIndex++;
                }
            }

            return( elementCollectionOut );
        }

        /// <summary>
        /// Clicks the input named sButtonName in the main document. The URL is saved before the
        /// click so the recovery after a timed-out wait can tell whether the page moved. Once it
        /// has clicked, the method returns true; the outcome of the wait shows only in the log, and
        /// a missing button throws at setActive.
        /// </summary>
        public bool ClickButton(string sButtonName, bool bWait)
        {
            WriteCaptureLogMessage("IE Driver method ClickButton() accessed", 0);

	        HTMLInputElement htmlElement = GetElement( sButtonName );
            string sOriginalUrl = GetLocationUrl();
            WriteCaptureLogMessage("Original URL is " + sOriginalUrl + "", 0);

            // Each step is logged before it runs, so the last capture log entry names the step
            // that threw.
            WriteCaptureLogMessage("Setting active button '" + sButtonName + "'", 0);
            htmlElement.setActive();

            WriteCaptureLogMessage("Clearing attributes for button '" + sButtonName + "'", 0);
            htmlElement.clearAttributes();

            WriteCaptureLogMessage("Clicking on button '" + sButtonName + "'", 0);
        	htmlElement.click();

            if (bWait)
                WaitForPageForInputElementClick(sOriginalUrl, htmlElement);

            WriteCaptureLogMessage("IE Driver method ClickButton() complete", 0);

	        return (true);
        }

        /// <summary>
        /// Finds an input by tag and text instead of by name: sButtonName is passed to the search
        /// as the tag name and sButtonValue must equal the element's outerText, with retries for
        /// about 10 seconds. The activate, clear and click steps and the recovery are those of
        /// ClickButton, and the result is always true once the click is made.
        /// </summary>
        public bool ClickButtonWithValue(string sButtonName, string sButtonValue, bool bWait)
        {
            WriteCaptureLogMessage("IE Driver method ButtonClick() accessed", 0);

            HTMLInputElement htmlElement = GetInputElementByValue(sButtonName, sButtonValue);
            string sOriginalUrl = GetLocationUrl();
            WriteCaptureLogMessage("Original URL is " + sOriginalUrl + "", 0);

            WriteCaptureLogMessage("Setting active button '" + sButtonName + "'", 0);
            htmlElement.setActive();

            WriteCaptureLogMessage("Clearing attributes for button '" + sButtonName + "'", 0);
            htmlElement.clearAttributes();

            WriteCaptureLogMessage("Clicking on button '" + sButtonName + "'", 0);
            htmlElement.click();

            if (bWait)
                WaitForPageForInputElementClick(sOriginalUrl, htmlElement);

            WriteCaptureLogMessage("IE Driver method ClickButtonWithValue() complete", 0);

            return (true);
        }

        /// <summary>
        /// Clicks the first anchor whose outer HTML contains sLinkName, case ignored. Because outer
        /// HTML includes the attributes, a match can come from the href or another attribute as
        /// well as from the text: "report" matches &lt;a href="/report.pdf"&gt;Download&lt;/a&gt;.
        /// Returns false, with no click, when no anchor matches.
        /// </summary>
        public bool ClickLink(string sLinkName, bool bWait)
        {
            WriteCaptureLogMessage("IE Driver method ClickLink() accessed", 0);

            // The URL is read before the search, so WaitForPageForElementClick compares against
            // the page the link was on.
            HTMLDocument htmlDocument = (HTMLDocument)ieMain.Document.DomDocument;
            IHTMLElementCollection htmlElementCollection = htmlDocument.all;
            string sOriginalUrl = GetLocationUrl();
            WriteCaptureLogMessage("Original URL is " + sOriginalUrl + "", 0);

            WriteCaptureLogMessage("Searching for link '" + sLinkName + "'", 0);

            foreach (IHTMLElement htmlElement in htmlElementCollection)
            {
                if (htmlElement.tagName.ToUpper().Equals("A"))
                {
                    string sOuterHtml = htmlElement.outerHTML;

                    if (sOuterHtml.ToUpper().IndexOf(sLinkName.ToUpper()) >= 0)
                    {
                        WriteCaptureLogMessage("Link found, clicking link '" + sLinkName + "'", 0);
                        // Fixed pauses: 3 seconds before every click and 2 seconds after the wait,
                        // so a link click costs at least 3 seconds, and with bWait at least 5.
                        System.Threading.Thread.Sleep(3000);

                        htmlElement.click();

                        if (bWait)
                        {
                            // The recovery's result is not used; the method returns true for the
                            // click either way.
                            WaitForPageForElementClick(sOriginalUrl, htmlElement);
                            System.Threading.Thread.Sleep(2000);
                        }

                        WriteCaptureLogMessage("IE Driver method ClickLink() complete", 0);

                        return (true);
                    }
                }
            }

            WriteCaptureLogMessage("Link '" + sLinkName + "' not found", 0);

            WriteCaptureLogMessage("IE Driver method ClickLink() complete", 0);

            return (false);
        }

        /// <summary>
        /// Same as ClickLink but searches the anchor's inner HTML, so the anchor's own attributes
        /// are not matched. It is still a case-insensitive substring test: "Report" matches an
        /// anchor whose content is "Monthly report".
        /// </summary>
        public bool ClickExactLink(string sLinkName, bool bWait)
        {
            WriteCaptureLogMessage("IE Driver method ClickExactLink() accessed", 0);

            HTMLDocument htmlDocument = (HTMLDocument)ieMain.Document.DomDocument;
            IHTMLElementCollection htmlElementCollection = htmlDocument.all;
            string sOriginalUrl = GetLocationUrl();
            WriteCaptureLogMessage("Original URL is " + sOriginalUrl + "", 0);

            WriteCaptureLogMessage("Searching for link '" + sLinkName + "'", 0);

            foreach (IHTMLElement htmlElement in htmlElementCollection)
            {
                if (htmlElement.tagName.ToUpper().Equals("A"))
                {
                    string sInnerHtml = htmlElement.innerHTML;

                    if (sInnerHtml.ToUpper().IndexOf(sLinkName.ToUpper()) >= 0)
                    {
                        WriteCaptureLogMessage("Link found, clicking link '" + sLinkName + "'", 0);
                        System.Threading.Thread.Sleep(3000);

                        htmlElement.click();

                        if (bWait)
                        {
                            WaitForPageForElementClick(sOriginalUrl, htmlElement);
                            System.Threading.Thread.Sleep(2000);
                        }

                        WriteCaptureLogMessage("IE Driver method ClickExactLink() complete", 0);

                        return (true);
                    }
                }
            }

            WriteCaptureLogMessage("Link '" + sLinkName + "' not found", 0);

            WriteCaptureLogMessage("IE Driver method ClickExactLink() complete", 0);

            return (false);
        }

        /// <summary>
        /// Clicks the first anchor whose outer HTML contains both sLinkName and sFilter, case
        /// ignored. With sLinkName "report" and sFilter "pdf", &lt;a
        /// href="r.pdf"&gt;report&lt;/a&gt; is chosen over an earlier &lt;a
        /// href="r.xls"&gt;report&lt;/a&gt;.
        /// </summary>
        public bool ClickLinkWithFilter(string sLinkName, string sFilter, bool bWait)
        {
            WriteCaptureLogMessage("IE Driver method ClickLinkWithFilter() accessed", 0);

            HTMLDocument htmlDocument = (HTMLDocument)ieMain.Document.DomDocument;
            IHTMLElementCollection htmlElementCollection = htmlDocument.all;
            string sOriginalUrl = GetLocationUrl();
            WriteCaptureLogMessage("Original URL is " + sOriginalUrl + "", 0);

            WriteCaptureLogMessage("Searching for link '" + sLinkName + "' that contain the filter '" + sFilter + "'", 0);

            foreach (IHTMLElement htmlElement in htmlElementCollection)
            {
                if (htmlElement.tagName.ToUpper().Equals("A"))
                {
                    string sOuterHtml = htmlElement.outerHTML;

                    if ((sOuterHtml.ToUpper().IndexOf(sLinkName.ToUpper()) >= 0) &&
                        (sOuterHtml.ToUpper().IndexOf(sFilter.ToUpper()) >= 0))
                    {
                        WriteCaptureLogMessage("Link found, clicking link '" + sLinkName + "'", 0);
                        System.Threading.Thread.Sleep(3000);

                        htmlElement.click();

                        if (bWait)
                        {
                            WaitForPageForElementClick(sOriginalUrl, htmlElement);
                            System.Threading.Thread.Sleep(2000);
                        }

                        WriteCaptureLogMessage("IE Driver method ClickLinkWithFilter() complete", 0);

                        return (true);
                    }
                }
            }

            WriteCaptureLogMessage("Link '" + sLinkName + "' not found", 0);

            WriteCaptureLogMessage("IE Driver method ClickLinkWithFilter() complete", 0);

            return (false);
        }

        /// <summary>
        /// Mirror of ClickLinkWithFilter: the anchor must contain sLinkName and must not contain
        /// sFilter anywhere in its outer HTML, so with sFilter "xls" the r.xls link is skipped and
        /// the r.pdf one is clicked.
        /// </summary>
        public bool ClickLinkWithoutFilter(string sLinkName, string sFilter, bool bWait)
        {
            WriteCaptureLogMessage("IE Driver method ClickLinkWithoutFilter() accessed", 0);

            HTMLDocument htmlDocument = (HTMLDocument)ieMain.Document.DomDocument;
            IHTMLElementCollection htmlElementCollection = htmlDocument.all;
            string sOriginalUrl = GetLocationUrl();
            WriteCaptureLogMessage("Original URL is " + sOriginalUrl + "", 0);

            WriteCaptureLogMessage("Searching for link '" + sLinkName + "' while ignoring links with filter '" + sFilter + "'", 0);

            foreach ( IHTMLElement htmlElement in htmlElementCollection )
            {
                if (htmlElement.tagName.ToUpper().Equals("A"))
                {
                    string sOuterHtml = htmlElement.outerHTML;

                    if ((sOuterHtml.ToUpper().IndexOf(sLinkName.ToUpper()) >= 0) &&
                        (sOuterHtml.ToUpper().IndexOf(sFilter.ToUpper()) < 0))
                    {
                        WriteCaptureLogMessage("Link found, clicking link '" + sLinkName + "'", 0);
                        System.Threading.Thread.Sleep(3000);

                        htmlElement.click();

                        if (bWait)
                        {
                            WaitForPageForElementClick( sOriginalUrl, htmlElement );
                            System.Threading.Thread.Sleep(2000);
                        }

                        WriteCaptureLogMessage("IE Driver method ClickLinkWithoutFilter() complete", 0);

                        return (true);
                    }
                }
            }

            WriteCaptureLogMessage("Link '" + sLinkName + "' not found", 0);

            WriteCaptureLogMessage("IE Driver method ClickLinkWithoutFilter() complete", 0);

            return (false);
        }

        /// <summary>
        /// Needs sLinkName and every string of alFilters in the anchor's outer HTML; the items must
        /// be non-null strings. Every filter is tested even after one fails, so each missing one is
        /// logged. With an empty list bMatched stays true and the first anchor containing the name
        /// is clicked.
        /// </summary>
        public bool ClickLinkWithAllFilters(string sLinkName, ArrayList alFilters, bool bWait )
        {
            WriteCaptureLogMessage("IE Driver method ClickLinkWithAllFilters() accessed", 0);

            HTMLDocument htmlDocument = (HTMLDocument)ieMain.Document.DomDocument;
            IHTMLElementCollection htmlElementCollection = htmlDocument.all;
            string sOriginalUrl = GetLocationUrl();
            WriteCaptureLogMessage("Original URL is " + sOriginalUrl + "", 0);

            WriteCaptureLogMessage("Searching for link '" + sLinkName + "' that contain the filters", 0 );

            foreach (IHTMLElement htmlElement in htmlElementCollection)
            {
                if (htmlElement.tagName.ToUpper().Equals("A"))
                {
                    string sOuterHtml = htmlElement.outerHTML;

                    if (sOuterHtml.ToUpper().IndexOf(sLinkName.ToUpper()) >= 0)
                    {
                        bool bMatched = true;

                        foreach (string sFilter in alFilters)
                        {
                            if (sOuterHtml.ToUpper().IndexOf(sFilter.ToUpper()) < 0)
                            {
                                WriteCaptureLogMessage("Filter '" + sFilter + "' not found for link '" + sLinkName + "'", 0);
                                bMatched = false;
                            }
                        }

                        if( bMatched )
                        {
                            WriteCaptureLogMessage("Link found, clicking link '" + sLinkName + "'", 0);
                            System.Threading.Thread.Sleep(3000);

                            htmlElement.click();

                            if( bWait )
                            {
                                WaitForPageForElementClick(sOriginalUrl, htmlElement);
                                System.Threading.Thread.Sleep(2000);
                            }

                            WriteCaptureLogMessage("IE Driver method ClickLinkWithAllFilters() complete", 0);

                            return (true);
                        }
                    }
                }
            }

            WriteCaptureLogMessage("Link '" + sLinkName + "' not found", 0);

            WriteCaptureLogMessage("IE Driver method ClickLinkWithAllFilters() complete", 0);

            return (false);
        }

        /// <summary>
        /// Needs sLinkName and at least one string of alFilters in the anchor's outer HTML. With an
        /// empty list bMatched never becomes true and nothing is clicked, the opposite of
        /// ClickLinkWithAllFilters. Every filter is tested, so all that match are logged before the
        /// click.
        /// </summary>
        public bool ClickLinkWithAnyFilters(string sLinkName, ArrayList alFilters, bool bWait)
        {
            WriteCaptureLogMessage("IE Driver method ClickLinkWithAnyFilters() accessed", 0);

            HTMLDocument htmlDocument = (HTMLDocument)ieMain.Document.DomDocument;
            IHTMLElementCollection htmlElementCollection = htmlDocument.all;
            string sOriginalUrl = GetLocationUrl();
            WriteCaptureLogMessage("Original URL is " + sOriginalUrl + "", 0);

            WriteCaptureLogMessage("Searching for link '" + sLinkName + "' that contain the filters", 0 );

            foreach (IHTMLElement htmlElement in htmlElementCollection)
            {
                if (htmlElement.tagName.ToUpper().Equals("A"))
                {
                    string sOuterHtml = htmlElement.outerHTML;

                    if (sOuterHtml.ToUpper().IndexOf(sLinkName.ToUpper()) >= 0)
                    {
                        bool bMatched = false;

                        foreach (string sFilter in alFilters)
                        {
                            if (sOuterHtml.ToUpper().IndexOf(sFilter.ToUpper()) >= 0)
                            {
                                WriteCaptureLogMessage("Filter '" + sFilter + "' found for link '" + sLinkName + "'", 0);
                                bMatched = true;
                            }
                        }

                        if (bMatched)
                        {
                            WriteCaptureLogMessage("Link found, clicking link '" + sLinkName + "'", 0);
                            System.Threading.Thread.Sleep(3000);

                            htmlElement.click();

                            if (bWait)
                            {
                                WaitForPageForElementClick(sOriginalUrl, htmlElement);
                                System.Threading.Thread.Sleep(2000);
                            }

                            WriteCaptureLogMessage("IE Driver method ClickLinkWithAnyFilters() complete", 0);

                            return (true);
                        }
                    }
                }
            }

            WriteCaptureLogMessage("Link '" + sLinkName + "' not found", 0);

            WriteCaptureLogMessage("IE Driver method ClickLinkWithAnyFilters() complete", 0);

            return (false);
        }

        /// <summary>
        /// Two-stage search over anchors in document order. An anchor whose inner HTML equals
        /// sTargetName exactly, case included, turns bFound on, and it stays on for all later
        /// anchors. From then on the first anchor, the target itself included, whose outer HTML
        /// contains sButtonName, case ignored, is clicked. With &lt;a&gt;Invoice 7&lt;/a&gt;
        /// followed by &lt;a href="edit?id=7"&gt;&lt;img src="edit.gif"&gt;&lt;/a&gt; and "edit",
        /// the second anchor is clicked.
        /// </summary>
        public bool ClickIconButtonLink( string sTargetName, string sButtonName, bool bWait )
        {
            WriteCaptureLogMessage("IE Driver method ClickIconButtonLink() accessed", 0);

            HTMLDocument htmlDocument = (HTMLDocument)ieMain.Document.DomDocument;
            IHTMLElementCollection htmlElementCollection = htmlDocument.all;
            bool bFound = false;

            foreach (IHTMLElement htmlElement in htmlElementCollection)
            {
                if (htmlElement.tagName.ToUpper().Equals("A"))
                {
                    string sInnerHtml = htmlElement.innerHTML;
                    if (sInnerHtml.Equals(sTargetName))
                    {
                        bFound = true;
                    }

                    string sOuterHtml = htmlElement.outerHTML;

                    // A match at position 0 would need sButtonName to start the tag itself, so > 0
                    // still finds names in the anchor's attributes or content.
                    if ( bFound && ( sOuterHtml.ToUpper().IndexOf(sButtonName.ToUpper()) > 0 ) )
                    {
                        WriteCaptureLogMessage("Clicking button icon link name '" + sOuterHtml + "'", 0);

                        htmlElement.click();

                        // No URL was saved, so the wait here is plain WaitForPage without the
                        // recovery step.
                        if (bWait)
                        {
                            WaitForPage();
                            System.Threading.Thread.Sleep(2000);
                        }

                        WriteCaptureLogMessage("IE Driver method ClickIconButtonLink() complete", 0);

                        return (true);
                    }
                }
            }

            WriteCaptureLogMessage("Icon Button Link not found", 0);

            WriteCaptureLogMessage("IE Driver method ClickIconButtonLink() complete", 0);

            return (false);
        }

        /// <summary>
        /// Clicks every INPUT whose outer HTML contains sCheckBoxName, not only the first: the loop
        /// never breaks, so "opt" clicks inputs named "opt1" and "opt2" alike. The name search is
        /// case-sensitive. Each click toggles a check box, so two calls in a row restore its state.
        /// </summary>
        public void ClickCheckbox(string sCheckBoxName, bool bWait)
        {
            WriteCaptureLogMessage("IE Driver method ClickCheckbox() accessed", 0);

            HTMLDocument htmlDocument = (HTMLDocument)ieMain.Document.DomDocument;
            IHTMLElementCollection htmlElementCollection = htmlDocument.all;

            foreach (IHTMLElement htmlElement in htmlElementCollection)
            {
                // In HTML documents tagName is upper case, so the literal "INPUT" matches input
                // elements without ToUpper.
                if (htmlElement.tagName.Equals("INPUT"))
                {
                    string sOuterHtml = htmlElement.outerHTML;

                    if (sOuterHtml.IndexOf(sCheckBoxName) > 0)
                    {
                        WriteCaptureLogMessage("Found check box '" + sOuterHtml + "', clicking it", 0);

                        htmlElement.click();

                        // With bWait each click is followed by a wait and a 2-second pause before
                        // the next matching input is tried.
                        if (bWait)
                        {
                            WaitForPage();
                            System.Threading.Thread.Sleep(2000);
                        }
                    }
                }
            }

            WriteCaptureLogMessage("IE Driver method ClickCheckbox() complete", 0);
        }

        /// <summary>
        /// Returns the current value property of the input GetElement finds, which holds what was
        /// typed or assigned rather than the value attribute in the page source.
        /// </summary>
        public string GetEditBoxValue(string sEditBoxName)
        {
            WriteCaptureLogMessage("IE Driver method GetEditBoxValue() accessed", 0);

            HTMLDocument htmlDocument = (HTMLDocument)ieMain.Document.DomDocument;

            HTMLInputElement htmlElement = GetElement(sEditBoxName);
            WriteCaptureLogMessage("Retrieved value '" + htmlElement.value + "' from edit box '" + sEditBoxName + "'", 0);

            WriteCaptureLogMessage("IE Driver method GetEditBoxValue() complete", 0);

            return (htmlElement.value);
        }

        /// <summary>
        /// Focus comes before the assignment so the field is the focused one when its value is set;
        /// the text is assigned directly, with no keystrokes.
        /// </summary>
        public void SetEditBoxValue(string sEditBoxName, string sValue)
        {
            WriteCaptureLogMessage("IE Driver method EditboxSet() accessed", 0);

            HTMLDocument htmlDocument = (HTMLDocument)ieMain.Document.DomDocument;

	        HTMLInputElement htmlElement = GetElement( sEditBoxName );

            WriteCaptureLogMessage("Setting focus on edit box '" + sEditBoxName + "'", 0);
            htmlElement.focus();

            WriteCaptureLogMessage("Setting value '" + sValue + "' on edit box '" + sEditBoxName + "'", 0);
            htmlElement.value = sValue;

            WriteCaptureLogMessage("IE Driver method EditboxSet() complete", 0);
        }

        /// <summary>
        /// Clicks the named input without changing its value and without a wait.
        /// </summary>
        public void ClickEditBox( string sEditBoxName )
        {
            WriteCaptureLogMessage("IE Driver method ClickEditBox() accessed", 0);

            HTMLInputElement htmlElement = GetElement(sEditBoxName);

            WriteCaptureLogMessage("Clicking edit box '" + sEditBoxName + "'", 0);
            htmlElement.click();

            WriteCaptureLogMessage("IE Driver method ClickEditBox() complete", 0);
        }

        /// <summary>
        /// Like SetEditBoxValue but clicks the field instead of focusing it; a click handler on the
        /// field runs before the new value is assigned.
        /// </summary>
        public void ClickAndSetEditBox(string sEditBoxName, string sValue)
        {
            WriteCaptureLogMessage("IE Driver method EditboxClickAndSet() accessed", 0);

            HTMLDocument htmlDocument = (HTMLDocument)ieMain.Document.DomDocument;

            HTMLInputElement htmlElement = GetElement(sEditBoxName);

            WriteCaptureLogMessage("Clicking edit box '" + sEditBoxName + "'", 0);
            htmlElement.click();

            WriteCaptureLogMessage("Setting value '" + sValue + "' on edit box '" + sEditBoxName + "'", 0);
            htmlElement.value = sValue;

            WriteCaptureLogMessage("IE Driver method EditboxClickAndSet() complete", 0);
        }

        /// <summary>
        /// Selects an option by discarding others. Each pass looks for OPTION elements marked "
        /// SELECTED" whose parent's HTML contains sDropBoxName. If the selected option's text
        /// starts with sSelectValue, trimmed and case ignored, it returns true; otherwise that
        /// option is emptied and the loop runs again, expecting another option to be marked
        /// selected on the next pass. A blank selected option, or none at all, returns false. With
        /// "Apple" selected and sSelectValue "ch", Apple is removed, and the search goes on until
        /// "Cherry" is the selected one.
        /// </summary>
        public bool SetDropBoxValue(string sDropBoxName, string sSelectValue, bool bWait)
        {
            WriteCaptureLogMessage("IE Driver method SetDropBoxValue() accessed", 0);

            bool bForever = true;
            bool bFound = false;
            while (bForever)
            {
                // The element list is read again on every pass because the previous pass took an
                // option out of the page.
                HTMLDocument htmlDocument = (HTMLDocument)ieMain.Document.DomDocument;
                IHTMLElementCollection htmlElementCollection = htmlDocument.all;

                bFound = false;
                foreach (IHTMLElement htmlElement in htmlElementCollection)
                {
                    // Three tests: an OPTION, whose own HTML contains " SELECTED" after position
                    // 0, inside a parent whose HTML contains the drop box name after position 0.
                    // The parent's outer HTML includes every option, so a name that is also part
                    // of an option's text matches as well.
                    if ((htmlElement.tagName.ToUpper().Equals("OPTION"))
                        && (htmlElement.outerHTML.ToUpper().IndexOf(" SELECTED") > 0)
                        && (htmlElement.parentElement.outerHTML.ToUpper().IndexOf(sDropBoxName.ToUpper()) > 0))
                    {
                        bFound = true;

                        // StartsWith makes the value a prefix: "New" accepts "New York" and
                        // "Newark" alike, whichever is selected first.
                        if (htmlElement.innerText.Trim().ToUpper().StartsWith(sSelectValue.Trim().ToUpper()))
                        {
                            WriteCaptureLogMessage("Found option '" + sSelectValue + "' for drop box '" + sDropBoxName + "'", 0);
                            WriteCaptureLogMessage("IE Driver method SelectDropBoxValue() complete", 0);

                            return (true);
                        }
                        else
                        {
                            // A selected option with blank text ends the search; resetting bFound
                            // sends the method down the false path.
                            if (htmlElement.innerText.Trim().Length == 0)
                            {
                                bFound = false;
                                break;
                            }

                            // Setting outerText replaces the option element with empty text,
                            // taking it out of the drop box for as long as this page stays loaded.
                            htmlElement.outerText = "";
                        }
                    }
                }

                // No selected option matched this pass: either the drop box was not found or its
                // options ran out.
                if (!bFound)
                {
                    WriteCaptureLogMessage("Could not find option '" + sSelectValue + "' for drop box '" + sDropBoxName + "'", 0);
                    WriteCaptureLogMessage("IE Driver method SetDropBoxValue() complete", 0);

                    return (false);
                }
            }

            WriteCaptureLogMessage("IE Driver method SetDropBoxValue() complete", 0);

            return (false);
        }

        /// <summary>
        /// Same option-discarding search as SetDropBoxValue, but it returns the matching option's
        /// inner HTML instead of true and "" instead of false, so the caller gets the option text
        /// as the page has it: "new" against a selected "New York" returns "New York".
        /// </summary>
        public string SetDropBoxReturnValue(string sDropBoxName, string sSelectValue, bool bWait)
        {
            WriteCaptureLogMessage("IE Driver method SetDropBoxValue() accessed", 0);

            bool bForever = true;
            bool bFound = false;
            while (bForever)
            {
                HTMLDocument htmlDocument = (HTMLDocument)ieMain.Document.DomDocument;
                IHTMLElementCollection htmlElementCollection = htmlDocument.all;

                bFound = false;
                foreach (IHTMLElement htmlElement in htmlElementCollection)
                {
                    if ((htmlElement.tagName.ToUpper().Equals("OPTION"))
                        && (htmlElement.outerHTML.ToUpper().IndexOf(" SELECTED") > 0)
                        && (htmlElement.parentElement.outerHTML.ToUpper().IndexOf(sDropBoxName.ToUpper()) > 0))
                    {
                        bFound = true;

                        if (htmlElement.innerText.Trim().ToUpper().StartsWith(sSelectValue.Trim().ToUpper()))
                        {
                            WriteCaptureLogMessage("Found option '" + sSelectValue + "' for drop box '" + sDropBoxName + "'", 0);
                            WriteCaptureLogMessage("IE Driver method SetDropBoxValue() complete", 0);

                            return (htmlElement.innerHTML);
                        }
                        else
                        {
                            if (htmlElement.innerText.Trim().Length == 0)
                            {
                                bFound = false;
                                break;
                            }

                            htmlElement.outerText = "";
                        }
                    }
                }

                if (!bFound)
                {
                    WriteCaptureLogMessage("Could not find option '" + sSelectValue + "' for drop box '" + sDropBoxName + "'", 0);
                    WriteCaptureLogMessage("IE Driver method SetDropBoxValue() complete", 0);

                    return ("");
                }
            }

            WriteCaptureLogMessage("IE Driver method SetDropBoxValue() complete", 0);

            return ("");
        }

        /// <summary>
        /// Needs the selected option's text to start with sSelectedValue and also contain sFilter
        /// after its first character. Unlike SetDropBoxValue it keeps discarding non-matching
        /// selected options, logging each failed pass, until it finds a match and returns its inner
        /// HTML, reaches a blank selected option, or finds no selected option left; the last two
        /// give "".
        /// </summary>
        public string SetDropBoxWithFilter(string sDropBoxName, string sSelectedValue, string sFilter, bool bWait)
        {
            WriteCaptureLogMessage("IE Driver method SetDropBoxWithFilter() accessed", 0);

            bool bForever = true;
            bool bFound = false;
            while (bForever)
            {
                HTMLDocument htmlDocument = (HTMLDocument)ieMain.Document.DomDocument;
                IHTMLElementCollection htmlElementCollection = htmlDocument.all;

                bFound = false;
                foreach (IHTMLElement htmlElement in htmlElementCollection)
                {
                    if ((htmlElement.tagName.ToUpper().Equals("OPTION"))
                        && (htmlElement.outerHTML.ToUpper().IndexOf(" SELECTED") > 0)
                        && (htmlElement.parentElement.outerHTML.ToUpper().IndexOf(sDropBoxName.ToUpper()) > 0))
                    {
                        bFound = true;
                        WriteCaptureLogMessage("Found drop box '" + sDropBoxName + "'", 0);

                        // IndexOf > 0: the filter must appear after the first character, so for
                        // "North 12" the filter "12" matches but "North" as a filter does not.
                        if ((htmlElement.innerText.Trim().ToUpper().StartsWith(sSelectedValue.Trim().ToUpper()))
                             && (htmlElement.innerText.Trim().ToUpper().IndexOf(sFilter.Trim().ToUpper()) > 0))
                        {
                            WriteCaptureLogMessage("Found option '" + sSelectedValue + "' with filter '" + sFilter + "'", 0);
                            WriteCaptureLogMessage("IE Driver method SetDropBoxWithFilter() complete", 0);

                            return (htmlElement.innerHTML);
                        }
                        else
                        {
                            if (htmlElement.innerText.Trim().Length == 0)
                            {
                                // A blank selected option ends the search.
                                bForever = false;
                                break;
                            }

                            htmlElement.outerText = "";
                        }
                    }
                }

                // bFound here means a selected option was seen this pass but did not match; the
                // loop goes round again without it.
                if (bFound)
                {
                    WriteCaptureLogMessage("Could not find options '" + sSelectedValue + "', '" + sFilter + "'", 0);
                }
                else
                {
                    // With no selected option left in the drop box, there is nothing more to try.
                    WriteCaptureLogMessage("Could not find drop box '" + sDropBoxName + "'", 0);
                    bForever = false;
                }
            }

            WriteCaptureLogMessage("IE Driver method SetDropBoxWithFilter() complete", 0);

            return ("");
        }

        /// <summary>
        /// Two-filter form of SetDropBoxWithFilter: the text must start with sSelectedValue and
        /// contain both sFilter1 and sFilter2 after its first character. "North 12 B" with "north",
        /// "12" and "b" matches; "North 12" with the same values does not and is discarded. The
        /// loop ends on a match, on a blank selected option or when no selected option remains, and
        /// in the last two cases "" is returned.
        /// </summary>
        public string SetDropBoxWithFilters(string sDropBoxName, string sSelectedValue, string sFilter1, string sFilter2, bool bWait)
        {
            WriteCaptureLogMessage("IE Driver method SetDropBoxWithFilters() accessed", 0);

            bool bForever = true;
            bool bFound = false;
            while (bForever)
            {
                HTMLDocument htmlDocument = (HTMLDocument)ieMain.Document.DomDocument;
                IHTMLElementCollection htmlElementCollection = htmlDocument.all;

                bFound = false;
                foreach (IHTMLElement htmlElement in htmlElementCollection)
                {
                    if ((htmlElement.tagName.ToUpper().Equals("OPTION"))
                        && (htmlElement.outerHTML.ToUpper().IndexOf(" SELECTED") > 0)
                        && (htmlElement.parentElement.outerHTML.ToUpper().IndexOf(sDropBoxName.ToUpper()) > 0))
                    {
                        bFound = true;
                        WriteCaptureLogMessage("Found drop box '" + sDropBoxName + "'", 0);

                        if ((htmlElement.innerText.Trim().ToUpper().StartsWith(sSelectedValue.Trim().ToUpper()))
                             && (htmlElement.innerText.Trim().ToUpper().IndexOf(sFilter1.Trim().ToUpper()) > 0) 
                             && (htmlElement.innerText.Trim().ToUpper().IndexOf(sFilter2.Trim().ToUpper()) > 0))
                        {
                            WriteCaptureLogMessage("Found option '" + sSelectedValue + "' with filters '" + sFilter1 + "' and '" + sFilter2 + "'", 0);
                            WriteCaptureLogMessage("IE Driver method SetDropBoxWithFilters() complete", 0);

                            return (htmlElement.innerHTML);
                        }
                        else
                        {
                            if (htmlElement.innerText.Trim().Length == 0)
                            {
                                // As in SetDropBoxWithFilter, a blank selected option ends the
                                // search.
                                bForever = false;
                                break;
                            }

                            htmlElement.outerText = "";
                        }
                    }
                }

                // With no selected option left in the drop box, there is nothing more to try.
                if (!bFound)
                    bForever = false;
            }

            if (bFound)
            {
                WriteCaptureLogMessage("Could not find options '" + sSelectedValue + "' with filters '" + sFilter1 + "' and '" + sFilter2 + "'", 0);
            }
            else
            {
                WriteCaptureLogMessage("Could not find options '" + sSelectedValue + "' with filters '" + sFilter1 + "' and '" + sFilter2 + "'", 0);
            }

            WriteCaptureLogMessage("IE Driver method SetDropBoxWithFilters() complete", 0);

            return ("");
        }

        /// <summary>
        /// Fires a script event on a select element without user input: an event object is created
        /// through the element's document as IHTMLDocument4 and passed to fireEvent under the given
        /// name, an MSHTML event name such as "onchange". sDropBoxName is resolved through
        /// document.all, so the element's name or id will do.
        /// </summary>
        public void FireEventForDropBox(string sDropBoxName, string sEventName, bool bWait)
        {
            HTMLDocument htmlDocument = ieMain.Document.DomDocument as HTMLDocument;
            // The as-casts give null for a missing element or one that is not a select, and the
            // next line then throws NullReferenceException.
            HTMLSelectElement htmlDropBox = htmlDocument.all.item(sDropBoxName, 0) as HTMLSelectElement;
            IHTMLDocument4 htmlDocument4 = htmlDropBox.document as IHTMLDocument4;

            object oEvent = null;
            // A null template gives a fresh event object; fireEvent takes it by reference.
            object oEventObject = htmlDocument4.CreateEventObject(ref oEvent);
            ((IHTMLElement3)htmlDropBox).FireEvent(sEventName, ref oEventObject);

            if (bWait)
                WaitForPage();
        }

        /// <summary>
        /// Submits the form found by name or id in the main document without clicking any button;
        /// with bWait the form recovery and a 2-second pause follow. Returns true once submit has
        /// been called; the recovery's outcome is only logged.
        /// </summary>
        public bool SubmitFormByName(string sFormName, bool bWait)
        {
            WriteCaptureLogMessage("IE Driver method SubmitFormByName() accessed", 0);

            HTMLDocument htmlDocument = (HTMLDocument)ieMain.Document.DomDocument;
            // A missing form gives null and submit throws NullReferenceException; an element of
            // that name that is not a form throws InvalidCastException here.
            IHTMLFormElement htmlForm = (IHTMLFormElement)htmlDocument.all.item( sFormName, 0 );
            string sOriginalUrl = GetLocationUrl();
            WriteCaptureLogMessage("Original URL is " + sOriginalUrl + "", 0);

            WriteCaptureLogMessage("Submitting form '" + sFormName + "'", 0);
	        htmlForm.submit();

            if (bWait)
            { 
                WaitForPageForFormElementSubmit( sOriginalUrl, htmlForm);
                System.Threading.Thread.Sleep(2000);
            }

            WriteCaptureLogMessage("IE Driver method SubmitFormByName() complete", 0);

            return (true);
        }

        /// <summary>
        /// Finds the form by text inside it, not by name: any text or markup in the form, such as a
        /// legend, a label or a button caption, will do. Returns whether a form was found and
        /// submitted.
        /// </summary>
        public bool SubmitFormByLegend(string sLegend, bool bWait)
        {
            WriteCaptureLogMessage("IE Driver method SubmitFormByLegend() accessed", 0);

            HTMLDocument htmlDocument = (HTMLDocument)ieMain.Document.DomDocument;
            IHTMLElementCollection htmlElementCollection = htmlDocument.all;
            IHTMLFormElement htmlFormElementSubmit = null;
            bool bFoundForm = false;
            string sOriginalUrl = GetLocationUrl();
            WriteCaptureLogMessage("Original URL is " + sOriginalUrl + "", 0);

            foreach (IHTMLElement htmlElement in htmlElementCollection)
            {
                // The first form whose inner HTML contains the legend is submitted. If no form
                // matches, there is nothing to wait for.
                if ((htmlElement is HTMLFormElementClass) && (htmlElement != null))
                {
                    // innerHTML covers everything inside the form, and upper-casing both sides
                    // with IndexOf >= 0 makes this a case-insensitive substring test.
                    if (htmlElement.innerHTML.ToUpper().IndexOf(sLegend.ToUpper()) >= 0)
                    {
                        WriteCaptureLogMessage("Submitting form element with the legend '" + sLegend + "'", 0);

                        htmlFormElementSubmit = (IHTMLFormElement)htmlElement;
                        htmlFormElementSubmit.submit();

                        bFoundForm = true;
                        break;
                    }
                }
            }

            // The wait runs only when a form was submitted, against the URL saved before the
            // search.
            if (bWait && bFoundForm)
            {
                WaitForPageForFormElementSubmit( sOriginalUrl, htmlFormElementSubmit );
                System.Threading.Thread.Sleep(2000);
            }

            WriteCaptureLogMessage("IE Driver method SubmitFormByLegend() complete", 0);

            return (bFoundForm);
        }

        /// <summary>
        /// Returns true when a button was clicked. The wait afterwards uses the input-element
        /// recovery, which can click the same button again after a timeout.
        /// </summary>
        public bool SubmitFormByLegend2(string sLegend, bool bWait)
        {
            WriteCaptureLogMessage("IE Driver method SubmitFormByLegend2() accessed", 0);

            HTMLDocument htmlDocument = (HTMLDocument)ieMain.Document.DomDocument;
            IHTMLElementCollection htmlElementCollection = htmlDocument.all;
            HTMLInputElement htmlInputElementSubmit = null;
            bool bFoundButton = false;
            string sOriginalUrl = GetLocationUrl();
            WriteCaptureLogMessage("Original URL is " + sOriginalUrl + "", 0);

            foreach (IHTMLElement htmlElement in htmlElementCollection)
            {
                // The legend is looked for on the button itself: the first input element whose
                // value is the legend (case and outer blanks ignored) is clicked, so its form is
                // submitted with that button, as a user's click would do it.
                if ((htmlElement is HTMLInputElement) && (htmlElement.tagName.ToUpper().Equals("INPUT")))
                {
                    string sValue = ((HTMLInputElement)htmlElement).value;

                    // Exact match after Trim and upper-casing: "  Save " matches "save", but "Save
                    // all" does not; inputs whose value is null are skipped.
                    if ((sValue != null) && (sValue.Trim().ToUpper().Equals(sLegend.Trim().ToUpper())))
                    {
                        WriteCaptureLogMessage("Clicking input element with the legend '" + sLegend + "'", 0);

                        htmlInputElementSubmit = (HTMLInputElement)htmlElement;
                        htmlInputElementSubmit.click();

                        bFoundButton = true;
                        break;
                    }
                }
            }

            if (!bFoundButton)
                WriteCaptureLogMessage("Input element with the legend '" + sLegend + "' not found", 0);

            if (bWait && bFoundButton)
            {
                WaitForPageForInputElementClick(sOriginalUrl, htmlInputElementSubmit);
                System.Threading.Thread.Sleep(2000);
            }

            WriteCaptureLogMessage("IE Driver method SubmitFormByLegend2() complete", 0);

            return (bFoundButton);
        }

        /// <summary>
        /// Scans document.all in order. The first P whose outer HTML contains sFilter, case ignored
        /// and after position 0, turns bFoundFilter on, and later paragraphs are not tested. The
        /// next B in document order, inside that paragraph or after it, gives the inner HTML
        /// returned; bold elements before the paragraph are ignored. &lt;p&gt;Total due:
        /// &lt;b&gt;42.00&lt;/b&gt;&lt;/p&gt; with "total due" returns "42.00"; no match gives "".
        /// </summary>
        public string GetBoldTextContentsInParagraph(string sFilter)
        {
            WriteCaptureLogMessage("IE Driver method GetBoldTextContentsInParagraph() accessed", 0);

            bool bFoundFilter = false;
            string sReturnString = "";

            HTMLDocument htmlDocument = (HTMLDocument)ieMain.Document.DomDocument;
            IHTMLElementCollection htmlElementCollection = htmlDocument.all;

            WriteCaptureLogMessage("Searching for filter '" + sFilter + "'", 0);

            foreach (IHTMLElement htmlElement in htmlElementCollection)
            {
                if ((htmlElement.tagName.ToUpper().Equals("P")) && (!bFoundFilter) )
                {
                    String sHtml = htmlElement.outerHTML;

                    if ((sHtml != null) && (sHtml.ToUpper().IndexOf(sFilter.ToUpper()) > 0))
                    {
                        bFoundFilter = true;
                    }
                }

                if (htmlElement.tagName.ToUpper().Equals("B"))
                {
                    if ( bFoundFilter )
                    {
                        sReturnString = htmlElement.innerHTML;
                        break;
                    }
                 }
            }

            WriteCaptureLogMessage("IE Driver method GetBoldTextContentsInParagraph() complete", 0);

            return(sReturnString);
        }

        /// <summary>
        /// Case-insensitive substring search over the text of every element. The HTML and BODY
        /// elements are in the collection and their text spans the whole page, so this amounts to
        /// searching the page text; the first element containing it ends the scan with true.
        /// </summary>
        public bool CheckPageForMessage( string sMessage )
        {
            WriteCaptureLogMessage("IE Driver method CheckPageForMessage() accessed", 0);

            HTMLDocument htmlDocument = (HTMLDocument)ieMain.Document.DomDocument;
            IHTMLElementCollection htmlElementCollection = htmlDocument.all;

            WriteCaptureLogMessage("Searching for message string '" + sMessage + "'", 0);

            foreach (IHTMLElement htmlElement in htmlElementCollection)
            {
                if ((htmlElement.innerText != null) && (htmlElement.innerText.ToUpper().IndexOf(sMessage.ToUpper()) >= 0))
                {
                    WriteCaptureLogMessage("Found message string '" + sMessage + "'", 0);
                    WriteCaptureLogMessage("IE Driver method CheckPageForMessage() complete", 0);

                    return( true );
                }
            }

            WriteCaptureLogMessage("Message string '" + sMessage + "' was not found", 0);
            
            WriteCaptureLogMessage("IE Driver method CheckPageForMessage() complete", 0);

            return( false );
        }

        /// <summary>
        /// Same search as CheckPageForMessage, logged as an error search; both return the same
        /// result for the same string.
        /// </summary>
        public bool CheckPageForError(string sErrorMessage)
        {
            WriteCaptureLogMessage("IE Driver method CheckPageForError() accessed", 0);

            HTMLDocument htmlDocument = (HTMLDocument)ieMain.Document.DomDocument;
            IHTMLElementCollection htmlElementCollection = htmlDocument.all;

            WriteCaptureLogMessage("Searching for error string '" + sErrorMessage + "'", 0);

            foreach (IHTMLElement htmlElement in htmlElementCollection)
            {
                if ((htmlElement.innerText != null) && (htmlElement.innerText.ToUpper().IndexOf(sErrorMessage.ToUpper()) >= 0))
                {
                    WriteCaptureLogMessage("Found error string '" + sErrorMessage + "'", 0);
                    WriteCaptureLogMessage("IE Driver method CheckPageForError() complete", 0);

                    return (true);
                }
            }

            WriteCaptureLogMessage("Error string '" + sErrorMessage + "' was not found", 0);

            WriteCaptureLogMessage("IE Driver method CheckPageForError() complete", 0);

            return (false);
        }

        /// <summary>
        /// Writes the rendered text of the main document's body, without tags, to sFilePathName.
        /// StreamWriter creates or overwrites the file and writes UTF-8; the using block closes it
        /// even when Write throws.
        /// </summary>
        public void CreateTextFileFromDocument( string sFilePathName )
        {
            WriteCaptureLogMessage("IE Driver method CreateTextFileFromDocument() accessed", 0);

            HTMLDocument htmlDocument = (HTMLDocument)ieMain.Document.DomDocument;

            using (StreamWriter sw = new StreamWriter(sFilePathName))
                sw.Write(htmlDocument.body.innerText);

            WriteCaptureLogMessage("IE Driver method CreateTextFileFromDocument() complete", 0);
        }

        /// <summary>
        /// Same as CreateTextFileFromDocument but saves the body's inner HTML, so the HEAD section
        /// and the BODY tag itself are not in the file.
        /// </summary>
        public void CreateHtmlFileFromDocument(string sFilePathName)
        {
            WriteCaptureLogMessage("IE Driver method CreateHtmlFileFromDocument() accessed", 0);

            HTMLDocument htmlDocument = (HTMLDocument)ieMain.Document.DomDocument;

            using (StreamWriter sw = new StreamWriter(sFilePathName))
                sw.Write(htmlDocument.body.innerHTML);

            WriteCaptureLogMessage("IE Driver method CreateHtmlFileFromDocument() complete", 0);
        }

        /// <summary>
        /// Appends to alFileNames the whole outer HTML of each anchor that contains a file type
        /// after position 0, case ignored. The list is not cleared first, so results add to what it
        /// holds. An anchor is added once per matching type: with types "pdf" and ".pdf", &lt;a
        /// href="a.pdf"&gt;a&lt;/a&gt; is added twice.
        /// </summary>
        public void GetFileNames(ArrayList alFileNames, ArrayList alFileTypes)
        {
            WriteCaptureLogMessage("IE Driver method GetFileNames() accessed", 0);

            HTMLDocument htmlDocument = (HTMLDocument)ieMain.Document.DomDocument;
            IHTMLElementCollection htmlElementCollection = htmlDocument.all;

            foreach (IHTMLElement htmlElement in htmlElementCollection)
            {
                if (htmlElement.tagName.ToUpper().Equals("A"))
                {
                    string sOutHtml = htmlElement.outerHTML;

                    // foreach casts each item of alFileTypes to string; null items are passed over
                    // by the check below.
                    foreach (string sFileType in alFileTypes)
                    {
                        if ((sFileType != null) && (sOutHtml.ToUpper().IndexOf(sFileType.ToUpper()) > 0))
                        {
                            WriteCaptureLogMessage("Found file name '" + htmlElement.outerHTML + "'", 0);
                            alFileNames.Add( htmlElement.outerHTML );
                        }
                    }

                }
            }

            WriteCaptureLogMessage("IE Driver method GetFileNames() complete", 0);
        }

        /// <summary>
        /// Same matching as GetFileNames, but adds the anchor's inner HTML instead of the whole
        /// tag. The type is still looked for in the outer HTML, so an href ending in .pdf qualifies
        /// an anchor whose text shows no extension.
        /// </summary>
        public void GetExactFileNames(ArrayList alFileNames, ArrayList alFileTypes)
        {
            WriteCaptureLogMessage("IE Driver method GetExactFileNames() accessed", 0);

            HTMLDocument htmlDocument = (HTMLDocument)ieMain.Document.DomDocument;
            IHTMLElementCollection htmlElementCollection = htmlDocument.all;

            foreach (IHTMLElement htmlElement in htmlElementCollection)
            {
                
                if (htmlElement.tagName.ToUpper().Equals("A"))
                {
                    string sOutHtml = htmlElement.outerHTML;

                    foreach (string sFileType in alFileTypes)
                    {
                        if ((sFileType != null) && (sOutHtml.ToUpper().IndexOf(sFileType.ToUpper()) > 0))
                        {
                            WriteCaptureLogMessage("Found file name '" + htmlElement.innerHTML + "'", 0);
                            alFileNames.Add(htmlElement.innerHTML);
                        }
                    }

                }
            }

            WriteCaptureLogMessage("IE Driver method GetExactFileNames() complete", 0);
        }

        /// <summary>
        /// Fills two parallel lists: for each match the inner HTML goes to alFileNames and the
        /// outer HTML to alFileLinks, so entries stay at the same index as long as both lists start
        /// with equal counts.
        /// </summary>
        public void GetFileNamesAndLinks(ArrayList alFileNames, ArrayList alFileLinks, ArrayList alFileTypes)
        {
            WriteCaptureLogMessage("IE Driver method GetFileNamesAndLinks() accessed", 0);

            HTMLDocument htmlDocument = (HTMLDocument)ieMain.Document.DomDocument;
            IHTMLElementCollection htmlElementCollection = htmlDocument.all;

            foreach (IHTMLElement htmlElement in htmlElementCollection)
            {
                if (htmlElement.tagName.ToUpper().Equals("A"))
                {
                    string sOutHtml = htmlElement.outerHTML;

                    foreach (string sFileType in alFileTypes)
                    {
                        if ((sFileType != null) && (sOutHtml.ToUpper().IndexOf(sFileType.ToUpper()) > 0))
                        {
                            WriteCaptureLogMessage("Found file name '" + htmlElement.innerHTML + "'", 0);
                            alFileNames.Add(htmlElement.innerHTML);
                            alFileLinks.Add(htmlElement.outerHTML);
                        }
                    }

                }
            }

            WriteCaptureLogMessage("IE Driver method GetFileNamesAndLinks() complete", 0);
        }

        /// <summary>
        /// Keeps the matches of GetFileNamesAndLinks whose outer HTML also contains sFilter after
        /// position 0, case ignored. The filter is tested inside the per-type loop, so an anchor
        /// matching two types is still added twice.
        /// </summary>
        public void GetFileNamesAndLinksWithFilter(ArrayList alFileNames, ArrayList alFileLinks, ArrayList alFileTypes, string sFilter)
        {
            WriteCaptureLogMessage("IE Driver method GetFileNamesAndLinksWithFilter() accessed", 0);

            HTMLDocument htmlDocument = (HTMLDocument)ieMain.Document.DomDocument;
            IHTMLElementCollection htmlElementCollection = htmlDocument.all;

            foreach (IHTMLElement htmlElement in htmlElementCollection)
            {
                if (htmlElement.tagName.ToUpper().Equals("A"))
                {
                    string sOutHtml = htmlElement.outerHTML;

                    foreach (string sFileType in alFileTypes)
                    {
                        if ((sFileType != null) 
                            && (sOutHtml.ToUpper().IndexOf(sFileType.ToUpper()) > 0)
                            && (sOutHtml.ToUpper().IndexOf(sFilter.ToUpper()) > 0))
                        {
                            WriteCaptureLogMessage("Found file name '" + htmlElement.innerHTML + "'", 0);
                            alFileNames.Add(htmlElement.innerHTML);
                            alFileLinks.Add(htmlElement.outerHTML);
                        }
                    }

                }
            }

            WriteCaptureLogMessage("IE Driver method GetFileNamesAndLinksWithFilter() complete", 0);
        }

        /// <summary>
        /// Opposite filter: a match is kept only when sFilter occurs nowhere in the outer HTML.
        /// With type "pdf" and filter "draft", &lt;a href="q1.pdf"&gt; is kept and &lt;a
        /// href="q1_draft.pdf"&gt; dropped.
        /// </summary>
        public void GetFileNamesAndLinksWithoutFilter(ArrayList alFileNames, ArrayList alFileLinks, ArrayList alFileTypes, string sFilter)
        {
             WriteCaptureLogMessage("IE Driver method GetFileNamesAndLinksWithoutFilter() accessed", 0);

            HTMLDocument htmlDocument = (HTMLDocument)ieMain.Document.DomDocument;
            IHTMLElementCollection htmlElementCollection = htmlDocument.all;

            foreach (IHTMLElement htmlElement in htmlElementCollection)
            {
                if (htmlElement.tagName.ToUpper().Equals("A"))
                {
                    string sOutHtml = htmlElement.outerHTML;

                    foreach (string sFileType in alFileTypes)
                    {
                        if ((sFileType != null)
                            && (sOutHtml.ToUpper().IndexOf(sFileType.ToUpper()) > 0)
                            && (sOutHtml.ToUpper().IndexOf(sFilter.ToUpper()) < 0))
                        {
                            WriteCaptureLogMessage("Found file name '" + htmlElement.innerHTML + "'", 0);
                            alFileNames.Add(htmlElement.innerHTML);
                            alFileLinks.Add(htmlElement.outerHTML);
                        }
                    }
                }
            }

            WriteCaptureLogMessage("IE Driver method GetFileNamesAndLinksWithoutFilter() complete", 0);
        }

        /// <summary>
        /// Same type and exclusion tests as GetFileNamesAndLinksWithoutFilter, collecting only each
        /// anchor's outer HTML.
        /// </summary>
        public void GetFilteredFileLinksByAnchor(ArrayList alFileLinks, ArrayList alFileTypes, string sExcludeFilter)
        {
            WriteCaptureLogMessage("IE Driver method GetFilteredFileLinksByAnchor() accessed", 0);

            HTMLDocument htmlDocument = (HTMLDocument)ieMain.Document.DomDocument;
            IHTMLElementCollection htmlElementCollection = htmlDocument.all;

            foreach (IHTMLElement htmlElement in htmlElementCollection)
            {
                if (htmlElement.tagName.ToUpper().Equals("A"))
                {
                    string sOutHtml = htmlElement.outerHTML;

                    foreach (string sFileType in alFileTypes)
                    {
                        if ((sFileType != null)
                            && (sOutHtml.ToUpper().IndexOf(sFileType.ToUpper()) > 0)
                            && (sOutHtml.ToUpper().IndexOf(sExcludeFilter.ToUpper()) < 0))
                        {
                            WriteCaptureLogMessage("Found file name '" + htmlElement.outerHTML + "'", 0);
                            alFileLinks.Add(htmlElement.outerHTML);
                        }
                    }

                }
            }

            WriteCaptureLogMessage("IE Driver method GetFilteredFileLinksByAnchor() complete", 0);
        }

        /// <summary>
        /// Same type and exclusion tests, collecting only each anchor's inner HTML into
        /// alFileNames.
        /// </summary>
        public void GetFilteredFileNamesByAnchor(ArrayList alFileNames, ArrayList alFileTypes, string sExcludeFilter)
        {
            WriteCaptureLogMessage("IE Driver method GetFilteredFileNamesByAnchor() accessed", 0);

            HTMLDocument htmlDocument = (HTMLDocument)ieMain.Document.DomDocument;
            IHTMLElementCollection htmlElementCollection = htmlDocument.all;

            foreach (IHTMLElement htmlElement in htmlElementCollection)
            {
                if (htmlElement.tagName.ToUpper().Equals("A"))
                {
                    string sOutHtml = htmlElement.outerHTML;

                    foreach (string sFileType in alFileTypes)
                    {
                        if ((sFileType != null) 
                            && (sOutHtml.ToUpper().IndexOf(sFileType.ToUpper()) > 0)
                            && (sOutHtml.ToUpper().IndexOf(sExcludeFilter.ToUpper()) < 0))
                        {
                            WriteCaptureLogMessage("Found file name '" + htmlElement.innerHTML + "'", 0);
                            alFileNames.Add(htmlElement.innerHTML);
                        }
                    }

                }
            }

            WriteCaptureLogMessage("IE Driver method GetFilteredFileNamesByAnchor() complete", 0);
        }

        /// <summary>
        /// Applies the type and exclusion tests to B elements instead of anchors and adds each
        /// matching element's inner HTML.
        /// </summary>
        public void GetFilteredFileNamesByBoldText(ArrayList alFileNames, ArrayList alFileTypes, string sExcludeFilter)
        {
            WriteCaptureLogMessage("IE Driver method GetFilteredFileNamesByBoldText() accessed", 0);

            HTMLDocument htmlDocument = (HTMLDocument)ieMain.Document.DomDocument;
            IHTMLElementCollection htmlElementCollection = htmlDocument.all;

            foreach (IHTMLElement htmlElement in htmlElementCollection)
            {
                if (htmlElement.tagName.ToUpper().Equals("B"))
                {
                    string sOutHtml = htmlElement.outerHTML;

                    foreach (string sFileType in alFileTypes)
                    {
                        if ((sFileType != null) 
                            && (sOutHtml.ToUpper().IndexOf(sFileType.ToUpper()) > 0)
                            && (sOutHtml.ToUpper().IndexOf(sExcludeFilter.ToUpper()) < 0))
                        {
                            WriteCaptureLogMessage("Found file name '" + htmlElement.innerHTML + "'", 0);
                            alFileNames.Add(htmlElement.innerHTML);
                        }
                    }

                }
            }

            WriteCaptureLogMessage("IE Driver method GetFilteredFileNamesByBoldText() complete", 0);
        }

        /// <summary>
        /// Keeps anchors whose inner HTML contains both a file type and a range string, case
        /// ignored and allowed at position 0. An anchor is added once for every matching pair of
        /// type and range: "Q1 report.pdf" with types "pdf" and "report" and range "Q1" is added
        /// twice.
        /// </summary>
        public void GetFileNamesByAnchorAndRange(ArrayList alFileNames, ArrayList alFileTypes, ArrayList alRange)
        {
            WriteCaptureLogMessage("IE Driver method GetFileNamesByAnchorAndRange() accessed", 0);

            HTMLDocument htmlDocument = (HTMLDocument)ieMain.Document.DomDocument;
            IHTMLElementCollection htmlElementCollection = htmlDocument.all;

            foreach (IHTMLElement htmlElement in htmlElementCollection)
            {
                if (htmlElement.tagName.ToUpper().Equals("A"))
                {
                    string sInnerHtml = htmlElement.innerHTML;
                    foreach (string sFileType in alFileTypes)
                    {
                        if ((sFileType != null) && (sInnerHtml.ToUpper().IndexOf(sFileType.ToUpper()) >= 0))
                        {
                            foreach (string sRange in alRange)
                            {
                                if ((sRange != null) && (sInnerHtml.ToUpper().IndexOf(sRange.ToUpper()) >= 0)) 
                                {
                                    WriteCaptureLogMessage("Found file name '" + sInnerHtml + "'", 0);
                                    alFileNames.Add(sInnerHtml);
                                }
                            }
                        }
                    }
                }
            }

            WriteCaptureLogMessage("IE Driver method GetFileNamesByAnchorAndRange() complete", 0);
        }

        /// <summary>
        /// Pairs a link with a table cell that follows it in document order. An anchor whose inner
        /// HTML contains a file type sets bFoundLink and remembers its text, and any other anchor
        /// clears it; while set, each TD whose inner HTML contains a range adds the remembered
        /// text. document.all lists a parent before its children, so the link's own cell is not
        /// tested, only later ones:
        /// &lt;tr&gt;&lt;td&gt;&lt;a&gt;a.pdf&lt;/a&gt;&lt;/td&gt;&lt;td&gt;Q1&lt;/td&gt;&lt;/tr&gt;
        /// with "pdf" and "Q1" adds "a.pdf".
        /// </summary>
        public void GetFileNamesByTableAndRange(ArrayList alFileNames, ArrayList alFileTypes, ArrayList alRange)
        {
            WriteCaptureLogMessage("IE Driver method GetFileNamesByTableAndRange() accessed", 0);

            HTMLDocument htmlDocument = (HTMLDocument)ieMain.Document.DomDocument;
            IHTMLElementCollection htmlElementCollection = htmlDocument.all;
            string sOutHtml = "";
            string sInnerHtml = "";
            string sInnerText = "";
            string sCellHtml = "";
            bool bFoundLink = false;

            foreach (IHTMLElement htmlElement in htmlElementCollection)
            {
                if (htmlElement.tagName.ToUpper().Equals("A"))
                {
                    bFoundLink = false;
                    sOutHtml = htmlElement.outerHTML;
                    sInnerHtml = htmlElement.innerHTML;
                    sInnerText = htmlElement.innerText;

                    foreach (string sFileType in alFileTypes)
                    {
                        if ((sFileType != null) && (sInnerHtml.ToUpper().IndexOf(sFileType.ToUpper()) >= 0))
                        {
                            bFoundLink = true;
                        }
                    }
                }

                if (htmlElement.tagName.ToUpper().Equals("TD"))
                {
                    if (bFoundLink)
                    {
                        sOutHtml = htmlElement.outerHTML;
                        sCellHtml = htmlElement.innerHTML;

                        foreach (string sRange in alRange)
                        {
                            if ((sRange != null) && (sCellHtml.ToUpper().IndexOf(sRange.ToUpper()) >= 0))
                            {
                                // Clearing the strings keeps a cell that contains several ranges
                                // from adding the name again; bFoundLink stays set, so a further
                                // matching cell before the next anchor adds an empty string.
                                WriteCaptureLogMessage("Found file name '" + sInnerText + "'", 0);
                                alFileNames.Add(sInnerText);
                                sInnerHtml = "";
                                sInnerText = "";
                                sCellHtml = "";
                            }
                        }
                    }
                }
            }

            WriteCaptureLogMessage("IE Driver method GetFileNamesByTableAndRange() complete", 0);
        }

        /// <summary>
        /// Collects file names and download links into htFileList, keyed by file name with the href
        /// as value. Every TABLE, nested ones included, is walked through its direct TBODY, TR and
        /// TD children. A date cell matching alFileDates sets sFileId; filename and filetype cells
        /// must match a type and carry ids containing sFileId; a "View/Download" link cell
        /// containing sFileId supplies the link. All four flags must be set when the link cell
        /// comes, and all are cleared after it.
        /// </summary>
        public void GetFileNamesAndLinksFromMultiTable(ArrayList alFileDates, ArrayList alFileTypes, Hashtable htFileList)
        {
            WriteCaptureLogMessage("IE Driver method GetFileNamesAndLinksFromMultiTable() accessed", 0);

            HTMLDocument htmlDocument = (HTMLDocument)ieMain.Document.DomDocument;
            IHTMLElementCollection htmlElementCollection = htmlDocument.all;

            // These flags carry state across cells and rows; only a link cell clears them, while
            // sFileId and sFilename carry over until replaced.
            bool bFoundDate = false;
            bool bFoundFilename = false;
            bool bFoundType = false;
            bool bFoundLink = false;

            string sFilename = "";
            string sLink = "";
            string sFileId = "";

            foreach (IHTMLElement htmlElement in htmlElementCollection)
            {

                if (htmlElement.tagName.ToUpper().Equals("TABLE"))
                {
                    // children gives direct children only, so the rows of a nested table are
                    // reached when that TABLE itself comes up in document.all.
                    IHTMLElementCollection childElementCollection = (IHTMLElementCollection)htmlElement.children;
                    foreach (IHTMLElement childElement in childElementCollection)
                    {
                        if (childElement.tagName.ToUpper().Equals("TBODY"))
                        {
                            IHTMLElementCollection grandChildElementCollection = (IHTMLElementCollection)childElement.children;
                            foreach (IHTMLElement grandChildElement in grandChildElementCollection)
                            {
                                if (grandChildElement.tagName.ToUpper().Equals("TR"))
                                {
                                    IHTMLElementCollection granGrandChildElementCollection = (IHTMLElementCollection)grandChildElement.children;
                                    foreach (IHTMLElement granGrandChildElement in granGrandChildElementCollection)
                                    {
                                        if (granGrandChildElement.tagName.ToUpper().Equals("TD"))
                                        {
                                            string sOutHtml = granGrandChildElement.outerHTML;
                                            string sOuterText = granGrandChildElement.outerText;
                                            string sInnerHtml = granGrandChildElement.innerHTML;
                                            string sInnerText = granGrandChildElement.innerText;

                                            if ((sInnerHtml != null) && (sInnerText != null))
                                            {
                                                // The date cell is recognised by markup: inner HTML
                                                // starting with a span and containing "FILEDATE"
                                                // after upper-casing. The date is matched against
                                                // the cell text, case ignored.
                                                if ((sInnerHtml.ToUpper().StartsWith("<SPAN")) &&  (sInnerHtml.ToUpper().Contains("FILEDATE")))
                                                {
                                                    bFoundDate = false;

                                                    foreach (string sFileDate in alFileDates)
                                                    {
                                                        if ((sFileDate != null) && (sInnerText.ToUpper().Contains(sFileDate.ToUpper())))
                                                        {
                                                            // foreach casts every element in the cell to
                                                            // IHTMLSpanElement, so the cell must hold spans
                                                            // only; anything else throws InvalidCastException.
                                                            IHTMLElementCollection htmlElementInTdCollection = (IHTMLElementCollection)granGrandChildElement.all;
                                                            foreach (IHTMLSpanElement htmlElementInTd in htmlElementInTdCollection)
                                                            {
                                                                IHTMLElement htmlCastElementInTd = (IHTMLElement)htmlElementInTd;
                                                                // The file id is the span id up to its last
                                                                // underscore: "file17_date" gives "file17". An id
                                                                // without an underscore makes LastIndexOf return -1
                                                                // and Substring throw ArgumentOutOfRangeException;
                                                                // with several spans the last one wins.
                                                                sFileId = htmlCastElementInTd.id.Substring(0, htmlCastElementInTd.id.LastIndexOf('_'));
                                                                bFoundDate = true;
                                                            }
                                                        }
                                                    }
                                                }

                                                if ((sInnerHtml.ToUpper().StartsWith("<SPAN")) && (sInnerHtml.ToUpper().Contains("FILENAME")))
                                                {
                                                    bFoundFilename = false;

                                                    foreach (string sFileType in alFileTypes)
                                                    {
                                                        if ((sFileType != null) && (sInnerText.ToUpper().Contains(sFileType.ToUpper())))
                                                        {
                                                            IHTMLElementCollection htmlElementInTdCollection = (IHTMLElementCollection)granGrandChildElement.all;
                                                            foreach (IHTMLSpanElement htmlElementInTd in htmlElementInTdCollection)
                                                            {
                                                                IHTMLElement htmlCastElementInTd = (IHTMLElement)htmlElementInTd;
                                                                // Contains, not equality, links the spans to the
                                                                // date: with sFileId "file17", ids "file17_name" and
                                                                // "file170_name" both match.
                                                                if (htmlCastElementInTd.id.Contains(sFileId))
                                                                {
                                                                    bFoundFilename = true;
                                                                    // The whole cell text becomes the key, blanks
                                                                    // included; the type test above runs on the same
                                                                    // text, so the name must contain a file type.
                                                                    sFilename = sInnerText;
                                                                }
                                                            }
                                                        }
                                                    }
                                                }

                                                if ((sInnerHtml.ToUpper().StartsWith("<SPAN")) && (sInnerHtml.ToUpper().Contains("FILETYPE")))
                                                {
                                                    bFoundType = false;

                                                    foreach (string sFileType in alFileTypes)
                                                    {
                                                        if ((sFileType != null) && (sInnerText.ToUpper().Contains(sFileType.ToUpper())))
                                                        {
                                                            IHTMLElementCollection htmlElementInTdCollection = (IHTMLElementCollection)granGrandChildElement.all;
                                                            foreach (IHTMLSpanElement htmlElementInTd in htmlElementInTdCollection)
                                                            {
                                                                IHTMLElement htmlCastElementInTd = (IHTMLElement)htmlElementInTd;
                                                                if (htmlCastElementInTd.id.Contains(sFileId))
                                                                {
                                                                    bFoundType = true;
                                                                }
                                                            }
                                                        }
                                                    }
                                                }

                                                // A link cell is markup starting with an anchor
                                                // whose text contains "VIEW/DOWNLOAD" after
                                                // upper-casing. Reaching one closes the current
                                                // file: the check and the reset below run whether or
                                                // not the link belongs to sFileId.
                                                if ((sInnerHtml.ToUpper().StartsWith("<A")) && (sInnerText.ToUpper().Contains("VIEW/DOWNLOAD")))
                                                {
                                                    WriteCaptureLogMessage("Got to look for link", 0);
                                                    // sFileId must be non-empty and appear in the cell's
                                                    // HTML, such as in the anchor's id or href; the href
                                                    // of the last child is kept, and each child must be
                                                    // an anchor for the foreach cast.
                                                    if ((sInnerHtml.Contains(sFileId)) && (sFileId.Length > 0))
                                                    {
                                                        IHTMLElementCollection htmlElementInTdCollection = (IHTMLElementCollection)granGrandChildElement.children;
                                                        foreach (IHTMLAnchorElement htmlElementInTd in htmlElementInTdCollection)
                                                        {
                                                            sLink = htmlElementInTd.href;

                                                        }

                                                        bFoundLink = true;
                                                        WriteCaptureLogMessage("*Found the Link*", 0);
                                                    }

                                                    // All four parts were found since the last link
                                                    // cell, so the entry is added; otherwise only a log
                                                    // line is written.
                                                    if ((bFoundDate == true) && (bFoundFilename != false) && (bFoundType != false) && (bFoundLink != false))
                                                    {
                                                        WriteCaptureLogMessage("*******all components were found, add the the file!!!****** " + sFilename+"", 0);
                                                        int iSuffix =1;
                                                        // Hashtable.Add throws on a duplicate key, so the
                                                        // name is changed until it is unique. iSuffix never
                                                        // changes, so a repeat of "a.pdf" becomes "a.pdf1",
                                                        // then "a.pdf11", and so on.
                                                        while (htFileList.ContainsKey(sFilename))
                                                        {
                                                            sFilename = sFilename.Trim() + iSuffix.ToString();
                                                        }

                                                        htFileList.Add(sFilename, sLink);
                                                    }
                                                    else
                                                        WriteCaptureLogMessage("xxxxxxxxxxxdidnt find all the componentsxxxxxxxxxxxxxxxx", 0);

                                                    bFoundDate = false;
                                                    bFoundFilename = false;
                                                    bFoundType = false;
                                                    bFoundLink = false;
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }

            WriteCaptureLogMessage("IE Driver method GetFileNamesAndLinksFromMultiTable() complete", 0);
        }

        /// <summary>
        /// Frame form of GetFileNamesAndLinksFromMultiTable: the document searched is the one
        /// inside the frame named sFrameName, and each matching date, file name, type and link is
        /// also written to the capture log. The cell order, the id rule and the flag handling are
        /// the same.
        /// </summary>
        public void GetFileNamesAndLinksFromMultiTableInFrame(string sFrameName, ArrayList alFileDates, ArrayList alFileTypes, Hashtable htFileList)
        {
            WriteCaptureLogMessage("IE Driver method GetFileNamesAndLinksFromMultiTableInFrame() accessed", 0);

            IHTMLDocument2 htmlDocument2 = GetDocument2FromFrame(sFrameName);
            // Logging the frame title shows which document was reached; a frame name that does not
            // resolve makes GetDocument2FromFrame throw before this line.
            WriteCaptureLogMessage("htmlDocument2.title is " + htmlDocument2.title + "", 0);
            IHTMLElementCollection htmlElementCollection = htmlDocument2.all;

            bool bFoundDate = false;
            bool bFoundFilename = false;
            bool bFoundType = false;
            bool bFoundLink = false;

            string sFilename = "";
            string sLink = "";
            string sFileId = "";

            foreach (IHTMLElement htmlElement in htmlElementCollection)
            {

                if (htmlElement.tagName.ToUpper().Equals("TABLE"))
                {
                    IHTMLElementCollection childElementCollection = (IHTMLElementCollection)htmlElement.children;
                    foreach (IHTMLElement childElement in childElementCollection)
                    {
                        if (childElement.tagName.ToUpper().Equals("TBODY"))
                        {
                            IHTMLElementCollection grandChildElementCollection = (IHTMLElementCollection)childElement.children;
                            foreach (IHTMLElement grandChildElement in grandChildElementCollection)
                            {
                                if (grandChildElement.tagName.ToUpper().Equals("TR"))
                                {
                                    IHTMLElementCollection granGrandChildElementCollection = (IHTMLElementCollection)grandChildElement.children;
                                    foreach (IHTMLElement granGrandChildElement in granGrandChildElementCollection)
                                    {
                                        if (granGrandChildElement.tagName.ToUpper().Equals("TD"))
                                        {
                                            string sOutHtml = granGrandChildElement.outerHTML;
                                            string sOuterText = granGrandChildElement.outerText;
                                            string sInnerHtml = granGrandChildElement.innerHTML;
                                            string sInnerText = granGrandChildElement.innerText;

                                            if ((sInnerHtml != null) && (sInnerText != null))
                                            {
                                                if ((sInnerHtml.ToUpper().StartsWith("<SPAN")) && (sInnerHtml.ToUpper().Contains("FILEDATE")))
                                                {
                                                    WriteCaptureLogMessage("Got to look for the date", 0);
                                                    bFoundDate = false;

                                                    foreach (string sFileDate in alFileDates)
                                                    {
                                                        if ((sFileDate != null) && (sInnerText.ToUpper().Contains(sFileDate.ToUpper())))
                                                        {
                                                            IHTMLElementCollection htmlElementInTdCollection = (IHTMLElementCollection)granGrandChildElement.all;
                                                            foreach (IHTMLSpanElement htmlElementInTd in htmlElementInTdCollection)
                                                            {
                                                                IHTMLElement htmlCastElementInTd = (IHTMLElement)htmlElementInTd;
                                                                // Span id up to its last underscore, as in the
                                                                // main-document version; an id without an underscore
                                                                // throws here too.
                                                                sFileId = htmlCastElementInTd.id.Substring(0, htmlCastElementInTd.id.LastIndexOf('_'));
                                                                WriteCaptureLogMessage("*Found a matching date " + sFileDate + "*", 0);
                                                                WriteCaptureLogMessage("FileID is" + sFileId, 0);
                                                                bFoundDate = true;
                                                            }
                                                        }
                                                    }

                                                }

                                                if ((sInnerHtml.ToUpper().StartsWith("<SPAN")) && (sInnerHtml.ToUpper().Contains("FILENAME")))
                                                {
                                                    WriteCaptureLogMessage("Got to look for the Filename", 0);
                                                    bFoundFilename = false;

                                                    foreach (string sFileType in alFileTypes)
                                                    {
                                                        if ((sFileType != null) && (sInnerText.ToUpper().Contains(sFileType.ToUpper())))
                                                        {
                                                            IHTMLElementCollection htmlElementInTdCollection = (IHTMLElementCollection)granGrandChildElement.all;
                                                            foreach (IHTMLSpanElement htmlElementInTd in htmlElementInTdCollection)
                                                            {
                                                                IHTMLElement htmlCastElementInTd = (IHTMLElement)htmlElementInTd;
                                                                if (htmlCastElementInTd.id.Contains(sFileId))
                                                                {
                                                                    bFoundFilename = true;
                                                                    sFilename = sInnerText;
                                                                    WriteCaptureLogMessage("*Found filename " + sFilename + "*", 0);
                                                                }
                                                            }
                                                        }
                                                    }

                                                }

                                                if ((sInnerHtml.ToUpper().StartsWith("<SPAN")) && (sInnerHtml.ToUpper().Contains("FILETYPE")))
                                                {
                                                    WriteCaptureLogMessage("Got to look for the FileType", 0);
                                                    bFoundType = false;

                                                    foreach (string sFileType in alFileTypes)
                                                    {
                                                        if ((sFileType != null) && (sInnerText.ToUpper().Contains(sFileType.ToUpper())))
                                                        {
                                                            IHTMLElementCollection htmlElementInTdCollection = (IHTMLElementCollection)granGrandChildElement.all;
                                                            foreach (IHTMLSpanElement htmlElementInTd in htmlElementInTdCollection)
                                                            {
                                                                IHTMLElement htmlCastElementInTd = (IHTMLElement)htmlElementInTd;
                                                                if (htmlCastElementInTd.id.Contains(sFileId))
                                                                {
                                                                    bFoundType = true;
                                                                    WriteCaptureLogMessage("*Found matching FileType " + sFileType + "*", 0);
                                                                }
                                                            }
                                                        }
                                                    }

                                                }

                                                if ((sInnerHtml.ToUpper().StartsWith("<A")) && (sInnerText.ToUpper().Contains("VIEW/DOWNLOAD")))
                                                {
                                                    WriteCaptureLogMessage("Got to look for link", 0);
                                                    if ((sInnerHtml.Contains(sFileId)) && (sFileId.Length > 0))
                                                    {
                                                        IHTMLElementCollection htmlElementInTdCollection = (IHTMLElementCollection)granGrandChildElement.children;
                                                        foreach (IHTMLAnchorElement htmlElementInTd in htmlElementInTdCollection)
                                                        {
                                                            sLink = htmlElementInTd.href;

                                                        }

                                                        bFoundLink = true;
                                                        WriteCaptureLogMessage("*Found the Link*", 0);
                                                    }

                                                    if ((bFoundDate == true) && (bFoundFilename != false) && (bFoundType != false) && (bFoundLink != false))
                                                    {
                                                        WriteCaptureLogMessage("*******all components were found, add the the file!!!****** " + sFilename + "", 0);
                                                        int iSuffix = 1;
                                                        // Only renamed keys are trimmed: a first "a.pdf " is
                                                        // stored with its trailing blank, and a second one
                                                        // becomes "a.pdf1".
                                                        while (htFileList.ContainsKey(sFilename))
                                                        {
                                                            sFilename = sFilename.Trim() + iSuffix.ToString();
                                                        }

                                                        htFileList.Add(sFilename, sLink);
                                                    }
                                                    else
                                                        WriteCaptureLogMessage("xxxxxxxxxxxdidnt find all the componentsxxxxxxxxxxxxxxxx", 0);

                                                    bFoundDate = false;
                                                    bFoundFilename = false;
                                                    bFoundType = false;
                                                    bFoundLink = false;
                                                }

                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }

            WriteCaptureLogMessage("IE Driver method GetFileNamesAndLinksFromMultiTableInFrame() complete", 0);
        }

        /// <summary>
        /// Runs an MSHTML document command by name through execCommand on the main document, with
        /// no user interface and a null value, so only commands that need no argument fit; the
        /// command's own result is not reported.
        /// </summary>
        public void ExecuteCommand(string sCommandToExecute, bool bWait)
        {
            HTMLDocument htmlDocument = ieMain.Document.DomDocument as HTMLDocument;

            object oValueToExecute = null;

            htmlDocument.execCommand(sCommandToExecute, false, oValueToExecute);

            if (bWait)
                WaitForPage();
        }

        /// <summary>
        /// Runs script text as JavaScript in the main document's window: document.Script is that
        /// window's script object, cast to HTMLWindow2 so execScript can be called. No value comes
        /// back, so a script's result shows only through its effect on the page.
        /// </summary>
        public void ExecuteJavaScript(string ScriptToExecute, bool bWait)
        {
            HTMLDocument htmlDocument = ieMain.Document.DomDocument as HTMLDocument;
            HTMLWindow2 htmlWindow2 = htmlDocument.Script as HTMLWindow2;

            htmlWindow2.execScript( ScriptToExecute, "javascript");

            if (bWait)
                WaitForPage();
        }

        /// <summary>
        /// Same as ExecuteJavaScript, reaching the window through parentWindow instead of Script.
        /// </summary>
        public void ExecuteJavaScript2(string ScriptToExecute, bool bWait)
        {
            HTMLDocument htmlDocument = ieMain.Document.DomDocument as HTMLDocument;
            HTMLWindow2 htmlWindow2 = htmlDocument.parentWindow as HTMLWindow2;

            htmlWindow2.execScript(ScriptToExecute, "javascript");

            if (bWait)
                WaitForPage();
        }

        /// <summary>
        /// Different contract: ScriptToExecute is the name of a global function, not script text.
        /// InvokeMember calls it on the window's script object through late binding, with no
        /// arguments, and drops any value it returns; "refreshGrid" calls window.refreshGrid().
        /// </summary>
        public void ExecuteJavaScript3(string ScriptToExecute, bool bWait)
        {
            HTMLDocument htmlDocument = ieMain.Document.DomDocument as HTMLDocument;
            object oHtmlWindow = htmlDocument.Script;

            oHtmlWindow.GetType().InvokeMember( ScriptToExecute, System.Reflection.BindingFlags.InvokeMethod, null, oHtmlWindow, null);

            if (bWait)
                WaitForPage();
        }

        /// <summary>
        /// Resolves a frame or iframe by name or id in the main document and returns the document
        /// loaded inside it: the frame element is cast to IWebBrowser2, whose Document is the
        /// frame's own document. Only one level is searched. Each frame method calls this anew, so
        /// it always sees the frame's current page. A missing frame makes the Document access throw
        /// NullReferenceException.
        /// </summary>
        private IHTMLDocument2 GetDocument2FromFrame(string sFrameName)
        {
            IHTMLDocument2 htmlDocument2 = (IHTMLDocument2)ieMain.Document.DomDocument;
            
            HTMLFrameBase htmlFrame = (HTMLFrameBase)htmlDocument2.all.item(sFrameName, 0);

            IWebBrowser2 ieBrowser = (IWebBrowser2)htmlFrame;
            htmlDocument2 = (IHTMLDocument2)ieBrowser.Document;

            return (htmlDocument2);
        }

        /// <summary>
        /// Same frame resolution, starting from the given document instead of the main one;
        /// ClickLinkInSubFrame chains it after GetDocument2FromFrame to reach a frame inside a
        /// frame.
        /// </summary>
        private IHTMLDocument2 GetDocument2FromFrameDocument(String sFrameName, IHTMLDocument2 htmlDomDocument)
        {
            IHTMLDocument2 htmlDocument2 = htmlDomDocument;
            HTMLFrameBase htmlFrame = (HTMLFrameBase)htmlDocument2.all.item(sFrameName, 0);

            IWebBrowser2 ieBrowser = (IWebBrowser2)htmlFrame;
            htmlDocument2 = (IHTMLDocument2)ieBrowser.Document;

            return (htmlDocument2);
        }

        /// <summary>
        /// Walks down a frame path, looking each name up in the document reached so far: ["outer",
        /// "inner"] returns the document of frame inner inside frame outer. An empty list returns
        /// the main document itself.
        /// </summary>
        private IHTMLDocument2 GetDocument2FromFrameList(ArrayList alFrameList)
        {
            IHTMLDocument2 htmlDocument2 = (IHTMLDocument2)ieMain.Document.DomDocument;

            foreach (string sFrameName in alFrameList)
            {
                HTMLFrameBase htmlFrame = (HTMLFrameBase)htmlDocument2.all.item(sFrameName, 0);
                IWebBrowser2 ieBrowser = (IWebBrowser2)htmlFrame;
                htmlDocument2 = (IHTMLDocument2)ieBrowser.Document;
            }

            return (htmlDocument2);
        }

        /// <summary>
        /// GetElement for a frame: the first item named sElementName in that frame's document, cast
        /// to HTMLInputElement, null if absent.
        /// </summary>
        private HTMLInputElement GetElementInFrame(string sFrameName, string sElementName)
        {
            WriteCaptureLogMessage("IE Driver method GetElementInFrame() accessed", 0);

            IHTMLDocument2 htmlDocument2 = GetDocument2FromFrame(sFrameName);

            WriteCaptureLogMessage("IE Driver method GetElementInFrame() complete", 0);

            return ((HTMLInputElement)htmlDocument2.all.item(sElementName, 0));
        }

        private HTMLInputElement GetElementByIndexInFrame(string sFrameName, string sElementName, int iElementIndex)
        {
            WriteCaptureLogMessage("IE Driver method GetElementInFrame() accessed", 0);

            IHTMLDocument2 htmlDocument2 = GetDocument2FromFrame(sFrameName);

            WriteCaptureLogMessage("IE Driver method GetElementInFrame() complete", 0);

            // The index is passed as a number: the position among the items of that name.
            return ((HTMLInputElement)htmlDocument2.all.item(sElementName, iElementIndex));
        }

        /// <summary>
        /// Frame form of ClickButton. The URL saved for the recovery is the main document's, so a
        /// button that only reloads the frame leaves it unchanged, and a timed-out wait then leads
        /// to a second click rather than a refresh.
        /// </summary>
        public bool ClickButtonInFrame(string sFrameName, string sButtonName, bool bWait)
        {
            WriteCaptureLogMessage("IE Driver method ClickButtonInFrame() accessed", 0);

            HTMLInputElement htmlElement = GetElementInFrame(sFrameName, sButtonName);
            string sOriginalUrl = GetLocationUrl();
            WriteCaptureLogMessage("Original URL is " + sOriginalUrl + "", 0);

            WriteCaptureLogMessage("Setting active button in frame  '" + sButtonName + "'", 0);
            htmlElement.setActive();

            WriteCaptureLogMessage("Clearing attributes for button '" + sButtonName + "'", 0);
            htmlElement.clearAttributes();

            WriteCaptureLogMessage("Clicking on button '" + sButtonName + "'", 0);
            htmlElement.click();

            if (bWait)
                WaitForPageForInputElementClick(sOriginalUrl, htmlElement);

            WriteCaptureLogMessage("IE Driver method ClickButtonInFrame() complete", 0);

            return (true);
        }

        /// <summary>
        /// Walks the items named sButtonName in the frame by index, 0, 1, 2 and so on, until one
        /// has a value equal to sButtonValue, case included, or the index passes the last item and
        /// the lookup gives null. Only the first match is clicked, the frame is resolved again for
        /// every index, and the result tells whether a button was clicked.
        /// </summary>
        public bool ClickButtonWithValueInFrame(string sFrameName, string sButtonName, string sButtonValue, bool bWait)
        {
            WriteCaptureLogMessage("IE Driver method ClickButtonWithValueInFrame() accessed", 0);

            int iElementIndex = 0;
            bool bFound = false;
            string sOriginalUrl = GetLocationUrl();
            WriteCaptureLogMessage("Original URL is " + sOriginalUrl + "", 0);

            HTMLInputElement htmlElement = GetElementByIndexInFrame(sFrameName, sButtonName, iElementIndex);

            while( (htmlElement != null) && (!bFound) )
            {
                if (htmlElement.value.Equals(sButtonValue))
                {
                    WriteCaptureLogMessage("Setting active button '" + sButtonName + "' with value '" + sButtonValue + "'", 0);
                    htmlElement.setActive();

                    WriteCaptureLogMessage("Clearing attributes for button '" + sButtonName + "' with value '" + sButtonValue + "'", 0);
                    htmlElement.clearAttributes();

                    WriteCaptureLogMessage("Clicking on button '" + sButtonName + "' with value '" + sButtonValue + "'", 0);
                    htmlElement.click();

                    if (bWait)
                        WaitForPageForInputElementClick(sOriginalUrl, htmlElement);
    
                    bFound = true;
                }

                // The next item is fetched even after a match; the loop then ends on bFound.
                iElementIndex++;
                htmlElement = GetElementByIndexInFrame(sFrameName, sButtonName, iElementIndex);
            }

            WriteCaptureLogMessage("IE Driver method ClickButtonWithValueInFrame() complete", 0);

            return (bFound);
        }

        /// <summary>
        /// As ClickButtonWithValueInFrame, with the extra rule that the button's outer HTML
        /// contains sButtonText, case ignored, which separates buttons that share a name and a
        /// value through any other attribute or text they differ in.
        /// </summary>
        public bool ClickButtonWithValueAndTextInFrame(string sFrameName, string sButtonName, string sButtonValue, string sButtonText, bool bWait)
        {
            WriteCaptureLogMessage("IE Driver method ClickButtonWithValueAndTextInFrame() accessed", 0);

            int iElementIndex = 0;
            bool bFound = false;
            string sOriginalUrl = GetLocationUrl();
            WriteCaptureLogMessage("Original URL is " + sOriginalUrl + "", 0);

            HTMLInputElement htmlElement = GetElementByIndexInFrame(sFrameName, sButtonName, iElementIndex);

            while ((htmlElement != null) && (!bFound))
            {
                if ( (htmlElement.value.Equals(sButtonValue)) && (htmlElement.outerHTML.ToUpper().IndexOf(sButtonText.ToUpper()) >= 0) )
                {
                    WriteCaptureLogMessage("Setting active button '" + sButtonName + "' with value '" + sButtonValue + "' and text '" + sButtonText + "'", 0);
                    htmlElement.setActive();

                    WriteCaptureLogMessage("Clearing attributes for button '" + sButtonName + "' with value '" + sButtonValue + "' and text '" + sButtonText + "'", 0);
                    htmlElement.clearAttributes();

                    WriteCaptureLogMessage("Clicking on button '" + sButtonName + "' with value '" + sButtonValue + "' and text '" + sButtonText + "'", 0);
                    htmlElement.click();

                    if (bWait)
                        WaitForPageForInputElementClick(sOriginalUrl, htmlElement);

                    bFound = true;
                }

                iElementIndex++;
                htmlElement = GetElementByIndexInFrame(sFrameName, sButtonName, iElementIndex);
            }

            WriteCaptureLogMessage("IE Driver method ClickButtonWithValueAndTextInFrame() complete", 0);

            return (bFound);
        }

        /// <summary>
        /// Searches the frame's anchors by outer HTML as ClickLink does and returns whether one was
        /// clicked. As with ClickButtonInFrame, the URL saved for the recovery is the main
        /// document's.
        /// </summary>
        public bool ClickLinkInFrame(string sFrameName, string sLinkName, bool bWait)
        {
            WriteCaptureLogMessage("IE Driver method ClickLinkInFrame() accessed", 0);

            bool bFound = false;

            IHTMLDocument2 htmlDocument2 = GetDocument2FromFrame(sFrameName);
            IHTMLElementCollection htmlElementCollection = htmlDocument2.all;
            string sOriginalUrl = GetLocationUrl();
            WriteCaptureLogMessage("Original URL is " + sOriginalUrl + "", 0);

            WriteCaptureLogMessage("Searching for link '" + sLinkName + "' in frame '" + sFrameName + "'", 0);

            // As in ClickLink, only the first matching anchor in the frame is clicked; the click
            // may load another page.
            foreach (IHTMLElement htmlElement in htmlElementCollection)
            {
                if (htmlElement.tagName.ToUpper().Equals("A"))
                {
                    string sOuterHtml = htmlElement.outerHTML;

                    if (sOuterHtml.ToUpper().IndexOf(sLinkName.ToUpper()) >= 0)
                    {
                        WriteCaptureLogMessage("Link found, clicking link '" + sLinkName + "' in frame '" + sFrameName + "'", 0);
                        System.Threading.Thread.Sleep(3000);

                        htmlElement.click();

                        if (bWait)
                        { 
                            WaitForPageForElementClick(sOriginalUrl, htmlElement);
                            System.Threading.Thread.Sleep(2000);
                        }

                        bFound = true;
                        break;
                    }
                }
            }

            if (!bFound)
            {
                WriteCaptureLogMessage("Link '" + sLinkName + "' not found in frame '" + sFrameName + "'", 0);
            }

            WriteCaptureLogMessage("IE Driver method ClickLinkInFrame() complete", 0);

            return (bFound);
        }

        /// <summary>
        /// Clicks a link in frame sFrameChild inside frame sFrameParent. No logging, pauses or
        /// wait: the call returns as soon as the click is made, with the result of
        /// ClickLinkInDocument2.
        /// </summary>
        public bool ClickLinkInSubFrame(string sFrameParent, string sFrameChild, string sLinkName)
        {
            IHTMLDocument2 htmlDocument2 = GetDocument2FromFrame(sFrameParent);
            IHTMLDocument2 htmlDocument = GetDocument2FromFrameDocument(sFrameChild, htmlDocument2);

            return (ClickLinkInDocument2(sLinkName, htmlDocument) );
        }

        /// <summary>
        /// Clicks the first anchor in the given document whose outer HTML contains sLinkName, case
        /// ignored, and returns false when none does; it accepts a document from any source, such
        /// as GetIeDocumentFromHwnd.
        /// </summary>
        public bool ClickLinkInDocument2(string sLinkName, IHTMLDocument2 htmlDocument)
        {
            IHTMLElementCollection htmlElementCollection = htmlDocument.all;

            foreach (IHTMLElement htmlElement in htmlElementCollection)
            {
                if (htmlElement.tagName.ToUpper().Equals("A"))
                {
                    string sOuterHtml = htmlElement.outerHTML;

                    if (sOuterHtml.ToUpper().IndexOf(sLinkName.ToUpper()) >= 0)
                    {
                        htmlElement.click();
                        return (true);
                    }
                }
            }

            return (false);
        }

        /// <summary>
        /// Clicks the first IMG in the frame whose outer HTML contains sImageId, case ignored, so
        /// the text can match the id, the src or any other attribute: "logo" matches &lt;img
        /// src="/img/logo.gif"&gt;. Pauses, wait and result follow ClickLinkInFrame.
        /// </summary>
        public bool ClickImageInFrame(string sFrameName, string sImageId, bool bWait)
        {
            WriteCaptureLogMessage("IE Driver method ClickImageInFrame() accessed", 0);

            bool bFound = false;

            IHTMLDocument2 htmlDocument2 = GetDocument2FromFrame(sFrameName);
            IHTMLElementCollection htmlElementCollection = htmlDocument2.all;
            string sOriginalUrl = GetLocationUrl();
            WriteCaptureLogMessage("Original URL is " + sOriginalUrl + "", 0);

            WriteCaptureLogMessage("Searching for image '" + sImageId + "' in frame '" + sFrameName + "'", 0);

            foreach (IHTMLElement htmlElement in htmlElementCollection)
            {
                if (htmlElement.tagName.ToUpper().Equals("IMG"))
                {
                    string sOuterHtml = htmlElement.outerHTML;

                    if (sOuterHtml.ToUpper().IndexOf(sImageId.ToUpper()) >= 0)
                    {
                        WriteCaptureLogMessage("Image found, clicking image '" + sImageId + "' in frame '" + sFrameName + "'", 0);
                        System.Threading.Thread.Sleep(3000);

                        htmlElement.click();

                        if (bWait)
                        {
                            WaitForPageForElementClick(sOriginalUrl, htmlElement);
                            System.Threading.Thread.Sleep(2000);
                        }

                        bFound = true;
                        break;
                    }
                }
            }

            if (!bFound)
            {
                WriteCaptureLogMessage("Image '" + sImageId + "' not found in frame '" + sFrameName + "'", 0);
            }

            WriteCaptureLogMessage("IE Driver method ClickImageInFrame() complete", 0);

            return (bFound);
        }

        /// <summary>
        /// Frame form of ClickCheckbox: every INPUT in the frame whose outer HTML contains the
        /// name, case-sensitive, is clicked, with an optional wait and pause after each.
        /// </summary>
        public void ClickCheckBoxInFrame(string sFrameName, string sCheckBoxName, bool bWait)
        {
            WriteCaptureLogMessage("IE Driver method ClickCheckBoxInFrame() accessed", 0);

            IHTMLDocument2 htmlDocument2 = GetDocument2FromFrame(sFrameName);
            IHTMLElementCollection htmlElementCollection = htmlDocument2.all;

            foreach (IHTMLElement htmlElement in htmlElementCollection)
            {
                if (htmlElement.tagName.Equals("INPUT"))
                {
                    string sOuterHtml = htmlElement.outerHTML;

                    if (sOuterHtml.IndexOf(sCheckBoxName) > 0)
                    {
                        WriteCaptureLogMessage("Found check box '" + sOuterHtml + "' in frame '" + sFrameName + "', clicking it", 0);

                        htmlElement.click();

                        if (bWait)
                        {
                            WaitForPage();
                            System.Threading.Thread.Sleep(2000);
                        }
                    }
                }
            }

            WriteCaptureLogMessage("IE Driver method ClickCheckBoxInFrame() complete", 0);
        }

        /// <summary>
        /// Frame form of SetEditBoxValue: the first item of that name or id in the frame is focused
        /// and given the value; a missing item throws at focus.
        /// </summary>
        public void SetEditBoxInFrame(string sFrameName, string sEditBoxName, string sValue)
        {
            WriteCaptureLogMessage("IE Driver method SetEditBoxInFrame() accessed", 0);

            IHTMLDocument2 htmlDocument2 = GetDocument2FromFrame(sFrameName);

            HTMLInputElement htmlInputElement = (HTMLInputElement)htmlDocument2.all.item(sEditBoxName, 0);

            WriteCaptureLogMessage("Setting focus on edit box '" + sEditBoxName + "' in frame '" + sFrameName + "'", 0);
            htmlInputElement.focus();

            WriteCaptureLogMessage("Setting value '" + sValue + "' on edit box '" + sEditBoxName + "'", 0);
            htmlInputElement.value = sValue;

            WriteCaptureLogMessage("IE Driver method SetEditBoxInFrame() complete", 0);
        }

        /// <summary>
        /// Frame form of ClickAndSetEditBox; the click runs before the value is assigned.
        /// </summary>
        public void ClickAndSetEditBoxInFrame(string sFrameName, string sEditBoxName, string sValue)
        {
            WriteCaptureLogMessage("IE Driver method ClickAndSetEditBoxInFrame() accessed", 0);

            IHTMLDocument2 htmlDocument2 = GetDocument2FromFrame(sFrameName);

            HTMLInputElement htmlInputElement = (HTMLInputElement)htmlDocument2.all.item(sEditBoxName, 0);

            WriteCaptureLogMessage("Clicking edit box '" + sEditBoxName + "' in frame '" + sFrameName + "'", 0);
            htmlInputElement.click();

            WriteCaptureLogMessage("Setting value '" + sValue + "' on edit box '" + sEditBoxName + "'", 0);
            htmlInputElement.value = sValue;

            WriteCaptureLogMessage("IE Driver method ClickAndSetEditBoxInFrame() complete", 0);
        }

        /// <summary>
        /// Sets a field in a nested frame reached through alFrameList, with no focus, click or
        /// logging.
        /// </summary>
        public void SetEditBoxInFrameList(ArrayList alFrameList, string sEditBoxName, string sValue)
        {
            IHTMLDocument2 htmlDocument2 = GetDocument2FromFrameList(alFrameList);
            HTMLInputElement htmlInputElement = (HTMLInputElement)htmlDocument2.all.item(sEditBoxName, 0);
            htmlInputElement.value = sValue;
        }

        /// <summary>
        /// Frame form of SetDropBoxValue with the same option-discarding passes; the frame document
        /// is resolved again at the start of every pass, so each pass sees the frame's current
        /// options.
        /// </summary>
        public bool SetDropBoxInFrame(string sFrameName, string sDropBoxName, string sSelectValue, bool bWait)
        {
            WriteCaptureLogMessage("IE Driver method SetDropBoxValue() accessed", 0);

            bool bForever = true;
            bool bFound = false;
            while (bForever)
            {
                IHTMLDocument2 htmlDocument2 = GetDocument2FromFrame(sFrameName);
                IHTMLElementCollection htmlElementCollection = htmlDocument2.all;

                bFound = false;
                foreach (IHTMLElement htmlElement in htmlElementCollection)
                {
                    if ((htmlElement.tagName.ToUpper().Equals("OPTION"))
                        && (htmlElement.outerHTML.ToUpper().IndexOf(" SELECTED") > 0)
                        && (htmlElement.parentElement.outerHTML.ToUpper().IndexOf(sDropBoxName.ToUpper()) > 0))
                    {
                        bFound = true;

                        if (htmlElement.innerText.Trim().ToUpper().StartsWith(sSelectValue.Trim().ToUpper()))
                        {
                            WriteCaptureLogMessage("Found option '" + sSelectValue + "' for drop box '" + sDropBoxName + "'", 0);
                            WriteCaptureLogMessage("IE Driver method SelectDropBoxValue() complete", 0);

                            return (true);
                        }
                        else
                        {
                            if (htmlElement.innerText.Trim().Length == 0)
                            {
                                bFound = false;
                                break;
                            }

                            htmlElement.outerText = "";
                        }
                    }
                }

                if (!bFound)
                {
                    WriteCaptureLogMessage("Could not find option '" + sSelectValue + "' for drop box '" + sDropBoxName + "'", 0);
                    WriteCaptureLogMessage("IE Driver method SetDropBoxValue() complete", 0);

                    return (false);
                }
            }

            WriteCaptureLogMessage("IE Driver method SetDropBoxValue() complete", 0);

            return (false);
        }

        /// <summary>
        /// Frame form of SubmitFormByName. The recovery compares the main document's URL, so a
        /// submit that only reloads the frame counts as an unchanged URL and, after a timeout, the
        /// form is submitted again.
        /// </summary>
        public bool SubmitFormInFrame(string sFrameName, string sFormName, bool bWait)
        {
            WriteCaptureLogMessage("IE Driver method SubmitFormInFrame() accessed", 0);

            IHTMLDocument2 htmlDocument2 = GetDocument2FromFrame(sFrameName);
            IHTMLFormElement htmlForm = (IHTMLFormElement)htmlDocument2.all.item(sFormName, 0);
            string sOriginalUrl = GetLocationUrl();
            WriteCaptureLogMessage("Original URL is " + sOriginalUrl + "", 0);

            WriteCaptureLogMessage("Submitting form '" + sFormName + "' in frame '" + sFrameName + "'", 0);
            htmlForm.submit();

            if (bWait)
            { 
                WaitForPageForFormElementSubmit(sOriginalUrl, htmlForm);
                System.Threading.Thread.Sleep(2000);
            }

            WriteCaptureLogMessage("IE Driver method SubmitFormInFrame() complete", 0);

            return (true);
        }

        /// <summary>
        /// Submits the first FORM in the frame whose outer HTML contains sFormContents, case
        /// ignored; the URL is read only once a form is found, just before submit. Returns whether
        /// a form was submitted.
        /// </summary>
        public bool SubmitFormInFrameByContents(string sFrameName, string sFormContents, bool bWait)
        {
            WriteCaptureLogMessage("IE Driver method SubmitFormInFrameByContents() accessed", 0);

            bool bFound = false;
            IHTMLDocument2 htmlDocument2 = GetDocument2FromFrame(sFrameName);
            IHTMLElementCollection htmlElementCollection = htmlDocument2.all;

            foreach (IHTMLElement htmlElement in htmlElementCollection)
            {
                if (htmlElement.tagName.ToUpper().Equals("FORM"))
                {
                    string sFormHtml = htmlElement.outerHTML;

                    // IndexOf > 0 misses contents only at position 0, which is always the "<" of
                    // the form's tag. Only the first matching form is submitted.
                    if (sFormHtml.ToUpper().IndexOf(sFormContents.ToUpper()) > 0)
                    {
                        IHTMLFormElement htmlForm = (IHTMLFormElement)htmlElement;
                        string sOriginalUrl = GetLocationUrl();
                        WriteCaptureLogMessage("Original URL is " + sOriginalUrl + "", 0);

                        WriteCaptureLogMessage("Submitting form containing '" + sFormContents + "' in frame '" + sFrameName + "'", 0);
                        htmlForm.submit();

                        if (bWait)
                        {
                            WaitForPageForFormElementSubmit(sOriginalUrl, htmlForm);
                            System.Threading.Thread.Sleep(2000);
                        }

                        bFound = true;
                        break;
                    }
                }
            }

            WriteCaptureLogMessage("IE Driver method SubmitFormInFrameByContents() complete", 0);

            return (bFound);
        }

        /// <summary>
        /// Submits the form named sFormName in the nested frame reached through alFrameList, then
        /// optionally runs the form recovery and a 2-second pause; returns true once submit has
        /// been called.
        /// </summary>
        public bool SubmitFormInFrameList(ArrayList alFrameList, string sFormName, bool bWait)
        {
            WriteCaptureLogMessage("IE Driver method SubmitFormInFrameList() accessed", 0);

            IHTMLDocument2 htmlDocument2 = GetDocument2FromFrameList(alFrameList);
            IHTMLFormElement htmlForm = (IHTMLFormElement)htmlDocument2.all.item(sFormName, 0);
            string sOriginalUrl = GetLocationUrl();
            WriteCaptureLogMessage("Original URL is " + sOriginalUrl + "", 0);

            WriteCaptureLogMessage("Submitting form '" + sFormName + "'", 0);
            htmlForm.submit();

            if (bWait)
            {
                WaitForPageForFormElementSubmit(sOriginalUrl, htmlForm);
                System.Threading.Thread.Sleep(2000);
            }

            WriteCaptureLogMessage("IE Driver method SubmitFormInFrameList() complete", 0);

            return (true);
        }

        /// <summary>
        /// Same case-insensitive text search as CheckPageForMessage within one frame's document; it
        /// scans every element even after a hit, so the result is the same but the time is that of
        /// a full scan.
        /// </summary>
        public bool CheckFrameForMessage(string sFrameName, string sMessage)
        {
            WriteCaptureLogMessage("IE Driver method CheckFrameForMessage() accessed", 0);

            bool bFound = false;
            IHTMLDocument2 htmlDocument2 = GetDocument2FromFrame(sFrameName);
            IHTMLElementCollection htmlElementCollection = htmlDocument2.all;

            WriteCaptureLogMessage("Searching for message string '" + sMessage + "' in frame '" + sFrameName + "'", 0);

            foreach (IHTMLElement htmlElement in htmlElementCollection)
            {
                if ((htmlElement.innerText != null) && (htmlElement.innerText.ToUpper().IndexOf(sMessage.ToUpper()) >= 0))
                {
                    bFound = true;
                }
            }

            if (bFound)
            {
                WriteCaptureLogMessage("Message string '" + sMessage + "' was found in frame '" + sFrameName + "'", 0);
            }
            else
            {
                WriteCaptureLogMessage("Message string '" + sMessage + "' was not found in frame '" + sFrameName + "'", 0);
            }

            WriteCaptureLogMessage("IE Driver method CheckFrameForMessage() complete", 0);

            return (bFound);
        }

        /// <summary>
        /// Returns the text of the first TD that follows, in document order, a B whose text
        /// contains sBoldText, case ignored. The cell holding the bold text comes before it in
        /// document.all and is not chosen, so
        /// &lt;tr&gt;&lt;td&gt;&lt;b&gt;Total&lt;/b&gt;&lt;/td&gt;&lt;td&gt;42&lt;/td&gt;&lt;/tr&gt;
        /// gives "42". No such pair gives "".
        /// </summary>
        public string GetTableDataAfterBoldTextInFrame(string sFrameName, string sBoldText)
        {
            WriteCaptureLogMessage("IE Driver method GetTableDataAfterBoldTextInFrame() accessed", 0);

            bool bFound = false;
            string sReturnString = "";

            IHTMLDocument2 htmlDocument2 = GetDocument2FromFrame(sFrameName);
            IHTMLElementCollection htmlElementCollection = htmlDocument2.all;

            WriteCaptureLogMessage("Searching for bold text '" + sBoldText + "' in frame '" + sFrameName + "'", 0);

            foreach (IHTMLElement htmlElement in htmlElementCollection)
            {
                if (htmlElement.tagName.ToUpper().Equals("B"))
                {
                    string sInnerText = htmlElement.innerText;

                    if ((sInnerText != null) && (sInnerText.ToUpper().IndexOf(sBoldText.ToUpper()) >= 0))
                    {
                        WriteCaptureLogMessage("Found bold text '" + sInnerText + "' in frame '" + sFrameName + "'", 0);

                        bFound = true;
                    }
                }

                if (htmlElement.tagName.ToUpper().Equals("TD"))
                {
                    if (bFound)
                    {
                        sReturnString = htmlElement.innerText;
                        WriteCaptureLogMessage("Found table data '" + sReturnString + "' in frame '" + sFrameName + "'", 0);
                        break;
                    }
                }
            }

            WriteCaptureLogMessage("IE Driver method GetTableDataAfterBoldTextInFrame() complete", 0);

            return (sReturnString);
        }

        /// <summary>
        /// Frame form of CreateHtmlFileFromDocument: writes the frame body's inner HTML, creating
        /// or overwriting sFilePathName.
        /// </summary>
        public void CreateHtmlFileFromDocumentInFrame(string sFrameName, string sFilePathName)
        {
            WriteCaptureLogMessage("IE Driver method CreateHtmlFileFromDocument() accessed", 0);

            IHTMLDocument2 htmlDocument2 = GetDocument2FromFrame(sFrameName);

            StreamWriter sw = new StreamWriter(sFilePathName);
            sw.Write(htmlDocument2.body.innerHTML);
            sw.Close();

            WriteCaptureLogMessage("IE Driver method CreateHtmlFileFromDocument() complete", 0);
        }

        /// <summary>
        /// Frame form of CreateTextFileFromDocument: writes the frame body's rendered text,
        /// creating or overwriting sFilePathName.
        /// </summary>
        public void CreateTextFileFromDocumentInFrame(string sFrameName, string sFilePathName)
        {
            WriteCaptureLogMessage("IE Driver method CreateTextFileFromDocumentInFrame() accessed", 0);

            IHTMLDocument2 htmlDocument2 = GetDocument2FromFrame(sFrameName);

            StreamWriter sw = new StreamWriter(sFilePathName);
            sw.Write(htmlDocument2.body.innerText);
            sw.Close();

            WriteCaptureLogMessage("IE Driver method CreateTextFileFromDocumentInFrame() complete", 0);
        }

        /// <summary>
        /// Frame form of GetExactFileNames: a type found after position 0 of an anchor's outer HTML
        /// adds its inner HTML, once per matching type.
        /// </summary>
        public void GetExactFileNamesInFrame(string sFrameName, ArrayList alFileNames, ArrayList alFileTypes)
        {
            WriteCaptureLogMessage("IE Driver method GetExactFileNamesInFrame() accessed", 0);

            IHTMLDocument2 htmlDocument2 = GetDocument2FromFrame(sFrameName);
            IHTMLElementCollection htmlElementCollection = htmlDocument2.all;

            foreach (IHTMLElement htmlElement in htmlElementCollection)
            {
                if (htmlElement.tagName.ToUpper().Equals("A"))
                {
                    string sOutHtml = htmlElement.outerHTML;

                    foreach (string sFileType in alFileTypes)
                    {
                        if ((sFileType != null) && (sOutHtml.ToUpper().IndexOf(sFileType.ToUpper()) > 0))
                        {
                            WriteCaptureLogMessage("Found file name '" + htmlElement.innerHTML + "'", 0);
                            alFileNames.Add(htmlElement.innerHTML);
                        }
                    }
                }
            }

            WriteCaptureLogMessage("IE Driver method GetExactFileNamesInFrame() complete", 0);
        }

        /// <summary>
        /// Frame form of GetFileNamesByTableAndRange, with the same pairing of a link with later
        /// cells and the same clearing after each hit.
        /// </summary>
        public void GetFileNamesByTableAndRangeInFrame(string sFrameName, ArrayList alFileNames, ArrayList alFileTypes, ArrayList alRange)
        {
            WriteCaptureLogMessage("IE Driver method GetFileNamesByTableAndRangeInFrame() accessed", 0);

            IHTMLDocument2 htmlDocument2 = GetDocument2FromFrame(sFrameName);
            IHTMLElementCollection htmlElementCollection = htmlDocument2.all;
            string sOutHtml = "";
            string sInnerHtml = "";
            string sInnerText = "";
            string sCellHtml = "";
            bool bFoundLink = false;

            foreach (IHTMLElement htmlElement in htmlElementCollection)
            {
                if (htmlElement.tagName.ToUpper().Equals("A"))
                {
                    bFoundLink = false;
                    sOutHtml = htmlElement.outerHTML;
                    sInnerHtml = htmlElement.innerHTML;
                    sInnerText = htmlElement.innerText;

                    foreach (string sFileType in alFileTypes)
                    {
                        if ((sFileType != null) && (sInnerHtml.ToUpper().IndexOf(sFileType.ToUpper()) >= 0))
                        {
                            bFoundLink = true;
                        }
                    }
                }

                if (htmlElement.tagName.ToUpper().Equals("TD"))
                {
                    if (bFoundLink)
                    {
                        sOutHtml = htmlElement.outerHTML;
                        sCellHtml = htmlElement.innerHTML;

                        foreach (string sRange in alRange)
                        {
                            if ((sRange != null) && (sCellHtml.ToUpper().IndexOf(sRange.ToUpper()) >= 0))
                            {
                                WriteCaptureLogMessage("Found file name '" + sInnerText + "'", 0);
                                alFileNames.Add(sInnerText);
                                sInnerHtml = "";
                                sInnerText = "";
                                sCellHtml = "";
                            }
                        }
                    }
                }
            }

            WriteCaptureLogMessage("IE Driver method GetFileNamesByTableAndRangeInFrameInFrame() complete", 0);
        }

         /// <summary>
         /// Pairs file names with cell ids in a frame. A TD whose outer HTML contains a file type
         /// stores its id in sFileId; each anchor containing a type adds its inner HTML to
         /// alFileNames and the current sFileId to alFileIds, keeping the lists parallel. A cell's
         /// HTML includes the anchor inside it and comes first in document.all, so a link gets its
         /// own cell's id; an anchor outside any matching cell gets the last id seen.
         /// </summary>
         public void GetFileNamesAndIdsFromTableDataInFrame(string sFrameName, ArrayList alFileNames, ArrayList alFileIds, ArrayList alFileTypes)
        {
            WriteCaptureLogMessage("IE Driver method GetFileNamesAndIdsFromTableDataInFrame() accessed", 0);

            IHTMLDocument2 htmlDocument2 = GetDocument2FromFrame(sFrameName);
            IHTMLElementCollection htmlElementCollection = htmlDocument2.all;
            string sFileId = "";

            foreach (IHTMLElement htmlElement in htmlElementCollection)
            {
                if (htmlElement.tagName.ToUpper().Equals("TD"))
                {
                    string sOutHtml = htmlElement.outerHTML;

                    foreach (string sFileType in alFileTypes)
                    {
                        if ((sFileType != null) && (sOutHtml.ToUpper().IndexOf(sFileType.ToUpper()) >= 0))
                        {
                            WriteCaptureLogMessage("Found file id '" + htmlElement.id + "'", 0);
                            sFileId = htmlElement.id;
                        }
                    }
                }

                if (htmlElement.tagName.ToUpper().Equals("A"))
                {
                    string sOutHtml = htmlElement.outerHTML;

                    foreach (string sFileType in alFileTypes)
                    {
                        if ((sFileType != null) && (sOutHtml.ToUpper().IndexOf(sFileType.ToUpper()) >= 0))
                        {
                            WriteCaptureLogMessage("Found file name '" + htmlElement.innerHTML + "'", 0);
                            alFileNames.Add(htmlElement.innerHTML);
                            alFileIds.Add(sFileId);
                        }
                    }
                }
            }

            WriteCaptureLogMessage("IE Driver method GetFileNamesAndIdsFromTableDataInFrame() complete", 0);
         }
      
        /// <summary>
        /// Runs script text in the frame's own window, so the frame's functions and variables are
        /// in scope; the optional wait watches the main control.
        /// </summary>
        public void ExecuteJavaScriptInFrame(string sFrameName, string ScriptToExecute, bool bWait)
        {
            IHTMLDocument2 htmlDocument2 = GetDocument2FromFrame(sFrameName);
            HTMLWindow2 htmlWindow2 = htmlDocument2.Script as HTMLWindow2;

            htmlWindow2.execScript(ScriptToExecute, "javascript");

            if (bWait)
                WaitForPage();
        }

        /// <summary>
        /// Sends the file through a WebClient, a separate HTTP client from the browser control;
        /// WebClient.UploadFile sends it with POST, and the server's response is not kept.
        /// </summary>
        public void UploadFile(string sUri, string sFilePath)
        {
            WebClient client = new WebClient();
            client.UploadFile(sUri, sFilePath);
        }

        /// <summary>
        /// Downloads sUri to sFilePath with a new WebClient, overwriting an existing file; failures
        /// surface as exceptions from WebClient.
        /// </summary>
        public void DownloadFile(string sUri, string sFilePath)
        {
            WebClient client = new WebClient();
            client.DownloadFile(sUri, sFilePath);
        }

        /// <summary>
        /// Registers the user name and password for Basic authentication on sUri, so WebClient
        /// answers a Basic challenge from that address with them.
        /// </summary>
        public void DownloadFile(string sUri, string sFilePath, string sUsername, string sPassword)
        {
            WebClient client = new WebClient();
            NetworkCredential netCredential = new NetworkCredential(sUsername, sPassword);
            CredentialCache credentialCache = new CredentialCache();
            credentialCache.Add(new System.Uri(sUri), "Basic", netCredential);
            client.Credentials = credentialCache;
            client.DownloadFile(sUri, sFilePath);
        }

        /// <summary>
        /// Streams the response into the file in 256-byte chunks with HttpWebRequest. Timeout gives
        /// the request 10 000 ms to produce a response, and FileMode.Create creates or overwrites
        /// sFilePath; after an error, a partly written file stays on disk.
        /// </summary>
        public void DownloadFileAlternate(string sUri, string sFilePath)
        {
            HttpWebRequest  request;
            HttpWebResponse response = null;
            FileStream fs = null;
            try
            {
                request = (HttpWebRequest) WebRequest.Create(sUri);
                request.Timeout = 10000;
                request.AllowWriteStreamBuffering = false;
                response = (HttpWebResponse) request.GetResponse();
                Stream s = response.GetResponseStream();
                fs = new FileStream(sFilePath, FileMode.Create);
                byte[] buf = new byte[256];
                // Read returns 0 only at the end of the stream, which ends the copy; each shorter
                // read is written with its own count cnt.
                int cnt = s.Read(buf, 0, buf.Length);
                while (cnt > 0)
                {
                    fs.Write(buf, 0, cnt);
                    cnt = s.Read(buf, 0, buf.Length);
                }
                fs.Close();
                s.Close();
                response.Close();

            }
            catch (Exception)
            {
                // The file and the response (with its stream) are closed on any error.
                if (fs != null)
                    fs.Close();
                if (response != null)
                    response.Close();
                // A bare throw rethrows the original exception with its stack trace.
                throw;
            }
        }


        /// <summary>
        /// Looks through the windows listed by ShellWindows, which are separate from this control,
        /// for one whose LocationName contains sTitle, case ignored. There is no break, so when
        /// several match the last one listed is returned; with none, null.
        /// </summary>
        public SHDocVw.WebBrowser GetIeBrowserInterfaceByTitle(string sTitle)
        {
            WriteCaptureLogMessage("IE Driver method GetIeBrowserInterfaceByTitle() accessed", 0);

            SHDocVw.WebBrowser ieBrowser = null;
            SHDocVw.ShellWindows shellWindows = new SHDocVw.ShellWindowsClass();
            foreach (SHDocVw.WebBrowser browser in shellWindows)
            { 
                string sLocationName = browser.LocationName;

                if (sLocationName.ToUpper().IndexOf(sTitle.ToUpper()) >= 0)
                {
                    ieBrowser = browser;
                }
            }

            WriteCaptureLogMessage("IE Driver method GetIeBrowserInterfaceByTitle() complete", 0);

            return (ieBrowser);
        }

        /// <summary>
        /// Closes the window chosen by GetIeBrowserInterfaceByTitle with Quit and reports whether
        /// one was found; with several matches only the last listed is closed.
        /// </summary>
        public bool CheckForAndCloseNewIeWindow( string sTitle )
        {
            WriteCaptureLogMessage("IE Driver method CheckForAndCloseNewIeWindow() accessed", 0);

            bool bSuccess = false;
            SHDocVw.WebBrowser ieBrowser = GetIeBrowserInterfaceByTitle(sTitle);

            if (ieBrowser != null)
            {
                WriteCaptureLogMessage("Obtained interface to IE session '" + ieBrowser.LocationURL + "'", 0);

                ieBrowser.Quit();
                bSuccess = true;
            }

            WriteCaptureLogMessage("IE Driver method CheckForAndCloseNewIeWindow() complete", 0);
            
            return (bSuccess);
        }

        /// <summary>
        /// Saves the body text of that window's page to sFilePathName, creating or overwriting it,
        /// and then closes the window; the cast requires the window to hold an HTML document.
        /// </summary>
        public bool CreateTextFileFromNewIeWindow(string sTitle, string sFilePathName)
        {
            WriteCaptureLogMessage("IE Driver method CreateTextFileFromNewIeWindow() accessed", 0);

            bool bSuccess = false;
            SHDocVw.WebBrowser ieBrowser = GetIeBrowserInterfaceByTitle(sTitle);

            if (ieBrowser != null)
            {
                WriteCaptureLogMessage("Obtained interface to IE session '" + ieBrowser.LocationURL + "'", 0);

                HTMLDocument htmlDocument = (HTMLDocument)ieBrowser.Document;
                using (StreamWriter sw = new StreamWriter(sFilePathName))
                    sw.Write(htmlDocument.body.innerText);

                ieBrowser.Quit();
                bSuccess = true;
            }

            WriteCaptureLogMessage("IE Driver method CreateTextFileFromNewIeWindow() complete", 0);

            return (bSuccess);
        }

        /// <summary>
        /// Gets the HTML document of an Internet Explorer window from its native handle, for
        /// windows this control does not own. A registered message named WM_HTML_GETOBJECT is sent
        /// with a 1000 ms timeout that also gives up on a hung window, and a non-zero result is
        /// turned into IHTMLDocument2 by ObjectFromLresult. IntPtr.Zero returns null without
        /// sending anything or logging.
        /// </summary>
        public IHTMLDocument2 GetIeDocumentFromHwnd(IntPtr hWnd)
        {
            try
            {
                uint gMsg = 0;

                UIntPtr lRes = UIntPtr.Zero;
                IHTMLDocument2 htmlDocument2 = null;

                if (hWnd != IntPtr.Zero)
                {
                    gMsg = NativeWin32.RegisterWindowMessage("WM_HTML_GETOBJECT");

                    NativeWin32.SendMessageTimeout(
                        hWnd,
                        gMsg,
                        IntPtr.Zero,
                        IntPtr.Zero,
                        NativeWin32.SMTO_ABORTIFHUNG,
                        1000,
                        out lRes);

                    if (lRes != UIntPtr.Zero)
                    {
                        htmlDocument2 = (IHTMLDocument2)NativeWin32.ObjectFromLresult(
                            lRes,
                            typeof(IHTMLDocument2).GUID,
                            IntPtr.Zero);
                    }

                    if (htmlDocument2 == null)
                    {
                        // Any failure is logged and null is returned; the callers below then
                        // give an empty page or click nothing.
                        throw new System.Runtime.InteropServices.COMException("Unable to cast an object of type IHTMLDocument");
                    }
                }

                return htmlDocument2;
            }
            catch (Exception ex)
            {
                WriteCaptureLogMessage("GetIeDocumentFromHwnd() " + ex.Message, 0);
                return (null);
            }
        }

        /// <summary>
        /// Inner HTML of the body of that window's document, or "" when no document could be
        /// obtained.
        /// </summary>
        public string GetInnerHtmlFromHwnd(IntPtr hWnd)
        {
            IHTMLDocument2 htmlDocument2 = GetIeDocumentFromHwnd(hWnd);
            return ((htmlDocument2 == null) ? "" : htmlDocument2.body.innerHTML);
        }

        /// <summary>
        /// Clicks whichever element is active in that window's document; nothing happens when no
        /// document was obtained.
        /// </summary>
        public void ClickActiveElementFromHwnd(IntPtr hWnd)
        {
            IHTMLDocument2 htmlDocument2 = GetIeDocumentFromHwnd(hWnd);
            if (htmlDocument2 != null)
                htmlDocument2.activeElement.click();
        }
    }
}
