// Stand-in for BandObjectsLib, the library that hosts a .NET UserControl as a band object in the
// shell. Only what the toolbar and its installer call; the shell's COM plumbing is not rebuilt.
using System;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace BandObjectsLib
{
    [Flags]
    public enum BandObjectStyle : uint
    {
        Vertical = 1,
        Horizontal = 2,
        ExplorerToolbar = 4,
        TaskbarToolBar = 8
    }

    [AttributeUsage(AttributeTargets.Class)]
    public class BandObjectAttribute : Attribute
    {
        public BandObjectAttribute(string name, BandObjectStyle style)
        {
            Name = name;
            Style = style;
        }

        public string Name { get; private set; }
        public BandObjectStyle Style { get; private set; }
        public string HelpText { get; set; }
    }

    [StructLayout(LayoutKind.Sequential)]
    public struct MSG
    {
        public IntPtr hwnd;
        public uint message;
        public IntPtr wParam;
        public IntPtr lParam;
        public uint time;
        public int pt_x;
        public int pt_y;
    }

    public class BandObject : UserControl
    {
        protected SHDocVw.WebBrowserClass Explorer;

        public event EventHandler ExplorerAttached;

        // The shell's IObjectWithSite.SetSite: the browser hands itself to the band.
        public virtual void SetSite(SHDocVw.WebBrowserClass site)
        {
            Explorer = site;
            if (ExplorerAttached != null)
                ExplorerAttached(this, EventArgs.Empty);
        }

        // IInputObject.TranslateAcceleratorIO: 0 (S_OK) when the band handled the key.
        public virtual int TranslateAcceleratorIO(ref MSG msg)
        {
            return 1;
        }
    }
}
