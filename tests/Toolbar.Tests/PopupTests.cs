/*
 * Checks that each of the warning's two buttons ends the modal dialog with the result a caller
 * reads. A timer clicks the button, because ShowDialog blocks until the dialog closes.
 */
using System.Windows.Forms;
using PRIVERIO.SD.Toolbar;
using Xunit;

namespace Toolbar.Tests
{
    public class PopupTests
    {
        [Fact]
        public void ExitLeavesAndKeepOnContinues()
        {
            Assert.Equal(DialogResult.Abort, Press("btnExit"));
            Assert.Equal(DialogResult.Ignore, Press("btnKeepOn"));
        }

        // Shows the dialog modally, as a caller does, clicks the button and returns what the caller reads.
        static DialogResult Press(string button)
        {
            using (Popup popup = new Popup(true))
            using (Timer timer = new Timer { Interval = 50 })
            {
                timer.Tick += delegate
                {
                    // Stopped first so a later tick can't click again.
                    timer.Stop();
                    ((Button)popup.Controls[button]).PerformClick();
                };
                timer.Start();
                DialogResult result = popup.ShowDialog();
                // Once ShowDialog has returned, the dialog must no longer be visible.
                Assert.False(popup.Visible);
                return result;
            }
        }
    }
}
