// Stand-in for SharePoint's web part page and its CSS registration, not SharePoint itself: it runs one request for
// a URL through a page that holds a web part, as the site's current user, and renders the part's tool pane.
// Mono's System.Web runs the page; the zone's chrome around the part is drawn here, as Mono's WebPart cannot
// render its own begin tag.
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Security.Principal;
using System.Web;
using System.Web.Configuration;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;

namespace Microsoft.SharePoint.WebControls {

    public class CssRegistration {
        public static void Register(string name) {
            List<string> urls = Registered(HttpContext.Current);
            if (!urls.Contains(name)) urls.Add(name);
        }

        internal static List<string> Registered(HttpContext context) {
            List<string> urls = (List<string>)context.Items[typeof(CssRegistration)];
            if (urls == null) context.Items[typeof(CssRegistration)] = urls = new List<string>();
            return urls;
        }
    }
}

namespace Microsoft.SharePoint.WebPartPages {

    public class WebPartPage : Page {

        // the application data that ASP.NET's host gives the AppDomain of a web application
        static WebPartPage() {
            string appPath = Path.Combine(Path.GetTempPath(), "GalriNix.WebPartPage");
            Directory.CreateDirectory(appPath);
            AppDomain domain = AppDomain.CurrentDomain;
            domain.SetData(".appPath", appPath);
            domain.SetData(".appVPath", "/");
            domain.SetData(".hostingVirtualPath", "/");
            domain.SetData(".hostingInstallDir", Path.GetDirectoryName(typeof(object).Assembly.Location));
            domain.SetData(".appDomain", "*");
            domain.SetData(".appId", "GalriNix");
            // SharePoint's web.config turns request validation off for its pages: query strings may carry HTML
            ((HttpRuntimeSection)WebConfigurationManager.GetSection("system.web/httpRuntime")).RequestValidationMode = new Version(2, 0);
        }

        readonly WebPart part;

        WebPartPage(WebPart part) { this.part = part; }

        // one page view of the URL on the site, as the user whose token opened the site; returns the page's HTML
        public static string View(SPSite site, string url, WebPart part) {
            StringWriter output = new StringWriter();
            int q = url.IndexOf('?');
            HttpContext context = new HttpContext(new HttpRequest("default.aspx", q < 0 ? url : url.Substring(0, q), q < 0 ? "" : url.Substring(q + 1)),
                                                  new HttpResponse(output));
            string login = site.UserToken == null ? "" : SPUser.Claimless(site.UserToken.LoginName);
            context.User = new GenericPrincipal(new GenericIdentity(login), new string[0]);
            context.Items[typeof(SPContext)] = new SPContext(site);
            HttpContext.Current = context;
            if (string.IsNullOrEmpty(part.ID)) part.ID = "g_" + Guid.NewGuid().ToString("N");
            new WebPartPage(part).ProcessRequest(context);
            context.Response.Flush();
            return output.ToString();
        }

        // the tool pane: the editor parts that the part creates
        public static string ToolPane(WebPart part) {
            StringWriter output = new StringWriter();
            HtmlTextWriter writer = new HtmlTextWriter(output);
            // called on the part's own type: Mono's WebPart does not declare CreateEditorParts
            EditorPartCollection editors = (EditorPartCollection)part.GetType().GetMethod("CreateEditorParts").Invoke(part, null);
            foreach (EditorPart editor in editors) editor.RenderControl(writer);
            return output.ToString();
        }

        protected override void OnInit(EventArgs e) {
            base.OnInit(e);
            HtmlForm form = new HtmlForm();
            form.Controls.Add(new Zone(part));
            Controls.Add(form);
        }

        protected override void Render(HtmlTextWriter writer) {
            writer.Write("<html><head>");
            foreach (string url in WebControls.CssRegistration.Registered(Context))
                writer.Write("<link rel=\"stylesheet\" type=\"text/css\" href=\"" + url + "\"/>");
            writer.Write("</head><body>");
            base.Render(writer);
            writer.Write("</body></html>");
        }

        // the web part zone: the part's chrome (its title unless the chrome type is None) around its contents
        class Zone : Control {
            readonly WebPart part;

            public Zone(WebPart part) {
                this.part = part;
                Controls.Add(part);
            }

            protected override void Render(HtmlTextWriter writer) {
                writer.Write("<div id=\"" + part.ClientID + "\" class=\"" + part.CssClass + "\">");
                if (part.ChromeType != PartChromeType.None && !string.IsNullOrEmpty(part.Title))
                    writer.Write("<h2 class=\"ms-webpart-titleText\">" + part.Title + "</h2>");
                typeof(WebControl).GetMethod("RenderContents", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(part, new object[] { writer });
                writer.Write("</div>");
            }
        }
    }
}
