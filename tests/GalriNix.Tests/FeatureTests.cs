using System;
using System.Web;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Administration;
using Microsoft.SharePoint.WebPartPages;
using Xunit;

namespace GalriNix.Tests {

    // one test a feature of the part, each a page view of a real JalsaZa on the stand-in host
    public class FeatureTests {

        [Fact]
        public void ActiveAlertsInCategoryColours() {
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

        [Fact]
        public void ColorcodedLayout() {
            TestSite site = new TestSite();
            site.Alert("Patch night", "Warning");

            string html = site.View("?layout=Colorcoded");

            Assert.Contains("<div class=AEALtooltip style='background:#eee;border-left:10px solid orange'><span class=AEALtitle style='color:#333;'>Patch night</span>", html);
        }

        [Fact]
        public void CardLayout() {
            TestSite site = new TestSite();
            SPListItem alert = site.Alert("Mail outage", "Urgent");
            alert["Details"] = "Mail is down.";
            alert.Update();

            string html = site.View("?layout=Card&icons=1");

            Assert.Contains("<div class=AEALcard style='background:red;padding:9px;color:#fff'><i style='color:#fff;vertical-align:sub;font-size:21px' class='ms-Icon ms-Icon--CommentUrgent'>", html);
            Assert.Contains(";color:#fff;'>Mail outage</span><p style='font-size:12px;margin-left:34px;line-height:15px'>Mail is down.</p>", html);
        }

        [Fact]
        public void TickerLayout() {
            TestSite site = new TestSite();
            site.Alert("First");
            site.Alert("Second");

            string html = site.View("?layout=Ticker&tickerdelimiter=***&title=News&speed=2&bgcolor=navy",
                                    new JalsaZa { FontStyle = "12px Arial; height:30px", ScrollAmount = 4, Options = "trailer= END|tickeroffset=5" });

            Assert.Contains("var alertticktexAeAlert = \"News &nbsp;***&nbsp;<span style='color:white' class=AEALtitle title=''>First</span>&nbsp;&nbsp;&nbsp;***&nbsp;", html);
            Assert.Contains(">Second</span>&nbsp;&nbsp; END\";", html);
            Assert.Contains("var alerttickbgcAeAlert = 'background-color:navy';", html);
            Assert.Contains("var alerttickstyAeAlert = '; font:12px Arial; height:30px';", html);
            Assert.Contains("var alertscrollAmount2AeAlert = 4;", html);
            Assert.Contains("var alertscrollDelayAeAlert = 14;", html);
            Assert.Contains("var alerttickHeightAeAlert = \"30\";", html);
            Assert.Contains("alertmarqueeAeAlert.style.left = (parseInt(alerttickWidthAeAlert)-5)+'px';", html);
            Assert.Contains("alertStartTickerAeAlert();", html.Substring(html.IndexOf("</script>")));
            Assert.DoesNotContain("AEALtooltip style", html);
        }

        [Fact]
        public void CustomTemplate() {
            TestSite site = new TestSite();
            site.Alerts.Fields.Add("Dept", SPFieldType.Text, false);
            site.Alerts.Fields["Details"].Title = "Summary";
            SPListItem alert = site.Alert("Mail outage", "Info");
            alert["Link"] = "https://status.test/mail, Status";
            alert["Summary"] = "Down\nsince 9:00";
            alert["Audience"] = site.Owner.ID + ";#Site Owner";
            alert["Dept"] = "4;#IT";
            alert.Update();
            string template = "<p style='{bgc}'>{icon:30}{Title}: {Summary} see {Link:the status page} for {Audience}, {Dept} ({Dept_ID})</p>";

            string html = site.View("?layout=Custom", new JalsaZa { Template = template });
            string internalNames = site.View("?layout=Custom&options=internalfieldnames=1&template=" + HttpUtility.UrlEncode("<b>[{Details}|{Summary}]</b>"));

            Assert.Contains("<p style='background:#07d;color:#fff'><i style='vertical-align:sub;font-size:30px' class='ms-Icon ms-Icon--Info'></i>&nbsp;&nbsp;"
                + "<a class=AEALlink style='color:inherit' href='https://status.test/mail' target=_blank>Mail outage</a>: Down<br>since 9:00"
                + " see <a href='https://status.test/mail' target=_blank>the status page</a> for Site Owner, IT (4)</p>", html);
            Assert.Contains("&lt;b&gt;[Down<br>since 9:00|{Summary}]&lt;/b&gt;", internalNames);
        }

        [Fact]
        public void ListCreatedOnFirstUse() {
            TestSite site = new TestSite();

            Assert.Contains("<br>creating list JalsaZa", site.FirstView);
            SPFieldChoice category = (SPFieldChoice)site.Alerts.Fields["Category"];
            Assert.Equal(new[] { "Info", "Warning", "Urgent" }, new[] { category.Choices[0], category.Choices[1], category.Choices[2] });
            Assert.Equal("Info", category.DefaultValue);
            foreach (string field in new[] { "From:DateTime", "To:DateTime", "Details:Note", "Color:Text", "Icon:Text", "Link:URL", "Audience:User" })
                Assert.Equal(field, field.Split(':')[0] + ":" + site.Alerts.Fields[field.Split(':')[0]].Type);
            Assert.Equal(9, site.Alerts.Views["EditView"].ViewFields.Count);
            string next = site.View("");
            Assert.DoesNotContain("creating list", next);
            Assert.Contains("Currently no alerts", next);
        }

        [Fact]
        public void TargetingByPageAudienceAndDismissal() {
            TestSite site = new TestSite();
            site.Alerts.Fields.Add("Page", SPFieldType.Text, false);
            site.Alerts.Fields.Add("UserID", SPFieldType.Text, false);
            SPUser reader = site.Web.EnsureUser("i:0#.w|test\\reader");
            SPListItem here = site.Alert("On this page"), there = site.Alert("On another page"),
                       dismissed = site.Alert("Dismissed"), forReader = site.Alert("For the reader");
            here["Page"] = site.Url + "/SitePages/Home.aspx";
            there["Page"] = site.Url + "/SitePages/Other.aspx";
            dismissed["UserID"] = "," + site.Owner.ID + ",";
            forReader["Audience"] = reader.ID + ";#Reader";
            foreach (SPListItem item in new[] { here, there, dismissed, forReader }) item.Update();

            string owners = site.View("");
            string readers = site.View("", null, reader);

            Assert.Contains("On this page", owners);
            Assert.Contains("jsomUpdateItem(" + here.ID + ",'JalsaZa','UserID','," + site.Owner.ID + ",');", owners);
            Assert.DoesNotContain("On another page", owners);
            Assert.DoesNotContain("Dismissed", owners);
            Assert.DoesNotContain("For the reader", owners);
            Assert.Contains("Dismissed", readers);
            Assert.Contains("For the reader", readers);
            Assert.Contains("jsomUpdateItem(" + dismissed.ID + ",'JalsaZa','UserID','," + site.Owner.ID + "," + reader.ID + ",');", readers);
        }

        [Fact]
        public void EmptyList() {
            TestSite site = new TestSite();

            string empty = site.View("?options=empty=Nothing%20today", new JalsaZa { Title = "Alerts" });
            string hidden = site.View("?hideifempty=1&ifr=7", new JalsaZa { Title = "Alerts" });

            Assert.Contains("<h2 class=\"ms-webpart-titleText\">Alerts</h2>", empty);
            Assert.Contains("Nothing today", empty);
            Assert.DoesNotContain("Alerts</h2>", hidden);
            Assert.DoesNotContain("Currently no alerts", hidden);
            Assert.Contains("window.parent.document.getElementById('AEWP_7').style.display='none';", hidden);
        }

        [Fact]
        public void AddNewAlertForListAuthors() {
            TestSite site = new TestSite();
            site.Alert("Some alert");

            string owners = site.View("", new JalsaZa { AddNewItem = true });
            string readers = site.View("", new JalsaZa { AddNewItem = true }, site.Web.EnsureUser("i:0#.w|test\\reader"));

            Assert.Contains("SP.UI.ModalDialog.showModalDialog({url:'" + site.Url + "/Lists/JalsaZa/NewForm.aspx'", owners);
            Assert.Contains(">Add new alert</a>", owners);
            Assert.DoesNotContain("Add new alert", readers);
        }

        [Fact]
        public void EvaluationFromInstallDate() {
            TestSite site = new TestSite();
            site.Alert("Some alert");
            JalsaZa first = new JalsaZa();

            site.View("", first);
            string later = site.View("", new JalsaZa { InstallDate = DateTime.Now.AddDays(-10) });

            Assert.InRange(first.InstallDate, DateTime.Now.AddMinutes(-1), DateTime.Now);
            Assert.Contains("Some alert", later);
            Assert.Equal("30 day Evaluation period: 20 days left", JalsaZa.licenseInfo);
        }

        [Fact]
        public void ToolPane() {
            TestSite site = new TestSite();
            JalsaZa part = new JalsaZa { ID = "WebPart7" };
            site.View("?ToolPaneView=2", part);

            string pane = WebPartPage.ToolPane(part);

            Assert.StartsWith("<div id=\"WebPart7_editorPart\">", pane);
            Assert.Contains("NW Alerts Web Part", pane);
            Assert.Contains("Version 1.0.7", pane);
            Assert.Contains("<font color=green>30 day Evaluation period: 30 days left</font>", pane);
            Assert.Equal(1, pane.Split(new[] { "_editorPart" }, StringSplitOptions.None).Length - 1);
        }

        [Fact]
        public void OptionsAndPageExtras() {
            TestSite site = new TestSite();
            site.Alerts.Fields.Add("Url2", SPFieldType.Text, false);
            site.Alerts.Fields.Add("Notes", SPFieldType.Text, false);
            SPListItem linked = site.Alert("Linked"), plain = site.Alert("Plain");
            linked["Url2"] = "https://x.test/a";
            linked["Notes"] = "Some notes";
            linked.Update();
            string options = "css=.my{}|header=<h3>Head</h3>|footer=<i>Foot</i>|wpclass=MyClass|titlestyle=font-weight:bold"
                + "|linkcolumn=Url2|detailscolumn=Notes|detailview=/dv.aspx|iconsize=25|officefabric=0|trace=1";

            string html = site.View("?icons=1", new JalsaZa { PageReload = 2, Options = options });
            string visitors = site.View("?AEtrace=1&options=" + HttpUtility.UrlEncode("header=<h3>Head</h3>"), null, site.Web.EnsureUser("i:0#.w|test\\reader"));
            string disabled = site.View("?AEdisabled=1");
            string titled = site.View("", new JalsaZa { Title = "Alerts/disabled" });

            Assert.Contains("<link rel=\"stylesheet\" type=\"text/css\" href=\"//maxcdn.bootstrapcdn.com/font-awesome/4.7.0/css/font-awesome.min.css\"/>", html);
            Assert.Contains("class=\"MyClass\"><script", html);
            Assert.Contains("</br><h3>Head</h3><div class=AEALtooltip", html);
            Assert.Contains("<div class=AEALtooltip style='background:#07d'><span class=AEALtooltiptext>Some notes</span>"
                + "<i style='width:20px;color:#fff;vertical-align:sub;font-size:25px' class='fa fa-info-circle'></i>&nbsp;&nbsp;"
                + "<a style='color:inherit' class=AEALlink href='https://x.test/a'  target=_blank><span class=AEALtitle style='color:#fff;font-weight:bold'>Linked</span>", html);
            Assert.Contains("href='/dv.aspx?AEDVList=JalsaZa&AEDVSite=/&AEDVId=" + plain.ID + "'", html);
            Assert.Contains("<i>Foot</i>", html);
            Assert.Contains("<style>.AEALtitle {font-size:14px;color:#444} ", html);
            Assert.Contains("{visibility:visible} .my{}</style>", html);
            Assert.Contains("setTimeout(\"AERSpageReloadAeAlert();\",120000);", html);
            Assert.Contains("SP.SOD.executeFunc('sp.ui.dialog.js'", html);
            Assert.Contains("<ul style='font:8pt Consolas;color:black;background-color:#ffffcc;padding-left:1.5em;clear:both'><li>SP Version=16|Build=5378", html);
            Assert.Contains("&lt;h3&gt;Head&lt;/h3&gt;<div class=AEALtooltip", visitors);
            Assert.DoesNotContain("<li>SP Version", visitors);
            Assert.Contains("class=\"\"></div>", disabled);
            Assert.Contains("class=\"\"><h2 class=\"ms-webpart-titleText\">Alerts/disabled</h2></div>", titled);
        }

        [Fact]
        public void SPFxAndTileEmbedding() {
            TestSite site = new TestSite();
            SPListItem alert = site.Alert("Mail outage");
            alert["Details"] = "It's down";
            alert.Update();

            string spfx = site.View("?ifr=42");
            string tile = site.View("?wp=1");

            Assert.Contains("<div class=AEALtooltip style='background:#07d' title='It&quot;s down'><span class=AEALtitle", spfx);
            Assert.Contains("window.parent.document.getElementById('AEIF_42').height=document.getElementById('", spfx);
            Assert.Contains("Mail outage", tile);
            Assert.Contains("<font color=#c00>Evaluation Version</font>", tile);
            Assert.DoesNotContain("SP.SOD", tile);
        }

        [Fact]
        public void AlertsFromAnotherSite() {
            TestSite site = new TestSite(), other = new TestSite();
            site.Alert("Local alert");
            other.Alert("Alert of the other site");

            string html = site.View("?options=site=" + other.Url);

            Assert.Contains("Alert of the other site", html);
            Assert.DoesNotContain("Local alert", html);
        }
    }
}
