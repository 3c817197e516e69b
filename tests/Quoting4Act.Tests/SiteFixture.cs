using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Quoting4Act.Tests
{
    /// <summary>
    /// Starts the site as the README's start command does (stubs/ActWebHost/serve.sh) on a free
    /// loopback port, with the test-only trial handler added, and stops what it started.
    /// </summary>
    public class SiteFixture : IDisposable
    {
        private readonly Process server;
        public string BaseUrl { get; private set; }
        public string Home { get; private set; }
        public string OpportunityUrl { get { return BaseUrl + "/App/OpportunityDetail.aspx"; } }
        public string PluginUrl { get { return BaseUrl + "/Plugins/Act4QuoteWeb/"; } }

        public SiteFixture()
        {
            string root = AppDomain.CurrentDomain.BaseDirectory;
            while (!File.Exists(Path.Combine(root, "Quoting4Act.slnx"))) root = Path.GetDirectoryName(root);
            int port = FreePortPair();
            string work = Path.Combine(Path.GetTempPath(), "q4a-tests-" + port);
            Home = Path.Combine(work, "home");
            Directory.CreateDirectory(Home);
            ProcessStartInfo start = new ProcessStartInfo("bash", Path.Combine(root, "stubs/ActWebHost/serve.sh"))
            {
                UseShellExecute = false,
                RedirectStandardOutput = true,
                RedirectStandardError = true,
            };
            start.EnvironmentVariables["Q4A_PORT"] = port.ToString();
            start.EnvironmentVariables["Q4A_SITE"] = Path.Combine(work, "site");
            start.EnvironmentVariables["Q4A_SITE_EXTRA"] = TestSiteFiles(root, work);
            // dotnet test has built the projects in Debug already.
            start.EnvironmentVariables["Q4A_CONFIGURATION"] = "Debug";
            start.EnvironmentVariables["Q4A_NO_BUILD"] = "1";
            start.EnvironmentVariables["XDG_CONFIG_HOME"] = Path.Combine(Home, ".config");
            server = Process.Start(start);
            server.OutputDataReceived += (s, e) => { };
            server.ErrorDataReceived += (s, e) => { };
            server.BeginOutputReadLine();
            server.BeginErrorReadLine();
            BaseUrl = "http://127.0.0.1:" + port;
            WaitUntilServing();
        }

        /// <summary>The opportunity that the tests add to their copy of the demo database.</summary>
        public const string TestOpportunityID = "e0000000-0000-0000-0000-0000000000aa";
        public const string NoPhoneContactID = "c0000000-0000-0000-0000-0000000000a9";

        /// <summary>
        /// The files the fixture adds to the site: the test-only trial handler, and a copy of the
        /// demo database with an opportunity of products 100, 200 and 50 (for the calculation)
        /// whose first contact has no phone, and the user sam has no Address 2.
        /// </summary>
        private static string TestSiteFiles(string root, string work)
        {
            string extra = Path.Combine(work, "extra");
            Directory.CreateDirectory(Path.Combine(extra, "App_Data"));
            File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "site", "TestOpenTrial.ashx"), Path.Combine(extra, "TestOpenTrial.ashx"), true);
            JObject db = JObject.Parse(File.ReadAllText(Path.Combine(root, "stubs/ActWebHost/site/App_Data/DemoDatabase.json")));
            ((JObject)db["Contacts"].First(c => (string)c["FullName"] == "Sam Baker")["Fields"]).Remove("Address 2");
            ((JArray)db["Contacts"]).Add(JObject.Parse(@"{ 'ID': '" + NoPhoneContactID + @"', 'FullName': 'Dana Ortiz', 'Company': 'Harbour Cafe', 'Email': 'dana@harbour.example', 'Fields': { 'City': 'Halifax' } }"));
            ((JArray)db["Opportunities"]).Add(JObject.Parse(@"{ 'ID': '" + TestOpportunityID + @"', 'Name': 'Test Calculation', 'EstimatedCloseDate': '2027-03-01T00:00:00',
                'ContactIDs': [ '" + NoPhoneContactID + @"', 'c0000000-0000-0000-0000-000000000003' ], 'Fields': {},
                'Products': [
                  { 'ID': 'f0000000-0000-0000-0000-0000000000a1', 'Name': 'Taxed Exchanged', 'ItemNumber': 'T-1', 'Quantity': 1, 'Cost': 60, 'Price': 100, 'DiscountPrice': 100, 'Fields': {} },
                  { 'ID': 'f0000000-0000-0000-0000-0000000000a2', 'Name': 'Taxed Only', 'ItemNumber': 'T-2', 'Quantity': 2, 'Cost': 60, 'Price': 100, 'DiscountPrice': 100, 'Fields': {} },
                  { 'ID': 'f0000000-0000-0000-0000-0000000000a3', 'Name': 'Neither', 'ItemNumber': 'T-3', 'Quantity': 1, 'Cost': 30, 'Price': 50, 'DiscountPrice': 50, 'Fields': {} } ] }"));
            File.WriteAllText(Path.Combine(extra, "App_Data", "DemoDatabase.json"), db.ToString());
            return extra;
        }

        /// <summary>The test's own call that opens the licensing stand-in's trial (0 closes it).</summary>
        public void SetTrialDays(int days)
        {
            using (WebClient client = new WebClient()) client.DownloadString(BaseUrl + "/TestOpenTrial.ashx?days=" + days);
        }

        /// <summary>A new browser: its first request starts a session that signs in the given user.</summary>
        public SiteClient SignIn(string user = null)
        {
            SiteClient client = new SiteClient();
            client.Get(OpportunityUrl + (user == null ? "" : "?user=" + user));
            return client;
        }

        /// <summary>A new browser whose session starts inside a trial that the test opens (and closes again).</summary>
        public SiteClient SignInWithTrial(string user = null)
        {
            SetTrialDays(14);
            try { return SignIn(user); }
            finally { SetTrialDays(0); }
        }

        /// <summary>Shows the opportunity in the host's view, then opens the quote form on it.</summary>
        public WebPage OpenQuoteForm(SiteClient client, string opportunityID = null)
        {
            client.Get(OpportunityUrl + (opportunityID == null ? "" : "?id=" + opportunityID));
            return client.Get(PluginUrl + "WebForm_ProductQuote.aspx");
        }

        private void WaitUntilServing()
        {
            DateTime until = DateTime.Now.AddMinutes(4);
            while (true)
            {
                if (server.HasExited) throw new InvalidOperationException("serve.sh ended with " + server.ExitCode);
                try
                {
                    using (WebClient client = new WebClient()) client.DownloadString(BaseUrl + "/TestOpenTrial.ashx?days=0");
                    return;
                }
                catch (WebException)
                {
                    if (DateTime.Now > until) throw;
                    Thread.Sleep(1000);
                }
            }
        }

        private static int FreePortPair()
        {
            for (int tries = 0; ; tries++)
            {
                TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
                probe.Start();
                int port = ((IPEndPoint)probe.LocalEndpoint).Port;
                probe.Stop();
                try
                {
                    TcpListener next = new TcpListener(IPAddress.Loopback, port + 1);
                    next.Start();
                    next.Stop();
                    return port;
                }
                catch (SocketException) { if (tries > 20) throw; }
            }
        }

        public void Dispose()
        {
            if (!server.HasExited)
            {
                Process.Start("kill", "-TERM " + server.Id).WaitForExit();
                server.WaitForExit(20000);
            }
        }
    }

    [CollectionDefinition("Site")]
    public class SiteCollection : ICollectionFixture<SiteFixture> { }
}
