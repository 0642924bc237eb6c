using System;
using Microsoft.SharePoint;
using Xunit;

namespace GalriNix.Tests {

    // one test a job of JOBS.md, each a page view of a real JalsaZa on the stand-in host
    public class JobTests {

        [Fact]
        public void J1_ActiveAlertsInCategoryColours() {
            TestSite site = new TestSite();
            site.Alert("Urgent one", "Urgent");
            site.Alert("Info one", "Info");
            site.Alert("Expired one", "Warning", -10, -2);

            string html = site.View("");

            Assert.Contains("<div class=AEALtooltip style='background:red'><span class=AEALtitle style='color:#fff;'>Urgent one</span>", html);
            Assert.Contains("<div class=AEALtooltip style='background:#07d'><span class=AEALtitle style='color:#fff;'>Info one</span>", html);
            Assert.True(html.IndexOf("Urgent one") < html.IndexOf("Info one"));
            Assert.DoesNotContain("Expired one", html);
        }
    }
}
