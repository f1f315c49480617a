// Stand-in for the ASP.NET host, which does not start on these machines: gives the calling thread
// an HttpContext with an InProc session, as a page request would have.
namespace RenraLia.FBGraph.Stubs
{
    using System;
    using System.IO;
    using System.Web;
    using System.Web.SessionState;

    public static class AspNetHost
    {
        public static void StartSession()
        {
            AppDomain.CurrentDomain.SetData(".appPath", AppDomain.CurrentDomain.BaseDirectory);
            AppDomain.CurrentDomain.SetData(".appVPath", "/");
            HttpContext context = new HttpContext(new HttpRequest("", "http://localhost/", ""), new HttpResponse(new StringWriter()));
            SessionStateUtility.AddHttpSessionStateToContext(context, new HttpSessionStateContainer(Guid.NewGuid().ToString("N"),
                new SessionStateItemCollection(), new HttpStaticObjectsCollection(), 20, true,
                HttpCookieMode.UseCookies, SessionStateMode.InProc, false));
            HttpContext.Current = context;
        }
    }
}
