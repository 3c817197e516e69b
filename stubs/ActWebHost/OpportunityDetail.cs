// Stand-in for the CRM web application's opportunity detail view (not the real one): shows the
// current opportunity with its fields, products, contacts and histories (and those of the
// signed-in user's own record), and the session's menu,
// an entry per item that runs the item's script. It sets the session's current opportunity and
// contact, as the host's view does.
using System;
using System.Linq;
using System.Text;
using System.Web;
using System.Web.UI;
using Act.Framework.Contacts;
using Act.Framework.Histories;
using Act.Framework.MutableEntities;
using Act.Framework.Opportunities;
using Act.Shared;
using Act.Web.Framework;

namespace ActWebHost
{
    public class OpportunityDetail : System.Web.UI.Page
    {
        protected override void Render(HtmlTextWriter writer)
        {
            ACTSessionManager manager = (ACTSessionManager)Session[ACTSessionManager.SessionKey];
            Opportunity opp = Request.QueryString["id"] == null ? manager.Framework.Database.Opportunities.First()
                : manager.Framework.Database.Opportunities.First(o => o.ID == new Guid(Request.QueryString["id"]));
            ContactList contacts = opp.GetContacts(null);
            manager.CurrentView = "Opportunity Detail";
            manager.Opportunities.CurrentOpportunityID = opp.ID.ToString();
            manager.CurrentContactID = contacts.Count > 0 ? contacts[0].ID.ToString() : null;

            StringBuilder html = new StringBuilder();
            html.Append("<!DOCTYPE html><html><head><title>Opportunity Detail</title></head><body>");
            html.AppendFormat("<p>Signed in as <span id=\"user\">{0}</span> ({1})</p>", Enc(manager.Framework.CurrentUser.UserLogOn), manager.Framework.CurrentUser.Role);
            html.Append("<div id=\"menu\">");
            foreach (IWebMenuItem item in manager.Menu.Items) AppendMenuItem(html, item);
            html.Append("</div>");
            html.AppendFormat("<h1 id=\"opportunity\">{0}</h1><table id=\"fields\">", Enc(opp.Name));
            html.AppendFormat("<tr><th>Estimated Close Date</th><td>{0:yyyy-MM-dd}</td></tr>", opp.EstimatedCloseDate);
            foreach (MutableEntityFieldDescriptor d in manager.Framework.Opportunities.GetMutableEntityFieldDescriptors())
                html.AppendFormat("<tr><th>{0}</th><td>{1}</td></tr>", Enc(d.DisplayName), Enc(Format(d.GetValue(opp))));
            html.Append("</table><h2>Products</h2><table id=\"products\"><tr><th>Name</th><th>Item Number</th><th>Quantity</th><th>Price</th><th>Adjusted Price</th>");
            MutableEntityFieldDescriptor[] productFields = manager.Framework.Products.GetFieldDescriptors();
            foreach (MutableEntityFieldDescriptor d in productFields) html.AppendFormat("<th>{0}</th>", Enc(d.DisplayName));
            html.Append("</tr>");
            foreach (OpportunityProduct p in opp.GetProducts())
            {
                html.AppendFormat("<tr><td>{0}</td><td>{1}</td><td>{2}</td><td>{3}</td><td>{4}</td>", Enc(p.Name), Enc(p.ItemNumber), p.Quantity, p.Price, p.DiscountPrice);
                foreach (MutableEntityFieldDescriptor d in productFields) html.AppendFormat("<td>{0}</td>", Enc(Format(d.GetValue(p))));
                html.Append("</tr>");
            }
            html.Append("</table><h2>Contacts</h2><ul id=\"contacts\">");
            foreach (Contact c in contacts) html.AppendFormat("<li>{0} &lt;{1}&gt;</li>", Enc(c.FullName), Enc(c.ValidEmailAddress));
            html.Append("</ul><h2>Histories (of the opportunity, its contacts and my record)</h2><table id=\"histories\"><tr><th>Date</th><th>Type</th><th>Regarding</th><th>Details</th><th>Attachment</th><th>Linked to</th></tr>");
            foreach (History h in manager.Framework.Database.Histories.Where(h => h.OpportunityIDs.Contains(opp.ID) || contacts.Any(c => h.ContactIDs.Contains(c.ID)) || h.ContactIDs.Contains(manager.Framework.CurrentUser.ContactID))
                .OrderByDescending(h => h.StartTime))
            {
                html.AppendFormat("<tr><td>{0:yyyy-MM-dd HH:mm}</td><td>{1}</td><td>{2}</td><td>{3}</td><td>{4}</td><td>{5}</td></tr>", h.StartTime,
                    Enc(h.Type == null ? "" : h.Type.Name), Enc(h.Regarding), Enc(h.Details), Enc(h.AttachmentFileName),
                    Enc(string.Join(", ", manager.Framework.Database.Contacts.Where(c => h.ContactIDs.Contains(c.ID)).Select(c => c.FullName))));
            }
            html.Append("</table></body></html>");
            writer.Write(html.ToString());
        }

        private static void AppendMenuItem(StringBuilder html, IWebMenuItem item)
        {
            html.AppendFormat("<div class=\"menuitem\" data-name=\"{0}\">", Enc(item.Name));
            if (item.Action == ActionType.Method)
                html.AppendFormat("<a href=\"#\" onclick=\"{0}; return false;\">{1}</a>", Enc(item.Script), Enc(item.Text));
            else
                html.AppendFormat("<b>{0}</b>", Enc(item.Text));
            foreach (IWebMenuItem child in item.Items) AppendMenuItem(html, child);
            html.Append("</div>");
        }

        private static string Format(object value)
        {
            return value is DateTime ? ((DateTime)value).ToString("yyyy-MM-dd") : Convert.ToString(value, System.Globalization.CultureInfo.InvariantCulture);
        }

        private static string Enc(string text) { return HttpUtility.HtmlEncode(text ?? ""); }
    }
}
