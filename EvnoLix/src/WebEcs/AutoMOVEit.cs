/*
 * Drives three kinds of file-transfer dialogs by sending Win32 window messages: a download-actions
 * options dialog, an upload wizard and a download wizard. Each class starts a one-second timer in
 * its constructor, and each tick hands a title-matching callback to SearchForIeProcess. When a
 * window title matches, the callback stops the timer and runs a fixed, sleep-paced sequence that
 * finds child controls by class and caption and sends them clicks or text. Results are stored in
 * Boolean fields that callers read through accessor methods once the timer thread has finished the
 * sequence.
 */
using System;
using System.IO;
using System.Threading;
using System.Collections;
using System.Timers;
using IeDriver = WebEcs.WebDriver;

namespace WebEcs
{
    /// <summary>
    /// Answers the options dialog by choosing Ask and then OK; it needs no input beyond the shared
    /// base and driver set in the constructor.
    /// </summary>
    public class AutoMOVEitOptions : AutoDialog
    {
        public const System.String sOptionsDialogTitle   = "Edit Default Download Actions";
        public const System.String sAskButton            = "Ask";

        /// <summary>
        /// Polls every second from construction until a matching window is seen; nothing else
        /// starts it again.
        /// </summary>
        private System.Timers.Timer SearchTimer;

        /// <summary>
        /// The base and driver must be set before the timer starts, because the first tick can
        /// already use webBase to log.
        /// </summary>
        public AutoMOVEitOptions(WebEcsBase setWebEcsBase, IeDriver setIeDriver)
        {
            SetWebEcsBase(setWebEcsBase);
            SetIeDriver(setIeDriver);
            InitializeTimer();
        }

        private void InitializeTimer()
        {
            this.SearchTimer = new System.Timers.Timer();
            this.SearchTimer.Elapsed += new System.Timers.ElapsedEventHandler(OnTimerAutomateOptionsDialog);
            // System.Timers.Timer raises Elapsed on a thread-pool thread and repeats by default,
            // so the search runs every 1000 ms until Stop is called.
            this.SearchTimer.Interval = 1000;
            this.SearchTimer.Start();
        }

        /// <summary>
        /// Each tick enumerates windows again, so a dialog that opens late is still found on a
        /// later tick.
        /// </summary>
        private void OnTimerAutomateOptionsDialog(System.Object oSource, System.Timers.ElapsedEventArgs argElapsedEvent)
        {
            SearchForIeProcess(new EnumThreadWindowsProc(SearchForMoveItOptionsDialog));
        }

        /// <summary>
        /// Window enumeration callback: every path returns true, so the enumeration always goes on
        /// to the remaining windows.
        /// </summary>
        private bool SearchForMoveItOptionsDialog(System.IntPtr hWnd, System.IntPtr lParam)
        {
            NativeWin32.STRINGBUFFER sbDialogTitle;
            // The title is read with a 256-character limit; longer titles are cut, which is
            // harmless here because only the start of the title is compared.
            NativeWin32.GetWindowText(hWnd, out sbDialogTitle, 256);
            System.String sDialogTitle = sbDialogTitle.szText;

            // Untitled windows are skipped at once, as they can never match the expected title.
            if (sDialogTitle.Length == 0)
            {
                return true;
            }
            // A prefix match is used, so a title that has extra text after the expected one still
            // counts.
            if (sDialogTitle.StartsWith(sOptionsDialogTitle))
            {
                // Stopping first keeps later ticks from starting a second automation while this
                // one sleeps through its steps.
                SearchTimer.Stop();
                webBase.WriteCaptureFile("Automating MOVEit options dialog...", 0);
                AutomateMoveItOptionsDialog();
                webBase.WriteCaptureFile("MOVEit automation complete for options dialog", 0);
            }
            return true;
        }

        /// <summary>
        /// Returns true only when the dialog and both the Ask and OK buttons are found; a missing
        /// control or an exception gives false, and the exception is logged.
        /// </summary>
        private bool AutomateMoveItOptionsDialog()
        {
            try
            {
                IntPtr hOptionsDialog   = System.IntPtr.Zero;
                IntPtr hAskButton       = System.IntPtr.Zero;
                IntPtr hOkButton        = System.IntPtr.Zero;

                //Find the dialog handle
                hOptionsDialog = NativeWin32.FindWindowEx(IntPtr.Zero, IntPtr.Zero, null, AutoMOVEitOptions.sOptionsDialogTitle);

                // FindWindowEx with a zero parent searches top-level windows for this exact title,
                // so unlike the prefix test above, a title with extra text is not found here.
                if (!hOptionsDialog.Equals(System.IntPtr.Zero))
                {
                    // find buttons to click
                    hAskButton = NativeWin32.FindWindowEx(hOptionsDialog, System.IntPtr.Zero, null, AutoMOVEitOptions.sAskButton);
                    // Both buttons are looked up by caption among the dialog's children before
                    // anything is clicked, so no click is sent unless both exist.
                    hOkButton = NativeWin32.FindWindowEx(hOptionsDialog, System.IntPtr.Zero, null, sOkButton);

                    if (!hAskButton.Equals(System.IntPtr.Zero) && !hOkButton.Equals(System.IntPtr.Zero))
                    {
                        // The dialog is brought to the front before the mouse messages are sent to
                        // its buttons.
                        BringWindowToForeground(hOptionsDialog);

                        //ask button
                        NativeWin32.SendMessage(hAskButton, NativeWin32.WM_LBUTTONDOWN, 0, 0);
                        // A button control acts when the mouse is released, so the down and up
                        // messages together make one click.
                        NativeWin32.SendMessage(hAskButton, NativeWin32.WM_LBUTTONUP, 0, 0);
                        // The pause lets the dialog process the Ask choice before OK is pressed.
                        Thread.Sleep(500);

                        //ok button
                        NativeWin32.SendMessage(hOkButton, NativeWin32.WM_LBUTTONDOWN, 0, 0);
                        NativeWin32.SendMessage(hOkButton, NativeWin32.WM_LBUTTONUP, 0, 0);
                        // After OK the dialog is expected to close; if it still exists, the block
                        // below clicks both buttons again through WM_COMMAND.
                        Thread.Sleep(500);

                        //other way to click ok, since the one above may not work in vista
                        if (NativeWin32.IsWindow(hOptionsDialog))
                        {
                            // WM_COMMAND with BN_CLICKED and the button handle in lParam tells the
                            // dialog a button was clicked; the control id given here has to match
                            // the id of that button in the dialog.
                            NativeWin32.SendMessage(hOptionsDialog, NativeWin32.WM_COMMAND, MakeWParam(1012, NativeWin32.BN_CLICKED), hAskButton);
                            Thread.Sleep(500);
                            // IDOK is the standard dialog id for the OK command, sent in the same
                            // order as before: Ask first, then OK.
                            NativeWin32.SendMessage(hOptionsDialog, NativeWin32.WM_COMMAND, MakeWParam(NativeWin32.IDOK,      NativeWin32.BN_CLICKED), hOkButton);
                            Thread.Sleep(500);
                        }
                        return true;
                    }
                }
                return false;
            }
            catch (System.Exception exError)
            {
                webBase.WriteExceptionError("AutomateMoveItOptionsDialog()", exError);
                return false;
            }
        }
    }

    /// <summary>
    /// Adds every file in one directory to the upload wizard's list, steps through the wizard,
    /// waits for the transfer result and deletes each file it added once the transfer succeeds. The
    /// timer callback drives it, and the outcome is exposed through the three accessor methods.
    /// </summary>
    public class AutoMOVEitUpload : AutoDialog
    {
        /// <summary>
        /// Used only as a title prefix when windows are enumerated; the full title that matched is
        /// then used to find the window.
        /// </summary>
        public const System.String sMoveItUploadSearch           = "MOVEit Upload Wizard";
        public const System.String sMoveItUploadDialog           = "MOVEit Upload Wizard - Upload to";
        public const System.String sSelectFileDialog             = "Select a file to add to the upload list";
        public const System.String sUploadAsZipButton            = "Upload all files as one .zip ";
        /// <summary>
        /// Both status texts are searched for by exact caption, so the two spaces after the first
        /// full stop are part of the match.
        /// </summary>
        public const System.String sUploadSuccessMessage         = "Transfer complete.  Integrity verified on all files.";
        public const System.String sTransferFailedMessage        = "Transfer failed.";
        public const System.String sAddFileButton                = "Add File";
        public const System.String sNextButton                   = "Next >";

        /// <summary>
        /// Every file in this directory is uploaded; no name filter is applied.
        /// </summary>
        private System.String             sUploadDirectory       = "";
        private System.String             sUploadFileName        = "";
        private System.Timers.Timer       SearchTimer;
        /// <summary>
        /// Holds the short names, not full paths, of files added to the list;
        /// RemoveUploadedFilesFromDirectory compares directory entries against these names.
        /// </summary>
        private System.Collections.ArrayList alFilesUploaded     = new System.Collections.ArrayList();
        /// <summary>
        /// Holds the result of the whole upload sequence; it stays false until a matching wizard
        /// window has been handled.
        /// </summary>
        private Boolean                   bUploadSuccess;
        /// <summary>
        /// Set only when the success text is seen; with bWizardFailure this tells a real success
        /// apart from the two-minute timeout.
        /// </summary>
        private Boolean                   bWizardSuccess;
        private Boolean                   bWizardFailure;
        /// <summary>
        /// Counts the files added in this run and is used only in the log line.
        /// </summary>
        private Int32                     iFilesUploaded         = 0;

        /// <summary>
        /// The timer starts at the end of the constructor, so all fields are set before the first
        /// tick can read them.
        /// </summary>
        public AutoMOVEitUpload(WebEcsBase setWebEcsBase, IeDriver setIeDriver, string sUploadDirectoryIn, string sUploadFileNameIn)
        {
            SetWebEcsBase(setWebEcsBase);
            SetIeDriver(setIeDriver);
            this.sUploadDirectory = sUploadDirectoryIn;
            this.sUploadFileName = sUploadFileNameIn;
            InitializeTimer();
        }

        /// <summary>
        /// Reads as false both before the wizard is found and after a failed run, so a caller must
        /// know by other means whether the automation has finished.
        /// </summary>
        public Boolean WizardUploadAutomationSuccess()
        {
            return this.bUploadSuccess;
        }

        /// <summary>
        /// True only if the success text appeared within the polling window of
        /// AutomateMoveItCheckForUploadSuccess.
        /// </summary>
        public Boolean WizardUploadSuccessMessageSeen()
        {
            return this.bWizardSuccess;
        }

        /// <summary>
        /// True only if the failure text appeared before the success text or the timeout.
        /// </summary>
        public Boolean WizardUploadFailureMessageSeen()
        {
            return this.bWizardFailure;
        }
        
        /// <summary>
        /// Same one-second polling as the options class; it ends when the wizard title is first
        /// seen.
        /// </summary>
        private void InitializeTimer()
        {
            this.SearchTimer = new System.Timers.Timer();
            this.SearchTimer.Elapsed += new System.Timers.ElapsedEventHandler(OnTimerAutomateFileUpload);
            this.SearchTimer.Interval = 1000;
            this.SearchTimer.Start();
        }
        
        /// <summary>
        /// Runs on a timer thread, so all automation below runs off the thread that created the
        /// object.
        /// </summary>
        private void OnTimerAutomateFileUpload(System.Object oSource, System.Timers.ElapsedEventArgs argElapsedEvent)
        {
            SearchForIeProcess(new EnumThreadWindowsProc(SearchForMoveItUploadDialog));
        }

        /// <summary>
        /// Every path returns true, so the enumeration always goes on to the remaining windows,
        /// even after the wizard has been handled.
        /// </summary>
        private bool SearchForMoveItUploadDialog(System.IntPtr hWnd, System.IntPtr lParam)
        {
            NativeWin32.STRINGBUFFER sbDialogTitle;
            NativeWin32.GetWindowText(hWnd, out sbDialogTitle, 256);
            System.String sDialogTitle  = sbDialogTitle.szText;

            if (sDialogTitle.Length == 0)
            {
                return true;
            }
            // The wizard title carries extra text after the prefix, so the full title read here is
            // passed on and used for the exact-match search.
            if (sDialogTitle.StartsWith(sMoveItUploadSearch))
            {
                // Stopping first matters most here, as the sequence below can take more than two
                // minutes.
                SearchTimer.Stop();
                webBase.WriteCaptureFile("Automating MOVEit for file upload...", 0);
                // The result is stored in a field because this method's own return value only
                // steers the window enumeration.
                bUploadSuccess = AutomateMoveItForUploadMain(sDialogTitle);
                webBase.WriteCaptureFile("MOVEit automation complete for uploading", 0);
            }
            return true;
        }

        /// <summary>
        /// Runs the wizard in a fixed order: fill the list, Next, Next, wait for the result, OK,
        /// then delete the uploaded files. Each step runs only if the one before it returned true.
        /// Files are deleted only when the result check returns true.
        /// </summary>
        private Boolean AutomateMoveItForUploadMain(System.String sDialogTitle)
        {
            IntPtr hUploadDialog    = System.IntPtr.Zero;
            Int32  iLoop            = 0;

            webBase.WriteCaptureFile("Getting a handle to MOVEit file upload dialog '" + sDialogTitle + "'", 4);
            // First waits one second, then up to 10 more one-second retries, so the window has
            // about 11 seconds to appear.
            Thread.Sleep(1000);
            //Find the upload dialog handle
            hUploadDialog = NativeWin32.FindWindowEx(IntPtr.Zero, IntPtr.Zero, null, sDialogTitle);
            // iLoop counts retries: after 10 failed searches the loop ends and the handle is still
            // zero.
            while (hUploadDialog.Equals(System.IntPtr.Zero) && (iLoop < 10))
            {
                Thread.Sleep(1000);
                hUploadDialog = NativeWin32.FindWindowEx(IntPtr.Zero, IntPtr.Zero, null, sDialogTitle);
                iLoop++;
            }

            if (!hUploadDialog.Equals(System.IntPtr.Zero))
            {
                webBase.WriteCaptureFile("MOVEit upload dialog '" + sDialogTitle + "' found", 4);
                Thread.Sleep(1000);
                // A true result only means the Add File button existed; a file whose select dialog
                // could not be driven is skipped without making this false.
                if (AutomateMoveItAddFilesToList(hUploadDialog))
                {
                    Thread.Sleep(2000);
                    // Next is pressed twice with two-second gaps; the second press finds the
                    // button again in case the page has changed.
                    if (AutomateMoveItClickNextButton(hUploadDialog))
                    {
                        Thread.Sleep(2000);
                        if (AutomateMoveItClickNextButton(hUploadDialog))
                        {
                            Thread.Sleep(2000);
                            // This returns true both on the success text and on the two-minute
                            // timeout, so in both cases OK is clicked and the files are deleted.
                            if (AutomateMoveItCheckForUploadSuccess(hUploadDialog))
                            {
                                Thread.Sleep(2000);
                                AutomateMoveItClickOkButton(hUploadDialog);
                                Thread.Sleep(2000);
                                RemoveUploadedFilesFromDirectory();
                                return true;
                            }
                            else
                            {
                                // On a reported failure or an error, OK is still clicked to close
                                // the wizard, but the files stay in the directory.
                                Thread.Sleep(2000);
                                AutomateMoveItClickOkButton(hUploadDialog);
                                return false;
                            }
                        }
                    }
                }
                // Reached when any step before the result check fails; the wizard is left as it
                // was.
                webBase.WriteCaptureFile("MOVEit Upload Wizard automation failed, or was incomplete", 4);
                return false;
            }
            else
            {
                webBase.WriteCaptureFile("Could not get a handle to MOVEit file upload dialog '" + sDialogTitle + "'", 4);
                return false;
            }
        }

        /// <summary>
        /// For each file in the directory, presses Add File, then drives the select-file dialog
        /// that opens to enter the full path. Returns true when the Add File button exists, even if
        /// the directory is empty or some files were not added; returns false when the button is
        /// missing or an exception is thrown, for example when the directory does not exist.
        /// </summary>
        private Boolean AutomateMoveItAddFilesToList(IntPtr hDialog)
        {
            try
            {
                IntPtr              hAddFileButton      = System.IntPtr.Zero;
                System.IO.DirectoryInfo DirectoryToProcess;
                System.IO.FileInfo[]    FilesToProcess;
                System.String           sUploadFile;

                webBase.WriteCaptureFile("Looking for Button 'Add File'", 4);
                // The search is narrowed to button-class children with this exact caption.
                hAddFileButton = NativeWin32.FindWindowEx(hDialog, System.IntPtr.Zero, CLASS_ATOM_BUTTON, sAddFileButton);
                if (!hAddFileButton.Equals(System.IntPtr.Zero))
                {
                    webBase.WriteCaptureFile("Button 'Add File' found", 4);
                    //Get all files from given directory (loop)
                    DirectoryToProcess = new System.IO.DirectoryInfo(this.sUploadDirectory);
                    // The array is taken once, so files added to the directory during the loop are
                    // not uploaded in this run.
                    FilesToProcess = DirectoryToProcess.GetFiles("*");
                    foreach (System.IO.FileInfo aFile in FilesToProcess)
                    {
                        // automate the MOVEit wizard for the file upload
                        NativeWin32.PostMessage(hDialog, NativeWin32.WM_COMMAND, MakeWParam(215, NativeWin32.BN_CLICKED) ,hAddFileButton);
                        // The full path is entered in the select dialog, so the dialog's current
                        // folder does not matter.
                        sUploadFile = aFile.FullName;
                        webBase.WriteCaptureFile("Need to upload file from '" + sUploadFile + "'", 4);
                        // PostMessage returns without waiting, so this pause gives the select
                        // dialog time to open before the search for it.
                        Thread.Sleep(2000);
                        // Only files whose select dialog was driven through are recorded; those
                        // alone are deleted later.
                        if (AutomateMoveItSelectFileDialog(sUploadFile))
                        {
                            // The short name is stored; two files with the same name in different
                            // folders could not both come from one directory, so names are unique
                            // here.
                            alFilesUploaded.Add(aFile.Name);
                            webBase.WriteCaptureFile("Added file '" + aFile.Name + "' to MOVEit upload list", 4);
                            this.iFilesUploaded++;
                            webBase.WriteCaptureFile("Upload list contains " + this.iFilesUploaded + " files", 4);
                        }
                    }
                    return true;
                }
                else
                {
                    webBase.WriteCaptureFile("Button 'Add File' NOT found", 4);
                    return false;
                }
            }
            catch (System.Exception exError)
            {
                webBase.WriteExceptionError("Cannot automate add files to list", exError);
                return false;
            }
        }

        /// <summary>
        /// Finds the top-level select-file dialog (first try plus up to 10 one-second retries),
        /// puts the path into it and confirms with Open. Returns true only when both inner steps
        /// succeed.
        /// </summary>
        private Boolean AutomateMoveItSelectFileDialog(System.String sUploadFile)
        {
            try
            {
                IntPtr hSelectDialog    = System.IntPtr.Zero;
                Int32  iLoop            = 0;

                webBase.WriteCaptureFile("Looking for Dialog 'Select a file to add to the upload list'", 4);
                // A zero parent means top-level windows are searched, and the title has to match
                // exactly.
                hSelectDialog = NativeWin32.FindWindowEx(IntPtr.Zero, IntPtr.Zero, null, sSelectFileDialog);
                while (hSelectDialog.Equals(System.IntPtr.Zero) && (iLoop < 10))
                {
                    Thread.Sleep(1000);
                    hSelectDialog = NativeWin32.FindWindowEx(IntPtr.Zero, IntPtr.Zero, null, sSelectFileDialog);
                    iLoop++;
                }

                if (!hSelectDialog.Equals(System.IntPtr.Zero))
                {
                    webBase.WriteCaptureFile("Dialog 'Select a file to add to the upload list' found", 4);
                    // The path is set before Open is pressed; pressing Open first would confirm
                    // whatever the box held before.
                    if (AutomateMoveItSetUploadFile(sUploadFile, hSelectDialog))
                    {
                        if (AutomateMoveItClickOpenButton(hSelectDialog))
                        {
                            return true;
                        }
                    }
                }
                webBase.WriteCaptureFile("Dialog 'Select a file to add to the upload list' NOT found", 4);
                return false;
            }
            catch (System.Exception exError)
            {
                webBase.WriteExceptionError("Cannot automate select file dialog", exError);
                return false;
            }
        }

        /// <summary>
        /// Writes the file path into the dialog's first ComboBoxEx32 child whose text is empty;
        /// returns false if there is none.
        /// </summary>
        private Boolean AutomateMoveItSetUploadFile(System.String sUploadFile, IntPtr hDialog)
        {
            try
            {
                IntPtr hUploadComboBox  = System.IntPtr.Zero;

                webBase.WriteCaptureFile("Looking for List Combo Box '" + CLASS_ATOM_COMBO_BOX_EX32 + "'", 4);
                // An empty caption is given, so only a combo box with empty text matches.
                hUploadComboBox = NativeWin32.FindWindowEx(hDialog, System.IntPtr.Zero, CLASS_ATOM_COMBO_BOX_EX32, "");
                if (!hUploadComboBox.Equals(System.IntPtr.Zero))
                {
                    webBase.WriteCaptureFile("File upload list box found", 4);
                    // WM_SETTEXT replaces the whole text of the control with the path, without
                    // typing it.
                    NativeWin32.SendMessage(hUploadComboBox, NativeWin32.WM_SETTEXT, 0, sUploadFile);
                    return true;
                }
                else
                {
                    webBase.WriteCaptureFile("File upload list box NOT found", 4);
                    return false;
                }
            }
            catch (System.Exception exError)
            {
                webBase.WriteExceptionError("Cannot automate set upload file", exError);
                return false;
            }
        }

        /// <summary>
        /// Confirms the select dialog with IDOK, naming the found button in lParam; returns false
        /// if no such button is found.
        /// </summary>
        private Boolean AutomateMoveItClickOpenButton(IntPtr hDialog)
        {
            try
            {
                IntPtr hOpenButton      = System.IntPtr.Zero;
                NativeWin32.STRINGBUFFER    sbButton;

                webBase.WriteCaptureFile("Looking for Button '&Open'", 4);
                hOpenButton = NativeWin32.FindWindowEx(hDialog, System.IntPtr.Zero, CLASS_ATOM_BUTTON, sOpenButton);
                // The caption of the first match is read back; if no button was found the handle
                // is zero, the text is empty and IndexOf gives -1.
                NativeWin32.GetWindowText(hOpenButton, out sbButton, 256);
                System.String sButton   = sbButton.szText;
                // When "read" occurs after the first character of that caption, the first match is
                // not used.
                if (sButton.IndexOf("read") > 0)
                {
                    // Passing the first match as the child-after handle makes FindWindowEx return
                    // the next sibling with the same class and caption.
                    hOpenButton = NativeWin32.FindWindowEx(hDialog, hOpenButton, CLASS_ATOM_BUTTON, sOpenButton);
                }
                if (!hOpenButton.Equals(System.IntPtr.Zero))
                {
                    webBase.WriteCaptureFile("Button '&Open' found", 4);
                    // IDOK with BN_CLICKED is sent to the dialog itself, with the found
                    // button as lParam, so the dialog acts as if Open were clicked.
                    NativeWin32.SendMessage(hDialog, NativeWin32.WM_COMMAND, MakeWParam(NativeWin32.IDOK, NativeWin32.BN_CLICKED), hOpenButton);
                    return true;
                }
                else
                {
                    webBase.WriteCaptureFile("Button '&Open' NOT found", 4);
                    return false;
                }
            }
            catch (System.Exception exError)
            {
                webBase.WriteExceptionError("Cannot automate click open button", exError);
                return false;
            }
        }

        /// <summary>
        /// Presses Next by sending WM_COMMAND to the dialog with this control id and the button
        /// handle; returns false if the button is missing.
        /// </summary>
        private Boolean AutomateMoveItClickNextButton(IntPtr hDialog)
        {
            try
            {
                IntPtr hNextButton      = System.IntPtr.Zero;

                webBase.WriteCaptureFile("Looking for Button 'Next >'", 4);
                // The button is looked up again on each call, as the wizard's controls can change
                // between pages.
                hNextButton = NativeWin32.FindWindowEx(hDialog, System.IntPtr.Zero, CLASS_ATOM_BUTTON, sNextButton);
                if (!hNextButton.Equals(System.IntPtr.Zero))
                {
                    webBase.WriteCaptureFile("Button 'Next >' found", 4);
                    // SendMessage waits until the dialog has handled the command, and the caller
                    // then still pauses before the next step.
                    NativeWin32.SendMessage(hDialog, NativeWin32.WM_COMMAND, MakeWParam(207, NativeWin32.BN_CLICKED), hNextButton);
                    return true;
                }
                else
                {
                    webBase.WriteCaptureFile("Button 'Next >' NOT found", 4);
                    return false;
                }
            }
            catch (System.Exception exError)
            {
                webBase.WriteExceptionError("Cannot automate click next button", exError);
                return false;
            }
        }

        private Boolean AutomateMoveItSetZipOption(IntPtr hDialog)
        {
            try
            {
                IntPtr hUploadZipButton = System.IntPtr.Zero;

                webBase.WriteCaptureFile("Looking for Radio Button 'Upload all files as one .zip '", 4);
                hUploadZipButton = NativeWin32.FindWindowEx(hDialog, System.IntPtr.Zero, CLASS_ATOM_BUTTON, sUploadAsZipButton);
                if (!hUploadZipButton.Equals(System.IntPtr.Zero))
                {
                    webBase.WriteCaptureFile("Radio button 'Upload all files as one .zip ' found", 4);
                    NativeWin32.SendMessage(hUploadZipButton, NativeWin32.WM_LBUTTONDOWN, 0, 0);
                    NativeWin32.SendMessage(hUploadZipButton, NativeWin32.WM_LBUTTONUP, 0, 0);
                    return true;
                }
                else
                {
                    webBase.WriteCaptureFile("Radio button 'Upload all files as one .zip ' NOT found", 4);
                    return false;
                }
            }
            catch (System.Exception exError)
            {
                webBase.WriteExceptionError("Cannot automate set zip option", exError);
                return false;
            }
        }

        /// <summary>
        /// Polls once a second for up to 120 seconds, about two minutes, for either status text
        /// among the dialog's children. Success returns true, failure returns false, and the
        /// timeout also returns true with neither flag set.
        /// </summary>
        private Boolean AutomateMoveItCheckForUploadSuccess(IntPtr hDialog)
        {
            try
            {
                IntPtr hSuccessMessage  = System.IntPtr.Zero;
                IntPtr hFailureMessage  = System.IntPtr.Zero;
                Int32  iLoop            = 0;

                webBase.WriteCaptureFile("Looking for message 'Transfer complete.  Integrity verified on all files.' for success", 4);
                webBase.WriteCaptureFile("Looking for message 'Transfer failed.' for failure", 4);
                // The sleep comes before each search, so even an immediate result is seen only
                // after one second.
                while (iLoop < 120)
                {
                    Thread.Sleep(1000);
                    // The success text is checked first, so if both texts were ever present the
                    // success path wins.
                    hSuccessMessage = NativeWin32.FindWindowEx(hDialog, System.IntPtr.Zero, null, sUploadSuccessMessage);
                    if (!hSuccessMessage.Equals(System.IntPtr.Zero))
                    {
                        webBase.WriteCaptureFile("Message 'Transfer complete.  Integrity verified on all files.' found, file upload was successful", 4);
                        this.bWizardSuccess = true;
                        return true;
                    }
                    hFailureMessage = NativeWin32.FindWindowEx(hDialog, System.IntPtr.Zero, null, sTransferFailedMessage);
                    if (!hFailureMessage.Equals(System.IntPtr.Zero))
                    {
                        webBase.WriteCaptureFile("Message 'Transfer failed.' found, file upload failed", 4);
                        this.bWizardFailure = true;
                        return false;
                    }
                    iLoop++;
                }
                // A timeout counts as success, because the success text may not be shown at all.
                webBase.WriteCaptureFile("Did not see success message, option may be disabled, did not see failure", 4);
                return true;
            }
            catch (System.Exception exError)
            {
                webBase.WriteExceptionError("Cannot automate check for upload success", exError);
                return false;
            }
        }

        /// <summary>
        /// Closes the result page with WM_COMMAND using this control id; returns false if no OK
        /// button is found.
        /// </summary>
        private Boolean AutomateMoveItClickOkButton(IntPtr hDialog)
        {
            try
            {
                IntPtr hOkButton        = System.IntPtr.Zero;

                webBase.WriteCaptureFile("Looking for Button 'OK'", 4);
                hOkButton = NativeWin32.FindWindowEx(hDialog, System.IntPtr.Zero, CLASS_ATOM_BUTTON, sOkButton);
                if (!hOkButton.Equals(System.IntPtr.Zero))
                {
                    webBase.WriteCaptureFile("Button 'OK' found", 4);
                    // The control id is passed as the command id, and the button handle as lParam,
                    // as with the other wizard buttons.
                    NativeWin32.SendMessage(hDialog, NativeWin32.WM_COMMAND, MakeWParam(208, NativeWin32.BN_CLICKED), hOkButton);
                    return true;
                }
                else
                {
                    webBase.WriteCaptureFile("Button 'OK' NOT found", 4);
                    return false;
                }
            }
            catch (System.Exception exError)
            {
                webBase.WriteExceptionError("Cannot automate click OK button", exError);
                return false;
            }
        }

        /// <summary>
        /// Deletes from the upload directory only files whose names were recorded as added to the
        /// upload list; other files stay.
        /// </summary>
        private void RemoveUploadedFilesFromDirectory()
        {
            System.IO.DirectoryInfo DirectoryToProcess;
            System.IO.FileInfo[]    FilesToProcess;

            DirectoryToProcess = new System.IO.DirectoryInfo(this.sUploadDirectory);
            // The listing is read fresh, so a recorded file that is already gone is simply not
            // matched.
            FilesToProcess = DirectoryToProcess.GetFiles("*.*");
            // One try covers the whole loop, so the first failed delete stops the removal of every
            // file after it.
            try
            {
                foreach (System.IO.FileInfo aFile in FilesToProcess)
                {
                    foreach (System.String sNextFileUploaded in alFilesUploaded)
                    {
                        // String.Equals is ordinal and case-sensitive; names match because both
                        // come from the same directory listing.
                        if (aFile.Name.Equals(sNextFileUploaded))
                        {
                            webBase.WriteCaptureFile("Removing file '" + aFile.Name + "' from upload directory", 4);
                            aFile.Delete();
                        }
                    }
                }
            }
            catch (System.Exception exError)
            {
                webBase.WriteExceptionError("Cannot remove file from upload directory", exError);
            }
        }
    } // end class
    
    /// <summary>
    /// Handles a file download: confirms the first download dialog, enters the destination path in
    /// the save dialog, then closes the download wizard. The timer callback starts it and stores
    /// the result for WizardDownloadAutomationSuccess.
    /// </summary>
    public class AutoMOVEitDownload : AutoDialog
    {
        public const System.String sDestinationDialog            = "Select the destination filename";
        public const System.String sMoveItDownloadDialog         = "MOVEit Download Wizard";
        public const System.String sNextButton                   = "Next >";

        /// <summary>
        /// The directory and file name are joined by plain concatenation, so the directory has to
        /// end with a path separator: "C:\dl\" + "a.txt" gives "C:\dl\a.txt", while "C:\dl" gives
        /// "C:\dla.txt".
        /// </summary>
        private System.String             sDownloadDirectory     = "";
        private System.String             sDownloadFileName      = "";
        private System.Timers.Timer       SearchTimer;
        /// <summary>
        /// Starts false and is set once, when the download dialog title is first seen.
        /// </summary>
        private Boolean                   bDownloadSuccess       = false;

        /// <summary>
        /// Both path parts are stored before the timer starts, as the first tick may already use
        /// them.
        /// </summary>
        public AutoMOVEitDownload(WebEcsBase setWebEcsBase, IeDriver setIeDriver, string sDownloadDirectoryIn, string sDownloadFileNameIn)
        {
            SetWebEcsBase(setWebEcsBase);
            SetIeDriver(setIeDriver);
            this.sDownloadDirectory = sDownloadDirectoryIn;
            this.sDownloadFileName = sDownloadFileNameIn;
            InitializeTimer();
        }

        /// <summary>
        /// False both before the automation has run and after a failed run.
        /// </summary>
        public Boolean WizardDownloadAutomationSuccess()
        {
            return this.bDownloadSuccess;
        }

        /// <summary>
        /// Same one-second polling as the other classes; it stops on the first matching title.
        /// </summary>
        private void InitializeTimer()
        {
            this.SearchTimer = new System.Timers.Timer();
            this.SearchTimer.Elapsed += new System.Timers.ElapsedEventHandler(OnTimerAutomateFileDownload);
            this.SearchTimer.Interval = 1000;
            this.SearchTimer.Start();
        }

        /// <summary>
        /// Runs on a timer thread; the whole download sequence runs inside this tick.
        /// </summary>
        private void OnTimerAutomateFileDownload(System.Object oSource, System.Timers.ElapsedEventArgs argElapsedEvent)
        {
            SearchForIeProcess(new EnumThreadWindowsProc(SearchForMoveItDownloadDialog));
        }

        /// <summary>
        /// Matches on the inherited download-dialog title rather than the wizard title, so the
        /// sequence starts at the first dialog of the download.
        /// </summary>
        private bool SearchForMoveItDownloadDialog(System.IntPtr hWnd, System.IntPtr lParam)
        {
            NativeWin32.STRINGBUFFER sbDialogTitle;
            NativeWin32.GetWindowText(hWnd, out sbDialogTitle, 256);
            System.String sDialogTitle  = sbDialogTitle.szText;

            if (sDialogTitle.Length == 0)
            {
                return true;
            }
            // Each path returns true, so the enumeration always goes on after a match.
            if (sDialogTitle.StartsWith(sFileDownloadDialog))
            {
                SearchTimer.Stop();
                webBase.WriteCaptureFile("Automating MOVEit for file download...", 0);
                bDownloadSuccess = AutomateMoveItForDownloadMain();
                webBase.WriteCaptureFile("MOVEit automation complete for downloading", 0);
            }
            return true;
        }

        /// <summary>
        /// The first step's result only decides whether to pause, so the destination step runs even
        /// if the first dialog was not handled. Only the destination and wizard steps decide the
        /// result.
        /// </summary>
        private Boolean AutomateMoveItForDownloadMain()
        {
            if (AutomateMoveItFileDownloadDialog())
            {
                Thread.Sleep(1000);
            }
            // The wizard step runs only after the path has been entered and saved.
            if (AutomateMoveItSelectDestinationDialog())
            {
                Thread.Sleep(1000);
                if (AutomateMoveItDownloadWizardDialog())
                {
                    return true;
                }
            }
            webBase.WriteCaptureFile("File download failed", 4);
            return false;
        }

        /// <summary>
        /// Finds the top-level download dialog by exact title (first try plus up to 10 one-second
        /// retries) and presses its save button. Returns true only if both the window and the
        /// button are found.
        /// </summary>
        private Boolean AutomateMoveItFileDownloadDialog()
        {
            try
            {
                IntPtr hDownloadDialog = System.IntPtr.Zero;
                Int32  iLoop = 0;

                webBase.WriteCaptureFile("Looking for Dialog 'File Download'", 4);
                hDownloadDialog = NativeWin32.FindWindowEx(IntPtr.Zero, IntPtr.Zero, null, sFileDownloadDialog);
                // About ten seconds in all are allowed for the dialog to appear.
                while (hDownloadDialog.Equals(System.IntPtr.Zero) && (iLoop < 10))
                {
                    Thread.Sleep(1000);
                    hDownloadDialog = NativeWin32.FindWindowEx(IntPtr.Zero, IntPtr.Zero, null, sFileDownloadDialog);
                    iLoop++;
                }

                if (!hDownloadDialog.Equals(System.IntPtr.Zero))
                {
                    webBase.WriteCaptureFile("Dialog 'File Download' found", 4);
                    if (AutomateMoveItClickSpecialSaveButton(hDownloadDialog))
                    {
                        return true;
                    }
                }
                webBase.WriteCaptureFile("Dialog 'File Download' NOT found", 4);
                return false;
            }
            catch (System.Exception exError)
            {
                webBase.WriteExceptionError("Cannot automate file download dialog", exError);
                return false;
            }
        }

        /// <summary>
        /// Sends WM_COMMAND with this control id and the save button handle to the first download
        /// dialog; returns false if no button with the save caption is found.
        /// </summary>
        private Boolean AutomateMoveItClickSpecialSaveButton(IntPtr hDialog)
        {
            try
            {
                IntPtr hSaveButton      = System.IntPtr.Zero;

                webBase.WriteCaptureFile("Looking for Button '&Save' special", 4);
                hSaveButton = NativeWin32.FindWindowEx(hDialog, System.IntPtr.Zero, CLASS_ATOM_BUTTON, sSaveButton);
                if (!hSaveButton.Equals(System.IntPtr.Zero))
                {
                    webBase.WriteCaptureFile("Button '&Save' special found", 4);
                    // The control id here differs from the IDOK used in
                    // AutomateMoveItClickSaveButton, as the two save buttons belong to different
                    // dialogs.
                    NativeWin32.SendMessage(hDialog, NativeWin32.WM_COMMAND, MakeWParam(1015, NativeWin32.BN_CLICKED), hSaveButton);
                    return true;
                }
                else
                {
                    webBase.WriteCaptureFile("Button '&Save' special NOT found", 4);
                    return false;
                }
            }
            catch (System.Exception exError)
            {
                webBase.WriteExceptionError("Cannot automate click special save button", exError);
                return false;
            }
        }

        /// <summary>
        /// Finds the destination dialog by exact title (first try plus up to 10 one-second
        /// retries), fills in the path in the way that matches the OS, then presses Save. Returns
        /// true only if every step succeeds.
        /// </summary>
        private Boolean AutomateMoveItSelectDestinationDialog()
        {
            try
            {
                IntPtr hDestinationDialog  = System.IntPtr.Zero;
                Int32  iLoop               = 0;

                webBase.WriteCaptureFile("Looking for Dialog 'Select the destination filename'", 4);
                hDestinationDialog = NativeWin32.FindWindowEx(IntPtr.Zero, IntPtr.Zero, null, sDestinationDialog);
                while (hDestinationDialog.Equals(System.IntPtr.Zero) && (iLoop < 10))
                {
                    Thread.Sleep(1000);
                    hDestinationDialog = NativeWin32.FindWindowEx(IntPtr.Zero, IntPtr.Zero, null, sDestinationDialog);
                    iLoop++;
                }

                if (!hDestinationDialog.Equals(System.IntPtr.Zero))
                {
                    webBase.WriteCaptureFile("Dialog 'Select the destination filename' found", 4);
                    // The two OS branches differ only in how the path is entered; both confirm
                    // with the same Save step.
                    if(webBase.OsIsWindowsVista())
                    {
                        if (AutomateMoveItSetDownloadFileForVista(hDestinationDialog))
                        {
                            Thread.Sleep(1000);
                            if (AutomateMoveItClickSaveButton(hDestinationDialog))
                            {
                                return true;
                            }
                        }
                    }
                    else
                    {
                        if (AutomateMoveItSetDownloadFileForXp(hDestinationDialog))
                        {
                            Thread.Sleep(1000);
                            if (AutomateMoveItClickSaveButton(hDestinationDialog))
                            {
                                return true;
                            }
                        }
                    }
                }
                webBase.WriteCaptureFile("Dialog 'Select the destination filename' NOT found", 4);
                return false;
            }
            catch (System.Exception exError)
            {
                webBase.WriteExceptionError("Cannot automate select destination dialog", exError);
                return false;
            }
        }

        /// <summary>
        /// Writes directory plus file name into the first ComboBoxEx32 child with empty text;
        /// returns false if none is found.
        /// </summary>
        private Boolean AutomateMoveItSetDownloadFileForXp(IntPtr hDialog)
        {
            try
            {
                IntPtr hDownloadComboBox = System.IntPtr.Zero;

                webBase.WriteCaptureFile("Looking for List Combo Box '" + CLASS_ATOM_COMBO_BOX_EX32 + "'", 4);
                hDownloadComboBox = NativeWin32.FindWindowEx(hDialog, System.IntPtr.Zero, CLASS_ATOM_COMBO_BOX_EX32, "");
                if (!hDownloadComboBox.Equals(System.IntPtr.Zero))
                {
                    webBase.WriteCaptureFile("File download list box found", 4);
                    System.String sDownloadFullPath = this.sDownloadDirectory + this.sDownloadFileName;
                    webBase.WriteCaptureFile("Downloading file to '" + sDownloadFullPath + "'", 4);
                    // WM_SETTEXT replaces the whole text of the box with the full path.
                    NativeWin32.SendMessage(hDownloadComboBox, NativeWin32.WM_SETTEXT, 0, sDownloadFullPath);
                    return true;
                }
                else
                {
                    webBase.WriteCaptureFile("File download list box NOT found", 4);
                    return false;
                }
            }
            catch (System.Exception exError)
            {
                webBase.WriteExceptionError("Cannot automate set download file", exError);
                return false;
            }
        }
        /// <summary>
        /// Walks a fixed chain of child window classes down to the file name combo box and sets the
        /// path on the combo box and on its Edit child. No handle is checked along the way, so true
        /// here only means that no exception occurred.
        /// </summary>
        private Boolean AutomateMoveItSetDownloadFileForVista(IntPtr hDialog)
        {
            try
            {
                IntPtr hFileDownloadDialog = System.IntPtr.Zero;
                IntPtr hChildSaveAsWindow = System.IntPtr.Zero;
                IntPtr hChildComboBoxControl = System.IntPtr.Zero;
                IntPtr hComboControl = System.IntPtr.Zero;
                IntPtr SubComboControl = System.IntPtr.Zero;
                // Joined by plain concatenation, like the XP path, so the directory has to end
                // with a separator.
                string dlpath = sDownloadDirectory + sDownloadFileName;

                // Short pauses between the steps give the dialog time to create each nested
                // window.
                System.Threading.Thread.Sleep(100);
                // Each search uses the handle from the step before as parent, so the order of
                // these searches cannot change.
                hFileDownloadDialog = NativeWin32.FindWindowEx(hDialog, IntPtr.Zero, "DUIViewWndClassName", "");
                System.Threading.Thread.Sleep(100);
                hChildSaveAsWindow = NativeWin32.FindWindowEx(hFileDownloadDialog, IntPtr.Zero, "DirectUIHWND", "");
                System.Threading.Thread.Sleep(100);
                hChildComboBoxControl = NativeWin32.FindWindowEx(hChildSaveAsWindow, IntPtr.Zero, "FloatNotifySink", "");
                System.Threading.Thread.Sleep(100);
                hComboControl = NativeWin32.FindWindowEx(hChildComboBoxControl, IntPtr.Zero, "ComboBox", "");
                System.Threading.Thread.Sleep(100);
                // The path is set on the combo box first and then on its inner edit control below.
                NativeWin32.SendMessage(hComboControl, NativeWin32.WM_SETTEXT, 0, dlpath);
                System.Threading.Thread.Sleep(100);
                SubComboControl = NativeWin32.FindWindowEx(hComboControl, IntPtr.Zero, "Edit", "");
                System.Threading.Thread.Sleep(100);
                // The text is also set on the Edit child, the control the user types into.
                NativeWin32.SendMessage(SubComboControl, NativeWin32.WM_SETTEXT, 0, dlpath);
                System.Threading.Thread.Sleep(100);
                // The pause before returning gives the dialog time to take in the text before the
                // caller presses Save.
                return true;
            }
            catch (System.Exception exError)
            {
                webBase.WriteExceptionError("Cannot automate set download file", exError);
                return false;
            }
        }

        /// <summary>
        /// Confirms the destination dialog with IDOK, naming the found save button; returns false
        /// if no button with the save caption is found.
        /// </summary>
        private Boolean AutomateMoveItClickSaveButton(IntPtr hDialog)
        {
            try
            {
                IntPtr hSaveButton      = System.IntPtr.Zero;

                webBase.WriteCaptureFile("Looking for Button '&Save'", 4);
                hSaveButton = NativeWin32.FindWindowEx(hDialog, System.IntPtr.Zero, CLASS_ATOM_BUTTON, sSaveButton);
                if (!hSaveButton.Equals(System.IntPtr.Zero))
                {
                    webBase.WriteCaptureFile("Button '&Save' found", 4);
                    // IDOK with BN_CLICKED confirms the save dialog, as with the Open
                    // button in the upload flow.
                    NativeWin32.SendMessage(hDialog, NativeWin32.WM_COMMAND, MakeWParam(NativeWin32.IDOK, NativeWin32.BN_CLICKED), hSaveButton);
                    return true;
                }
                else
                {
                    webBase.WriteCaptureFile("Button '&Save' NOT found", 4);
                    return false;
                }
            }
            catch (System.Exception exError)
            {
                webBase.WriteExceptionError("Cannot automate click save button", exError);
                return false;
            }
        }

        /// <summary>
        /// Waits for the download wizard window (first try plus up to 10 one-second retries) and
        /// closes it. Returns true only if both the window and its Close button are found.
        /// </summary>
        private Boolean AutomateMoveItDownloadWizardDialog()
        {
            try
            {
                IntPtr hDialog  = System.IntPtr.Zero;
                Int32  iLoop    = 0;

                webBase.WriteCaptureFile("Looking for Dialog 'MOVEit Download Wizard'", 4);
                hDialog = NativeWin32.FindWindowEx(IntPtr.Zero, IntPtr.Zero, null, sMoveItDownloadDialog);
                // The title must match exactly, since FindWindowEx compares the whole window
                // title.
                while (hDialog.Equals(System.IntPtr.Zero) && (iLoop < 10))
                {
                    Thread.Sleep(1000);
                    hDialog = NativeWin32.FindWindowEx(IntPtr.Zero, IntPtr.Zero, null, sMoveItDownloadDialog);
                    iLoop++;
                }

                if (!hDialog.Equals(System.IntPtr.Zero))
                {
                    webBase.WriteCaptureFile("Dialog 'MOVEit Download Wizard' found", 4);
                    // Closing the wizard is the last step; success of the whole download depends
                    // on it.
                    if (AutomateMoveItClickCloseButton(hDialog))
                    {
                        return true;
                    }
                }
                webBase.WriteCaptureFile("Dialog 'MOVEit Download Wizard' NOT found", 4);
                return false;
            }
            catch (System.Exception exError)
            {
                webBase.WriteExceptionError("Cannot automate download wizard dialog", exError);
                return false;
            }
        }

        /// <summary>
        /// Closes the wizard by sending WM_COMMAND with this control id and the Close button
        /// handle; returns false if no such button is found.
        /// </summary>
        private Boolean AutomateMoveItClickCloseButton(IntPtr hDialog)
        {
            try
            {
                IntPtr hCloseButton      = System.IntPtr.Zero;

                webBase.WriteCaptureFile("Looking for Button 'Close'", 4);
                hCloseButton = NativeWin32.FindWindowEx(hDialog, System.IntPtr.Zero, CLASS_ATOM_BUTTON, sCloseButton);
                if (!hCloseButton.Equals(System.IntPtr.Zero))
                {
                    webBase.WriteCaptureFile("Button 'Close' found", 4);
                    // The command goes to the dialog, not to the button, as with the other
                    // WM_COMMAND clicks here.
                    NativeWin32.SendMessage(hDialog, NativeWin32.WM_COMMAND, MakeWParam(271, NativeWin32.BN_CLICKED), hCloseButton);
                    return true;
                }
                else
                {
                    webBase.WriteCaptureFile("Button 'Close' NOT found", 4);
                    return false;
                }
            }
            catch (System.Exception exError)
            {
                webBase.WriteExceptionError("Cannot automate close button", exError);
                return false;
            }
        }
    } // end class
} // end namespace
