// Starts the Graph stand-in (GraphServer): GraphStandIn.exe <prefix such as http://127.0.0.1:8089/> <data file>
namespace RenraLia.FBGraph.Stubs
{
    using System;
    using System.Threading;

    public static class Program
    {
        public static void Main(string[] args)
        {
            using (new GraphServer(args[0], args[1]))
            {
                Console.WriteLine("Graph stand-in listening on {0}", args[0]);
                Thread.Sleep(Timeout.Infinite);
            }
        }
    }
}
