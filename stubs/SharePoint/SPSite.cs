// Stand-in for SharePoint's server object model (Microsoft.SharePoint.dll), not SharePoint itself: the farm,
// site collections, webs, users and groups, kept in memory and written from the calls that GalriNix makes.
using System;
using System.Collections.Generic;
using System.Web;
using Microsoft.SharePoint.Administration;

namespace Microsoft.SharePoint.Administration {

    public class SPFarm {
        public static SPFarm Local { get; } = new SPFarm();
        public Version BuildVersion { get; set; } = new Version(16, 0, 5378, 1000);
    }

    public class SPWebApplication {
        static readonly Dictionary<string, SPWebApplication> applications = new Dictionary<string, SPWebApplication>();

        public SPSiteCollection Sites { get; } = new SPSiteCollection();

        public static SPWebApplication Lookup(Uri requestUri) {
            string key = requestUri.GetLeftPart(UriPartial.Authority).ToLower();
            if (!applications.ContainsKey(key)) applications[key] = new SPWebApplication();
            return applications[key];
        }
    }

    public class SPSiteCollection {
        readonly List<SPSite.Content> sites = new List<SPSite.Content>();

        // the new site collection, opened as its owner
        public SPSite Add(string siteUrl, string ownerLogin, string ownerEmail) {
            sites.Add(new SPSite.Content(siteUrl.TrimEnd('/')));
            SPUser owner = new SPSite(siteUrl).RootWeb.EnsureUser(ownerLogin);
            owner.IsSiteAdmin = true;
            return new SPSite(siteUrl, owner.UserToken);
        }

        // the site collection that holds the URL: the longest site URL that it starts with
        internal SPSite.Content Find(string url) {
            SPSite.Content found = null;
            foreach (SPSite.Content site in sites) {
                if ((url + "/").StartsWith(site.Url + "/", StringComparison.OrdinalIgnoreCase) && (found == null || site.Url.Length > found.Url.Length))
                    found = site;
            }
            if (found == null) throw new System.IO.FileNotFoundException("The site " + url + " could not be found in the Web application.");
            return found;
        }
    }
}

namespace Microsoft.SharePoint {

    public class SPContext {
        internal SPContext(SPSite site) { Site = site; }

        public static SPContext Current {
            get { return HttpContext.Current == null ? null : (SPContext)HttpContext.Current.Items[typeof(SPContext)]; }
        }

        public SPSite Site { get; }
    }

    public class SPUserToken {
        internal SPUserToken(string loginName) { LoginName = loginName; }
        internal string LoginName { get; }
    }

    public class SPSite : IDisposable {

        // what a site collection holds, the same for every SPSite opened at its URL
        internal class Content {
            internal Content(string url) { Url = url; }
            internal readonly string Url;
            internal readonly List<SPUser> Users = new List<SPUser>();
            internal readonly List<SPGroup> Groups = new List<SPGroup>();
            internal readonly List<SPList> Lists = new List<SPList>();
            internal int LastPrincipalId;
        }

        internal readonly Content content;
        SPWeb rootWeb;

        public SPSite(string requestUrl) : this(requestUrl, null) { }

        public SPSite(string requestUrl, SPUserToken userToken) {
            content = SPWebApplication.Lookup(new Uri(requestUrl)).Sites.Find(requestUrl);
            UserToken = userToken;
        }

        public string Url { get { return content.Url; } }
        public SPUserToken UserToken { get; }
        public SPWeb RootWeb { get { return rootWeb ?? (rootWeb = new SPWeb(this)); } }

        public SPWeb OpenWeb() {
            return new SPWeb(this);
        }

        public void Dispose() {
            rootWeb = null;
        }
    }

    public class SPWeb : IDisposable {
        readonly SPSite site;

        internal SPWeb(SPSite site) {
            this.site = site;
            Lists = new SPListCollection(this);
            SiteGroups = new SPGroupCollection(site.content);
        }

        internal SPSite.Content Content { get { return site.content; } }
        public string Url { get { return site.Url; } }
        public SPListCollection Lists { get; }
        public SPGroupCollection SiteGroups { get; }
        public bool AllowUnsafeUpdates { get; set; }

        // the user of the running request, else the one whose token opened the site
        public SPUser CurrentUser {
            get {
                string login = HttpContext.Current != null && HttpContext.Current.User != null ? HttpContext.Current.User.Identity.Name
                    : site.UserToken != null ? site.UserToken.LoginName : "";
                return site.content.Users.Find(u => SPUser.Claimless(u.LoginName) == SPUser.Claimless(login));
            }
        }

        // whether the current user may manage the web: here, a site collection administrator
        public bool UserIsWebAdmin { get { return CurrentUser != null && CurrentUser.IsSiteAdmin; } }

        public SPUser EnsureUser(string logonName) {
            SPUser user = site.content.Users.Find(u => u.LoginName == logonName);
            if (user == null) {
                user = new SPUser(++site.content.LastPrincipalId, logonName);
                site.content.Users.Add(user);
            }
            return user;
        }

        public bool IsCurrentUserMemberOfGroup(int groupId) {
            SPUser user = CurrentUser;
            return user != null && SiteGroups.GetByID(groupId).Members.Contains(user);
        }

        public void Update() { }

        public void Dispose() { }
    }

    public class SPUser {
        internal SPUser(int id, string loginName) { ID = id; LoginName = loginName; Name = loginName; }

        public int ID { get; }
        public string LoginName { get; }
        public string Name { get; set; }
        public bool IsSiteAdmin { get; set; }
        public SPUserToken UserToken { get { return new SPUserToken(LoginName); } }

        // a login name as a request carries it: without the claims prefix "i:"
        internal static string Claimless(string login) {
            return login.StartsWith("i:") ? login.Substring(2) : login;
        }
    }

    public class SPGroup {
        internal SPGroup(int id, string name) { ID = id; Name = name; }

        internal readonly List<SPUser> Members = new List<SPUser>();
        public int ID { get; }
        public string Name { get; }

        public void AddUser(SPUser user) {
            if (!Members.Contains(user)) Members.Add(user);
        }
    }

    public class SPGroupCollection {
        readonly SPSite.Content content;

        internal SPGroupCollection(SPSite.Content content) { this.content = content; }

        public SPGroup this[string name] {
            get { return content.Groups.Find(g => g.Name == name) ?? throw new SPException("Group cannot be found."); }
        }

        public SPGroup GetByID(int id) {
            return content.Groups.Find(g => g.ID == id) ?? throw new SPException("Group cannot be found.");
        }

        public void Add(string name, SPUser owner, SPUser defaultUser, string description) {
            SPGroup group = new SPGroup(++content.LastPrincipalId, name);
            if (defaultUser != null) group.AddUser(defaultUser);
            content.Groups.Add(group);
        }
    }

    public class SPException : Exception {
        public SPException(string message) : base(message) { }
    }
}
