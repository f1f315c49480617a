// Stand-in wiring: sends the library's requests for https://graph.facebook.com/ to the
// Graph stand-in (GraphServer) at an address on this machine; the library's URLs stay.
namespace RenraLia.FBGraph.Stubs
{
    using System;
    using System.Net;

    public class GraphRedirect : IWebRequestCreate
    {
        private readonly string address;

        public GraphRedirect(string address)
        {
            this.address = address.TrimEnd('/');
        }

        public WebRequest Create(Uri uri)
        {
            return WebRequest.CreateDefault(new Uri(address + uri.PathAndQuery));
        }

        public static void Register(string address)
        {
            WebRequest.RegisterPrefix("https://graph.facebook.com/", new GraphRedirect(address));
        }
    }
}
