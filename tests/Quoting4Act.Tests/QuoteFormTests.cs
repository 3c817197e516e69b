/*
 * Exercises the product quote form opened from an opportunity. It covers the first-load fields,
 * totals over per-product tax and exchange flags, contact switching, tax grid editing, PDF preview
 * and saving back into the opportunity. Each test signs in with a trial, opens the form through
 * the fixture, posts changes back and reads fields or grid cells out of the returned HTML.
 * Calculate, RowBoxes, Ticks and TaxNames find grid controls by column name, and PdfText turns a
 * preview into text with pdftotext.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Xunit;

namespace Quoting4Act.Tests
{
    /// <summary>J3 to J8 and J14: the quote form, its calculation, tax grid, PDF and save.</summary>
    [Collection("Site")]
    public class QuoteFormTests
    {
        /// <summary>
        /// An opportunity that already holds a quote, so opening it shows stored values instead of
        /// a new quote.
        /// </summary>
        private const string SavedQuoteOpportunity = "e0000000-0000-0000-0000-000000000002";
        private readonly SiteFixture site;

        public QuoteFormTests(SiteFixture site)
        {
            this.site = site;
            // The administrator's settings: prefix, counter and two tax types.
            string folder = Path.Combine(site.Home, ".config", "Act4Quote.Config", "DemoDatabase", "chris");
            Directory.CreateDirectory(folder);
            // Prefix QT and counter 5 are why a new quote is numbered QT_0005 in the tests below.
            File.WriteAllText(Path.Combine(folder, "QuoteConfig.json"), "{ 'quoteProffix': 'QT', 'quoteNumberConf': 5, 'TaxTypes': { 'GST': 5.0, 'PST': 7.0 } }");
        }

        [Fact]
        public void OpensANewQuoteWithTheOpportunitysProductsContactsTaxesAndTotals()
        {
            WebPage form = site.OpenQuoteForm(site.SignInWithTrial());
            Assert.Contains("Standing Desk", form.Html);
            Assert.Contains("EC-220", form.Html);
            Assert.Contains(">Bob Nguyen</option>", form.Html);
            Assert.Equal("c0000000-0000-0000-0000-000000000003", form.Field("DropDownList_ContactName"));
            Assert.Equal("alice.martin@northwind.example", form.Field("TextBox_email"));
            Assert.Equal("604-555-0142", form.Field("TextBox_phone"));
            Assert.Equal("Chris Adams", form.Field("TextBox_RecordManager"));
            Assert.Contains("400 Harbour Road", form.Field("TextBox_ShipTo"));
            Assert.Equal("QT_0005", form.Field("TextBox_QuoteNumber"));
            Assert.Equal(new[] { true, true, true }, Ticks(form, "Tax Included"));
            Assert.Equal(new[] { "GST", "PST" }, TaxNames(form));
            Assert.Equal(new[] { true, true }, Ticks(form, "Enabled"));
            Assert.Equal("1484.97", form.Field("TextBox_ProductTotal"));
            Assert.Equal("1484.97", form.Field("TextBox_total"));
        }

        [Fact]
        public void OpensASavedQuoteWithItsStoredNumberCurrencyTaxesShippingAndFlags()
        {
            WebPage form = site.OpenQuoteForm(site.SignInWithTrial(), SavedQuoteOpportunity);
            Assert.Equal("QW_0007", form.Field("TextBox_QuoteNumber"));
            Assert.Equal("Canadian Dollar", form.Field("TextBox_currency"));
            Assert.Equal("45", form.Field("TextBox_shipping"));
            // Stored flags come back row by row: for example, the second tax type is disabled and
            // only the first product applies foreign exchange.
            Assert.Equal(new[] { true, false }, Ticks(form, "Enabled"));
            Assert.Equal(new[] { true, false }, Ticks(form, "Tax Included"));
            Assert.Equal(new[] { true, false }, Ticks(form, "Apply Foreign Exchange"));
            Assert.Equal(new[] { false, true }, Ticks(form, "Deposit Override"));
        }

        [Fact]
        public void CalculatesTotalsByTheProductBuckets()
        {
            SiteClient client = site.SignInWithTrial();
            WebPage form = site.OpenQuoteForm(client, SiteFixture.TestOpportunityID);
            // 100 taxed and exchanged, 200 taxed only, 50 neither.
            WebPage done = Calculate(client, form, new[] { true, true, false }, new[] { true, false, false }, "20");
            // Worked through with 5% exchange, 10% tax, shipping 20 and 10% deposit. Exchange is
            // 5% of 100 = 5.00 and the subtotal is 350 + 5 + 20 = 375.00. Tax is 10% of 105 + 200
            // + 20 = 32.50, so shipping is taxed here. The total is 407.50 and the deposit is 10%
            // of that, 40.75.
            Assert.Equal("5.00", done.Field("TextBox_exchangeRate"));
            Assert.Equal("375.00", done.Field("TextBox_Subtotal"));
            Assert.Equal("32.50", done.Field("TextBox_TaxAmount"));
            Assert.Equal("407.50", done.Field("TextBox_total"));
            Assert.Equal("40.75", done.Field("TextBox_depositV"));
            Assert.Contains("Deposit amount: $40.75", done.Field("TextBox_Memo"));
        }

        /// <summary>
        /// Only the 100 product carries the flags. Exchange is 5% of 100 only when its flag and the
        /// form switch are both on, and tax is 10% of 100 plus any exchange. For example, row one
        /// gives 5.00, 350 + 5 = 355.00 and 10% of 105 = 10.50.
        /// </summary>
        [Theory]
        [InlineData(true, true, true, "5.00", "355.00", "10.50")]
        [InlineData(true, false, true, "0.00", "350.00", "10.00")]
        [InlineData(false, true, true, "5.00", "355.00", "0.00")]
        [InlineData(false, false, true, "0.00", "350.00", "0.00")]
        [InlineData(true, true, false, "0.00", "350.00", "10.00")]
        public void EachBucketAndExchangeSwitchGiveTheirOwnExchangeSubtotalAndTax(bool tax, bool exchange, bool exchangeOn, string exchangeAmount, string subtotal, string taxAmount)
        {
            SiteClient client = site.SignInWithTrial();
            WebPage form = site.OpenQuoteForm(client, SiteFixture.TestOpportunityID);
            // Clearing the form-wide exchange box posts back through the box itself, so the form
            // reloads with it off; the last data row shows that a row's exchange flag then adds
            // nothing.
            if (!exchangeOn) form = client.PostBack(form, new Dictionary<string, string> { { "CheckBox_includeForeignExchange", null } }, target: "CheckBox_includeForeignExchange");
            // The first product (100) takes the flags; 200 and 50 are neither taxed nor exchanged. An empty shipping field counts as 0.
            WebPage done = Calculate(client, form, new[] { tax, false, false }, new[] { exchange, false, false }, "");
            Assert.Equal(exchangeAmount, done.Field("TextBox_exchangeRate"));
            Assert.Equal(subtotal, done.Field("TextBox_Subtotal"));
            Assert.Equal(taxAmount, done.Field("TextBox_TaxAmount"));
        }

        [Fact]
        public void ChoosingAnotherContactShowsItsDetailsAndSellsToIt()
        {
            SiteClient client = site.SignInWithTrial();
            WebPage form = site.OpenQuoteForm(client);
            // Posting with the drop-down as target mimics its auto postback, so the page reloads
            // with that contact's email and phone.
            form = client.PostBack(form, new Dictionary<string, string> { { "DropDownList_ContactName", "c0000000-0000-0000-0000-000000000004" } }, target: "DropDownList_ContactName");
            Assert.Equal("c0000000-0000-0000-0000-000000000004", form.Field("DropDownList_ContactName"));
            Assert.Equal("bob.nguyen@northwind.example", form.Field("TextBox_email"));
            Assert.Equal("604-555-0177", form.Field("TextBox_phone"));
            // A calculate round trip must keep the chosen contact, and the PDF afterwards must
            // name that contact under Sold To.
            form = client.PostBack(form, button: "Button_Calculate");
            Assert.Equal("c0000000-0000-0000-0000-000000000004", form.Field("DropDownList_ContactName"));
            string pdf = PdfText(client.PostBack(form, new Dictionary<string, string> { { "CheckBox_tSave", "on" } }, button: "btnPreview"));
            Assert.Matches(new Regex(@"Sold To[\s\S]*Bob Nguyen"), pdf);
        }

        [Fact]
        public void AContactWithoutAPhoneOpensAndIsChosenWithAnEmptyPhone()
        {
            SiteClient client = site.SignInWithTrial();
            WebPage form = site.OpenQuoteForm(client, SiteFixture.TestOpportunityID);
            Assert.Equal("", form.Field("TextBox_phone"));
            // A contact with a phone is chosen first, so the next switch proves the box is cleared
            // rather than merely left empty.
            form = client.PostBack(form, new Dictionary<string, string> { { "DropDownList_ContactName", "c0000000-0000-0000-0000-000000000003" } }, target: "DropDownList_ContactName");
            form = client.PostBack(form, new Dictionary<string, string> { { "DropDownList_ContactName", SiteFixture.NoPhoneContactID } }, target: "DropDownList_ContactName");
            Assert.Equal("dana@harbour.example", form.Field("TextBox_email"));
            Assert.Equal("", form.Field("TextBox_phone"));
        }

        [Fact]
        public void TaxRowsAreEditedDeletedAndToggledWithTheirCheckboxesKept()
        {
            SiteClient client = site.SignInWithTrial();
            WebPage form = site.OpenQuoteForm(client);
            form = client.PostBack(form, button: "Button_Calculate");
            Assert.Equal(new[] { true, true }, Ticks(form, "Enabled"));
            // Edit$1 puts row index 1 (PST) in edit mode; with the GridView naming pattern, that
            // row's controls carry the ctl03 prefix.
            form = client.PostBack(form, target: "dgvTaxes", argument: "Edit$1");
            // The alternation accepts the name attribute before or after the type; the two
            // matches, in page order, are the name box and the value box.
            List<string> boxes = Regex.Matches(form.Html, @"name=""(dgvTaxes\$ctl03\$[^""]+)"" type=""text""|type=""text""[^>]*name=""(dgvTaxes\$ctl03\$[^""]+)""")
                .Cast<Match>().Select(m => m.Groups[1].Success ? m.Groups[1].Value : m.Groups[2].Value).ToList();
            Assert.Equal(2, boxes.Count);
            // Cancel ends edit mode with the names unchanged, so row 1 is put back in edit mode
            // before the update.
            WebPage cancelled = client.PostBack(form, target: "dgvTaxes", argument: "Cancel$1");
            Assert.Equal(new[] { "GST", "PST" }, TaxNames(cancelled));
            form = client.PostBack(cancelled, target: "dgvTaxes", argument: "Edit$1");
            form = client.PostBack(form, new Dictionary<string, string> { { boxes[0], "HST" }, { boxes[1], "13" } }, target: "dgvTaxes", argument: "Update$1");
            Assert.Equal(new[] { "GST", "HST" }, TaxNames(form));
            Assert.Contains(">13<", form.Html);
            // Select$0 marks GST, and btnAdd then turns its Enabled box off, leaving HST on.
            form = client.PostBack(form, target: "dgvTaxes", argument: "Select$0");
            form = client.PostBack(form, button: "btnAdd");
            Assert.Equal(new[] { false, true }, Ticks(form, "Enabled"));
            // Deleting row 0 removes GST; the remaining HST must keep its own tick rather than
            // take the deleted row's cleared one.
            form = client.PostBack(form, target: "dgvTaxes", argument: "Delete$0");
            Assert.Equal(new[] { "HST" }, TaxNames(form));
            Assert.Equal(new[] { true }, Ticks(form, "Enabled"));
        }

        [Fact]
        public void PreviewDownloadsThePdfAndWritesNoHistory()
        {
            SiteClient client = site.SignInWithTrial();
            WebPage form = site.OpenQuoteForm(client);
            // With save ticked, Preview answers with the PDF itself instead of a page.
            WebPage pdf = client.PostBack(form, new Dictionary<string, string> { { "CheckBox_tSave", "on" } }, button: "btnPreview");
            Assert.Equal("application/pdf", pdf.ContentType);
            string text = PdfText(pdf);
            foreach (string part in new[] { "Quote#: QT_0005", "Standing Desk", "Ergonomic Chair", "Monitor Arm", "1484.97", "Sold To", "Ship To", "Alice Martin", "400 Harbour Road", "Page 1 of 1" })
                Assert.Contains(part, text);
            // Unlike Save, a preview must add no Attachment history to the opportunity.
            Assert.DoesNotContain("<td>Attachment</td>", client.Get(site.OpportunityUrl).Html);
        }

        [Fact]
        public void AQuoteNumberWithSlashesStillGivesItsPdf()
        {
            SiteClient client = site.SignInWithTrial();
            WebPage form = site.OpenQuoteForm(client);
            WebPage pdf = client.PostBack(form, new Dictionary<string, string> { { "CheckBox_tSave", "on" }, { "TextBox_QuoteNumber", "QT/2026/5" } }, button: "btnPreview");
            Assert.Equal("application/pdf", pdf.ContentType);
            Assert.Contains("Quote#: QT/2026/5", PdfText(pdf));
        }

        [Fact]
        public void APdfSellsToTheContactsWholeAddressWhenTheUserLacksAPart()
        {
            // sam has no Address 2, Alice has "Unit 5": it stands under Sold To and Ship To.
            SiteClient client = site.SignInWithTrial("sam");
            WebPage form = site.OpenQuoteForm(client);
            string pdf = PdfText(client.PostBack(form, new Dictionary<string, string> { { "CheckBox_tSave", "on" } }, button: "btnPreview"));
            Assert.Equal(2, Regex.Matches(pdf, "Unit 5").Count);
        }

        [Fact]
        public void SaveWritesTheQuoteToTheOpportunityAndItsHistoriesAndReopensIt()
        {
            SiteClient client = site.SignInWithTrial();
            WebPage form = site.OpenQuoteForm(client);
            // Select$1 then btnAdd turns PST off, so only GST is saved, as "GST;".
            form = client.PostBack(form, target: "dgvTaxes", argument: "Select$1");
            form = client.PostBack(form, button: "btnAdd");
            var changes = new Dictionary<string, string> { { "TextBox_currency", "Euro" }, { "TextBox_shipping", "12.5" } };
            // RowBoxes gives post names in row order: row 1 loses Tax Included, row 0 gains
            // exchange and row 2 gains deposit override.
            changes[RowBoxes(form, "Tax Included")[1]] = null;
            changes[RowBoxes(form, "Apply Foreign Exchange")[0]] = "on";
            changes[RowBoxes(form, "Deposit Override")[2]] = "on";
            WebPage saved = client.PostBack(form, changes, button: "Button_saveQuote");
            Assert.Equal("QT_0005", saved.Field("TextBox_QuoteNumber"));

            string view = client.Get(site.OpportunityUrl).Html;
            // Each cell is looked up in the opportunity view's HTML; for the Attachment row, only
            // the start of the file name, Quote_QT_0005_, is matched.
            foreach (string cell in new[] { "<th>Quote Number</th><td>QT_0005</td>", "<th>Applicable Taxes</th><td>GST;</td>", "<th>Quote Currency</th><td>Euro</td>", "<th>Shipping Cost</th><td>12.5</td>",
                "<td>Attachment</td><td>Northwind Office Fit-out</td><td>Quote created</td><td>Quote_QT_0005_", "<td>Quote Sent</td><td>Northwind Office Fit-out: QT_0005</td>" })
                Assert.Contains(cell, view);
            // The tempered part (?:(?!</tr>).)* keeps each match inside one row. The three cells
            // are that row's Tax Included, Apply Foreign Exchange and Deposit Override, in that
            // order.
            foreach (string flags in new[] { "Standing Desk(?:(?!</tr>).)*<td>True</td><td>True</td><td>False</td></tr>", "Ergonomic Chair(?:(?!</tr>).)*<td>False</td><td>False</td><td>False</td></tr>", "Monitor Arm(?:(?!</tr>).)*<td>True</td><td>False</td><td>True</td></tr>" })
                Assert.Matches(new Regex("<tr><td>" + flags), view);
            // Only the yyyy-MM-dd format is checked, since the value depends on the day the test
            // runs.
            Assert.Matches(new Regex(@"<th>Deposit Required</th><td>\d{4}-\d\d-\d\d</td>"), view);

            // Getting the form again on the same session reopens the quote that was just saved.
            WebPage reopened = client.Get(site.PluginUrl + "WebForm_ProductQuote.aspx");
            Assert.Equal("QT_0005", reopened.Field("TextBox_QuoteNumber"));
            Assert.Equal("Euro", reopened.Field("TextBox_currency"));
            Assert.Equal(new[] { true, false }, Ticks(reopened, "Enabled"));
            Assert.Equal(new[] { true, false, true }, Ticks(reopened, "Tax Included"));
            Assert.Equal(new[] { true, false, false }, Ticks(reopened, "Apply Foreign Exchange"));
        }

        [Fact]
        public void DownloadHandlerAnswersEmptyWithNothingStored()
        {
            SiteClient client = site.SignInWithTrial();
            WebPage nothing = client.Get(site.PluginUrl + "FileDownLoad.ashx");
            // With nothing stored for the session, the handler answers with an empty body.
            Assert.Empty(nothing.Body);
        }

        private static WebPage Calculate(SiteClient client, WebPage form, bool[] tax, bool[] exchange, string shipping)
        {
            // Fixed rates for every calculation: 5% exchange, 10% tax and 10% deposit, with
            // shipping chosen by the caller.
            var changes = new Dictionary<string, string> { { "TextBox_exchangePercent", "5" }, { "TextBox_taxRate", "10" }, { "TextBox_shipping", shipping }, { "TextBox_depositR", "10" } };
            // Both lists come from the same page, so index i names the same product row in each.
            List<string> taxBoxes = RowBoxes(form, "Tax Included"), exchangeBoxes = RowBoxes(form, "Apply Foreign Exchange");
            for (int i = 0; i < tax.Length; i++)
            {
                // null posts a box as unticked, and only as many rows as the flag arrays hold are
                // set.
                changes[taxBoxes[i]] = tax[i] ? "on" : null;
                changes[exchangeBoxes[i]] = exchange[i] ? "on" : null;
            }
            return client.PostBack(form, changes, button: "Button_Calculate");
        }

        /// <summary>The post names of a checkbox column's boxes, row by row.</summary>
        private static List<string> RowBoxes(WebPage page, string column)
        {
            // Matches post names whose last $-separated part is the column text, e.g. one ending
            // in "$Tax Included"; the column is put into the pattern as is.
            return Regex.Matches(page.Html, @"name=""([^""]*\$" + column + @")""").Cast<Match>().Select(m => m.Groups[1].Value).ToList();
        }

        private static bool[] Ticks(WebPage page, string column)
        {
            // A box counts as ticked when its whole tag contains "checked", and the result follows
            // row order.
            return Regex.Matches(page.Html, @"<input[^>]*name=""[^""]*\$" + column + @"""[^>]*>").Cast<Match>().Select(m => m.Value.Contains("checked")).ToArray();
        }

        private static string[] TaxNames(WebPage page)
        {
            // The lazy match stops at the grid's own closing table tag.
            string grid = Regex.Match(page.Html, @"<table[^>]*id=""dgvTaxes""[\s\S]*?</table>").Value;
            // In each row, the first cell's content is skipped and the plain text of the second
            // cell is taken. Header rows made of th cells do not match, and neither does a second
            // cell holding markup.
            return Regex.Matches(grid, @"<tr[^>]*>\s*<td>(?:(?!</tr>)[\s\S])*?</td><td[^>]*>([^<]+)</td>").Cast<Match>().Select(m => m.Groups[1].Value).ToArray();
        }

        private static string PdfText(WebPage pdf)
        {
            Assert.Equal("application/pdf", pdf.ContentType);
            // -layout keeps the text's columns, and "-" sends it to standard output, which Tool
            // returns.
            return SettingsTests.Tool("pdftotext", "-layout {0} -", pdf.Body);
        }
    }
}
