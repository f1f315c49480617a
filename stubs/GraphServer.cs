// Stand-in for the Graph server (https://graph.facebook.com) and its sign-in page, for machines
// without internet: an HttpListener on an address it is given that answers the library's calls
// from a store loaded from a JSON data file (graph-data.json) and from what later calls write
// into it. Its sign-in page signs in the data file's signed_in user without a page.
namespace RenraLia.FBGraph.Stubs
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Collections.Specialized;
    using System.IO;
    using System.Linq;
    using System.Net;
    using System.Text;
    using System.Threading;
    using System.Web;
    using System.Web.Script.Serialization;

    public class GraphData
    {
        public Dictionary<string, string> app { get; set; }
        public long signed_in { get; set; }
        public List<Dictionary<string, object>> users { get; set; }
        public List<long[]> friends { get; set; }
        public List<Dictionary<string, object>> albums { get; set; }
        public List<Dictionary<string, object>> photos { get; set; }
        public List<Dictionary<string, object>> videos { get; set; }
        public List<Dictionary<string, object>> events { get; set; }
        public List<Dictionary<string, object>> posts { get; set; }
    }

    public class GraphServer : IDisposable
    {
        private readonly JavaScriptSerializer json = new JavaScriptSerializer();
        private readonly HttpListener listener = new HttpListener();
        private readonly GraphData store;
        // code given out -> the redirect_uri it was given for; token given out -> its user
        private readonly Dictionary<string, string> codes = new Dictionary<string, string>();
        private readonly Dictionary<string, long> tokens = new Dictionary<string, long>();
        private long lastId;
        private const string IsoTime = "yyyy-MM-dd'T'HH:mm:ss'Z'";

        public GraphServer(string prefix, string dataFile)
        {
            store = json.Deserialize<GraphData>(File.ReadAllText(dataFile));
            lastId = store.users.Concat(store.albums).Concat(store.photos).Concat(store.videos).Concat(store.events).Max(o => Id(o["id"]));
            listener.Prefixes.Add(prefix);
            listener.Start();
            new Thread(Serve) { IsBackground = true }.Start();
        }

        public void Dispose()
        {
            listener.Close();
        }

        private void Serve()
        {
            while (listener.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    context = listener.GetContext();
                }
                catch (Exception)
                {
                    return;
                }
                using (HttpListenerResponse response = context.Response)
                {
                    // one connection per call: a kept-alive connection that the listener closes while
                    // idle could be picked up by the next call just as it closes
                    response.KeepAlive = false;
                    try
                    {
                        Answer(context.Request, response);
                    }
                    catch (Exception e)
                    {
                        Send(response, 400, new { error = new { type = "OAuthException", message = e.Message } });
                    }
                }
            }
        }

        private void Answer(HttpListenerRequest request, HttpListenerResponse response)
        {
            NameValueCollection query = request.QueryString;
            string[] path = request.Url.AbsolutePath.Trim('/').Split('/');
            string call = request.HttpMethod + " " + string.Join("/", path.Skip(1));
            long user;
            bool signedIn = tokens.TryGetValue(query["access_token"] ?? "", out user);

            if (path[0] == "oauth" && call == "GET authorize")
            {
                // Only client_id is checked and scope is never read, so any token here can read
                // the whole store, emails included; Graph itself returns only what the granted
                // permissions allow.
                if (query["client_id"] != store.app["client_id"])
                    throw new InvalidOperationException("Unknown client_id.");
                string code = Guid.NewGuid().ToString("N");
                codes[code] = query["redirect_uri"];
                response.Redirect(query["redirect_uri"] + "?code=" + code);
            }
            else if (path[0] == "oauth" && call == "GET access_token")
            {
                string redirect;
                if (query["client_id"] != store.app["client_id"] || query["client_secret"] != store.app["client_secret"]
                    || !codes.TryGetValue(query["code"] ?? "", out redirect) || redirect != query["redirect_uri"])
                    throw new InvalidOperationException("Error validating the client secret or verification code.");
                codes.Remove(query["code"]);
                string token = Guid.NewGuid().ToString("N");
                tokens[token] = store.signed_in;
                // The expires value is fixed text. Tokens are never removed from the tokens map,
                // so a token stays valid for the life of this server, whereas Graph refuses a
                // token once it has expired.
                Send(response, 200, "access_token=" + token + "&expires=3600");
            }
            else if (call == "GET " && (path[0] != "me" || signedIn))
            {
                Send(response, 200, Pick(Find(store.users.Concat(store.events), path[0] == "me" ? user : Id(path[0])),
                                         "id", "name", "first_name", "last_name", "link", "email", "start_time", "end_time", "location", "venue"));
            }
            else if (!signedIn)
                throw new InvalidOperationException("An active access token must be used.");
            else
                Answer(request, response, call, path[0] == "me" ? user : Id(path[0]), user);
        }

        private void Answer(HttpListenerRequest request, HttpListenerResponse response, string call, long id, long user)
        {
            NameValueCollection form = HttpUtility.ParseQueryString(new StreamReader(request.InputStream).ReadToEnd());
            switch (call)
            {
                case "GET friends":
                    Send(response, 200, Data(Friends(id).Select(u => Pick(u, "id", "name"))));
                    break;
                case "GET albums":
                    Send(response, 200, Data(store.albums.Where(a => Id(a["owner"]) == id).Select(a => new Dictionary<string, object>
                    {
                        { "id", a["id"] }, { "from", From(id) }, { "name", a["name"] }, { "link", a["link"] },
                        { "count", store.photos.Count(p => Id(p["album"]) == Id(a["id"])) }
                    })));
                    break;
                case "GET photos":
                    Send(response, 200, Data(store.photos.Where(p => Id(p["album"]) == id).Select(p => Pick(p, "id", "name", "picture", "source", "link"))));
                    break;
                case "GET videos/uploaded":
                    Send(response, 200, Data(store.videos.Where(v => Id(v["owner"]) == id).Select(v => Pick(v, "id", "name", "embed_html", "picture"))));
                    break;
                case "GET events":
                    Send(response, 200, Data(store.events.Where(e => ((IEnumerable)e["attendees"]).Cast<object>().Any(a => Id(a) == id)).Select(e =>
                    {
                        Dictionary<string, object> item = Pick(e, "id", "name", "start_time", "end_time", "location", "venue");
                        item["rsvp_status"] = "attending";
                        return item;
                    })));
                    break;
                case "POST events":
                    long eventId = ++lastId;
                    store.events.Add(new Dictionary<string, object>
                    {
                        { "id", eventId }, { "name", form["name"] }, { "start_time", FromUnixTime(form["start_time"]) },
                        { "end_time", FromUnixTime(form["end_time"]) }, { "location", form["location"] },
                        { "privacy_type", form["privacy_type"] }, { "attendees", new List<long> { id } }
                    });
                    Send(response, 200, new { id = eventId });
                    break;
                case "POST feed":
                    Dictionary<string, object> post = new[] { "message", "link", "picture", "name", "caption", "description" }
                        .Where(k => !string.IsNullOrEmpty(form[k])).ToDictionary(k => k, k => (object)form[k]);
                    if (!string.IsNullOrEmpty(form["actions"]))
                        post["actions"] = json.DeserializeObject(form["actions"]);
                    post["id"] = id + "_" + (store.posts.Count + 1);
                    post["wall"] = id;
                    post["from"] = user;
                    post["created_time"] = DateTime.UtcNow.ToString(IsoTime);
                    store.posts.Add(post);
                    Send(response, 200, new { id = post["id"] });
                    break;
                case "GET home":
                    HashSet<long> authors = new HashSet<long>(Friends(id).Select(u => Id(u["id"]))) { id };
                    List<Dictionary<string, object>> feed = Enumerable.Reverse(store.posts).Where(p => authors.Contains(Id(p["from"])))
                        .OrderByDescending(p => (string)p["created_time"], StringComparer.Ordinal).ToList();
                    string page = "https://graph.facebook.com/" + id + "/home?access_token=" + request.QueryString["access_token"];
                    Dictionary<string, object> result = Data(feed.Select(p =>
                    {
                        Dictionary<string, object> item = Pick(p, "id", "message", "link", "picture", "name", "caption", "description", "actions", "created_time");
                        item["from"] = From(Id(p["from"]));
                        return item;
                    }));
                    // These links carry since and until, but GET home never reads either and
                    // returns every matching post at once. Following them gives the same full
                    // list, unlike Graph, which pages by those values.
                    result["paging"] = new Dictionary<string, object>
                    {
                        { "previous", page + "&since=" + feed.Select(p => p["created_time"]).FirstOrDefault() },
                        { "next", page + "&until=" + feed.Select(p => p["created_time"]).LastOrDefault() }
                    };
                    Send(response, 200, result);
                    break;
                default:
                    throw new InvalidOperationException("Unknown path: " + call);
            }
        }

        private IEnumerable<Dictionary<string, object>> Friends(long id)
        {
            return store.users.Where(u => Id(u["id"]) != id && store.friends.Any(f => f.Contains(id) && f.Contains(Id(u["id"]))));
        }

        private Dictionary<string, object> From(long id)
        {
            return Pick(Find(store.users, id), "id", "name");
        }

        private void Send(HttpListenerResponse response, int status, object body)
        {
            byte[] bytes = Encoding.UTF8.GetBytes(body as string ?? json.Serialize(body));
            response.StatusCode = status;
            response.ContentType = body is string ? "text/plain" : "application/json";
            response.OutputStream.Write(bytes, 0, bytes.Length);
        }

        private static Dictionary<string, object> Data(IEnumerable<Dictionary<string, object>> items)
        {
            return new Dictionary<string, object> { { "data", items.ToList() } };
        }

        private static Dictionary<string, object> Find(IEnumerable<Dictionary<string, object>> items, long id)
        {
            return items.First(o => Id(o["id"]) == id);
        }

        private static Dictionary<string, object> Pick(Dictionary<string, object> item, params string[] keys)
        {
            return keys.Where(item.ContainsKey).ToDictionary(k => k, k => item[k]);
        }

        private static string FromUnixTime(string seconds)
        {
            return new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc).AddSeconds(long.Parse(seconds)).ToString(IsoTime);
        }

        private static long Id(object value)
        {
            return Convert.ToInt64(value);
        }
    }
}
