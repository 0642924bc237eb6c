using System;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Administration;
using Xunit;

namespace GalriNix.Tests {

    // the rules that the jobs rest on, at their edges
    public class RuleTests {

        [Fact]
        public void DateFilter_AlertWithoutFromOrToIsNotActive() {
            TestSite site = new TestSite();
            SPListItem noFrom = site.Alert("No From"), noTo = site.Alert("No To");
            noFrom["From"] = null;
            noTo["To"] = null;
            noFrom.Update();
            noTo.Update();

            Assert.Contains("Currently no alerts", site.View(""));
        }

        [Fact]
        public void Colours_FewerThanThreeTextByLuminanceAndColumnOverrides() {
            TestSite site = new TestSite();
            site.Alert("Info", "Info");
            site.Alert("Warning", "Warning");
            site.Alert("Urgent", "Urgent");
            SPListItem own = site.Alert("Own colour and icon", "Info");
            own["Color"] = "yellow";
            own["Icon"] = "Megaphone";
            own.Update();

            string html = site.View("?colors=white,navy&icons=1");

            Assert.Contains("style='background:white'><i style='color:#000;vertical-align:sub;font-size:17px' class='ms-Icon ms-Icon--Info'></i>&nbsp;&nbsp;<span class=AEALtitle style='color:#000;'>Info<", html);
            Assert.Contains("style='background:navy'><i style='color:#fff;vertical-align:sub;font-size:17px' class='ms-Icon ms-Icon--Warning'></i>&nbsp;&nbsp;<span class=AEALtitle style='color:#fff;'>Warning<", html);
            Assert.Contains("style='background:white'><i style='color:#000;vertical-align:sub;font-size:17px' class='ms-Icon ms-Icon--CommentUrgent'></i>&nbsp;&nbsp;<span class=AEALtitle style='color:#000;'>Urgent<", html);
            Assert.Contains("style='background:yellow'><i style='color:#000;vertical-align:sub;font-size:17px' class='ms-Icon ms-Icon--Megaphone'></i>&nbsp;&nbsp;<span class=AEALtitle style='color:#000;'>Own colour and icon<", html);
        }

        [Fact]
        public void TickerTitle_SideCellStyleAndTooltip() {
            TestSite site = new TestSite();
            site.Alert("First");

            string side = site.View("?layout=Ticker&title=" + Uri.EscapeDataString("!News/css=color:red/tooltip=Latest"));
            string inline = site.View("?layout=Ticker&title=" + Uri.EscapeDataString("News/tooltip=Today's"));

            Assert.Contains("<table cellspacing=0 cellpadding=0 width=100%><tr><td nowrap width=1% style='padding:3px;color:red/tooltip=Latest' title=''>News</td><td width=99%><div id='aealerttickerAeAlert'>", side);
            Assert.Contains("var alertticktexAeAlert = \"&nbsp;+++&nbsp;", side);
            Assert.Contains("var alertticktexAeAlert = \"<span style='cursor:pointer' title='Today&#39;s'>News</span> &nbsp;+++&nbsp;", inline);
            Assert.DoesNotContain("<td nowrap", inline);
        }

        [Fact]
        public void Audience_ByGroupAndByUserBeforeAGroup() {
            TestSite site = new TestSite();
            SPUser member = site.Web.EnsureUser("i:0#.w|test\\member"), outsider = site.Web.EnsureUser("i:0#.w|test\\outsider"),
                   listed = site.Web.EnsureUser("i:0#.w|test\\listed");
            site.Web.SiteGroups.Add("Team", site.Owner, member, "");
            SPGroup team = site.Web.SiteGroups["Team"];
            SPListItem forTeam = site.Alert("For the team"), both = site.Alert("For a user and the team");
            forTeam["Audience"] = team.ID + ";#Team";
            both["Audience"] = listed.ID + ";#Listed;#" + team.ID + ";#Team";
            forTeam.Update();
            both.Update();

            string members = site.View("", null, member), outsiders = site.View("", null, outsider), listeds = site.View("", null, listed);

            Assert.Contains("For the team", members);
            Assert.Contains("For a user and the team", members);
            Assert.DoesNotContain("For the team", outsiders);
            Assert.DoesNotContain("For a user", outsiders);
            Assert.DoesNotContain("For the team", listeds);
            Assert.Contains("For a user and the team", listeds);
        }

        [Fact]
        public void Licence_ExpiredEvaluation() {
            TestSite site = new TestSite();
            site.Alert("Some alert");

            string html = site.View("", new JalsaZa { InstallDate = DateTime.Now.AddDays(-31) });

            Assert.Contains("30 day Evaluation period has expired!<br><b><a href='http://www.vendor.example/apps/page.asp?Q=5752'><font color=#cc0000>Evaluation Version</font></a></b>", html);
            Assert.DoesNotContain("Some alert", html);
        }

        // keys that the check refuses; none of them passes it
        [Theory]
        [InlineData("XXXX-2-2024-30000-1-0", 5378, "Invalid License Key")]
        [InlineData("AEAL-2-2024-30000-1-0", 5378, "Invalid License Key")]
        [InlineData("AEAL-2-x", 5378, "License Key Error")]
        [InlineData("AEAL-2-2024-20000-1-0", 5378, "No valid SP 2016 License Key")]
        [InlineData("AEAL-2-2024-28000-1-0", 10337, "No valid SP 2019 License Key")]
        public void Licence_RefusedKeys(string key, int build, string refusal) {
            TestSite site = new TestSite();
            site.Alert("Some alert");
            Version version = SPFarm.Local.BuildVersion;
            SPFarm.Local.BuildVersion = new Version(16, 0, build, 1000);
            try {
                string html = site.View("", new JalsaZa { LicenseKey = key });

                Assert.Contains("</br>" + refusal + "<br><b><a href='http://www.vendor.example/apps/page.asp?Q=5752'>", html);
                Assert.DoesNotContain("Some alert", html);
            } finally {
                SPFarm.Local.BuildVersion = version;
            }
        }
    }
}
