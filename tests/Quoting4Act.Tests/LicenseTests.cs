/*
 * Drives the licence manager wizard through a signed-in client, starting at the welcome step and
 * moving to the key step. It then posts an empty key and a refused key, and each must raise an
 * alert and leave the wizard on the key step. The users drop-down is not rendered on these steps,
 * so the welcome page's view state is decoded to show that the user names are already loaded.
 * AssertOnKeyStep holds the shared check: the key box and step button are present, and the users
 * list is absent.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Xunit;

namespace Quoting4Act.Tests
{
    /// <summary>J2: the licence manager wizard, against the stand-in's licence server that refuses every key.</summary>
    [Collection("Site")]
    public class LicenseTests
    {
        private readonly SiteFixture site;
        public LicenseTests(SiteFixture site) { this.site = site; }

        [Fact]
        public void WizardWelcomesThenKeepsTheKeyStepForAnEmptyOrRefusedKey()
        {
            SiteClient client = site.SignIn();
            WebPage welcome = client.Get(site.BaseUrl + "/plugins/Act4QuoteWeb/License.aspx");
            Assert.Contains("Quoting4Act Activation", welcome.Html);
            Assert.Contains("Welcome to the Quoting4Act license manager.", welcome.Html);
            Assert.Contains(">Trial mode<", welcome.Html);
            Assert.Contains("You have 0 days left in your subscription.", welcome.Html);
            Assert.Contains("href=\"https://www.licensing-vendor.example\"", welcome.Html);
            // cbUsers is shown on the users step only; its items travel in the view state.
            string state = Encoding.UTF8.GetString(Convert.FromBase64String(welcome.Field("__VIEWSTATE")));
            Assert.Contains("chris", state);
            Assert.Contains("sam", state);

            WebPage key = client.PostBack(welcome, button: "StartNextButton");
            Assert.Contains("Wizard1$tbLicenseKey", key.Html);

            WebPage empty = client.PostBack(key, button: "StepNextButton");
            Assert.Contains("alert('Please enter a valid license key.');", empty.Html);
            AssertOnKeyStep(empty);

            WebPage refused = client.PostBack(empty, new Dictionary<string, string> { { "tbLicenseKey", "O'K-1234" } }, button: "StepNextButton");
            Assert.Contains("alert('The license key O\\u0027K-1234 appears to be invalid. Please try again.');", refused.Html);
            AssertOnKeyStep(refused);
        }

        private static void AssertOnKeyStep(WebPage page)
        {
            Assert.Contains("Wizard1$tbLicenseKey", page.Html);
            Assert.Contains("StepNextButton", page.Html);
            Assert.DoesNotContain("cbUsers", page.Html);
        }
    }
}
