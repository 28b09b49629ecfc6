/*
 * Tests the stack menus against the shared site process. Each test gets a fresh random key,
 * written as StacKey in a cookie file named by WININET_COOKIES, so stacks made in one test don't
 * show in another. Stacks are made directly through the site's create service, and results are
 * read back from the site's list and stack pages. The toolbar's key comes from the cookie, else
 * from the key it saved, and with neither it shows NoKey.
 */
using System;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using Xunit;

namespace Toolbar.Tests
{
    public class StacksTests : IClassFixture<Site>
    {
        /// <summary>
        /// The exact message-box text expected when there is neither a cookie nor a saved key.
        /// </summary>
        const string NoKey = "Please visit www.Mivaro.example to synchronize the stack list.";
        readonly Site site;
        /// <summary>
        /// A new key per test, since xUnit builds the class anew for each test.
        /// </summary>
        readonly string key = Guid.NewGuid().ToString("N");

        public StacksTests(Site site)
        {
            this.site = site;
            // Other tests move the proxy away, so the site is made the proxy again here.
            site.Use();
            SetCookie(key);
        }

        [Fact]
        public void CreateStackKeepsItOnTheSiteAndSaysSo()
        {
            using (Host.BrowserWindow window = Browser.Open())
            {
                ToolStripDropDownButton add = Menu(window, "toolStripDropDownButton3");
                add.ShowDropDown();
                ToolStripTextBox name = Browser.Item<ToolStripTextBox>(add.DropDownItems, "createStackTextBox");
                name.Text = "Travel";
                name.Focus();
                // 0x100 is the key-down message the host filters for; the message goes straight to
                // the band, with no window handle.
                BandObjectsLib.MSG enter = new BandObjectsLib.MSG { message = 0x100, wParam = (IntPtr)Keys.Enter };
                // Enter in the name box is expected to show no message box.
                Assert.Empty(Browser.Messages(() => window.Band.TranslateAcceleratorIO(ref enter)));
                // The create button is expected to show exactly this one confirmation.
                Assert.Equal(new[] { "Travel stack created. To add items to this stack, click the \"Add to Stack\" button on the Mivaro toolbar." },
                    Browser.Messages(Browser.Item<ToolStripButton>(add.DropDownItems, "createStackButton").PerformClick));
                add.HideDropDown();
            }
            // The key is passed in the query, with nocookiecheck, to list this key's stacks.
            Assert.Contains("<name>Travel</name>", site.Get("http://www.mivaro.example/svc/stacks/listmine/?nocookiecheck&key=" + key));
        }

        [Fact]
        public void ViewStacksListsTheStacksAndOpensOne()
        {
            string id = CreateStack("Food");
            using (Host.BrowserWindow window = Browser.Open())
            {
                ToolStripDropDownButton view = Menu(window, "toolStripDropDownButton4");
                view.ShowDropDown();
                // With a fresh key, the menu holds only the stack just created.
                ToolStripItem stack = Assert.Single(view.DropDownItems.Cast<ToolStripItem>());
                Assert.Equal("Food", stack.Text);
                // The stack's image is expected to arrive later; this waits up to ten pumps, about
                // two seconds.
                for (int i = 0; i < 10 && stack.Image == null; i++)
                    Browser.Pump();
                Assert.NotNull(stack.Image);
                stack.PerformClick();
                // The id comes from the site's create response.
                Assert.Equal("http://www.mivaro.example/stack/" + id, window.Browser.LocationURL);

                // With the proxy moved away the list can't load, and reopening is expected to show
                // no stacks, so items from the last opening must not stay.
                System.Net.WebRequest.DefaultWebProxy = new System.Net.WebProxy("127.0.0.1", 1);
                view.ShowDropDown();
                Assert.Empty(view.DropDownItems);
            }
        }

        [Fact]
        public void AddToStackKeepsTheCurrentPageInIt()
        {
            string id = CreateStack("Reading");
            using (Host.BrowserWindow window = Browser.Open())
            {
                Browser.Go(window, "http://example.org/article?id=7");
                ToolStripDropDownButton add = Menu(window, "toolStripDropDownButton3");
                add.ShowDropDown();
                // The stack entries are expected after the create items, so the last item is this
                // key's only stack.
                ToolStripItem stack = add.DropDownItems.Cast<ToolStripItem>().Last();
                Assert.Equal("Reading", stack.Text);
                // Messages is used only to close any box; the texts are ignored.
                Browser.Messages(stack.PerformClick);
            }
            Assert.Contains("http://example.org/article?id=7", site.Get("http://www.mivaro.example/stack/" + id));
        }

        [Fact]
        public void WithoutACookieTheSavedKeyIsUsed()
        {
            // The first window has the cookie and is expected to save its key to
            // data/MivaroToolbar/Settings.txt under this home.
            CreateStack("Saved");
            string home = Browser.NewHome();
            using (Host.BrowserWindow window = Browser.Open(home))
            {
                Menu(window, "toolStripDropDownButton4").ShowDropDown();
                Menu(window, "toolStripDropDownButton4").HideDropDown();
            }
            Assert.Equal(key, File.ReadAllText(Path.Combine(home, "data", "MivaroToolbar", "Settings.txt")).Trim());

            // With the cookie file gone, the second window on the same home is expected to list
            // the stack by the saved key without any message.
            SetCookie(null);
            using (Host.BrowserWindow window = Browser.Open(home))
            {
                ToolStripDropDownButton view = Menu(window, "toolStripDropDownButton4");
                Assert.Empty(Browser.Messages(view.ShowDropDown));
                Assert.Equal(new[] { "Saved" }, view.DropDownItems.Cast<ToolStripItem>().Select(item => item.Text));
                view.HideDropDown();
            }
        }

        [Fact]
        public void WithoutAnyKeyTheToolbarAsksToSynchronize()
        {
            SetCookie(null);
            using (Host.BrowserWindow window = Browser.Open())
            {
                ToolStripDropDownButton view = Menu(window, "toolStripDropDownButton4");
                Assert.Equal(new[] { NoKey }, Browser.Messages(view.ShowDropDown));
                Assert.Empty(view.DropDownItems);
                view.HideDropDown();
            }
        }

        // The browser's cookie for the site, read through the wininet stand-in; null leaves none.
        static void SetCookie(string stackKey)
        {
            // A new folder each call, so a null key leaves the variable naming a file that doesn't
            // exist.
            string file = Path.Combine(Browser.NewHome(), "cookies.txt");
            if (stackKey != null)
                File.WriteAllText(file, "http://www.mivaro.example\tlang=en; StacKey=" + stackKey + "\n");
            Environment.SetEnvironmentVariable("WININET_COOKIES", file);
        }

        string CreateStack(string name)
        {
            // Returns the text between <id> and </id> in the response, or an empty string when
            // there is none.
            string data = Uri.EscapeDataString("<stack><stackName>" + name + "</stackName></stack>");
            return Regex.Match(site.Get("http://www.mivaro.example/svc/stacks/create?key=" + key + "&data=" + data), "<id>(.*)</id>").Groups[1].Value;
        }

        static ToolStripDropDownButton Menu(Host.BrowserWindow window, string name)
        {
            return Browser.Item<ToolStripDropDownButton>(Browser.Strip(window).Items, name);
        }
    }
}
