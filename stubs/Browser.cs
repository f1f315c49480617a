// Stand-in for the user's browser: follows a link up to its redirect, as a browser is sent from the
// Graph sign-in page back to the site's callback.
namespace RenraLia.FBGraph.Stubs
{
    using System;
    using System.Net;

    public static class Browser
    {
        public static Uri FollowToRedirect(string link)
        {
            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(link);
            request.AllowAutoRedirect = false;
            using (WebResponse response = request.GetResponse())
            {
                return new Uri(response.Headers["Location"]);
            }
        }
    }
}
