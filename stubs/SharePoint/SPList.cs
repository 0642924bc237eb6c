// Stand-in for SharePoint's server object model (Microsoft.SharePoint.dll), not SharePoint itself: lists, fields,
// items, views and the CAML queries that GalriNix runs on them, kept in memory.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Globalization;
using System.Linq;
using System.Xml.Linq;
using Microsoft.SharePoint.Utilities;

namespace Microsoft.SharePoint {

    public enum SPListTemplateType { GenericList = 100 }
    public enum SPFieldType { Text, Note, DateTime, Counter, Choice, URL, User }
    public enum SPChoiceFormatType { Dropdown }

    [Flags]
    public enum SPBasePermissions : ulong { EmptyMask = 0, ViewListItems = 1, AddListItems = 2, FullMask = 0x7FFFFFFFFFFFFFFF }

    public class SPListCollection {
        readonly SPWeb web;

        internal SPListCollection(SPWeb web) { this.web = web; }

        public SPList this[string strListName] {
            get {
                return TryGetList(strListName)
                    ?? throw new ArgumentException("List '" + strListName + "' does not exist at site with URL '" + web.Url + "'.");
            }
        }

        public SPList TryGetList(string listTitle) {
            return web.Content.Lists.Find(l => l.Title == listTitle);
        }

        public Guid Add(string title, string description, SPListTemplateType templateType) {
            SPList list = new SPList(web, title);
            web.Content.Lists.Add(list);
            return list.ID;
        }
    }

    public class SPList {
        internal readonly List<SPListItem> Items = new List<SPListItem>();
        internal int LastItemId;

        internal SPList(SPWeb web, string title) {
            ParentWeb = web;
            Title = title;
            Fields.Add("ID", SPFieldType.Counter, false);
            Fields.Add("Modified", SPFieldType.DateTime, false);
            foreach (SPField field in Fields) field.Hidden = true;
            Fields.Add("Title", SPFieldType.Text, true);
        }

        public Guid ID { get; } = Guid.NewGuid();
        public string Title { get; set; }
        public SPWeb ParentWeb { get; }
        public string ParentWebUrl { get { return new Uri(ParentWeb.Url).AbsolutePath; } }
        public bool ContentTypesEnabled { get; set; } = true;
        public SPFieldCollection Fields { get; } = new SPFieldCollection();
        public SPViewCollection Views { get; } = new SPViewCollection();

        public void Update() { }

        // a site collection administrator may do all; any other user may read
        public bool DoesUserHavePermissions(SPBasePermissions permissionMask) {
            SPUser user = ParentWeb.CurrentUser;
            if (user == null) return false;
            SPBasePermissions rights = user.IsSiteAdmin ? SPBasePermissions.FullMask : SPBasePermissions.ViewListItems;
            return (rights & permissionMask) == permissionMask;
        }

        public SPListItem AddItem() {
            return new SPListItem(this);
        }

        public SPListItemCollection GetItems(SPQuery query) {
            XElement caml = XElement.Parse("<Query>" + query.Query + "</Query>");
            IEnumerable<SPListItem> found = Items;
            XElement where = caml.Element("Where");
            if (where != null) found = found.Where(item => Matches(where.Elements().Single(), item));
            XElement orderBy = caml.Element("OrderBy");
            if (orderBy != null) {
                // stable sorts from the last key to the first
                foreach (XElement key in orderBy.Elements("FieldRef").Reverse()) {
                    string name = (string)key.Attribute("Name");
                    if (string.Equals((string)key.Attribute("Ascending"), "False", StringComparison.OrdinalIgnoreCase))
                        found = found.OrderByDescending(item => item[name]);
                    else
                        found = found.OrderBy(item => item[name]);
                }
            }
            return new SPListItemCollection(found.ToList());
        }

        static bool Matches(XElement condition, SPListItem item) {
            if (condition.Name == "And") return condition.Elements().All(c => Matches(c, item));
            object value = item[(string)condition.Element("FieldRef").Attribute("Name")];
            if (value == null) return false;
            XElement operand = condition.Element("Value");
            object other = (string)operand.Attribute("Type") == "DateTime"
                ? DateTime.ParseExact(operand.Value, SPUtility.ISO8601Format, CultureInfo.InvariantCulture)
                : (object)operand.Value;
            int order = Comparer.Default.Compare(value, other);
            switch (condition.Name.LocalName) {
                case "Leq": return order <= 0;
                case "Geq": return order >= 0;
            }
            throw new NotSupportedException("CAML element " + condition.Name);
        }
    }

    public class SPQuery {
        public string Query { get; set; }
    }

    public class SPListItem {
        readonly Dictionary<string, object> values = new Dictionary<string, object>();
        bool modifiedSet;

        internal SPListItem(SPList list) {
            ParentList = list;
            foreach (SPField field in list.Fields) {
                if (field.DefaultValue != null) values[field.InternalName] = field.DefaultValue;
            }
        }

        public SPList ParentList { get; }
        public int ID { get { return (int?)this["ID"] ?? 0; } }
        public string Title { get { return (string)this["Title"]; } }
        public SPFieldCollection Fields { get { return ParentList.Fields; } }
        public SPWeb Web { get { return ParentList.ParentWeb; } }

        public object this[string fieldName] {
            get {
                object value;
                values.TryGetValue(Fields.GetField(fieldName).InternalName, out value);
                return value;
            }
            set {
                string name = Fields.GetField(fieldName).InternalName;
                values[name] = value;
                if (name == "Modified") modifiedSet = true;
            }
        }

        // stores the item; Modified takes the time of the update unless the caller set it
        public void Update() {
            if (!ParentList.Items.Contains(this)) {
                values["ID"] = ++ParentList.LastItemId;
                ParentList.Items.Add(this);
            }
            if (!modifiedSet) values["Modified"] = DateTime.Now;
            modifiedSet = false;
        }
    }

    public class SPListItemCollection : IEnumerable {
        readonly List<SPListItem> items;

        internal SPListItemCollection(List<SPListItem> items) { this.items = items; }

        public int Count { get { return items.Count; } }

        public IEnumerator GetEnumerator() {
            return items.GetEnumerator();
        }
    }

    public class SPField {
        internal SPField(string name, SPFieldType type) { Title = name; InternalName = name; Type = type; }

        public string Title { get; set; }
        public string InternalName { get; }
        public SPFieldType Type { get; }
        public bool Hidden { get; set; }
        public string DefaultValue { get; set; }

        public void Update() { }
    }

    public class SPFieldChoice : SPField {
        internal SPFieldChoice(string name) : base(name, SPFieldType.Choice) { }

        public StringCollection Choices { get; } = new StringCollection();
        public SPChoiceFormatType EditFormat { get; set; }
        public bool FillInChoice { get; set; }
    }

    public class SPFieldCollection : IEnumerable {
        readonly List<SPField> fields = new List<SPField>();

        public SPField this[string strDisplayName] {
            get { return fields.Find(f => f.Title == strDisplayName) ?? throw NotFound(strDisplayName); }
        }

        public string Add(string strDisplayName, SPFieldType type, bool bRequired) {
            fields.Add(type == SPFieldType.Choice ? new SPFieldChoice(strDisplayName) : new SPField(strDisplayName, type));
            return strDisplayName;
        }

        public bool ContainsField(string strName) {
            return fields.Exists(f => f.Title == strName || f.InternalName == strName);
        }

        public SPField GetField(string strName) {
            return fields.Find(f => f.Title == strName || f.InternalName == strName) ?? throw NotFound(strName);
        }

        static ArgumentException NotFound(string name) {
            return new ArgumentException("Field '" + name + "' does not exist. Value does not fall within the expected range.");
        }

        public IEnumerator GetEnumerator() {
            return fields.GetEnumerator();
        }
    }

    public class SPView {
        internal SPView(string title, StringCollection viewFields) { Title = title; ViewFields = viewFields; }

        public string Title { get; }
        public StringCollection ViewFields { get; }
    }

    public class SPViewCollection {
        public enum SPViewType { Html }

        readonly List<SPView> views = new List<SPView>();

        public SPView this[string strViewName] {
            get { return views.Find(v => v.Title == strViewName) ?? throw new ArgumentException("View '" + strViewName + "' does not exist."); }
        }

        public SPView Add(string strViewName, StringCollection strCollViewFields, string strQuery, uint iRowLimit, bool bPaged,
                          bool bMakeViewDefault, SPViewType type, bool bPersonalView) {
            SPView view = new SPView(strViewName, strCollViewFields);
            views.Add(view);
            return view;
        }
    }

    // a user field's value: "id;#name", several joined by ";#"
    public class SPFieldUserValue {
        public SPFieldUserValue(SPWeb web, int lookupId, string lookupValue) {
            LookupId = lookupId;
            LookupValue = lookupValue;
            User = web.Content.Users.Find(u => u.ID == lookupId);
        }

        public int LookupId { get; }
        public string LookupValue { get; }
        public SPUser User { get; }

        public override string ToString() {
            return LookupId + ";#" + LookupValue;
        }
    }

    public class SPFieldUserValueCollection : List<SPFieldUserValue> {
        public SPFieldUserValueCollection(SPWeb web, string fieldValue) {
            string[] parts = fieldValue.Split(new[] { ";#" }, StringSplitOptions.None);
            for (int i = 0; i + 1 < parts.Length; i += 2)
                Add(new SPFieldUserValue(web, int.Parse(parts[i]), parts[i + 1]));
        }
    }

    // a URL field's value: "url, description"
    public class SPFieldUrlValue {
        public SPFieldUrlValue(string fieldValue) {
            int i = fieldValue.IndexOf(", ");
            Url = i < 0 ? fieldValue : fieldValue.Substring(0, i);
        }

        public string Url { get; }
    }
}

namespace Microsoft.SharePoint.Utilities {

    public class SPUtility {
        internal const string ISO8601Format = "yyyy-MM-dd'T'HH:mm:ss'Z'";

        public static string CreateISO8601DateTimeFromSystemDateTime(DateTime dtIn) {
            return dtIn.ToString(ISO8601Format, CultureInfo.InvariantCulture);
        }
    }
}
