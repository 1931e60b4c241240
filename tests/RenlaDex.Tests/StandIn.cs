using System;
using System.IO;
using RenlaDex.Server;

namespace RenlaDex.Tests
{
    /// <summary>
    /// The server stand-in, started once in-process on free loopback ports. The program is pointed at it
    /// the way it is pointed on a desk: config.xml beside the program names the server's url.
    /// Tests that use it belong to the "db" collection, since logins and syncs rewrite the databases.
    /// </summary>
    public static class StandIn
    {
        private static readonly Lazy<RunningServer> Running = new Lazy<RunningServer>(() => Start());

        public static RunningServer Server => Running.Value;

        public static RunningServer Start()
        {
            RunningServer server = StandInServer.StartAsync(0, 0).GetAwaiter().GetResult();
            PointProgramAt(server.BaseUrl);
            return server;
        }

        public static void PointProgramAt(string url)
        {
            File.WriteAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "config.xml"),
                "<?xml version=\"1.0\" encoding=\"utf-8\"?>\n<config>\n  <url>" + url + "</url>\n  <referrer_url>" + url
                + "/api/platform/users/referrers</referrer_url>\n</config>\n");
        }
    }
}
