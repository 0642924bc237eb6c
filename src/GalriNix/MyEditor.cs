/*
 * Renders a fixed about panel in the web part editor, adding JalsaZa.licenseInfo in green when it
 * is non-empty; no properties are edited.
 */
using System;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI;

namespace GalriNix
{
    public class MyEditor : EditorPart
    {
        protected override void RenderContents(System.Web.UI.HtmlTextWriter writer)
        {
            writer.Write("NW Alerts Web Part<br>&copy; 2024 <a href='http://www.northwind.example/sharepoint' title='Northwind Software Sharepoint Homepage'>NORTHWIND SOFTWARE</a>");            writer.Write("<br><span style='color:gray'>Version 1.0.7</span>");
            writer.Write("&nbsp;<a href='http://www.northwind.example/apps/page.asp?Q=5919' target=_blank>(Details..)</a>");
            // An empty licenseInfo adds nothing after the version and details text.
            if (JalsaZa.licenseInfo != "") { writer.Write("<br/><font color=green>" + JalsaZa.licenseInfo + "</font>"); }
        }

        public override void SyncChanges()
        {
        }

        public override bool ApplyChanges()
        {
            // Nothing is copied back to the web part, so this always reports success.
            return true;
        }
    }
}
