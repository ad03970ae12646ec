// Stand-in of the game server and the download server (not the real server): starts it at the address of
// --urls <url> or of the environment variable GAMESERVER_URLS (default http://127.0.0.1:8650/) and runs until
// Ctrl-C or the end of standard input. --tester <name> (repeatable) makes the new actors of that name testers.
using System;
using System.Collections.Generic;
using System.Threading;

namespace GameServer
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            string url = Environment.GetEnvironmentVariable("GAMESERVER_URLS");
            List<string> testers = new List<string>();
            for (int i = 0; i < args.Length; ++i)
            {
                if (args[i] == "--urls" && i + 1 < args.Length) url = args[++i];
                else if (args[i] == "--tester" && i + 1 < args.Length) testers.Add(args[++i]);
                else if (args[i].StartsWith("--urls=")) url = args[i].Substring("--urls=".Length);
            }
            if (string.IsNullOrEmpty(url)) url = Server.DefaultUrl;

            Server server = new Server();
            server.Start(url);
            server.Store.TesterNames.UnionWith(testers);
            Console.WriteLine("game server stand-in at " + server.Url + ", download server at " + server.Url + "down");

            ManualResetEvent stop = new ManualResetEvent(false);
            Console.CancelKeyPress += (s, e) => { e.Cancel = true; stop.Set(); };
            new Thread(() => { while (Console.In.ReadLine() != null) { } stop.Set(); }) { IsBackground = true }.Start();
            stop.WaitOne();
            server.Stop();
        }
    }
}
