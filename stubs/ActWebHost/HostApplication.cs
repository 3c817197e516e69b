// Stand-in for the CRM's web application (not the real one): signs a user of the demo database
// in when a session starts, gives the session its ACTSessionManager, and calls Init of every
// IWebPlugin found in the site's bin once per session, as the host does.
using System;
using System.Configuration;
using System.Linq;
using System.Reflection;
using System.Web;
using System.Web.Compilation;
using Act.Framework;
using Act.Framework.Global;
using Act.Framework.Users;
using Act.Web.Framework;

namespace ActWebHost
{
    public class HostApplication : HttpApplication
    {
        protected void Session_Start(object sender, EventArgs e)
        {
            ActDatabase db = ActDatabase.Load(Server.MapPath(ConfigurationManager.AppSettings["ActDemoDatabase"]));
            // The sign-in: the user named by ?user= on the first request, else the administrator.
            string user = Request.QueryString["user"] ?? db.Users.First(u => u.Role == Role.Administrator).UserLogOn;
            ACTSessionManager manager = new ACTSessionManager(Session, new ActFramework(db, user));
            Session[ACTSessionManager.SessionKey] = manager;
            foreach (Type type in BuildManager.GetReferencedAssemblies().Cast<Assembly>().SelectMany(LoadableTypes)
                .Where(t => typeof(IWebPlugin).IsAssignableFrom(t) && t.IsClass && !t.IsAbstract))
            {
                ((IWebPlugin)Activator.CreateInstance(type)).Init(manager);
            }
        }

        private static Type[] LoadableTypes(Assembly assembly)
        {
            try { return assembly.GetTypes(); }
            catch (ReflectionTypeLoadException ex) { return ex.Types.Where(t => t != null).ToArray(); }
        }
    }
}
