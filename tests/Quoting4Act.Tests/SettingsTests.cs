/*
 * Tests the document settings page for the User constant's user. It covers first-use defaults;
 * saving fonts, texts and colours; the logo upload and its image handler; tax type editing; colour
 * validation; and cancel. Tests read the user's QuoteConfig.json directly, and many check the
 * effect in the quote PDF through poppler tools run by Tool. FirstUse deletes the user's folder so
 * a test starts with no config. Named and Grid let link-style controls be posted as targets, and D
 * builds post data from name and value pairs.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using Xunit;

namespace Quoting4Act.Tests
{
    /// <summary>J10 to J13: the document settings page, its logo handler, and what the quote form reads back.</summary>
    [Collection("Site")]
    public class SettingsTests
    {
        /// <summary>
        /// Invalid is the validators' error text, matched at the start of their span's content.
        /// </summary>
        private const string User = "sam", Invalid = "Enter R,G,B";
        private readonly SiteFixture site;
        public SettingsTests(SiteFixture site) { this.site = site; }

        private string Folder { get { return Path.Combine(site.Home, ".config", "Act4Quote.Config", "DemoDatabase", User); } }
        /// <summary>
        /// Read fresh on each access, so a test can compare the file before and after a post.
        /// </summary>
        private string Config { get { return File.ReadAllText(Path.Combine(Folder, "QuoteConfig.json")); } }
        private WebPage Open(SiteClient client) { return client.Get(site.PluginUrl + "SettingsForm.aspx"); }
        /// <summary>
        /// Deletes the whole folder, logo included, so the next page load takes the first-use path.
        /// </summary>
        private void FirstUse() { if (Directory.Exists(Folder)) Directory.Delete(Folder, true); }

        [Fact]
        public void FirstUseOpensWithTheDefaultsAndCreatesTheConfig()
        {
            FirstUse();
            WebPage page = Open(site.SignInWithTrial(User));
            // The default prefix is today's date plus an underscore, so it is built the same way
            // here.
            string prefix = DateTime.Now.ToString("yyyy-MM-dd") + "_";
            Assert.Equal(prefix, page.Field("Text_surffix"));
            Assert.Equal("255,255,255", page.Field("Textbox_ColorCode"));
            Assert.Equal("0,0,0", page.Field("Textbox_textColorCode"));
            Assert.Contains(">Edit</a>", page.Html);
            // The first open writes the config, with that prefix as quoteProffix.
            Assert.Contains("\"quoteProffix\":\"" + prefix + "\"", Config);
            // Both font lists hold every installed family and both size lists the same eight
            // sizes; concatenating checks title and table lists in one assertion.
            string[] fonts = System.Drawing.FontFamily.Families.Select(f => f.Name).ToArray(), sizes = { "6", "7", "8", "9", "10", "11", "12", "14" };
            Assert.Equal(fonts.Concat(fonts), Options(page, "titlefont").Concat(Options(page, "table_font")));
            Assert.Equal(sizes.Concat(sizes), Options(page, "titalfontSize").Concat(Options(page, "tablefontSize")));
        }

        [Fact]
        public void SavedSettingsLoadBackAndShapeTheQuotePdf()
        {
            FirstUse();
            SiteClient client = site.SignInWithTrial(User);
            string[] typed = { "Text_footer", "Footer J10", "Text_Disclaimer", "Disclaimer J10", "Textbox_EmailBody", "Body J10",
                "Text_surffix", "J10-", "SalesTxNumber_Text", "TAXNO-J10" };
            WebPage page = Open(client);
            string[][] lists = { new[] { "DropDownList_titlefont", "DejaVu Sans Mono", "titleFont" }, new[] { "DropDownList_titalfontSize", "12", "titlefontSize" },
                new[] { "DropDownList_table_font", "DejaVu Sans", "tableFont" }, new[] { "DropDownList_tablefontSize", "8", "tablefontSize" } };
            foreach (string[] list in lists)   // each list saves on its own change; the texts typed first stay
            {
                // list[0] is the drop-down, list[1] its value and list[2] its JSON key; only the
                // first post also carries the typed texts.
                page = client.PostBack(page, D(list.Take(2).Concat(list == lists[0] ? typed : new string[0]).ToArray()), target: list[0]);
                // The value may be quoted or not: for example, "titlefontSize":12, is matched as
                // well as "titleFont":"…".
                Assert.Matches("\"" + list[2] + "\":\"?" + list[1] + "[\",]", Config);
            }
            // The colour goes in with the save button; each list has already been saved by its own
            // change.
            client.PostBack(page, D("Textbox_ColorCode", "255,128,0"), button: "btn_save");

            page = Open(client);
            // Reopening must show every typed text and list value from the saved config.
            foreach (var t in D(typed)) Assert.Equal(t.Value, page.Field(t.Key));
            foreach (string[] list in lists) Assert.Equal(list[1], page.Field(list[0]));

            // The saved prefix starts the next quote number.
            Assert.StartsWith("J10-", site.OpenQuoteForm(client, SiteFixture.TestOpportunityID).Field("TextBox_QuoteNumber"));
            byte[] pdf = Pdf(client);
            // pdffonts lists the fonts in the PDF, so the chosen title and table fonts must appear
            // there.
            string text = Tool("pdftotext", "-layout {0} -", pdf), fonts = Tool("pdffonts", "{0}", pdf);
            foreach (string expected in new[] { "Footer J10", "Disclaimer J10", "TAXNO-J10" }) Assert.Contains(expected, text);
            Assert.Contains("DejaVu Sans Mono", fonts);   // title
            Assert.Contains("DejaVu Sans,", fonts);       // table (DejaVu Serif stands in for the default)
            Assert.DoesNotContain("DejaVu Serif", fonts);
            Assert.True(HasColour(pdf, 255, 128, 0), "header colour in the PDF");
        }

        [Fact]
        public void LogoIsStoredShownAsPngAndPlacedInThePdf()
        {
            SiteClient client = site.SignInWithTrial(User);
            Assert.Empty(client.Get(site.PluginUrl + "ImageHandler.ashx").Body);   // no stored path yet
            byte[] png = Convert.FromBase64String("iVBORw0KGgoAAAANSUhEUgAAACgAAAAeCAIAAADRv8uKAAAAPklEQVR42mMQsTmBB/2qYMCDKNHLMGrxqMWjFo9aTLbFtDMav95Ri0ctHrV41GLyLR6tJEYtHrV41OIhZzEA+1/zvCbXMssAAAAASUVORK5CYII=");
            // The logo is sent as a multipart file field with the save post and must be stored in
            // the user's folder under its uploaded name.
            client.PostBack(Open(client), button: "btn_save", fileField: "file_load_img", fileName: "logo-j11.png", file: png);
            Assert.Equal(png, File.ReadAllBytes(Path.Combine(Folder, "logo-j11.png")));

            // The page shows the stored logo through the image handler, which is named by the img
            // query value.
            string src = Regex.Match(Open(client).Html, "<img id=\"img_box\" src=\"([^\"]*)\"").Groups[1].Value;
            Assert.Equal("ImageHandler.ashx?img=logo-j11.png", src);
            WebPage image = client.Get(site.PluginUrl + src);
            Assert.Equal("image/png", image.ContentType);
            // The first 24 bytes are the PNG signature and the IHDR chunk's start, up to and
            // including width and height.
            Assert.Equal(png.Take(24), image.Body.Take(24));   // a PNG of 40 x 30
            // Placed at its own aspect ratio: the same x and y resolution.
            Assert.Matches(@"\n\s*1\s+0\s+image\s+40\s+30\s+(?:\S+\s+){7}(\d+)\s+\1\s", Tool("pdfimages", "-list {0}", Pdf(client)));
        }

        [Fact]
        public void TaxTypesAreEditedSavedWithoutBlankNamesAndListedInTheQuoteForm()
        {
            FirstUse();
            SiteClient client = site.SignInWithTrial(User);
            WebPage page = client.PostBack(Open(client), button: "btnAdd");   // rows 0 (a new config's blank row) and 1
            // Row 1 is put in edit mode, its boxes are found by title, and its Update link is
            // posted.
            page = Update(client, Grid(client, page, "Edit$1"), "J12 Tax", "6.5");
            // A third row is added and filled only so that it can be deleted.
            page = Update(client, Grid(client, client.PostBack(page, button: "btnAdd"), "Edit$2"), "Gone", "1");
            // Editing then cancelling row 1 must leave no edit box titled Tax Type.
            page = Grid(client, Grid(client, page, "Edit$1"), "Cancel$1");
            Assert.DoesNotContain("title=\"Tax Type\"", page.Html);
            page = Grid(client, page, "Delete$2");
            Assert.DoesNotContain("Gone", page.Html);
            client.PostBack(page, button: "btn_save");
            // Only the named tax is saved: the blank row 0 is dropped and the deleted row is gone.
            Assert.Contains("\"TaxTypes\":{\"J12 Tax\":6.5}", Config);

            WebPage quote = site.OpenQuoteForm(client, SiteFixture.TestOpportunityID);
            Assert.Matches(@">J12 Tax</td><td[^>]*>6\.5</td>", quote.Html);
            // Settings opened from the quote form keep their own tax table: the quote still saves.
            quote = client.PostBack(Named(quote, "LinkButton_setting"), target: "LinkButton_setting");
            Assert.Contains("SettingsForm.aspx", quote.Html);
            // The settings page is loaded in the same session between the two quote posts, and the
            // save that follows must still go through.
            Open(client);
            client.PostBack(quote, button: "Button_saveQuote");
        }

        /// <summary>
        /// Each row gives the box to change, the code, whether it must pass and an optional value
        /// for the other box; the second row sets the other box invalid while this one passes.
        /// </summary>
        [Theory]
        [InlineData("Textbox_ColorCode", "0,128,255", true, null)]
        [InlineData("Textbox_textColorCode", "0,128,255", true, "a,b,c")]   // each box has its own validator
        [InlineData("Textbox_ColorCode", "300,0,0", false, null)]
        [InlineData("Textbox_ColorCode", "1,2", false, null)]
        [InlineData("Textbox_ColorCode", "a,b,c", false, null)]
        [InlineData("Textbox_textColorCode", "300,0,0", false, null)]
        public void ColourCodesAreValidatedBeforeTheyArePreviewedOrSaved(string box, string code, bool accepted, string other)
        {
            SiteClient client = site.SignInWithTrial(User);
            WebPage page = Open(client);
            string config = Config;
            bool header = box == "Textbox_ColorCode";
            // Posting with the changed box as target mimics its auto postback; when other is null,
            // D leaves the other box out.
            WebPage after = client.PostBack(page, D(box, code, header ? "Textbox_textColorCode" : "Textbox_ColorCode", other), target: box);
            Assert.Equal(!accepted, Regex.IsMatch(after.Html, "<span id=\"" + (header ? "Validator_ColorCode" : "CustomValidator1") + "\"[^>]*>" + Invalid));
            if (accepted)
            {
                Assert.Equal(code, after.Field(box));
                // 0,128,255 in hex is #0080FF; the header colour previews as a background and the
                // text colour as a font colour.
                Assert.Contains(header ? "background-color:#0080FF" : ";color:#0080FF;", Previews(after));
                Assert.Contains((header ? "\"colorCode\":\"" : "\"fontColorCode\":\"") + code + "\"", Config);
            }
            else
            {
                // A rejected code changes nothing: the box keeps its old value, the previews stay
                // the same and the config file is untouched.
                Assert.Equal(page.Field(box), after.Field(box));
                Assert.Equal(Previews(page), Previews(after));
                Assert.Equal(config, Config);
            }
        }

        [Fact]
        public void CancelClosesTheWindow()
        {
            SiteClient client = site.SignInWithTrial(User);
            Assert.Contains("window.close();", client.PostBack(Open(client), button: "button2").Html);
        }

        private static Dictionary<string, string> D(params string[] pairs)
        {
            var d = new Dictionary<string, string>();
            // Pairs run name, value, name, value, and a pair whose value is null is left out; an
            // odd-length array throws on the last index.
            for (int i = 0; i < pairs.Length; i += 2) if (pairs[i + 1] != null) d.Add(pairs[i], pairs[i + 1]);
            return d;
        }

        private byte[] Pdf(SiteClient client)
        {
            // Opens the quote form on the test opportunity and previews it with save ticked,
            // returning the PDF bytes.
            WebPage pdf = client.PostBack(site.OpenQuoteForm(client, SiteFixture.TestOpportunityID), D("CheckBox_tSave", "on"), button: "btnPreview");
            Assert.Equal("application/pdf", pdf.ContentType);
            return pdf.Body;
        }

        private static string[] Options(WebPage page, string id)
        {
            // Singleline lets .*? run across lines up to the first closing select tag.
            string select = Regex.Match(page.Html, "<select name=\"DropDownList_" + id + "\".*?</select>", RegexOptions.Singleline).Value;
            return Regex.Matches(select, "value=\"([^\"]*)\"").Cast<Match>().Select(m => m.Groups[1].Value).ToArray();
        }

        /// <summary>
        /// Joins the tags of the two preview boxes, so a style change in either one shows as a
        /// difference.
        /// </summary>
        private static string Previews(WebPage page) { return string.Concat(Regex.Matches(page.Html, "<input[^>]*id=\"Textbox_(text)?Color\"[^>]*>").Cast<Match>()); }

        /// <summary>The page naming a control that posts back through a link, for PostBack's target.</summary>
        private static WebPage Named(WebPage page, string id)
        {
            // Builds a new page with an element carrying the name appended; Url is kept so the
            // post goes back to the same page.
            return new WebPage { Url = page.Url, Body = Encoding.UTF8.GetBytes(page.Html + "<i name=\"" + id + "\"></i>") };
        }

        private static WebPage Grid(SiteClient client, WebPage page, string command)
        {
            // Grid commands are posted to the dgvTaxes target with arguments such as Edit$1,
            // Cancel$1 or Delete$2.
            return client.PostBack(Named(page, "dgvTaxes"), target: "dgvTaxes", argument: command);
        }

        private static WebPage Update(SiteClient client, WebPage page, string name, string value)
        {
            // Finds an edit box by its title attribute, e.g. Tax Type or Tax Value.
            Func<string, string> box = title => Regex.Match(page.Html, "name=\"([^\"]*)\" title=\"" + title + "\"").Groups[1].Value;
            // The Update link's target is read from its HTML-encoded __doPostBack call, where
            // &#39; encodes the quote character.
            string update = Regex.Match(page.Html, @"__doPostBack\(&#39;(dgvTaxes\$[^&]*)&#39;,&#39;&#39;\)"">Update").Groups[1].Value;
            return client.PostBack(page, D(box("Tax Type"), name, box("Tax Value"), value), target: update);
        }

        /// <summary>Runs a poppler tool on the PDF written to a temporary file ({0} in the arguments).</summary>
        internal static string Tool(string exe, string args, byte[] pdf, string file = null)
        {
            // With no file given, a temp file is used; either way the file is deleted once the
            // tool has exited.
            File.WriteAllBytes(file = file ?? Path.GetTempFileName(), pdf);
            // Output is read to the end before WaitForExit, so a full output pipe cannot stall the
            // tool.
            using (Process p = Process.Start(new ProcessStartInfo(exe, string.Format(args, file)) { UseShellExecute = false, RedirectStandardOutput = true }))
                try { return p.StandardOutput.ReadToEnd(); } finally { p.WaitForExit(); File.Delete(file); }
        }

        private static bool HasColour(byte[] pdf, byte r, byte g, byte b)
        {
            string file = Path.GetTempFileName();
            // Renders the PDF at 15 dpi as one image; pdftoppm adds .ppm to the output root, which
            // is why the code reads file + ".ppm".
            Tool("pdftoppm", "-r 15 -singlefile {0} {0}", pdf, file);
            byte[] ppm = File.ReadAllBytes(file + ".ppm");
            File.Delete(file + ".ppm");
            int i = 0;
            // Each IndexOf starts just after the previous newline, so after three passes i points
            // at the first pixel byte.
            for (int n = 0; n < 3; n++) i = Array.IndexOf(ppm, (byte)'\n', i) + 1;   // past "P6\nW H\n255\n"
            // Pixels are RGB byte triples, and the first exact match returns true, so a single
            // pixel of the colour is enough.
            for (; i + 2 < ppm.Length; i += 3) if (ppm[i] == r && ppm[i + 1] == g && ppm[i + 2] == b) return true;
            return false;
        }
    }
}
