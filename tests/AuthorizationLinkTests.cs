/*
 * Checks the exact authorization link that is built from the app id, callback and permissions,
 * with no server involved.
 */
namespace RenraLia.FBGraph.Tests
{
    using System.Collections.Generic;
    using RenraLia.FBGraph.Connector;
    using RenraLia.FBGraph.Core;
    using Xunit;

    public class AuthorizationLinkTests
    {
        [Fact]
        public void LinkCarriesAppCallbackAndScope()
        {
            Facebook facebook = new Facebook
            {
                AppID = "4711",
                CallBackURL = "http://localhost/callback",
                Permissions = new List<FBPermissions> { FBPermissions.email, FBPermissions.user_events }
            };

            // The callback is expected percent-encoded with lowercase hex, while the scope's comma
            // stays raw.
            Assert.Equal("https://graph.facebook.com/oauth/authorize?client_id=4711&redirect_uri=http%3a%2f%2flocalhost%2fcallback&scope=email,user_events",
                facebook.GetAuthorizationLink());
        }
    }
}
