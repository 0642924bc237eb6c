// The start of GalriNix: does SharePoint's part on the stand-in host. It makes a site at the page URL's scheme and
// host, views a page once so that a new JalsaZa makes its JalsaZa list, adds the alerts of a tab-separated file,
// then views the page at the URL with the given tool-pane properties and prints its HTML, and with
// ToolPaneView=2 the tool pane after it.
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Web.UI.WebControls.WebParts;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Administration;
using Microsoft.SharePoint.WebPartPages;

namespace GalriNix.Example {

    class Program {

        static int Main(string[] args) {
            if (args.Length < 2) {
                Console.Error.WriteLine("usage: GalriNix.Example <alerts file> <page url> [Property=Value ...]");
                return 2;
            }
            Uri page = new Uri(args[1]);
            string siteUrl = page.GetLeftPart(UriPartial.Authority);
            SPSite site = SPWebApplication.Lookup(page).Sites.Add(siteUrl, "i:0#.w|example\\editor", "editor@example.test");

            JalsaZa first = NewPart(args);
            WebPartPage.View(site, siteUrl + "/", first);
            SPList list = site.RootWeb.Lists.TryGetList("JalsaZa");
            if (list != null) AddAlerts(list, File.ReadAllLines(args[0]));

            // the personalized Install Date goes from one view to the next
            JalsaZa part = NewPart(args);
            part.InstallDate = first.InstallDate;
            Console.WriteLine(WebPartPage.View(site, args[1], part));
            if (page.Query.Contains("ToolPaneView=2")) Console.WriteLine(WebPartPage.ToolPane(part));
            return 0;
        }

        // the first row names the columns; a column that the list lacks becomes a text column
        static void AddAlerts(SPList list, string[] rows) {
            string[] columns = rows[0].Split('\t');
            foreach (string column in columns) {
                if (!list.Fields.ContainsField(column)) list.Fields.Add(column, SPFieldType.Text, false);
            }
            foreach (string row in rows.Skip(1).Where(r => r.Trim() != "")) {
                string[] cells = row.Split('\t');
                SPListItem item = list.AddItem();
                for (int c = 0; c < columns.Length && c < cells.Length; c++) {
                    if (cells[c] == "") continue;
                    if (columns[c] == "From" || columns[c] == "To")
                        item[columns[c]] = DateTime.Parse(cells[c], CultureInfo.InvariantCulture);
                    else
                        item[columns[c]] = cells[c];
                }
                item.Update();
            }
        }

        // a new part with the tool-pane properties of the arguments, as SharePoint sets them
        static JalsaZa NewPart(string[] args) {
            JalsaZa part = new JalsaZa();
            foreach (string arg in args.Skip(2)) {
                int i = arg.IndexOf('=');
                PropertyInfo property = i < 0 ? null : typeof(JalsaZa).GetProperty(arg.Substring(0, i));
                WebBrowsableAttribute browsable = property == null ? null : (WebBrowsableAttribute)Attribute.GetCustomAttribute(property, typeof(WebBrowsableAttribute));
                if (browsable == null || !browsable.Browsable) throw new ArgumentException("not a tool-pane property: " + arg);
                string value = arg.Substring(i + 1);
                property.SetValue(part, property.PropertyType.IsEnum ? Enum.Parse(property.PropertyType, value)
                                                                     : Convert.ChangeType(value, property.PropertyType, CultureInfo.InvariantCulture));
            }
            return part;
        }
    }
}
