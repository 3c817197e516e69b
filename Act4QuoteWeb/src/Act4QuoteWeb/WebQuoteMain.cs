/*
 * Act web plugin that sets up the Quoting4Act menu when a session starts. Init loads the license
 * serial into the session and adds the parent menu. If activation succeeds, it adds a Quote item
 * and stores the session manager in a static property and in the session. Administrators also get
 * a Manage Licenses item.
 */
using System.Web;
using System.Web.UI;
using Act.Web.Framework;
using WebForProductQuoteV1;
using System.Net.Mail;
//Language Selector
using Quoting4ActLanguage;

namespace Act4QuoteWeb
{
    public class WebQuoteMain : IWebPlugin
    {
        public static ACTSessionManager _actSMgr { get; set; }

        #region Init
        private LanguageSelector lang = LanguageSelector.GetInstance();

        public void Init(ACTSessionManager session)
        {
            #region Initialize ACT License
                        
            KQCSerial.KQCSerial serial = WebHelper.InitializeKQCSerial(session.ACTSession, "KQCSQ4A", session.Framework);
            // Stored under the key it was created with, so later requests in the session can read
            // the serial back.
            session.ACTSession["KQCSQ4A"] = serial;
            #endregion            

            // The parent menu is added before the activation check, so it appears even when the
            // Quote item is not added.
            IWebMenuItem item = session.Menu.Items.Add("Quoting4Act.Web", "Quoting4Act", ActionType.None, "", true);
            if (WebHelper.CheckActivation(session.ACTSession, session.Framework, false))
            {
                string quotationURL = "../Plugins/Act4QuoteWeb/WebForm_ProductQuote.aspx";
                
                _actSMgr = session;
                if (session.Menu.Items["Quoting4Act.Web"] != null)
                {
                    // The script checks the browser address case-insensitively for
                    // 'opportunitydetail'. It opens the quote form in a sized pop-up only from an
                    // opportunity detail page and shows an alert otherwise.
                    item.Items.Add("Quote", "Opportunity Quote", ActionType.Method, "var link = window.location.href; link.toLowerCase().indexOf('opportunitydetail') > 0 ? window.open('" + quotationURL + "', 'Quote','scrollbars=1,resizable=1,height=800,width=1206') : alert('Please switch to opportunity detail view to load the quote form');", true);                    
                }
                // Add throws if the key exists, so this relies on Init running once per session.
                // The static property is shared by every session, so the session stores its own
                // manager, not what another session's Init may have just put there.
                session.ACTSession.Add("New_ActSession_Manager", session);
                // The view at Init time is recorded once; the stored value does not change when
                // the view changes later.
                session.ACTSession.Add("CurrentViewName", session.CurrentView);
                               
            }            

            #region AdminFeatures

            if (WebHelper.IsAdmin(session.Framework))
            {
                // AddAt puts the license item at index 2 of the plugin's submenu, not at the end.
                item.Items.AddAt(2, "Quoting4Act.Web.ManageLicenses", "Manage Licenses", ActionType.Method, "window.open('../plugins/Act4QuoteWeb/License.aspx', '_blank', 'resizable=no,width=700,height=600');", true);
            }

            #endregion
        }
        #endregion
    }
}
