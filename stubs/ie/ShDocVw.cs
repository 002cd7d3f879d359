// Stand-in for SHDocVw (Microsoft Internet Controls, shdocvw.dll): the browser interface of an IE
// window or frame, and ShellWindows, the list of open IE windows. Only the members that the
// driver calls. ShellWindows lists the stand-in's live browsers (see mshtml.IeWindow).
using System.Collections;

namespace SHDocVw
{
    public interface IWebBrowser2
    {
        object Document { get; }
        string LocationName { get; }
        string LocationURL { get; }
        void Quit();
    }

    public interface WebBrowser : IWebBrowser2
    {
    }

    public interface IShellWindows : IEnumerable
    {
    }

    public interface ShellWindows : IShellWindows
    {
    }

    public class ShellWindowsClass : ShellWindows
    {
        public IEnumerator GetEnumerator()
        {
            return (mshtml.IeWindow.GetLiveWindows().GetEnumerator());
        }
    }
}
