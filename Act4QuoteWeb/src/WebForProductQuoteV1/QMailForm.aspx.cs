/*
 * Lets the user send the current quote by e-mail. Page_Load fills sender, recipient, subject and
 * body from the Act session, the current contact and the saved configuration. Button_send_Click
 * builds and saves the message, logs it to the contact's history and redirects to
 * FileDownLoad.ashx, which hands the saved .eml to the browser. Session keys "pdfFile",
 * "attachmentpath" and "filename" carry the file paths between this page and the handler.
 */
using System;
using System.Linq;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;
using System.Net.Mail;
using Act4QuoteWeb;
using System.Web.Services;
using System.Web.SessionState;
using Act.Web.Framework;
using Act.Framework.Contacts;
using Act.Shared.Collections;
using Act.Framework;

namespace WebForProductQuoteV1
{
    public partial class QMailForm : Act.Web.Framework.Page, IRequiresSessionState
    {
        /// <summary>
        /// A page instance is created for each request, so con and cMgr are set again in every
        /// Page_Load, and the send handler relies on them.
        /// </summary>
        public Contact con { get; set; }
        public ACTSessionManager _actapp { get; set; }
        private Act4QuoteWeb.ConfigManager cMgr { get; set; }
        public bool hasAttachment { get; set; }
        
        protected void Page_Load(object sender, EventArgs e)
        {
            HttpContext context = HttpContext.Current;
            _actapp = (Act.Web.Framework.ACTSessionManager)ACTSessionManager.ACTSession["New_ActSession_Manager"];
            cMgr = new ConfigManager(_actapp.Framework.CurrentUser.UserLogOn, _actapp.Framework.CurrentDatabase);
            ConfigurationItem cItem = cMgr.LoadConfig();
            Guid opr_id = new Guid(_actapp.Opportunities.CurrentOpportunityID); 
            Guid[] oprIDList = new Guid[] { opr_id };
            _actapp.Framework.Opportunities.GetOpportunitiesByID(null, oprIDList);

           
            // Subject, recipient and body are filled only on first load so the user's edits
            // survive the postback; the read-only sender is reset every time.
            if (!IsPostBack)
                TextBoxSubject.Text = _actapp.Framework.CurrentUser.Contact.Company + " " + context.Session["QuotNum"] + " document attached";
                        
            string userEmail = _actapp.Framework.CurrentUser.Contact.ValidEmailAddress;
            TextBox_from.Text = userEmail;
            TextBox_from.ReadOnly = true;

            Guid cont_id = new Guid(_actapp.CurrentContactID);
            Guid[] contIDList = new Guid[] { cont_id };
            ContactList cList = _actapp.Framework.Contacts.GetContactsByID(null, contIDList);
            // Takes the first contact returned for the current contact ID.
            con = cList[0];
            if (!IsPostBack)
            {
                TextBoxTo.Text = con.ValidEmailAddress;
                TextBoxBody.Text = cItem.emailBody;
            }
        }
                
        [WebMethod(EnableSession = true)]
        protected void Button_send_Click(object sender, EventArgs e)
        {

            HttpContext context = HttpContext.Current;
            string fromEmailAddress = TextBox_from.Text;
            string toEmailAddress = TextBoxTo.Text;
            string ccEmailAddress = TextBoxCc.Text;
            string bccEmailAddress = TextBoxBcc.Text;
            string emailSubject = TextBoxSubject.Text;
            string attachmentpath = "";
            String body = TextBoxBody.Text;
            ConfigurationItem cItem = cMgr.LoadConfig();

            // Session["pdfFile"] holds either a generated PDF or, after a send, the saved .eml
            // path. A PDF path is kept as "attachmentpath" so that a later send that finds an .eml
            // here can fall back to that PDF.
            if (context.Session["pdfFile"] != null)
            {
                attachmentpath = (String)context.Session["pdfFile"];
                if (attachmentpath.Contains(".pdf"))
                    context.Session.Add("attachmentpath", attachmentpath);
            }
 
            try
            {
                
                if (attachmentpath.Contains(".eml"))
                {
                    attachmentpath = (String)this.Session["attachmentpath"];
                }
                // Unchecking the box sends with an empty attachment path.
                if (!CheckBoxIncludeAttachment.Checked)
                {
                    attachmentpath = "";
                }
                EmailSaveAndSend savedEmail = new EmailSaveAndSend(cItem, fromEmailAddress, toEmailAddress, ccEmailAddress, bccEmailAddress, emailSubject,
                   body, attachmentpath);
                new SaveToActHistory(con, _actapp, con.FullName, toEmailAddress, emailSubject, body, "", "E-mail sent");
                String emlName = savedEmail.emlFile;
                // The file name is the last backslash-separated segment; for example,
                // "out\q12.eml" gives "q12.eml".
                String filename = emlName.Split('\\')[emlName.Split('\\').Length - 1];
                // FileDownLoad.ashx reads these two keys, so they must be set before the redirect;
                // the handler does not read the query-string name.
                context.Session["pdfFile"] = emlName;

                context.Session["filename"] = filename;
                Response.Redirect("FileDownLoad.ashx?file="+filename);
            }
            catch (Exception ex)
            {
                // Any failure is shown as an alert, with the message JavaScript-encoded.
                ClientScript.RegisterStartupScript(typeof(Act.Web.Framework.Page), "sendFailed", "alert('" + HttpUtility.JavaScriptStringEncode(ex.Message) + "');", true);
            }
            hasAttachment = true;
            
        }

        protected void Button_cancel_Click(object sender, EventArgs e)
        {
            ClientScript.RegisterStartupScript(typeof(Act.Web.Framework.Page), "closePage", "window.close();", true);
        }

        protected void CheckBoxIncludeAttachment_CheckedChanged(object sender, EventArgs e)
        {
        }

      
    }
                
}
