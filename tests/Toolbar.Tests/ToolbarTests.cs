using System.IO;
using Xunit;

namespace Toolbar.Tests
{
    public class ToolbarTests : IClassFixture<Site>
    {
        const string Welcome = "http://www.mivaro.example/svc/tools/post-install.php?s=ietbsp";
        readonly Site site;

        public ToolbarTests(Site site)
        {
            this.site = site;
            site.Use();
        }

        [Fact]
        public void WelcomePageOpensOnTheFirstPageLoadOnly()
        {
            string home = Browser.NewHome();
            using (Host.BrowserWindow window = Browser.Open(home))
            {
                Assert.Equal(Welcome, window.Browser.LocationURL);
                Browser.Go(window, "http://example.org/next");
                Assert.Equal("http://example.org/next", window.Browser.LocationURL);
            }
            Assert.True(File.Exists(Path.Combine(home, "config", "MivaroToolbar", "Settings3.txt")));
        }
    }
}
