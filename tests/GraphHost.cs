/*
 * Starts one GraphServer for the test AppDomain on first use and routes the library's Graph
 * requests to it. NewSession gives the calling thread a fresh session and a Facebook set up for
 * the data file's app. SignIn builds on that: it follows the authorization link to the callback
 * and exchanges the code from the callback for a token.
 */
namespace RenraLia.FBGraph.Tests
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Net;
    using System.Net.Sockets;
    using System.Web;
    using RenraLia.FBGraph.Connector;
    using RenraLia.FBGraph.Core;
    using RenraLia.FBGraph.Stubs;

    /// <summary>
    /// Starts the Graph stand-in on a free loopback port, points the library at it, and gives
    /// each test a session with a Facebook set up for the data file's app.
    /// </summary>
    internal static class GraphHost
    {
        /// <summary>
        /// Held for the AppDomain's lifetime; the server's serving thread is a background thread,
        /// so it does not keep the test process alive.
        /// </summary>
        private static readonly GraphServer server;

        static GraphHost()
        {
            // Port 0 makes the OS pick a free loopback port, and the probe is stopped so that
            // GraphServer's listener can bind that port.
            TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            string address = string.Format("http://127.0.0.1:{0}/", ((IPEndPoint)probe.LocalEndpoint).Port);
            probe.Stop();
            server = new GraphServer(address, Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "graph-data.json"));
            GraphRedirect.Register(address);
        }

        public static Facebook NewSession()
        {
            AspNetHost.StartSession();
            return new Facebook
            {
                AppID = "184484190795",
                Secret = "5ded830eed8bb7ec54d3",
                CallBackURL = "http://localhost/callback",
                Permissions = new List<FBPermissions> { FBPermissions.email, FBPermissions.user_events }
            };
        }

        public static string FollowToCode(Facebook facebook)
        {
            // The code is read from the query of the callback URL in the Location header; it is
            // null if the redirect carries none.
            return HttpUtility.ParseQueryString(Browser.FollowToRedirect(facebook.GetAuthorizationLink()).Query)["code"];
        }

        public static Facebook SignIn()
        {
            Facebook facebook = NewSession();
            facebook.GetAccessToken(FollowToCode(facebook));
            return facebook;
        }
    }
}
