/*
 * Runs sign-in and a friend listing end to end from the console. Graph requests are routed to the
 * address in args[0], and the thread gets an ASP.NET session. A Facebook built from app settings
 * follows its authorization link to the callback, trades the callback's code for a token, and
 * prints the signed-in user and each friend. Routing and the session must come first, since later
 * calls reach Graph and keep the token in that session.
 */
namespace RenraLia.FBGraph.Example
{
    using System;
    using System.Configuration;
    using System.Linq;
    using System.Web;
    using RenraLia.FBGraph.Connector;
    using RenraLia.FBGraph.Core;
    using RenraLia.FBGraph.Stubs;

    /// <summary>
    /// Signs a user in and lists their friends as an ASP.NET page would, against the Graph
    /// stand-in whose address is the first argument, such as http://127.0.0.1:8089/.
    /// </summary>
    public static class Program
    {
        public static void Main(string[] args)
        {
            GraphRedirect.Register(args[0]);
            AspNetHost.StartSession();

            // An unknown or miscased permission name makes Enum.Parse throw ArgumentException, and
            // a missing Permissions setting fails at Split.
            Facebook facebook = new Facebook
            {
                AppID = ConfigurationManager.AppSettings["AppID"],
                Secret = ConfigurationManager.AppSettings["Secret"],
                CallBackURL = ConfigurationManager.AppSettings["CallBackURL"],
                Permissions = ConfigurationManager.AppSettings["Permissions"].Split(',')
                    .Select(name => (FBPermissions)Enum.Parse(typeof(FBPermissions), name)).ToList()
            };

            string link = facebook.GetAuthorizationLink();
            Console.WriteLine("Sign in at {0}", link);
            Uri callback = Browser.FollowToRedirect(link);
            facebook.GetAccessToken(HttpUtility.ParseQueryString(callback.Query)["code"]);

            FBUser user = facebook.GetLoggedInUserInfo();
            Console.WriteLine("Signed in: {0} {1} ({2}, {3})", user.first_name, user.last_name, user.id, user.email);
            foreach (FBFriend friend in facebook.GetFriends(user.id))
            {
                Console.WriteLine("Friend: {0} ({1}), picture {2}", friend.name, friend.id, friend.image);
            }
        }
    }
}
