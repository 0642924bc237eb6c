using System;
using GalriNix;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Administration;
using Microsoft.SharePoint.WebPartPages;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace GalriNix.Tests {

    // A new site collection on the stand-in host, owned by a site collection administrator, whose JalsaZa list
    // the part has made on its first view.
    public class TestSite {
        static int sites;

        public readonly string Url = "http://site" + ++sites + ".test";
        public readonly SPSite Site;
        public readonly string FirstView;

        public TestSite() {
            Site = SPWebApplication.Lookup(new Uri(Url)).Sites.Add(Url, "i:0#.w|test\\owner", "owner@site.test");
            FirstView = View("");
        }

        public SPWeb Web { get { return Site.RootWeb; } }
        public SPUser Owner { get { return Web.EnsureUser("i:0#.w|test\\owner"); } }
        public SPList Alerts { get { return Web.Lists["JalsaZa"]; } }

        // a page view of the site's home page with a part that SharePoint made and its tool pane set, as the user
        public string View(string query, JalsaZa part = null, SPUser user = null) {
            SPSite site = user == null ? Site : new SPSite(Url, user.UserToken);
            return WebPartPage.View(site, Url + "/SitePages/Home.aspx" + query, part ?? new JalsaZa());
        }

        public SPListItem Alert(string title, string category = "Info", int fromDays = -1, int toDays = 1) {
            SPListItem item = Alerts.AddItem();
            item["Title"] = title;
            item["Category"] = category;
            item["From"] = DateTime.Now.AddDays(fromDays);
            item["To"] = DateTime.Now.AddDays(toDays);
            item.Update();
            return item;
        }
    }
}
