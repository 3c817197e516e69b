/*
 * Records an e-mail as a history entry in Act. Constructing the object saves the history: the
 * constructor stores the message fields and then creates the entry. The entry is linked to the
 * contact, the contact's company, the static groups that hold the contact and the contact's
 * opportunities. It is dated now, uses the named history type and is attributed to the current
 * user.
 */
using Act.Framework;
using Act.Framework.Contacts;
using Act.Framework.Histories;
using Act.Framework.Opportunities;
using Act.Web.Framework;
using Act.Framework.Groups;
using Act.Framework.SupplementalFiles;
using Act.Framework.Companies;
using System;

namespace Act4QuoteWeb
{
    class SaveToActHistory
    {
        #region fields and properties
        public string name { get; set; }
        public string mail { get; set; }
        public string subject { get; set; }
        public string body { get; set; }
        public string Attachment { get; set; }
        public DateTime sentdateTime { get; set; }
        #endregion fields and properties

        public SaveToActHistory(Contact con, ACTSessionManager _actapp, string name, string mail, string subject, string body, string Attachment, string historyType)
        {
            this.name = name;
            this.subject = subject;
            this.mail = mail;
            this.body = body;
            this.Attachment = Attachment;
            
            SaveEmailToHistory(con, _actapp, historyType);
        }
       
        private void SaveEmailToHistory(Contact con, ACTSessionManager _actapp, string histrTypeName)
        {
            char[] splChar = { '~', '@', '#', '$', '%', '^', '&', '*', '<', '>', '/', '*', '-', '+', '=', '\\', '|' };
            // Trim removes these characters only from the ends, so "##Quote 12##" becomes "Quote
            // 12" and inner symbols are kept.
            subject = subject.Trim(splChar);


            // A 70-character subject becomes its first 63 characters; a subject of exactly 64
            // characters is kept.
            if (subject.Length > 64)
                subject = subject.Substring(0, 63);
            
            // The same moment serves as both start and end time of the history.
            sentdateTime = DateTime.Now;

            // CreateHistory takes lists, so the single contact and its company are wrapped in
            // one-element ID lookups.
            ContactList cntList = _actapp.Framework.Contacts.GetContactsByID(null, new Guid[] { con.ID });

            CompanyList cmpList = _actapp.Framework.Companies.GetCompaniesByID(null, new Guid[] { con.CompanyID });

            GroupList grpList = _actapp.Framework.Groups.GetGroupsByStaticContact(con, null);           

            OpportunityList opptyList = _actapp.Framework.Opportunities.GetOpportunitiesByContact(con.ID, null, null);
            
            // The history type is looked up by the name the caller passes.
            HistoryType histrType = _actapp.Framework.Histories.GetHistoryType(histrTypeName);
            
            Guid functionID = Guid.Empty;
            bool _complete = false;
            Attachment attachment = null;

            History newHistory = _actapp.Framework.Histories.CreateHistory(cntList, grpList, cmpList, opptyList, functionID, histrType,
                                        _complete, sentdateTime, sentdateTime,
                                        subject, body, attachment, _actapp.Framework.CurrentUser.ID, _actapp.Framework.CurrentUser.ID);
            // The history is saved only by this Update call.
            newHistory.Update();            
        }        
    }
}
