using System;
using System.Windows.Forms;
using WebEcs;

namespace AddOn
{
  /// <summary>
  /// The add-on start of the agent: the same work as EvnoLixMain.Main, with the agent held until
  /// its watchers are stopped.
  /// </summary>
  public partial class Program
  {
    private EvnoLixMain evnoLixMain;

    public void SetupAddOn()
    {
      Application.EnableVisualStyles();
      Application.SetCompatibleTextRenderingDefault(false);
    }

    public void WebEcsMain()
    {
      evnoLixMain = new EvnoLixMain();
    }

    public void TearDownAddOn()
    {
      if (evnoLixMain.autoIePopUp != null)
        evnoLixMain.autoIePopUp.Stop();
      if (evnoLixMain.checkUserAbort != null)
        evnoLixMain.checkUserAbort.Stop();
    }

    public void ClearKeepAlive()
    {
      evnoLixMain = null;
    }
  }
}
