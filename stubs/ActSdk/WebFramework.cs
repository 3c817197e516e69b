// Stand-in for the CRM host's web SDK, Act.Web.Framework (not the real one): the session manager
// that the host hands to each plug-in, its menu, and the base class of the plug-in's pages.
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.SessionState;
using Act.Framework;

namespace Act.Web.Framework
{
    public interface IWebPlugin
    {
        void Init(ACTSessionManager session);
    }

    public enum ActionType { None, Method }

    public interface IWebMenuItem
    {
        string Name { get; }
        string Text { get; }
        ActionType Action { get; }
        string Script { get; }
        bool Visible { get; }
        WebMenuItemCollection Items { get; }
    }

    public class WebMenuItem : IWebMenuItem
    {
        public string Name { get; set; }
        public string Text { get; set; }
        public ActionType Action { get; set; }
        public string Script { get; set; }
        public bool Visible { get; set; }
        public WebMenuItemCollection Items { get; } = new WebMenuItemCollection();
    }

    public class WebMenuItemCollection : IEnumerable<IWebMenuItem>
    {
        private readonly List<IWebMenuItem> items = new List<IWebMenuItem>();

        public IWebMenuItem this[string name] { get { return items.FirstOrDefault(i => i.Name == name); } }
        public int Count { get { return items.Count; } }

        public IWebMenuItem Add(string name, string text, ActionType action, string script, bool visible)
        {
            return AddAt(items.Count, name, text, action, script, visible);
        }

        /// <summary>An index past the end adds the item at the end.</summary>
        public IWebMenuItem AddAt(int index, string name, string text, ActionType action, string script, bool visible)
        {
            WebMenuItem item = new WebMenuItem { Name = name, Text = text, Action = action, Script = script, Visible = visible };
            items.Insert(System.Math.Min(index, items.Count), item);
            return item;
        }

        public IEnumerator<IWebMenuItem> GetEnumerator() { return items.GetEnumerator(); }
        IEnumerator IEnumerable.GetEnumerator() { return items.GetEnumerator(); }
    }

    public interface IWebMenu
    {
        WebMenuItemCollection Items { get; }
    }

    public class WebMenu : IWebMenu
    {
        public WebMenuItemCollection Items { get; } = new WebMenuItemCollection();
    }

    /// <summary>The record the user has open in an opportunity view.</summary>
    public class OpportunityContext
    {
        public string CurrentOpportunityID { get; set; }
    }

    /// <summary>One signed-in session of the web host: its session state, framework and menu.</summary>
    public class ACTSessionManager
    {
        /// <summary>The session key under which the host keeps the session's manager.</summary>
        public const string SessionKey = "Act.Web.Framework.ACTSessionManager";

        public ACTSessionManager(HttpSessionState session, ActFramework framework)
        {
            ACTSession = session;
            Framework = framework;
        }

        public HttpSessionState ACTSession { get; private set; }
        public ActFramework Framework { get; private set; }
        public IWebMenu Menu { get; } = new WebMenu();
        public string CurrentView { get; set; }
        public string CurrentContactID { get; set; }
        public OpportunityContext Opportunities { get; } = new OpportunityContext();
    }

    /// <summary>Base class of the plug-in's pages: gives each page its session's manager.</summary>
    public class Page : System.Web.UI.Page
    {
        public ACTSessionManager ACTSessionManager { get { return (ACTSessionManager)HttpContext.Current.Session[ACTSessionManager.SessionKey]; } }
    }
}
