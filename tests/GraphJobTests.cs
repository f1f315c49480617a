/*
 * Drives the library as a page would, against GraphServer and graph-data.json. Each test opens its
 * own session through GraphHost, and most sign in first. Expected names, ids and counts come from
 * the data file, so editing that file changes these results. The tests share one server whose
 * store grows with created events and posts, so assertions pick items by id or position rather
 * than by total count.
 */
namespace RenraLia.FBGraph.Tests
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Net;
    using System.Net.Sockets;
    using RenraLia.FBGraph.Connector;
    using RenraLia.FBGraph.Core;
    using RenraLia.FBGraph.Stubs;
    using Xunit;

    /// <summary>
    /// The library's calls as a page makes them, against the Graph stand-in.
    /// </summary>
    public class GraphJobTests
    {
        [Fact]
        public void SignInKeepsTheTokenInTheSession()
        {
            Facebook facebook = GraphHost.NewSession();
            // Before sign-in there is no token, so the picture link ends with an empty
            // access_token value.
            Assert.EndsWith("access_token=", new FBAlbum { id = 2001 }.SmallPic);

            string code = GraphHost.FollowToCode(facebook);
            facebook.GetAccessToken(code);

            Assert.NotEqual(code, facebook.Token);
            // A bare Facebook with no settings still reads the user, which shows that the token is
            // read from the session and not from the instance.
            Assert.Equal("Mara Quist", new Facebook().GetLoggedInUserInfo().name);
            // The server removes a code once it is exchanged, and "wrong" was never issued, so
            // access_token answers 400 and the call throws WebException.
            Assert.Throws<WebException>(() => facebook.GetAccessToken("wrong"));
        }

        [Fact]
        public void ReadsTheSignedInUserAndAUserById()
        {
            Facebook facebook = GraphHost.SignIn();

            FBUser me = facebook.GetLoggedInUserInfo();
            Assert.Equal(new object[] { 1001L, "Mara Quist", "Mara", "Quist", "https://www.facebook.com/mara.quist", "mara@example.org" },
                         new object[] { me.id, me.name, me.first_name, me.last_name, me.link, me.email });
            Assert.Equal("Tobin Ashe", facebook.GetUserInfo(1002).name);
        }

        [Fact]
        public void ListsFriendsWithTheirImage()
        {
            Facebook facebook = GraphHost.SignIn();

            List<FBFriend> friends = facebook.GetFriends(1001);
            // Friends come back in the store's user order, without the user themselves, for any
            // friends pair holding both ids.
            Assert.Equal(new[] { "Tobin Ashe", "Lena Voss" }, friends.Select(f => f.name));
            Assert.Equal("https://graph.facebook.com/1002/picture", friends[0].image);
            Assert.Null(facebook.GetFriends(null));
            Assert.Null(facebook.GetFriends(0));
        }

        [Fact]
        public void ListsAlbumsAndTheirPhotos()
        {
            Facebook facebook = GraphHost.SignIn();

            FBAlbum album = facebook.GetUserAlbums(1001).First();
            // The server counts the count from the photos whose album equals this album's id, so 2
            // holds only while the data file has two such photos.
            Assert.Equal(new object[] { "Coast walk", 2, 1001L }, new object[] { album.name, album.count, album.from.id });
            Assert.Equal("https://graph.facebook.com/2001/picture?type=large&access_token=" + facebook.Token, album.LargePic);
            Assert.Equal(new[] { "Lighthouse", "Dunes" }, facebook.GetPhotosByAlbum(album.id.ToString()).Select(p => p.name));
        }

        [Fact]
        public void ListsUploadedVideos()
        {
            Facebook facebook = GraphHost.SignIn();

            FBVideo video = facebook.GetUserVideos(1001).Single();
            Assert.Equal(new object[] { 4001L, "Waves" }, new object[] { video.id, video.name });
            Assert.Null(facebook.GetUserVideos(0));
        }

        [Fact]
        public void CreatedEventIsListedWithItsTimes()
        {
            Facebook facebook = GraphHost.SignIn();
            FBEvent created = new FBEvent
            {
                EventName = "Picnic",
                Location = "City park",
                StartTime = new DateTime(2030, 5, 1, 18, 0, 0, DateTimeKind.Utc),
                EndTime = new DateTime(2030, 5, 1, 21, 30, 0, DateTimeKind.Utc),
                Privacy = PrivacyType.OPEN
            };

            long id = facebook.CreateEvent(1001, created);

            FBEvent listed = facebook.GetEventsByUserID(1001).Single(e => e.EventId == id);
            // The server parses start_time as Unix seconds and returns ISO UTC text. DateTime
            // equality compares ticks only, so these expected values without a Kind still match.
            Assert.Equal(new object[] { "Picnic", "City park", new DateTime(2030, 5, 1, 18, 0, 0), new DateTime(2030, 5, 1, 21, 30, 0) },
                         new object[] { listed.EventName, listed.Location, listed.StartTime, listed.EndTime });
        }

        [Fact]
        public void PostLeadsTheFeedUnchanged()
        {
            Facebook facebook = GraphHost.SignIn();
            FBPost post = new FBPost
            {
                Message = "Lunch & a walk",
                Url = "http://example.org/Walks",
                ImageUrl = "http://example.org/Walk.jpg",
                Name = "Walks",
                Caption = "Caption",
                Description = "Along the coast",
                Action = new List<FBAction> { new FBAction { name = "Join Us", link = "http://example.org/Walks/Join" } }
            };

            string answer = facebook.PostToWall(1001, post);

            // The server orders the feed by created_time, newest first, so the post just made
            // leads even though other tests add posts too.
            FBPost first = facebook.GetUserFeed(1001).Posts.First();
            Assert.Contains(first.id, answer);
            Assert.Equal(new object[] { 1001L, post.Message, post.Url, post.ImageUrl, post.Name, post.Caption, post.Description, "Join Us", "http://example.org/Walks/Join" },
                         new object[] { first.from.id, first.Message, first.Url, first.ImageUrl, first.Name, first.Caption, first.Description, first.Action.Single().name, first.Action.Single().link });
        }

        [Fact]
        public void RefusedOrUnansweredCallThrowsItsError()
        {
            Facebook facebook = GraphHost.NewSession();
            // "refused" is not in the server's tokens map, so the albums call answers 400 with an
            // OAuthException and the library throws WebException.
            facebook.Token = "refused";

            Assert.Throws<WebException>(() => facebook.GetUserAlbums(1001));

            // calls for user 9999 go to a listener that never answers
            TcpListener silent = new TcpListener(IPAddress.Loopback, 0);
            silent.Start();
            // WebRequest picks the longest registered prefix that matches, so only calls for user
            // 9999 go to the silent port, and other calls still reach GraphServer.
            WebRequest.RegisterPrefix("https://graph.facebook.com/9999/", new GraphRedirect("http://127.0.0.1:" + ((IPEndPoint)silent.LocalEndpoint).Port));
            // The listener accepts the connection but never reads or answers it, so the request
            // ends with a Timeout status rather than a refused connection.
            Assert.Equal(WebExceptionStatus.Timeout, Assert.Throws<WebException>(() => facebook.GetUserAlbums(9999)).Status);
            silent.Stop();
        }
    }
}
