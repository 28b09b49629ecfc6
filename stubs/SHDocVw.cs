// Stand-in for the browser's COM interop (SHDocVw and mshtml): Internet Explorer can't run here.
// A WebBrowserClass keeps its location and document; Navigate prints the address on standard output
// and completes the document later, from the UI thread's message loop, as the browser does.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Threading;
using System.Windows.Forms;

namespace SHDocVw
{
    public delegate void DWebBrowserEvents2_DocumentCompleteEventHandler(object pDisp, ref object URL);

    public interface WebBrowser
    {
        string LocationURL { get; }
        object Document { get; }
    }

    public class WebBrowserClass : WebBrowser
    {
        internal static readonly List<WebBrowserClass> Open = new List<WebBrowserClass>();
        readonly SynchronizationContext ui = new WindowsFormsSynchronizationContext();

        public WebBrowserClass()
        {
            Open.Add(this);
        }

        public event DWebBrowserEvents2_DocumentCompleteEventHandler DocumentComplete;

        public string LocationURL { get; private set; }
        public object Document { get; private set; }

        public void Navigate(string URL, ref object Flags, ref object TargetFrameName, ref object PostData, ref object Headers)
        {
            Document = new mshtml.HTMLDocument(URL, LocationURL ?? "");
            LocationURL = URL;
            Console.WriteLine(URL);
            ui.Post(delegate
            {
                object url = URL;
                if (DocumentComplete != null)
                    DocumentComplete(this, ref url);
            }, null);
        }
    }

    public interface ShellWindows : IEnumerable
    {
    }

    // The open browser windows.
    public class ShellWindowsClass : ShellWindows
    {
        public IEnumerator GetEnumerator()
        {
            return WebBrowserClass.Open.ToArray().GetEnumerator();
        }
    }
}

namespace mshtml
{
    public class HTMLDocument
    {
        public HTMLDocument(string url, string referrer)
        {
            this.url = url;
            this.referrer = referrer;
        }

        public string url { get; private set; }
        public string referrer { get; private set; }
    }
}
