using System;
using System.Windows.Forms;
using IeDriver = WebEcs.WebDriver;
using WebEcs;

namespace AddOn
{
  public partial class Program
  {
    public static void RunProgram()
    {
      AddOn.Program  awsAddOn = new AddOn.Program();
      awsAddOn.SetupAddOn();
      awsAddOn.WebEcsMain();
      awsAddOn.TearDownAddOn();
      awsAddOn.ClearKeepAlive();
    }

    [STAThread]
    public static void Main(String[] args)
    {
      // Entry point; all work happens in RunProgram, and STAThread keeps the thread
      // single-threaded apartment for Windows Forms.
      AddOn.Program.RunProgram();
    }
  }
}
