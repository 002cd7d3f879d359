using System;
using System.Threading;
using System.Windows.Forms;

namespace WebEcs
{
	/// <summary>
	/// Shows the browser of the agent's webDriver. Once shown, a worker thread runs the site work
	/// through that driver, so this UI thread stays free for the driver's waits, and then closes
	/// the viewer. The first viewer runs the whole site work; the 5010 viewer, made while
	/// ieDriver is already set, fetches the next file type's reports.
	/// </summary>
	public class WebViewer : Form
	{
		private EvnoLixMain evnoLixMain;
		private WebDriver webDriver;

		public WebViewer(EvnoLixMain setEvnoLixMain)
		{
			evnoLixMain = setEvnoLixMain;
			webDriver   = setEvnoLixMain.webDriver;

			Text = "EvnoLix Web ECS";
			Width  = 1024;
			Height = 768;

			Control ieControl = webDriver.GetWebBrowser();
			ieControl.Dock = DockStyle.Fill;
			Controls.Add(ieControl);

			Shown += new EventHandler(OnViewerShown);
		}

		private void OnViewerShown(Object oSender, EventArgs eaArgs)
		{
			Thread thWorker = new Thread(new ThreadStart(AutomateWebSite));
			thWorker.SetApartmentState(ApartmentState.STA);
			thWorker.Start();
		}

		private void AutomateWebSite()
		{
			try
			{
				if (evnoLixMain.ieDriver == null)
				{
					evnoLixMain.ieDriver = webDriver;
					evnoLixMain.AutomateWebSiteWithIe();
				}
				else
				{
					evnoLixMain.ieDriver = webDriver;
					evnoLixMain.WriteCaptureFile("Returning to the website for the '" + evnoLixMain.sNextFileType + "' files", 0);
					webDriver.NavigateToUrl(evnoLixMain.webScript.sEvraDexUrl, true);
					if (evnoLixMain.NavigateToDownloadPage())
					{
						evnoLixMain.NavigateToFileTypePageAndDownload(evnoLixMain.sNextFileType);
					}
				}
			}
			catch (System.Exception ex)
			{
				evnoLixMain.WriteExceptionError("Cannot automate the website in the viewer", ex);
			}
			BeginInvoke(new MethodInvoker(Close));
		}
	}
}
