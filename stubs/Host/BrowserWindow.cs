// Stand-in for Internet Explorer, and the program's start: it does the browser's part and no more.
// A window with the toolbar docked at the top and the current page's address under it; it hands the
// browser to the band (SetSite) and routes key presses to the band, as the browser does through
// IInputObject, then lets Mono dispatch them.
using System;
using System.Windows.Forms;
using BandObjectsLib;
using SHDocVw;

namespace Host
{
    public class BrowserWindow : Form, IMessageFilter
    {
        const int WM_KEYDOWN = 0x100;
        public readonly WebBrowserClass Browser = new WebBrowserClass();
        public readonly Toolbar.MivaroToolbar Band = new Toolbar.MivaroToolbar();
        readonly Label address = new Label();

        public BrowserWindow()
        {
            Text = "Browser";
            Size = new System.Drawing.Size(1000, 160);
            address.Dock = DockStyle.Fill;
            address.UseMnemonic = false;
            Band.Dock = DockStyle.Top;
            Controls.Add(address);
            Controls.Add(Band);
            Browser.DocumentComplete += delegate(object pDisp, ref object URL) { address.Text = (string)URL; };
            Band.SetSite(Browser);
            Application.AddMessageFilter(this);
        }

        public bool PreFilterMessage(ref Message m)
        {
            if (m.Msg == WM_KEYDOWN && Band.ContainsFocus)
            {
                MSG msg = new MSG { hwnd = m.HWnd, message = (uint)m.Msg, wParam = m.WParam, lParam = m.LParam };
                Band.TranslateAcceleratorIO(ref msg);
            }
            return false;
        }

        [STAThread]
        static void Main(string[] args)
        {
            Application.ThreadException += delegate(object sender, System.Threading.ThreadExceptionEventArgs e) { Console.Error.WriteLine(e.Exception); };
            BrowserWindow window = new BrowserWindow();
            object none = null;
            window.Browser.Navigate(args.Length > 0 ? args[0] : "http://www.mivaro.example/", ref none, ref none, ref none, ref none);
            Application.Run(window);
        }
    }
}
