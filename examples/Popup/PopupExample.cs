// Shows the leave-or-continue warning modally, as a caller does, and prints the DialogResult it reads:
// Abort means leave the page, Ignore means continue. "loaded" as the argument shows the page-loaded background.
using System;
using PRIVERIO.SD.Toolbar;

class PopupExample
{
    [STAThread]
    static void Main(string[] args)
    {
        using (Popup popup = new Popup(args.Length > 0 && args[0] == "loaded"))
            Console.WriteLine(popup.ShowDialog());
    }
}
