/*
 * Builds an HTML e-mail from the given sender, recipient, optional cc, bcc and attachment, and
 * writes it as an .eml file into the folder in ConfigManager.imgPath; nothing is sent here. The
 * constructor does all the work, so a ConfigManager must have set imgPath first, and emlFile then
 * holds the saved file's path.
 */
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
                // Any failure, such as a malformed address or a missing attachment file, leaves
                // the constructor through an exception, so no half-built object is returned.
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
            System.Net.Mail.MailMessage message = new System.Net.Mail.MailMessage();

            message.From = new System.Net.Mail.MailAddress(FromMail);
            message.To.Add(emailTo);
            // An empty string means no cc; a non-empty value must be exactly one address, because
            // it is parsed as a single MailAddress.
            if (!cc.Equals(""))
            {
                message.CC.Add(new System.Net.Mail.MailAddress(cc));
            }
            if (!bcc.Equals(""))
            {
                message.Bcc.Add(new System.Net.Mail.MailAddress(bcc));
            }

            message.Subject = subject;
            message.IsBodyHtml = true;

            // The body is sent as HTML, so markup in body is kept as markup inside the span.
            message.Body = "<span>" + body + "</span>";

            if (!attachment.Equals(""))
            {
                message.Attachments.Add(new System.Net.Mail.Attachment(attachment));
            }


            // The name is the cleaned subject, an underscore, a 14-digit local timestamp and .eml;
            // for the subject "Quote 5/2" it becomes "Quote 5_2_<yyyyMMddHHmmss>.eml" in imgPath.
            string emlPath = ConfigManager.imgPath + "\\" + ConfigManager.FileNamePart(subject) + "_" + DateTime.Now.ToString("yyyyMMddHHmmss") + ".eml";
            MailUtility.Save(message, emlPath, true);
            // Disposing the attachments closes the PDF's file stream; the message's own Dispose
            // does not do that everywhere (Mono).
            message.Attachments.Dispose();
            message.Dispose();

            return emlPath;
        }


    }


}
