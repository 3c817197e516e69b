using System;
using System.Web;

namespace Act4QuoteWeb
{
    public class EmailSaveAndSend
    {

        public string emlFile { get; set; }
        public EmailSaveAndSend(ConfigurationItem citem, string FromMail,string email,string cc, string bcc, string subject, string body, string attachment)
        {
            emlFile = "";
            try
            {
                emlFile = emialSupport(citem, FromMail , email, cc, bcc, subject, body, attachment);
            }
            catch (Exception e)
            {
                throw e;
            }
        }

        private string emialSupport(ConfigurationItem citem,string FromMail, string email, string cc, string bcc, string subject, string body, string attachment)
        {
            System.Net.Mail.MailAddress emailTo = new System.Net.Mail.MailAddress(email);
            System.Net.Mail.MailMessage msgs = new System.Net.Mail.MailMessage();

            msgs.From = new System.Net.Mail.MailAddress(FromMail);
            msgs.To.Add(emailTo);
            if (!cc.Equals(""))
            {
                emailTo = new System.Net.Mail.MailAddress(cc);
                msgs.CC.Add(emailTo);
            }
            if (!bcc.Equals(""))
            {
                emailTo = new System.Net.Mail.MailAddress(bcc);
                msgs.Bcc.Add(emailTo);
            }

            msgs.Subject = subject;
            msgs.IsBodyHtml = true;

            msgs.Body = "<span>" + body + "</span>";

            if (!attachment.Equals(""))
            {
                msgs.Attachments.Add(new System.Net.Mail.Attachment(attachment));
            }


            string imgdir = ConfigManager.imgPath;
            string emldir = imgdir + "\\" + ConfigManager.FileNamePart(subject) + "_" + DateTime.Now.ToString("yyyyMMddHHmmss") + ".eml";
            MailUtility.Save(msgs, emldir, true);
            // Disposing the attachments closes the PDF's file stream; the message's own Dispose
            // does not do that everywhere (Mono).
            msgs.Attachments.Dispose();
            msgs.Dispose();

            return emldir;
        }


    }


}
