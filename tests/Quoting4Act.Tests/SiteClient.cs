/*
 * Fetches pages of the site and posts their forms back the way a browser would, keeping one
 * session per SiteClient through its cookie container. Get and PostBack both end in Read, which
 * turns a successful response into a WebPage and throws on any other status. PostBack starts from
 * the page's own scraped fields, applies the changes keyed by control ID, and resolves each ID to
 * its full post name through NameOf. It then adds the event target, event argument and clicked
 * button, and posts to the form's action.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text.RegularExpressions;
using System.Web;

namespace Quoting4Act.Tests
{
    /// <summary>A page as a browser got it: its address, content type and body.</summary>
    public class WebPage
    {
        public Uri Url;
        public string ContentType;
        public string ContentDisposition;
        public byte[] Body;
        /// <summary>
        /// Decodes the whole body again on every access; the response's charset header is not
        /// consulted.
        /// </summary>
        public string Html { get { return System.Text.Encoding.UTF8.GetString(Body); } }

        /// <summary>The form's fields as a browser would post them (ticked boxes, selected options).</summary>
        public List<KeyValuePair<string, string>> Fields(bool withDisabled = false)
        {
            var fields = new List<KeyValuePair<string, string>>();
            // The lazy .*? with Singleline stops each textarea or select at its first closing tag,
            // even across line breaks.
            foreach (Match m in Regex.Matches(Html, @"<input\b[^>]*>|<textarea\b[^>]*>.*?</textarea>|<select\b[^>]*>.*?</select>", RegexOptions.Singleline | RegexOptions.IgnoreCase))
            {
                string tag = m.Value;
                string name = Attr(tag, "name");
                // Only the opening tag is tested for disabled, so a disabled option does not drop
                // its select; Field passes true to read disabled controls too.
                if (name == null || !withDisabled && Regex.IsMatch(tag, @"^<\w+[^>]*\sdisabled\b", RegexOptions.IgnoreCase)) continue;
                if (tag.StartsWith("<textarea", StringComparison.OrdinalIgnoreCase))
                    fields.Add(Pair(name, Regex.Match(tag, @">(.*)</textarea>", RegexOptions.Singleline).Groups[1].Value.TrimStart('\r', '\n')));
                else if (tag.StartsWith("<select", StringComparison.OrdinalIgnoreCase))
                {
                    MatchCollection options = Regex.Matches(tag, @"<option\b[^>]*>", RegexOptions.IgnoreCase);
                    // Picks the first option whose tag contains "selected" anywhere, else the
                    // first option; a select without options adds nothing.
                    Match selected = options.Cast<Match>().FirstOrDefault(o => o.Value.Contains("selected")) ?? options.Cast<Match>().FirstOrDefault();
                    if (selected != null) fields.Add(Pair(name, Attr(selected.Value, "value") ?? ""));
                }
                else
                {
                    string type = (Attr(tag, "type") ?? "text").ToLowerInvariant();
                    // These types are never posted here; PostBack adds the clicked button itself.
                    if (type == "submit" || type == "button" || type == "image" || type == "file") continue;
                    if ((type == "checkbox" || type == "radio") && !Regex.IsMatch(tag, @"\schecked\b", RegexOptions.IgnoreCase)) continue;
                    // A ticked checkbox without a value posts "on"; unticked boxes and radios are
                    // skipped.
                    fields.Add(Pair(name, Attr(tag, "value") ?? (type == "checkbox" ? "on" : "")));
                }
            }
            return fields;
        }

        /// <summary>The value of the field whose name ends with the given control ID.</summary>
        public string Field(string id)
        {
            // For example, id "txtQty" matches "txtQty" or "ctl00$Main$txtQty"; the first in page
            // order wins, and null comes back when none matches.
            return Fields(true).Where(f => f.Key == id || f.Key.EndsWith("$" + id)).Select(f => f.Value).FirstOrDefault();
        }

        /// <summary>The full post name of the control whose name ends with the given ID.</summary>
        public string NameOf(string id)
        {
            // Scans every double-quoted name attribute in the page, not only form controls, and
            // decodes entities in the match.
            Match m = Regex.Matches(Html, @"name=""([^""]*)""").Cast<Match>().FirstOrDefault(x => x.Groups[1].Value == id || x.Groups[1].Value.EndsWith("$" + id));
            if (m == null) throw new ArgumentException("No control " + id + " in " + Url);
            return HttpUtility.HtmlDecode(m.Groups[1].Value);
        }

        internal static string Attr(string tag, string name)
        {
            // Requires whitespace before the attribute name, so "name" does not match inside
            // "data-name"; unquoted values give null.
            Match m = Regex.Match(tag, @"\s" + name + @"\s*=\s*(""([^""]*)""|'([^']*)')", RegexOptions.IgnoreCase);
            return m.Success ? HttpUtility.HtmlDecode(m.Groups[2].Success ? m.Groups[2].Value : m.Groups[3].Value) : null;
        }

        private static KeyValuePair<string, string> Pair(string k, string v) { return new KeyValuePair<string, string>(k, HttpUtility.HtmlDecode(v)); }
    }

    /// <summary>An HTTP client that keeps its cookies (its session) and posts pages back.</summary>
    public class SiteClient : IDisposable
    {
        /// <summary>
        /// The cookie container carries the session cookie from each response to the next request.
        /// </summary>
        private readonly HttpClient http = new HttpClient(new HttpClientHandler { CookieContainer = new CookieContainer() }) { Timeout = TimeSpan.FromMinutes(3) };

        public WebPage Get(string url) { return Read(http.GetAsync(url).Result); }

        /// <summary>
        /// Posts the page's form back to its own address with the page's fields, changed by
        /// <paramref name="changes"/> (keys are control IDs; a null value removes the field, as an
        /// unticked box), as a click on <paramref name="button"/> or an event of <paramref name="target"/>.
        /// </summary>
        public WebPage PostBack(WebPage page, IDictionary<string, string> changes = null, string button = null, string target = null, string argument = "",
            string fileField = null, string fileName = null, byte[] file = null)
        {
            // Disabled controls are left out, as a browser leaves them out.
            List<KeyValuePair<string, string>> fields = page.Fields();
            foreach (var change in changes ?? new Dictionary<string, string>())
            {
                string name = Resolve(page, change.Key);
                // Removing every entry of that name makes the change replace the field rather than
                // add a duplicate.
                fields.RemoveAll(f => f.Key == name);
                if (change.Value != null) fields.Add(new KeyValuePair<string, string>(name, change.Value));
            }
            // Removes the page's own hidden copies, so exactly one pair is posted; an empty target
            // makes a plain submit.
            fields.RemoveAll(f => f.Key == "__EVENTTARGET" || f.Key == "__EVENTARGUMENT");
            fields.Add(new KeyValuePair<string, string>("__EVENTTARGET", target == null ? "" : Resolve(page, target)));
            fields.Add(new KeyValuePair<string, string>("__EVENTARGUMENT", argument));
            // Any non-empty value is enough for the clicked button's name to appear in the post.
            if (button != null) fields.Add(new KeyValuePair<string, string>(page.NameOf(button), "x"));
            Match action = Regex.Match(page.Html, @"<form\b[^>]*\saction=""([^""]*)""", RegexOptions.IgnoreCase);
            // A relative action resolves against the page's address; with no action, the post goes
            // to the page's own address.
            Uri to = action.Success ? new Uri(page.Url, HttpUtility.HtmlDecode(action.Groups[1].Value)) : page.Url;
            HttpContent content;
            if (fileField != null)
            {
                var multipart = new MultipartFormDataContent();
                foreach (var f in fields) multipart.Add(new StringContent(f.Value), "\"" + f.Key + "\"");
                var bytes = new ByteArrayContent(file);
                bytes.Headers.ContentType = new System.Net.Http.Headers.MediaTypeHeaderValue("application/octet-stream");
                // file must be set whenever fileField is, since ByteArrayContent rejects null.
                multipart.Add(bytes, "\"" + page.NameOf(fileField) + "\"", "\"" + fileName + "\"");
                content = multipart;
            }
            else content = new FormUrlEncodedContent(fields);
            return Read(http.PostAsync(to, content).Result);
        }

        private static string Resolve(WebPage page, string id)
        {
            // A control without a form field of its own (a grid) posts back under its ID.
            return id.Contains("$") || id.StartsWith("__") || !page.Html.Contains("$" + id + "\"") && !page.Html.Contains("name=\"" + id + "\"") ? id : page.NameOf(id);
        }

        private static WebPage Read(HttpResponseMessage response)
        {
            if (!response.IsSuccessStatusCode)
                throw new HttpRequestException((int)response.StatusCode + " " + response.RequestMessage.RequestUri + "\n" + response.Content.ReadAsStringAsync().Result);
            return new WebPage
            {
                Url = response.RequestMessage.RequestUri,
                ContentType = response.Content.Headers.ContentType == null ? "" : response.Content.Headers.ContentType.MediaType,
                ContentDisposition = response.Content.Headers.ContentDisposition == null ? "" : response.Content.Headers.ContentDisposition.ToString(),
                Body = response.Content.ReadAsByteArrayAsync().Result
            };
        }

        public void Dispose() { http.Dispose(); }
    }
}
