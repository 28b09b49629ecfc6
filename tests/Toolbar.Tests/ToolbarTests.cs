/*
 * Tests the toolbar through the host window, with the site process as proxy: the welcome page on a
 * fresh home's first load, search and logo URLs, keys routed through the host's message filter,
 * search types and version taken from the site, the fallback when the site can't be reached, the
 * partner menu, and address lookups across open browsers. Each test opens its own fresh home
 * unless it passes one.
 */
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading;
using System.Windows.Forms;
using Xunit;

namespace Toolbar.Tests
{
    public class ToolbarTests : IClassFixture<Site>
    {
        /// <summary>
        /// The page expected after the first page load of a fresh home.
        /// </summary>
        const string Welcome = "http://www.mivaro.example/svc/tools/post-install.php?s=ietbsp";
        readonly Site site;

        public ToolbarTests(Site site)
        {
            this.site = site;
            // Other tests move the proxy away, so the site is made the proxy again here.
            site.Use();
        }

        [Fact]
        public void WelcomePageOpensOnTheFirstPageLoadOnly()
        {
            string home = Browser.NewHome();
            using (Host.BrowserWindow window = Browser.Open(home))
            {
                // Open navigated to the home page, but that first load is expected to end on the
                // welcome page.
                Assert.Equal(Welcome, window.Browser.LocationURL);
                Browser.Go(window, "http://example.org/next");
                Assert.Equal("http://example.org/next", window.Browser.LocationURL);
            }
            // A marker file under config/MivaroToolbar is expected to record that the welcome page
            // has been shown.
            Assert.True(File.Exists(Path.Combine(home, "config", "MivaroToolbar", "Settings3.txt")));
        }

        [Fact]
        public void SearchNavigatesToTheResultsOfTheChosenType()
        {
            using (Host.BrowserWindow window = Browser.Open())
            {
                ToolStripItemCollection items = Browser.Strip(window).Items;
                ToolStripButton go = Browser.Item<ToolStripButton>(items, "toolStripButton2");
                // An empty query is expected to show a message and not navigate, so the address
                // stays on the welcome page.
                Assert.Equal(new[] { "Please enter a search query." }, Browser.Messages(go.PerformClick));
                Assert.Equal(Welcome, window.Browser.LocationURL);

                Browser.Item<ToolStripTextBox>(items, "toolStripTextBox1").Text = "red & blue";
                Browser.Item<ToolStripComboBox>(items, "toolStripComboBox1").SelectedItem = "Images";
                Assert.Empty(Browser.Messages(go.PerformClick));
                // Worked example: "red & blue" becomes q=red+%26+blue, spaces as "+" and "&" as
                // "%26", and the Images type adds vs=flickrState.
                Assert.Equal("http://www.mivaro.example/?s=ietbspdl&vs=flickrState&q=red+%26+blue", window.Browser.LocationURL);

                // "Maps" is not one of the listed types, and no vs parameter is expected.
                Browser.Item<ToolStripComboBox>(items, "toolStripComboBox1").Text = "Maps";
                go.PerformClick();
                Assert.Equal("http://www.mivaro.example/?s=ietbspdl&q=red+%26+blue", window.Browser.LocationURL);
            }
        }

        [Fact]
        public void EnterSubmitsTheSearchAndTabMovesTheFocusOn()
        {
            using (Host.BrowserWindow window = Browser.Open())
            {
                ToolStripItemCollection items = Browser.Strip(window).Items;
                ToolStripTextBox box = Browser.Item<ToolStripTextBox>(items, "toolStripTextBox1");
                box.Text = "owls";
                box.Focus();
                // Press goes through the host's filter, which passes keys to the band only while
                // it holds the focus, so the box was focused first.
                Press(window, box.TextBox, Keys.Enter);
                Assert.Equal("http://www.mivaro.example/?s=ietbspdl&vs=searchState&q=owls", window.Browser.LocationURL);

                Press(window, box.TextBox, Keys.Tab);
                Assert.True(Browser.Item<ToolStripComboBox>(items, "toolStripComboBox1").Focused);
            }
        }

        [Fact]
        public void LogoOpensTheHomePageWithTheQueryAndType()
        {
            using (Host.BrowserWindow window = Browser.Open())
            {
                ToolStripItemCollection items = Browser.Strip(window).Items;
                Browser.Item<ToolStripTextBox>(items, "toolStripTextBox1").Text = "cats";
                Browser.Item<ToolStripComboBox>(items, "toolStripComboBox1").SelectedItem = "Video";
                Browser.Item<ToolStripButton>(items, "toolStripLabel1").PerformClick();
                // The logo URL has no slash before "?" and puts q before vs; Video maps to
                // youTubeState.
                Assert.Equal("http://www.mivaro.example?s=ietbspdl&q=cats&vs=youTubeState", window.Browser.LocationURL);
                Browser.Item<ToolStripComboBox>(items, "toolStripComboBox1").Text = "Maps";
                Browser.Item<ToolStripButton>(items, "toolStripLabel1").PerformClick();
                Assert.Equal("http://www.mivaro.example?s=ietbspdl&q=cats", window.Browser.LocationURL);
            }
        }

        [Fact]
        public void SearchTypesAndNewVersionComeFromTheSite()
        {
            CultureInfo culture = Thread.CurrentThread.CurrentCulture;
            // Runs under fr-FR, where the decimal separator is a comma, so culture-dependent
            // reading of the site's data would show here; the culture is restored at the end.
            Thread.CurrentThread.CurrentCulture = new CultureInfo("fr-FR");
            using (Host.BrowserWindow window = Browser.Open())
            {
                ToolStripItemCollection items = Browser.Strip(window).Items;
                ToolStripComboBox types = Browser.Item<ToolStripComboBox>(items, "toolStripComboBox1");
                // Both the types and their order are expected as the site sends them.
                Assert.Equal(new[] { "Web", "Images", "Video", "News" }, types.Items.Cast<string>());
                Assert.Equal("Web", types.SelectedItem);

                NewVersionButton(window).PerformClick();
                Assert.Equal("http://www.mivaro.example/tools/toolbar/spigot", window.Browser.LocationURL);
            }
            Thread.CurrentThread.CurrentCulture = culture;
        }

        [Fact]
        public void NoNewVersionButtonForTheSameVersion()
        {
            string data = Browser.NewHome();
            // A data folder whose searchTypes.xml offers version 4.0, which the test expects to
            // match the toolbar's own version.
            File.WriteAllText(Path.Combine(data, "searchTypes.xml"), "<s><t label=\"Web\" value=\"searchState\"/><v>4.0</v></s>");
            // The new Site makes itself the proxy, so this window talks to it; the fixture's Use
            // in the next test's constructor restores the shared site.
            using (new Site(data))
            using (Host.BrowserWindow window = Browser.Open())
                Assert.Null(NewVersionButton(window));
        }

        [Fact]
        public void WithoutTheSiteTheTypesFallBackAndNothingMoreShows()
        {
            // Port 1 has no server, so the toolbar's requests to the site fail.
            WebRequest.DefaultWebProxy = new WebProxy("127.0.0.1", 1);
            using (Host.BrowserWindow window = Browser.Open())
            {
                ToolStripItemCollection items = Browser.Strip(window).Items;
                // The fallback list differs from the site's in order and has no News.
                Assert.Equal(new[] { "Images", "Video", "Web" }, Browser.Item<ToolStripComboBox>(items, "toolStripComboBox1").Items.Cast<string>());
                Assert.Null(NewVersionButton(window));
                Assert.Null(PartnerMenu(window));
            }
        }

        [Fact]
        public void PartnerMenuListsTheFeaturedItemsOnceAndOpensThem()
        {
            using (Host.BrowserWindow window = Browser.Open())
            {
                ToolStripDropDownButton partners = PartnerMenu(window);
                // The menu is opened twice, to check that a second opening doesn't add the items
                // again.
                for (int opening = 0; opening < 2; opening++)
                {
                    partners.ShowDropDown();
                    // The third item is expected to have no text, yet still an image; clicking it
                    // opens the partner's root page.
                    Assert.Equal(new[] { "Travel", "Recipes", null }, partners.DropDownItems.Cast<ToolStripItem>().Select(item => item.Text));
                    Assert.All(partners.DropDownItems.Cast<ToolStripItem>(), item => Assert.NotNull(item.Image));
                    partners.HideDropDown();
                }
                partners.ShowDropDown();
                partners.DropDownItems[1].PerformClick();
                Assert.Equal("http://partner.example/recipes", window.Browser.LocationURL);
                partners.ShowDropDown();
                partners.DropDownItems[2].PerformClick();
                Assert.Equal("http://partner.example/", window.Browser.LocationURL);
            }
        }

        [Fact]
        public void TabLookupsReadTheWindowShowingTheAddress()
        {
            // Both browsers join the list of open windows, next to any left by earlier tests.
            // After these navigations the first shows tab-c with referrer tab-a, and the second
            // shows tab-b with an empty referrer, so lookups by an address no window now shows,
            // such as tab-a, give "".
            SHDocVw.WebBrowserClass first = new SHDocVw.WebBrowserClass(), second = new SHDocVw.WebBrowserClass();
            object none = null;
            first.Navigate("http://example.org/tab-a", ref none, ref none, ref none, ref none);
            second.Navigate("http://example.org/tab-b", ref none, ref none, ref none, ref none);
            first.Navigate("http://example.org/tab-c", ref none, ref none, ref none, ref none);
            Assert.Equal("http://example.org/tab-c", MivaroToolbar.GetTabUrl("http://example.org/tab-c"));
            Assert.Equal("http://example.org/tab-a", MivaroToolbar.GetTabReferrer("http://example.org/tab-c"));
            Assert.Equal("", MivaroToolbar.GetTabReferrer("http://example.org/tab-b"));
            Assert.Equal("", MivaroToolbar.GetTabUrl("http://example.org/tab-a"));
        }

        static ToolStripButton NewVersionButton(Host.BrowserWindow window)
        {
            // The new-version button is the only ToolStripButton without a name; SingleOrDefault
            // gives null when there is none and throws if there are several.
            return Browser.Strip(window).Items.OfType<ToolStripButton>().SingleOrDefault(button => string.IsNullOrEmpty(button.Name));
        }

        static ToolStripDropDownButton PartnerMenu(Host.BrowserWindow window)
        {
            return Browser.Strip(window).Items.OfType<ToolStripDropDownButton>().SingleOrDefault(button => button.Text == "");
        }

        static void Press(Host.BrowserWindow window, Control target, Keys key)
        {
            // The key-down message for the control is handed straight to the host's filter, not
            // posted to the queue, then the loop is pumped so its effects run.
            Message message = Message.Create(target.Handle, 0x100, (IntPtr)key, IntPtr.Zero);
            window.PreFilterMessage(ref message);
            Browser.Pump();
        }
    }
}
