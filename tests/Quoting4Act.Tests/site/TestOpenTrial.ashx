<%@ WebHandler Language="C#" Class="TestOpenTrial" %>
// Test-only handler, added by the tests' SiteFixture to the site it starts; the shipped site has
// none. It is the test's own call that opens (days > 0) or closes (days = 0) the licensing
// stand-in's trial for the sessions started after it.
public class TestOpenTrial : System.Web.IHttpHandler
{
    public void ProcessRequest(System.Web.HttpContext context)
    {
        KQCSerial.KQCSerial.TrialDaysForTests = int.Parse(context.Request.QueryString["days"]);
        context.Response.Write("trial days: " + KQCSerial.KQCSerial.TrialDaysForTests);
    }

    public bool IsReusable { get { return false; } }
}
