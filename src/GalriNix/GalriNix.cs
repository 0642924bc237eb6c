using System;
using System.Collections;
using System.ComponentModel;
using System.Collections.Specialized;
using System.Configuration;
using System.Linq;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Administration;
using Microsoft.SharePoint.Utilities;
using Microsoft.SharePoint.WebControls;
using Microsoft.SharePoint.WebPartPages;
using System.IO;
using System.Drawing;




namespace GalriNix {
    public class JalsaZa: System.Web.UI.WebControls.WebParts.WebPart {

        public enum Layouts { Default = 0, Colorcoded = 1, Ticker = 2, Card = 3, Custom = 4 }
        public static String licenseInfo = "";




        [WebDescription("Prefix the ticker with an optional custom title")]
        [Category("Alerts Ticker Settings")]
        [Personalizable, WebBrowsable(true)]
        [WebDisplayName("Ticker Title")]
        public string TickerTitle { get { return _TickerTitle; }
            set { _TickerTitle = value; }
        }

		[WebDescription("Ticker delimiter string")]
        [WebDisplayName("Ticker Delimiter")]
        [Category("Alerts Ticker Settings")]
        [Personalizable, WebBrowsable(true)]
        public string TickerDelimiter { get { return _TickerDelimiter; }
            set { _TickerDelimiter = value; }
        }

		[WebDisplayName("Scroll Delay")]
        [Category("Alerts Ticker Settings")]
        [WebDescription("Enter the marquee scroll delay in milliseconds (1=fastest)")]
		[Personalizable, WebBrowsable(true)]
		public  int ScrollSpeed { get { return _ScrollSpeed; }
            set { _ScrollSpeed = value; }
        }

        [WebDisplayName("Scroll Amount")]
        [Category("Alerts Ticker Settings")]
        [WebDescription("Enter the marquee scroll amount in pixels")]
        [Personalizable, WebBrowsable(true)]
        public int ScrollAmount { get { return _ScrollAmount; }
            set { _ScrollAmount = value; }
        }

        [WebDisplayName("Font Style")]
        [Personalizable, WebBrowsable(true)]
        [Category("Alerts Ticker Settings")]
        [WebDescription("Enter the optional custom font CSS style")]
        public string FontStyle { get { return _FontStyle; }
            set { _FontStyle = value; }
        }

		[WebDescription("Enter the background color either as a hex RGB value or an HTML color name")]
		[Personalizable, WebBrowsable(true)]
        [Category("Alerts Ticker Settings")]
        [WebDisplayName("Background Color")]
        public string BGColor { get { return _BGColor; }
            set { _BGColor = value; }
        }

		[WebDescription("select the desired web part layout")]
		[Personalizable, WebBrowsable(true)]
		[WebDisplayName(" Layout")]
        public Layouts Layout { get { return _Layout; }
            set { _Layout = value; }
        }

	    [Personalizable, WebBrowsable(true)]
        [WebDisplayName("Category Colors")]
        [WebDescription("enter the 3 background color values corresponding to the 'Info', 'Warning' and 'Urgent' categories")]
        public string Colors { get { return _Colors; }
            set { _Colors = value; }
        }

        [WebDescription("optionally enter the List columns (separated by semicolons) to be displayed")]
        [WebDisplayName("Field Template")]
        [Personalizable, WebBrowsable(true)]
        public string Template { get { return _Template; }
            set { _Template = value; }
        }


	    [Personalizable, WebBrowsable(true)]
		[WebDescription("Hide web part if no active alerts found")]
        [WebDisplayName("Hide if no Alerts")]
        public Boolean HideIfEmpty { get { return _HideIfEmpty; }
            set { _HideIfEmpty = value; }
        }

		[Personalizable, WebBrowsable(true)]
		[WebDescription("Show or hide the icons associated with the alert types")]
		[WebDisplayName("Show Alert Icons")]
        public bool ShowIcons { get { return _ShowIcons; }
            set { _ShowIcons = value; }
        }

		[Personalizable, WebBrowsable(true)]
		[WebDescription("Open underlying links in new browser tab")]
		[WebDisplayName("Open Links in new Tab")]
        public Boolean LinkTarget { get { return _LinkTarget; }
            set { _LinkTarget = value; }
        }

		[WebDisplayName("Show 'Add new alert' Button")]
		[Personalizable, WebBrowsable(true)]
		[WebDescription("display or hide the 'Add new alert' button")]
        public bool AddNewItem { get { return _AddNewItem; }
            set { _AddNewItem = value; }
        }

        [WebDisplayName("Page Refresh Interval")]
        [WebDescription("Enter the page refresh interval in minutes (0 = no page refresh)")]
        [Personalizable, WebBrowsable(true)]
        public int PageReload { get { return _PageReload; }
            set { _PageReload = value; }
        }

        [Personalizable, WebBrowsable(true)]
        [WebDescription("Enter additional web part options as needed")]
        [WebDisplayName("Options")]
        public string Options { get { return _Options; }
            set { _Options = value; }
        }

        [WebDisplayName("License Key")]
        [Personalizable, WebBrowsable(true)]
        [WebDescription("Enter your Product License Key")]
        public string LicenseKey { get { return _LicenseKey; }
            set { _LicenseKey = value; }
        }

        [Personalizable, WebBrowsable(false)]
        [WebDisplayName("Install Date")]
        public DateTime InstallDate {
            get { return _InstallDate; }
            set { _InstallDate = value; }
        }

        protected string _TickerTitle = "";
        protected string _TickerDelimiter = "+++";
        protected int _ScrollSpeed = 3;
        protected int _ScrollAmount = 1;
        protected string _FontStyle = "";
        protected string _BGColor = "white";
        protected string _Colors = "#07d,orange,red";
        protected string _Template = "";
        protected bool _LinkTarget = true;
        protected Layouts _Layout;
        protected bool _HideIfEmpty;
        protected bool _ShowIcons;
        protected bool _AddNewItem;
        protected int _PageReload = 15;
        protected string _Options = "";
        protected string _LicenseKey = "";

        protected DateTime _InstallDate;


        private string lit = "";
        private string marqueeOption = "";
        private string aeTrace = "";
        private bool trace = false;
        private int SPVersion = 0;
        private string emptyMessage = "Currently no alerts";
        private string dmp = "";
        private string cssStyle = "";
        private string tickerHeight = "24";
        private bool titleLinkEnabled = true;
        private string linkColumn = "Link";
        private string detailsColumn = "Details";
        private string titleStyle = "";
        private string customDetailView = "";
        private string descriptionTag = "";
        private bool openInPopup = true;
        private string trailer = "";
        private string error = "";
        private bool isDisabled = false;
        private int tickerOffset = 0;
        private bool officeFabricIcons = true;
        private bool useInternalFieldNames = false;
        private int SPBuild = 0;
        private string iconSize = "17";
        private string tickerTitle = "";
        private bool ticker = false;
        private bool isSPFx = false;
        private bool isTile = false;
        private string fgc = "white";
        private string bgc = "";
        private string sty = "";
        private bool tickerOK = false;
        private int Licensed = 0;
        private bool isHidden = false;
        private bool isListAuthor = false;
        private string header = "";
        private string footer = "";
        private string listUrl = "";

        private bool externalSite = false;
        private string siteUrl = "";


        public override EditorPartCollection CreateEditorParts() {
           ArrayList editors = new ArrayList();
           MyEditor ed = new MyEditor();
           ed.ID = this.ID + "_editorPart";
           editors.Add(ed);
           return new EditorPartCollection(editors);

       }

        protected override void CreateChildControls() {

            isDisabled = this.Page.Request.QueryString["AEdisabled"] == "1" || this.Title.EndsWith("/disabled");
            if (isDisabled)  return;


            aeTrace = HttpContext.Current.Request.QueryString["AEtrace"];
            trace = !string.IsNullOrEmpty(aeTrace) && SPContext.Current.Site.RootWeb.UserIsWebAdmin;
            isSPFx = !string.IsNullOrEmpty(this.Page.Request.QueryString["ifr"]);
            isTile = HttpContext.Current.Request.QueryString["wp"] != null;
            SPVersion = SPFarm.Local.BuildVersion.Major;
            SPBuild = SPFarm.Local.BuildVersion.Build;
            dmp += "<li>SP Version=" + SPVersion + "|Build=" + SPBuild;

            String Wpclass = "";
            String opts = _Options;
            if (HttpContext.Current.Request.QueryString["options"] != null) opts = HttpUtility.HtmlEncode(HttpContext.Current.Request.QueryString["options"]);
            String[] optList = opts.Split('|');

            foreach (String entry in optList) {
                string opt = entry; string val = "";
                int i = opt.IndexOf("=");
                if (i > 0) {
                    val = opt.Substring(i + 1);
                    opt = opt.Substring(0, i);
                }
                switch(opt.ToLower()) {

                    case "empty":
                        emptyMessage = val;
                        break;

                    case "css":
                        cssStyle = val;
                        break;

                    case "tickerheight":
                        tickerHeight = val;
                        break;

                    case "titlestyle":
                        titleStyle = val;
                        break;

                    case "titlelink":
                        titleLinkEnabled = val == "1";
                        break;

                    case "linkcolumn":
                        linkColumn = val;
                        break;

                    case "detailscolumn":
                        detailsColumn = val;
                        break;

                    case "detailview":
                        customDetailView = val;
                        break;

                    case "description":
                        descriptionTag = val;
                        break;

                    case "popup":
                        openInPopup = val == "1";
                        break;

                    case "trailer":
                        trailer = val;
                        break;

                    case "tickeroffset":
                        int.TryParse(val, out tickerOffset);
                        break;

                    case "internalfieldnames":
                        useInternalFieldNames = val == "1";
                        break;

                    case "wpclass":
                        Wpclass = val;
                        break;

                    case "header":
                        header = val;
                        break;

                    case "footer":
                        footer = val;
                        break;

                    case "officefabric":
                        officeFabricIcons = val == "1";
                        break;

                    case "iconsize":
                        iconSize = val;
                        break;

                    case "site":
                        siteUrl = val;
                        break;

                    case "trace":
                        trace = val == "1" && SPContext.Current.Site.RootWeb.UserIsWebAdmin;
                        break;

                }
                dmp += "<li>Option " + opt + "=" + val.Replace("<", "[").Replace(">", "]");
            }


            base.CreateChildControls();


            if (!string.IsNullOrEmpty(Wpclass))
                this.CssClass = Wpclass;
            else
                this.CssClass = "AEAL AEWebpart";

            if (officeFabricIcons && SPVersion > 14) {
                CssRegistration.Register("https://static2.sharepointonline.com/files/fabric/office-ui-fabric-core/11.0.0/css/fabric.min.css");
            } else {
                CssRegistration.Register("//maxcdn.bootstrapcdn.com/font-awesome/4.7.0/css/font-awesome.min.css");
            }
        }

        // the lookup stands alone: where System.Web lacks WebPartManager, the caller's catch sees it
        private Boolean IsWebPartPage() {
            WebPartManager manager = WebPartManager.GetCurrentWebPartManager(this.Page);
            return (manager != null);
        }

        protected override void OnPreRender(EventArgs e) {

            if (isDisabled)  return;


            // set New Install Date if not done yet
            if (this.InstallDate == DateTime.MinValue && !isTile) {
                Boolean isWebPartPage = false;
                try {
                    isWebPartPage = IsWebPartPage();
                } catch(Exception exc) {
                    error += "Web Part Manager:" + exc.Message;
                }
                this.InstallDate = DateTime.Now;
                if (isWebPartPage) SetPersonalizationDirty();
            }


            
            //*** License Checking

            // check for license key - from property panel, as web.config AppSetting, or as file
            String key = _LicenseKey;
            String errtxt = "";
            
            if (String.IsNullOrEmpty(key))
                key = ConfigurationSettings.AppSettings["AEAL"];
            if (String.IsNullOrEmpty(key))
                key = ConfigurationSettings.AppSettings["AEWB"];
            if (String.IsNullOrEmpty(key)) {
                try {
                    // read license key from file
                    string fpath = HttpContext.Current.Server.MapPath(@"~\_layouts");
                    if (SPVersion == 15) {
                        fpath = fpath.Replace(@"\14",@"\15");
                    } else if (SPVersion == 16) {
                        fpath = fpath.Replace(@"\14", @"\16");
                    }
                    if (trace) dmp += "<li>Feature Folder=" + fpath;
                    int i = fpath.LastIndexOf(@"\");
                    string fname = fpath.Substring(0, i) + @"\Features\GalriNix\License.txt";
                    if (trace) dmp += "<br>LicFile=" + fname;
                    StreamReader file = new StreamReader(fname);
                    key = file.ReadToEnd();
                    if (trace) dmp += "<br>LicKey=[" + key.Length + " chars]";
                    file.Close();
                }
                catch (Exception cexc) {
                    if (trace) dmp += "<li>License File Read Error:" + cexc.Message;
                }
            }
            if (String.IsNullOrEmpty(key) && isTile)
                key = HttpContext.Current.Request.QueryString["lk"];

            // Evaluation period is 30 days

            if (String.IsNullOrEmpty(key)) {
                if (!isTile) {
                    TimeSpan diff = DateTime.Now - _InstallDate;
                    if (diff.Days > 30) {
                        errtxt = "30 day Evaluation period has expired!";
                    }
                    else {
                        Licensed = 4;
                        licenseInfo = "30 day Evaluation period: " + (30 - diff.Days) + " days left";
                    }
                }
            }
            else {
                try {
                    licenseInfo = "";
                    errtxt = "Invalid License Key";
                    string[] code = key.Split('-');

                    if ((code[0] == "AEAL" && (code[1] == "2" || code[1] == "3")) || code[0] == "AEWB") {

                        int i1 = int.Parse(code[2]);  //year of license
                        int i2 = int.Parse(code[3]);  //days of license                   
                        int i3 = int.Parse(code[4]);  //type of license

                        // check SharePoint 2019/2016 license
                        if (SPVersion == 16 && SPBuild > 10000 && i2 < 28130 && i3 != 11) {
                            errtxt = "No valid SP 2019 License Key";
                        } else if (SPVersion == 16 && i2 < 27254 && i3 != 11) {
                            errtxt = "No valid SP 2016 License Key";
                        } else {
                            int lcob = ((int)code[0][2] - 64) * 1000 + ((int)code[0][3] - 64);
                            int checksum = (i1 + i2 + i3 + lcob) % 999;
                            if (code[0] == "AEWB")
                                checksum = (i1 + i2) % 99;
                            if (checksum == int.Parse(code[5])) {
                                DateTime startdate = new DateTime(1951, 10, 17);
                                TimeSpan daysdiff = DateTime.Now - startdate;
                                int daysuntil = (int)daysdiff.Days;
                                if (daysuntil <= i2) {
                                    errtxt = "";
                                    Licensed = 4;
                                    if (i3 == 11) {
                                        errtxt = "Evaluation copy:" + (i2 - daysuntil) + " days left";
                                    }
                                }
                                else {
                                    errtxt = "Trial License has expired!";
                                }
                            }
                        }
                    }
                }
                catch {
                    errtxt = "License Key Error";
                }
            }
            if (Licensed == 0 && !isTile) {
                lit += errtxt + "<br><b><a href='http://www.vendor.example/apps/page.asp?Q=5752'><font color=#cc0000>Evaluation Version</font></a></b> (&copy; 2024 <a href='http://www.vendor.example'>EXAMPLE VENDOR LTD</a>)";
                return;
            }

            
            //*** Context Settings

            // overrides for non-SPFx pages

            string bg = _BGColor;
            if (HttpContext.Current.Request.QueryString["bgcolor"] != null) bg = HttpUtility.HtmlEncode(HttpContext.Current.Request.QueryString["bgcolor"]);
            if (!string.IsNullOrEmpty(bg)) {
                bgc = "background-color:" + bg;
                // in case of a white background, set font back to gray
				if (bg.ToLower() == "white" || bg.ToLower() == "#ffffff" || bg.ToLower() == "#fff") fgc = "gray";
            }
            if (!string.IsNullOrEmpty(_FontStyle)) {
                string[] styList = _FontStyle.Split(';');
                for (int s = 0; s < styList.Length; s++) {
                    if (styList[s].Trim().StartsWith("height:")) tickerHeight = styList[s].Trim().Substring(7).Replace("px", "");
                }
                sty = "; font:" + _FontStyle;
            }
            Layouts wpLayout = _Layout;
            if (HttpContext.Current.Request.QueryString["layout"] != null) {
                string l = HttpContext.Current.Request.QueryString["layout"];
                wpLayout = (Layouts)Enum.Parse(typeof(Layouts), l);
            }
            dmp += trace ? "<li>Layout=" + wpLayout : "";

            ticker = wpLayout == Layouts.Ticker;

            string lt = "";
            if (_LinkTarget) lt = " target=_blank";

            tickerTitle = _TickerTitle;
            if (HttpContext.Current.Request.QueryString["title"] != null) tickerTitle = HttpUtility.HtmlEncode(HttpContext.Current.Request.QueryString["title"]);

            string tickerDelim = ConfigurationSettings.AppSettings["AERS_TickerDelimiter"];
            if (String.IsNullOrEmpty(tickerDelim)) tickerDelim = _TickerDelimiter;
            if (HttpContext.Current.Request.QueryString["tickerdelimiter"] != null) tickerDelim = HttpUtility.HtmlEncode(HttpContext.Current.Request.QueryString["tickerdelimiter"]);

            int numItems = 0;
            try {
                SPSite spSite = SPContext.Current.Site;

				externalSite = !string.IsNullOrEmpty(siteUrl);

                SPWeb spWeb = SPContext.Current.Site.RootWeb;
				
                string listName = "JalsaZa";
                SPList list = null;

                if (externalSite) {
                    spSite = new SPSite(siteUrl);
                    spWeb = spSite.OpenWeb();
                }

                try {
                    list = spWeb.Lists[listName];
                } catch(Exception exc) {
                    if (trace) dmp += "<li>JalsaZa List not present: " + spWeb.Url;

                    //* automatic creation of SP list

                    lit += "<br>creating list " + listName;

                    SPListCollection lists = SPContext.Current.Site.RootWeb.Lists;
                    SPContext.Current.Site.RootWeb.AllowUnsafeUpdates = true;
                    lists.Add(listName, "JalsaZa List", SPListTemplateType.GenericList);
                    SPContext.Current.Site.RootWeb.Update();
                    list = SPContext.Current.Site.RootWeb.Lists[listName];
                    list.ContentTypesEnabled = false;

                    list.Fields.Add("From", SPFieldType.DateTime, false);
                    list.Fields.Add("To", SPFieldType.DateTime, false);
                    list.Fields.Add("Category", SPFieldType.Choice, true);
                    SPFieldChoice fc = (SPFieldChoice)list.Fields["Category"];
                    fc.Choices.Add("Info");
                    fc.Choices.Add("Warning");
                    fc.Choices.Add("Urgent");
                    fc.DefaultValue = "Info";
                    fc.EditFormat = SPChoiceFormatType.Dropdown;
                    fc.FillInChoice = false;
                    fc.Update();
                    list.Fields.Add("Details", SPFieldType.Note, false);
                    list.Fields.Add("Color", SPFieldType.Text, false);
                    list.Fields.Add("Icon", SPFieldType.Text, false);
                    list.Fields.Add("Link", SPFieldType.URL, false);
                    list.Fields.Add("Audience", SPFieldType.User, false);
                    list.Update();

                    StringCollection viewFields = new StringCollection();
                    viewFields.Add("Title");
                    viewFields.Add("From");
                    viewFields.Add("To");
                    viewFields.Add("Category");
                    viewFields.Add("Details");
                    viewFields.Add("Link");
                    viewFields.Add("Color");
                    viewFields.Add("Icon");
                    viewFields.Add("Audience");
                    list.Views.Add("EditView", viewFields, string.Empty, 100, false, false, SPViewCollection.SPViewType.Html, false);
                    list.Update();

                    return;
                }

                listUrl = spWeb.Url + "/Lists/" + listName + "/";
                isListAuthor = list.DoesUserHavePermissions(SPBasePermissions.AddListItems);
                
                string userCol = "Audience";

                Boolean hasAudienceColumn = list.Fields.ContainsField(userCol);
                Boolean hasUserColumn = list.Fields.ContainsField("UserID");
                Boolean hasPageColumn = list.Fields.ContainsField("Page");

                // Create CAML-Query printing only active alerts
                SPQuery qry = new SPQuery();
                string now = SPUtility.CreateISO8601DateTimeFromSystemDateTime(DateTime.Now);
                string caml = "<Where>";
                caml += "<And><Leq><FieldRef Name='From' /><Value Type='DateTime' IncludeTimeValue='True'>" + now + "</Value></Leq>";
                caml += "<Geq><FieldRef Name='To' /><Value Type='DateTime' IncludeTimeValue='True'>" + now + "</Value></Geq></And>";
                caml += "</Where>";
                qry.Query = caml + "<OrderBy><FieldRef Name='Modified' Ascending='True' /></OrderBy>";
                dmp += trace ? "<li>CAML=" + caml.Replace("<", "[").Replace(">", "]") : "";

                SPListItemCollection alerts = list.GetItems(qry);
                
                Boolean hideIfEmpty = _HideIfEmpty;
				if (this.Page.Request.QueryString["hideifempty"] == "1") hideIfEmpty = true;
                if (alerts.Count == 0) {
                   if (hideIfEmpty) {
                       isHidden = true;
                       this.ChromeType = PartChromeType.None;
                       return;
                   }
                }


                int itemCount = 0;
                try {
                    bool hasLinkColumn = list.Fields.ContainsField(linkColumn);
                    bool hasDetailsColumn = list.Fields.ContainsField(detailsColumn);


                    // build header
                    if (!string.IsNullOrEmpty(header) && !ticker)
                        lit += header;


                    // add icons or custom template?
                    Boolean itemIcons = _ShowIcons;
                    if (HttpContext.Current.Request.QueryString["icons"] == "1")
                        itemIcons = true;
                    string viewStyle = _Template;
                    if (HttpContext.Current.Request.QueryString["template"] != null) viewStyle = HttpUtility.HtmlEncode(HttpContext.Current.Request.QueryString["template"]);
                    if (!string.IsNullOrEmpty(viewStyle) && wpLayout == Layouts.Custom) {
                        int si = viewStyle.IndexOf("{icon:");
                        if (si >= 0) {
                            int se = viewStyle.IndexOf("}", si + 6);
                            if (se > 0) {
                                iconSize = viewStyle.Substring(si + 6, se - si - 6);
                                if (trace) dmp += "<li>Iconsize=" + iconSize;
                                viewStyle = viewStyle.Replace("{icon:" + iconSize + "}", "{icon}");
                            }
                        }
                    } else if (wpLayout == Layouts.Card) {
                        iconSize = "21";
                    }

                    // get current user
                    string userLoginname = "";
                    SPUser usr = null;
                    try {
                        userLoginname = HttpContext.Current.User.Identity.Name.ToString();
                        usr = spWeb.CurrentUser;
                        if (!String.IsNullOrEmpty(userLoginname)) {
                            if (trace) dmp += "<li>Login name=" + userLoginname;
                            if (usr != null && trace) dmp += "<li>CurrentUser=" + usr.Name + "|" + usr.ID;
                        }

                    } catch(Exception exc) {
                        dmp += "<li>UserName error:" + exc.Message;
                    }


                    foreach (SPListItem item in alerts) {
                        numItems++;
                        if (trace) dmp += "<li style='border-top:1px solid gray;margin-top:7px'>Item ID=" + item.ID;

                        //* Check if visible on current page using 'Page' column, if present

                        string userId = "";

                        if (hasPageColumn && item["Page"] != null) {
                            string thisPage = item["Page"].ToString();
                            if (trace) dmp += "<li>Page URL=" + thisPage + "|" + HttpUtility.HtmlEncode(this.Page.Request.Url.ToString());
                            if (!thisPage.Replace("%20", " ").StartsWith(this.Page.Request.Url.ToString()))
                                continue; // don't display
                        }

                        
                        //* Check if the alert was already dismissed - using UserID' column

                        if (hasUserColumn && item["UserID"] != null) {
                            userId = item["UserID"].ToString();
                            if (trace) dmp += "<li>UserID=" + userId;
                            if (userId.Contains("," + usr.ID + ","))
                                continue; // don't display
                        }

                        //* Check if user is in the audience, if column is populated

                        if (hasAudienceColumn && item[userCol] != null) {
                            string groupVal = item[userCol].ToString();
                            if (trace) dmp += "<li>Group=" + groupVal;
                            try {
                                Boolean isAudience = false;
                                SPFieldUserValueCollection users = new SPFieldUserValueCollection(spWeb, groupVal);
                                for (int u=0; u<users.Count; u++) {
                                    SPFieldUserValue user1 = users[u];
                                    if (trace) dmp += "<li>checking " + user1.ToString();                               
                                    if (user1.User == null) {
                                        if (trace) dmp += " ..is SP group with ID=" + user1.LookupId;
                                        SPGroup gr = spWeb.SiteGroups.GetByID(user1.LookupId);
                                        isAudience = spWeb.IsCurrentUserMemberOfGroup(gr.ID);
                                        if (trace) dmp += " .. " + isAudience;
                                        if (!isAudience) continue;
                                        break; // break user loop if audience is a group
                                    } else {
                                        string ld = user1.User.LoginName;
                                        if (trace) dmp += "..is user:" + ld;

                                        // strip any string preceding the actual login name, i.e. "i:0#.w|"
                                        if (ld.StartsWith("i:")) ld = ld.Substring(2);

                                        if (userLoginname.ToLower() == ld.ToLower()) { 
                                            if (trace) dmp += " ..<b>user passed</b>";
                                            isAudience = true;
                                            break; // a later group must not take the user out
                                        }
                                    }
                                }
                                if (!isAudience) 
                                    continue; // don't display, i.e. go to next alert item

                            } catch(Exception exc) {
                                lit += "<br>Audience column error:" + exc.Message;
                                dmp += "<li>" + exc.StackTrace;
                            }

                        }


                        // start web part HTML display

                        if (ticker) lit += "&nbsp;" + tickerDelim + "&nbsp;";

                        string catcols = _Colors;
                        if (HttpContext.Current.Request.QueryString["colors"] != null) catcols = HttpContext.Current.Request.QueryString["colors"];
                        string[] catArray = catcols.Split(',');

                        //* Choose icon/color based on category
                        string cat = "", icon = "", bgcol = "", fgcol = "#000";
                        if (item["Category"] != null) {
                            cat = item["Category"].ToString();
                        }
                        switch(cat.ToLower()) {

                            case "info":
                                icon = officeFabricIcons ? "Info" : "info-circle";
                                bgcol = catArray[0];
                                break;

                            case "warning":
                                icon = officeFabricIcons ? "Warning" : "exclamation-triangle";
                                if (catArray.Length > 1) bgcol = catArray[1]; else bgcol = catArray[0];
                                break;

                            case "urgent":
                                icon = officeFabricIcons ? "CommentUrgent" : "bolt";
                                if (catArray.Length > 2) bgcol = catArray[2]; else bgcol = catArray[0];
                                break;
                        }

                        // adjust foreground color based on background of a known category
                        if (!string.IsNullOrEmpty(icon)) {
                            Color catColor = System.Drawing.ColorTranslator.FromHtml(bgcol);
                            double lum = Math.Sqrt(.241 * catColor.R * catColor.R + .691 * catColor.G * catColor.G + .068 * catColor.B * catColor.B);
                            if ((int)lum > 130)
                                fgcol = "#000";
                            else
                                fgcol = "#fff";
                        }


                        if (wpLayout == Layouts.Colorcoded)  fgcol = "#333";


                        // override settings with values from Color and Icon fields

                        if (item["Color"] != null) {
                            bgcol = item["Color"].ToString();
                            
                            // recalc foreground color
                            Color c = System.Drawing.ColorTranslator.FromHtml(bgcol);
                            double l = Math.Sqrt(.241 * c.R * c.R + .691 * c.G * c.G + .068 * c.B * c.B);
                            if ((int)l > 130)
                                fgcol = "#000";
                            else
                                fgcol = "#fff";
                        }
                        if (item["Icon"] != null)
                            icon = item["Icon"].ToString();


                        // Create Output
                        if (!string.IsNullOrEmpty(viewStyle) && wpLayout == Layouts.Custom) {

                            //** Template layout **

                            string tmp = viewStyle;

                            // process column tokens
                            foreach (SPField field in list.Fields) {
                                if (!field.Hidden) {

                                    // skip fields which don't have the token (slightyl less elegant but faster)
                                    string fn = field.Title;
                                    if (useInternalFieldNames) fn = field.InternalName;
                                    if (tmp.Contains("{" + fn)) {

                                        try {
                                            if (trace) dmp += "<br>-" + fn;
                                            string fval = "";
                                            if (item[fn] != null) { 
                                                fval = item[fn].ToString();
                                                if (trace) dmp += "=" + fval;
                                                if (field.Type == SPFieldType.URL) {
                                                    string linkDescr = fval;
                                                    string linkurl = fval;
                                                    int u = fval.IndexOf(",");
                                                    if (u > 0) {
                                                        linkDescr = fval.Substring(u + 1);
                                                        linkurl = fval.Substring(0, u);
                                                    }
                                                    int m = tmp.IndexOf("{" + fn + ":");
                                                    if (m > 0) {
                                                        int mm = tmp.IndexOf("}", m + 1);
                                                        if (mm > 0) {
                                                            linkDescr = tmp.Substring(m + fn.Length + 2, mm - m - fn.Length - 2);
                                                            fn = fn + ":" + linkDescr;
                                                        }
                                                    }
                                                    fval = "<a href='" + linkurl + "'" + lt + ">" + linkDescr + "</a>";
                                                } else if (field.Type == SPFieldType.User) {
                                                    if (trace) dmp += " ..user";
                                                    SPFieldUserValueCollection users = new SPFieldUserValueCollection(item.Web, fval);

                                                    int i = 0;
                                                    fval = "";
                                                    foreach (SPFieldUserValue user1 in users) {
                                                        if (trace) dmp += "<br>LV=" + user1.LookupValue;
                                                        if (i>0) fval += ", ";
                                                        fval += user1.LookupValue;
                                                        i++;
                                                    }

                                                } else if (field.Type == SPFieldType.Note) {
                                                    fval = fval.Replace("\r\n", "<br>");
                                                    fval = fval.Replace("\r", "<br>");
                                                    fval = fval.Replace("\n", "<br>");
                                                }

                                            }

                                            //* there could be reserved chars healed by JSOM, let's replace these
                                            fval = fval.Replace("&#58;", ":");

                                            //* strip other info after character 253 (replacing MultiText '|')
                                            int sp = fval.IndexOf(";#");
                                            if (sp > 0) {
                                                tmp = tmp.Replace("{" + fn + "_ID}", fval.Substring(0, sp));
                                                fval = fval.Substring(sp + 2);
                                            }
                                            sp = fval.IndexOf("|");
                                            if (sp > 0) fval = fval.Substring(0, sp);

                                            //* check if column is 'Title' and adjust hyperlink
                                            if (field.InternalName == "Title") {
                                                string linkUrl = "";
                                                if (hasLinkColumn && item[linkColumn] != null) {
                                                    linkUrl = item[linkColumn].ToString();
                                                    int i = linkUrl.IndexOf(",");
                                                    if (i >= 0) linkUrl = linkUrl.Substring(0, i);
                                                }
                                                if (!string.IsNullOrEmpty(linkUrl)) {
                                                    fval = "<a class=AEALlink style='color:inherit' href='" + linkUrl + "'" + lt + ">" + fval + "</a>";
                                                }
                                            }
                                            tmp = tmp.Replace("{" + fn + "}", fval);

                                        } catch(Exception exc) {
                                            error += "<br>Template Field error '" + field.Title + "': " + exc.Message;
                                            if (trace) dmp += "<li>" + exc.StackTrace;
                                        }

                                    }
                                }
                            }
                            
                            if (officeFabricIcons)
                                tmp = tmp.Replace("{icon}", "<i style='vertical-align:sub;font-size:" + iconSize + "px' class='ms-Icon ms-Icon--" + icon + "'></i>&nbsp;&nbsp;");
                            else
                                tmp = tmp.Replace("{icon}", "<i style='vertical-align:sub;font-size:" + iconSize + "px' class='fa fa-" + icon + "'></i>&nbsp;&nbsp;");
                            
                            tmp = tmp.Replace("{bgc}", "background:" + bgcol + ";color:" + fgcol);

                            if (hasUserColumn) {
                                string setUserId = userId + "," + usr.ID + ",";
                                setUserId = setUserId.Replace(",,", ",");
                                string runScript = "jsomUpdateItem(" + item.ID + ",'JalsaZa','UserID','" + setUserId.Replace(",,", ",") + "');";
                                lit += "<span title='dismiss alert..' onclick=\"" + runScript + "\" style='cursor:pointer;position:absolute;right:5px;top:5px'><i style='color:" + fgcol + ";vertical-align:sub;font-size:17px' class='ms-Icon ms-Icon--ErrorBadge'></i></span>"; 
                            }
                                
                            lit += tmp;

                        } else {

                            //** standard layouts **

                            string tt = "";
                            if (hasDetailsColumn && item[detailsColumn] != null) {
                                tt = item[detailsColumn].ToString();
                            }
                            if (!ticker) {
                                string tipMsg = "";
                                if (isSPFx) tipMsg = " title='" + tt.Replace("'", "&quot;") + "'";

                                if (!String.IsNullOrEmpty(tt) && !isSPFx) {
                                    tt = tt.Replace("\r\n", "<br>");
                                    tt = tt.Replace("\r", "<br>");
                                    tt = tt.Replace("\n", "<br>");
                                }

                                if (wpLayout == Layouts.Colorcoded) {
                                    lit += "<div class=AEALtooltip style='background:#eee;border-left:10px solid " + bgcol + "'" + tipMsg + ">";
                                } else if (wpLayout == Layouts.Card) {
                                    lit += "<div class=AEALcard style='background:" + bgcol + ";padding:9px;color:" + fgcol + "'>";
                                } else {
                                    lit += "<div class=AEALtooltip style='background:" + bgcol + "'" + tipMsg + ">";
                                }

                                if (!String.IsNullOrEmpty(tt) && wpLayout != Layouts.Card && !isSPFx) {
                                    lit += "<span class=AEALtooltiptext>" + tt + "</span>";
                                }
                            }

                            try {
                                string title = item.Title;
                                string linkUrl = "";
                                if (trace) dmp += "<li>Title=" + title;

                                if (hasLinkColumn && item[linkColumn] != null) {
                                    linkUrl = item[linkColumn].ToString();
                                    if (item.Fields[linkColumn].Type == SPFieldType.URL) {
                                        SPFieldUrlValue link = new SPFieldUrlValue(item[linkColumn].ToString());
                                        linkUrl = link.Url;
                                    }
                                } else if (!String.IsNullOrEmpty(customDetailView)) {
                                    linkUrl = customDetailView + "?AEDVList=" + list.Title + "&AEDVSite=" + list.ParentWebUrl + "&AEDVId=" + item.ID;
                                }

                                if (!ticker) {
                                    if (itemIcons) {
                                        if (officeFabricIcons)
                                            lit += "<i style='color:" + fgcol + ";vertical-align:sub;font-size:" + iconSize + "px' class='ms-Icon ms-Icon--" + icon + "'></i>&nbsp;&nbsp;";
                                        else
                                            lit += "<i style='width:20px;color:" + fgcol + ";vertical-align:sub;font-size:" + iconSize + "px' class='fa fa-" + icon + "'></i>&nbsp;&nbsp;";
                                    }
                                }

                                string ff = "inherit";
                                if (ticker) ff = fgc;
                                if (!String.IsNullOrEmpty(linkUrl)) {
                                    lit += "<a style='color:" + ff + "' class=AEALlink href='" + linkUrl + "' " + lt + ">";
                                }
                                if (ticker) {
                                    lit += "<span style='color:" + ff + "' class=AEALtitle title='" + tt.Replace("'", "&quot;") + "'>";
                                } else if (wpLayout == Layouts.Card) {
                                    lit += "<p style='font-size:15px;font-weight:500;margin-left:34px;margin-top:-23px;line-height:19px;color:" + fgcol + ";" + titleStyle + "'>";
                                } else { 
                                    lit += "<span class=AEALtitle style='color:" + fgcol + ";" + titleStyle + "'>";
                                }
                                lit += title + "</span>";
                                if (!string.IsNullOrEmpty(linkUrl)) lit += "</a>";
                                if (ticker)
                                    lit += "&nbsp;&nbsp;";
                                else if (wpLayout == Layouts.Card) 
                                    lit += "<p style='font-size:12px;margin-left:34px;line-height:15px'>" + tt + "</p>";

                            } catch (Exception eexc) {
                                lit += "<br>List Title Column Access Error " + itemCount + ":" + eexc.Message;
                                return;
                            }

                            if (!ticker) { 
                                if (hasUserColumn) {
                                    string setUserId = userId + "," + usr.ID + ",";
                                    setUserId = setUserId.Replace(",,", ",");
                                    string runScript = "jsomUpdateItem(" + item.ID + ",'JalsaZa','UserID','" + setUserId.Replace(",,", ",") + "');";
                                    lit += "<span title='dismiss alert..' onclick=\"" + runScript + "\" style='cursor:pointer;position:absolute;right:5px;top:5px'><i style='color:" + fgcol + ";vertical-align:sub;font-size:17px' class='ms-Icon ms-Icon--ErrorBadge'></i></span>"; 
                                }
                                lit += "</div>";
                            }

                        } // end standard layout
                    } // end of foreach

                    // add footer
                    if (!string.IsNullOrEmpty(footer))
                        lit += footer;

                    // no items displayed?
                    if (numItems == 0) lit = emptyMessage;

                } catch (Exception exc) {
                    lit += "<br>List Access Error " + itemCount + "/" + numItems + ":" + exc.Message;
                    if (trace) dmp += "<li>" + exc.StackTrace;
                }
                if (externalSite) {
                    spSite.Dispose();
                    spWeb.Dispose();
                }

            } catch (Exception exc) {
                error += "<br>'JalsaZa' List not found!";
                if (trace) dmp += "<li>List not found:" + exc.Message + "<br>" + exc.StackTrace;
            }

            tickerOK = ticker && (numItems > 0 || !string.IsNullOrEmpty(emptyMessage));
        }


        protected override void RenderContents(HtmlTextWriter writer) {

            if (isDisabled)  return;


            // create a ticker ID to access DOM elements in case of multiple webparts on page
            string tid = "AeAlert";


            // check add new item
            if (_AddNewItem && isListAuthor && !externalSite) {
                lit += "<table cellpadding=0 cellspacing=0 border=0 style='clear:both'>";
                lit += "<tr><td class='ms-addnew' style='padding-bottom:3px;padding-top:0;padding-left:0'>";
                lit += "<span style='font-size:18px'>+</span>&nbsp;";
                if (SPVersion >= 14) {
                   string cb = "javascript:function tdql1(){SP.UI.ModalDialog.showModalDialog({url:'" + listUrl + "NewForm.aspx', title:'New Link', dialogReturnValueCallback: function(dialogResult){SP.UI.ModalDialog.RefreshPage(dialogResult)}})}tdql1();\"";
                   lit += "<a class='ms-addnew' ID='idHomePageNewLink' href='#' onclick=\"" + cb + ">Add new alert</a>";
                } else {
                   lit += "<a class='ms-addnew' ID='idHomePageNewLink' href='" + listUrl + "NewForm.aspx' ONCLICK=\"javascript:NewItem('" + listUrl + "NewForm.aspx', true);javascript:return false;\" target='_self'>Add new alert</a>";
                }
                lit += "</td></tr></table>";
            } 



            // display ticker 
            if (tickerOK) {
                tickerTitle = tickerTitle.Replace("{title}", "");
                bool sideTitle = tickerTitle.StartsWith("!");
                if (sideTitle) tickerTitle = tickerTitle.Substring(1);
                string tickerTitleStyle = "";
                if (tickerTitle.Contains("/css=") ) {
                    int e = tickerTitle.IndexOf("/css=");
                    tickerTitleStyle = tickerTitle.Substring(e + 5);
                    tickerTitle = tickerTitle.Substring(0, e);
                }
                string tickerTitleTip = "";
                if (tickerTitle.Contains("/tooltip=")) {
                    int e = tickerTitle.IndexOf("/tooltip=");
                    tickerTitleTip = tickerTitle.Substring(e + 9);
                    tickerTitle = tickerTitle.Substring(0, e);
                }

                if (!string.IsNullOrEmpty(tickerTitle) && !sideTitle) {
                    if (!string.IsNullOrEmpty(tickerTitleTip)) 
                        tickerTitle = "<span style='cursor:pointer' title='" + tickerTitleTip + "'>"+tickerTitle+"</span>";

                        lit = tickerTitle + " " + lit;
                }
                if (!string.IsNullOrEmpty(trailer))
                    lit += trailer;


                string ticktexSource = "";

                int sd = _ScrollSpeed;
                if (HttpContext.Current.Request.QueryString["speed"] != null) sd = int.Parse(HttpContext.Current.Request.QueryString["speed"]);
                string alertTicker = @"
                function alertStartTicker??() {
                    if (document.getElementById) {
                      var tick = '<div id=alerttickbox?? style=""position:relative;width:100%;height:' + alerttickHeight?? + 'px;overflow:hidden;' + alerttickbgc?? + '""';
                      tick += ' onmouseover=""alerttickcps??=0"" onmouseout=""alerttickcps??=alertscrollAmount2??"">';
                      tick += '<div id=""alertmarquee??"" style=""position:absolute;left:0px;top:3px;white-space:nowrap;color:' + alerttickfgc?? + alertticksty?? + '""></div></div>';
                      document.getElementById('aealertticker??').innerHTML = tick;
                      alertmarquee?? = document.getElementById('alertmarquee??');
                      alerttickWidth?? = document.getElementById('alerttickbox??').offsetWidth;
                      alertmarquee??.style.left = (parseInt(alerttickWidth??)-[tickeroffset])+'px';
                      alertmarquee??.innerHTML = '<span id=""alertticktex??"">' + alertticktex?? + '</span>';
                      alerttexWidth?? = document.getElementById('alertticktex??').offsetWidth;
                      tickerID = setInterval('alertscrollticker??()',alertscrollDelay??);
                    }
                    }
                    function alertscrollticker??() {
                      if ('stopMarquee' == '2' && alertmarquee??.style.left < '0px') {
                        clearInterval(tickerID);
                      }
                      alertmarquee??.style.left = (parseInt(alertmarquee??.style.left)>(-10 - alerttexWidth??)) ?parseInt(alertmarquee??.style.left)-alerttickcps??+'px' : parseInt(alerttickWidth??)+10+'px';
                    }
                ";

                alertTicker = alertTicker.Replace("stopMarquee", marqueeOption);
                alertTicker = alertTicker.Replace("[tickeroffset]", tickerOffset.ToString());


                ticktexSource += "<div id='aealertticker??'></div>\n";

                //** Send the Ticker Source and Script back to the browser
                ticktexSource += "<script type=\"text/javascript\">\n";
                lit = lit.Replace("\r\n", " ");
                lit = lit.Replace("\r", " ");
                lit = lit.Replace("\n", " ");
                lit = lit.Replace("\"", "'");
                lit = lit.Replace("~", "\\\"");

                ticktexSource += "var alertticktex?? = \"" + lit + "\";\n";
                ticktexSource += "var alerttickbgc?? = '" + bgc + "';\n";
                ticktexSource += "var alerttickfgc?? = '" + fgc + "';\n";
                ticktexSource += "var alertticksty?? = '" + sty + "';\n";
                ticktexSource += "var alertscrollAmount?? = " + _ScrollAmount + ";\n";
                if (trace) {
                    ticktexSource += "var alertscrollAmount2?? = 0;\n";
                } else {
                    ticktexSource += "var alertscrollAmount2?? = " + _ScrollAmount + ";\n";
                }
                ticktexSource += "var alertscrollDelay?? = " + (sd * 7) + ";\n";
                ticktexSource += "var alerttickHeight?? = " + HttpUtility.JavaScriptStringEncode(tickerHeight, true) + ";\n";
                ticktexSource += "var alerttexWidth??, alertmarquee??, alerttickWidth??;\n";
                ticktexSource += "var alerttickcps?? = alertscrollAmount??;\n";
                ticktexSource += alertTicker;

                ticktexSource += "</script>\n";

                lit = ticktexSource.Replace("??", tid);

                //** Start the template building the ticker
                if (!Page.ClientScript.IsStartupScriptRegistered("AEalertInit" + tid)) {
                    Page.ClientScript.RegisterStartupScript(typeof(string), "AEalertInit" + tid, "alertStartTicker" + tid + "();", true);
                }

                if (sideTitle) {
                   // put leading title in a side cell
                   lit = "<td nowrap width=1% style='padding:3px;" + tickerTitleStyle + "' title='" + tickerTitleTip + "'>" + tickerTitle + "</td><td width=99%>" + lit + "</td>";
                }
                if (sideTitle) {
                    lit = "<table cellspacing=0 cellpadding=0 width=100%><tr>" + lit + "</tr></table>";
                }
            }

            if (_PageReload > 0) {
                lit += "<script type=\"text/javascript\">\n";
                lit += "function AERSpageReload" + tid + "() {\n";
                lit += "  u = location.href;";
				lit += "  location.href = u;";
                lit += "}\n";
                lit += "setTimeout(\"AERSpageReload" + tid + "();\"," + (_PageReload * 60000) + ");\n";
                lit += "</script>\n";
            }

            
            // Call JavaScript function
            if (SPVersion >= 15 && !isTile) {
                lit += "<script type=\"text/javascript\">\n";
                lit += "SP.SOD.executeFunc('sp.ui.dialog.js', 'SP.UI.ModalDialog.showModalDialog', null);\n";
                lit += "</script>\n";
            }


            // set parent iframe height in case of SPFx
            if (HttpContext.Current.Request.QueryString["ifr"] != null) {
                string p = HttpUtility.JavaScriptStringEncode(HttpContext.Current.Request.QueryString["ifr"]);
                lit += "<script type=\"text/javascript\">\n";
                lit += "window.onload=function() {window.parent.document.getElementById('AEIF_" + p + "').height=document.getElementById('" + this.ClientID + "').scrollHeight};\n";
                if (isHidden) {
                    lit += "window.parent.document.querySelector('[data-sp-a11y-id=\"ControlZone_" + p + "\"]').style.margin='0';\n";
                    lit += "window.parent.document.getElementById('AEWP_" + p + "').style.display='none';\n";
                }
                lit += "</script>\n";
            }

            
            
            string script = "<script type='text/javascript' src='/_layouts/15/images/GalriNix/AEupdateItem.js'></script>";
            writer.WriteLine(script);

            
            // write error message
            if (!string.IsNullOrEmpty(error))
                writer.Write("<span style='color:red'>" + error + "</span></br>");

            
            // write output
            writer.Write(lit);

            
            // add default style
            string cs = @".AEALtooltip {position:relative;margin-bottom:3px;margin-top:0px; padding:4px 4px 4px 7px}
            .AEALtooltip .AEALtooltiptext {
              visibility: hidden;
              width: 240px;
              background-color: #fff;
              color: #444;
              padding: 10px;
              font:14px;
              text-align:left;
              position: absolute;
              left: 35px;
              top: 24px;
              border:1px solid #999;
              border-left-width:14px;
              z-index: 9;
            }
            .AEALtooltip:hover .AEALtooltiptext {visibility:visible} ";

            cssStyle = ".AEALtitle {font-size:14px;color:#444} " + cs + cssStyle;
            if (!string.IsNullOrEmpty(cssStyle)) {
                writer.Write("<style>" + cssStyle + "</style>");
            }

            if (isTile && Licensed == 0) {
                writer.Write("<div style='clear:both;font-size:12px;line-height:17px;box-sizing:border-box;width:100%;margin-top:6px;background:#eee;padding:8px'><a href='http://www.vendor.example/apps/page.asp?Q=5919' target=_blank><font color=#c00>Evaluation Version</font></a><br>&copy; 2024 <a href='http://www.vendor.example' target=_blank>EXAMPLE VENDOR LTD</a></div>");
            }

            // add trace info if needed
            if (trace)
                writer.Write("<ul style='font:8pt Consolas;color:black;background-color:#ffffcc;padding-left:1.5em;clear:both'>" + dmp + "</ul>");

        }


    }

}
