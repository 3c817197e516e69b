/*
 * Covers the mail form reached from the quote form's preview when the mail box is ticked. Sending
 * answers with an .eml draft (message/rfc822) that can carry the quote PDF. It also writes a gzip
 * copy to the user's config folder and records an "E-mail sent" history on the opportunity view.
 * OpenMailForm opens the form, Header splits the draft's header lines and EmailHistory reads the
 * history row. The first test edits the shared settings file and writes the email body back in
 * finally, so other tests see the original.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Web;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Quoting4Act.Tests
{
    [Collection("Site")]
    public class MailTests
    {
        private readonly SiteFixture site;
        public MailTests(SiteFixture site) { this.site = site; }

        /// <summary>
        /// Settings folder for one database and user under the site's home; the settings file and
        /// the stored draft copies both live here.
        /// </summary>
        private string ConfigFolder { get { return Path.Combine(site.Home, ".config", "Act4Quote.Config", "DemoDatabase", "chris"); } }

        /// <summary>Preview with the mail box ticked on the quote form, then the mail form of that session.</summary>
        private WebPage OpenMailForm(SiteClient client, out string quoteNumber, Action beforePreview = null)
        {
            WebPage quote = site.OpenQuoteForm(client);
            quoteNumber = quote.Field("TextBox_QuoteNumber");
            // The hook runs after the quote form has loaded but before the preview post, so a
            // settings change made there lands between opening the quote and building the mail
            // form.
            if (beforePreview != null) beforePreview();
            WebPage opened = client.PostBack(quote, new Dictionary<string, string> { { "CheckBox_tMail", "on" } }, button: "btnPreview");
            Assert.Contains("QMailForm.aspx", opened.Html);
            // The preview answer only names the mail form in its HTML, so the form is fetched in a
            // second request on the same session.
            return client.Get(site.PluginUrl + "QMailForm.aspx");
        }

        /// <summary>The header lines of the .eml, up to the first blank line.</summary>
        private static string[] Header(WebPage eml)
        {
            // Splits on CRLF or LF and stops at the first empty line; for example, lines
            // "X-Unsent: 1", "From: …", "" give only the first two.
            return eml.Html.Split(new[] { "\r\n", "\n" }, StringSplitOptions.None).TakeWhile(l => l != "").ToArray();
        }

        /// <summary>The Regarding of the "E-mail sent" history shown on the host's opportunity view.</summary>
        private string EmailHistory(SiteClient client)
        {
            // Singleline lets the lazy pattern cross line breaks, and it stops at the first
            // closing table tag after the histories table.
            string histories = Regex.Match(client.Get(site.OpportunityUrl).Html, @"<table id=""histories"">.*?</table>", RegexOptions.Singleline).Value;
            // Only the first "E-mail sent" row is read; group 1 is the cell right after the type,
            // the Regarding text.
            Match row = Regex.Match(histories, @"<td>E-mail sent</td><td>(.*?)</td><td>(.*?)</td>");
            Assert.True(row.Success, histories);
            // The view HTML-encodes the cell, so decoding gives back characters such as & that the
            // subject contains.
            return HttpUtility.HtmlDecode(row.Groups[1].Value);
        }

        [Fact]
        public void SendDownloadsTheDraftWithThePdfAndRecordsTheHistory()
        {
            string config = Path.Combine(ConfigFolder, "QuoteConfig.json");
            // Declared outside the try so the finally block can write the saved body back.
            string oldBody = null;
            using (SiteClient client = site.SignInWithTrial())
            {
                string quoteNumber;
                WebPage mail;
                try
                {
                    mail = OpenMailForm(client, out quoteNumber, () =>
                    {
                        JObject json = JObject.Parse(File.ReadAllText(config));
                        oldBody = (string)json["emailBody"];
                        json["emailBody"] = "Body from the settings";
                        File.WriteAllText(config, json.ToString());
                    });
                }
                finally
                {
                    // Restoring in finally keeps the shared settings file unchanged for the tests
                    // that run after this one.
                    JObject json = JObject.Parse(File.ReadAllText(config));
                    json["emailBody"] = oldBody;
                    File.WriteAllText(config, json.ToString());
                }
                Assert.Equal("Maple Office Supply " + quoteNumber + " document attached", mail.Field("TextBoxSubject"));
                Assert.Equal("chris.adams@maple.example", mail.Field("TextBox_from"));
                // The lookahead lets the name attribute sit anywhere in the tag, and readonly must
                // then appear in the same tag, so the From box cannot be edited.
                Assert.Matches(@"<input(?=[^>]*name=""TextBox_from"")[^>]*readonly", mail.Html);
                Assert.Equal("alice.martin@northwind.example", mail.Field("TextBoxTo"));
                Assert.Equal("Body from the settings", mail.Field("TextBoxBody"));

                // The edited To, Cc, Subject and Body are posted with the send button, and the
                // answer is the draft file, not a page.
                WebPage eml = client.PostBack(mail, new Dictionary<string, string> {
                    { "TextBoxTo", "bob.nguyen@northwind.example" }, { "TextBoxCc", "carol@maple.example" },
                    { "TextBoxSubject", "Quote for Bob" }, { "TextBoxBody", "Hello Bob, the quote is attached." } }, button: "Button_send");

                Assert.Equal("message/rfc822", eml.ContentType);
                string[] header = Header(eml);
                // X-Unsent: 1 as the first header marks the .eml as a draft to be sent, not a
                // received message.
                Assert.Equal("X-Unsent: 1", header[0]);
                Assert.Contains("From: chris.adams@maple.example", header);
                Assert.Contains("To: bob.nguyen@northwind.example", header);
                Assert.Contains("Cc: carol@maple.example", header);
                Assert.Contains("Subject: Quote for Bob", header);
                Assert.Contains("Hello Bob, the quote is attached.", eml.Html);
                // Finds the part headed application/pdf, skips its other header lines up to the
                // blank line, and captures the base64 lines that follow.
                Match pdf = Regex.Match(eml.Html, @"content-type: application/pdf[^\r\n]*\r?\n(?:[^\r\n]+\r?\n)*\r?\n([A-Za-z0-9+/=\r\n]+)", RegexOptions.IgnoreCase);
                Assert.True(pdf.Success, "no PDF part");
                // Line breaks are removed before decoding, and a real PDF starts with %PDF.
                Assert.StartsWith("%PDF", System.Text.Encoding.ASCII.GetString(Convert.FromBase64String(pdf.Groups[1].Value.Replace("\r", "").Replace("\n", ""))));

                // The download URL's file query value names the stored draft, and its .gz copy
                // must exist in the config folder.
                string file = HttpUtility.ParseQueryString(eml.Url.Query)["file"];
                Assert.True(File.Exists(Path.Combine(ConfigFolder, file + ".gz")), file + ".gz");
                Assert.Equal("Quote for Bob", EmailHistory(client));
            }
        }

        /// <summary>
        /// Each pair is a typed subject and the expected Regarding. "~#" and "*+" are stripped
        /// while "!" stays; 64 q's pass whole; "=" plus 70 q's loses the "=", leaving 70, which is
        /// cut to 63. The last row's "..\\" parts are kept as typed.
        /// </summary>
        public static IEnumerable<object[]> Subjects = new[]
        {
            new object[] { "~#Quote 7 for you!*+", "Quote 7 for you!" },
            new object[] { "$Quote #7 & more=", "Quote #7 & more" },
            new object[] { new string('q', 64), new string('q', 64) },
            new object[] { "=" + new string('q', 70), new string('q', 63) },
            new object[] { "..\\..\\Order 1/2: desks", "..\\..\\Order 1/2: desks" },
        };

        /// <summary>
        /// The .eml keeps the subject as typed and leaves an empty Cc and Bcc out; the history's
        /// Regarding loses leading and trailing symbols only, and over 64 characters is cut to 63.
        /// Whatever the subject, the draft is written in the config folder.
        /// </summary>
        [Theory]
        [MemberData(nameof(Subjects))]
        public void HistorySubjectIsTrimmedAndCut(string subject, string regarding)
        {
            using (SiteClient client = site.SignInWithTrial())
            {
                string quoteNumber;
                WebPage mail = OpenMailForm(client, out quoteNumber);
                WebPage eml = client.PostBack(mail, new Dictionary<string, string> { { "TextBoxSubject", subject } }, button: "Button_send");
                string[] header = Header(eml);
                Assert.Contains("Subject: " + subject, header);
                Assert.DoesNotContain(header, l => l.StartsWith("Cc:") || l.StartsWith("Bcc:"));
                Assert.Equal(regarding, EmailHistory(client));
                // Every folder under .config is searched: the "..\\" subject must not place any
                // .eml outside the config folder.
                Assert.DoesNotContain(Directory.GetFiles(Path.Combine(site.Home, ".config"), "*.eml", SearchOption.AllDirectories), f => Path.GetDirectoryName(f) != ConfigFolder);
            }
        }

        [Fact]
        public void SendLeavesThePdfOutWhenTheBoxIsClearedAndReportsAFailure()
        {
            using (SiteClient client = site.SignInWithTrial())
            {
                string quoteNumber;
                WebPage mail = OpenMailForm(client, out quoteNumber);
                // The checkbox is posted with a null value, which counts as cleared, so the draft
                // must carry no application/pdf part.
                WebPage eml = client.PostBack(mail, new Dictionary<string, string> { { "CheckBoxIncludeAttachment", null } }, button: "Button_send");
                Assert.Equal("message/rfc822", eml.ContentType);
                Assert.DoesNotContain("application/pdf", eml.Html, StringComparison.OrdinalIgnoreCase);

                // A fresh mail form is fetched because the earlier send answered with a file, not
                // a page to post back from; an unparsable To address makes this send fail.
                WebPage failed = client.PostBack(client.Get(site.PluginUrl + "QMailForm.aspx"), new Dictionary<string, string> { { "TextBoxTo", "not an address" } }, button: "Button_send");
                // On failure the answer stays an HTML page, and the mail address parser's error
                // text shows in a script alert.
                Assert.Equal("text/html", failed.ContentType);
                Assert.Contains("alert('The specified string is not in the form required for an e-mail address.');", failed.Html);
            }
        }
    }
}
