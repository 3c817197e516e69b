/*
 * Checks the plug-in menu on the opportunity view for an administrator and a standard user, first
 * with no trial days left and then with a 14-day trial. With no days, only the top item shows,
 * plus Manage Licenses for the administrator alone. With days, Opportunity Quote appears and links
 * to the quote form, which lists the opportunity's products. Trial days are shared site state, so
 * the test sets them back to 0 in finally for the other tests.
 */
using Xunit;

namespace Quoting4Act.Tests
{
    /// <summary>J1: the plug-in menu that WebQuoteMain.Init builds when a user signs in.</summary>
    [Collection("Site")]
    public class MenuTests
    {
        private readonly SiteFixture site;
        public MenuTests(SiteFixture site) { this.site = site; }

        [Fact]
        public void MenuFollowsTheLicenceGateAndTheUsersRole()
        {
            site.SetTrialDays(0);
            string admin = site.SignIn().Get(site.OpportunityUrl).Html;
            Assert.Contains(">Quoting4Act<", admin);
            Assert.Contains(">Manage Licenses<", admin);
            Assert.DoesNotContain("Opportunity Quote", admin);

            string standard = site.SignIn("sam").Get(site.OpportunityUrl).Html;
            Assert.Contains(">Quoting4Act<", standard);
            Assert.DoesNotContain("Manage Licenses", standard);

            site.SetTrialDays(14);
            try
            {
                SiteClient client = site.SignIn();
                string opened = client.Get(site.OpportunityUrl).Html;
                Assert.Contains(">Opportunity Quote<", opened);
                Assert.Contains("WebForm_ProductQuote.aspx", opened);
                Assert.Contains("Please switch to opportunity detail view", opened);
                string form = client.Get(site.PluginUrl + "WebForm_ProductQuote.aspx").Html;
                Assert.Contains("Standing Desk", form);
                Assert.Contains("Monitor Arm", form);
            }
            finally { site.SetTrialDays(0); }
        }
    }
}
