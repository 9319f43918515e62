// Stand-in for the Facebook Graph API server (and, if asked, the game's web site): starts them from
// the command line and runs until killed or Ctrl-C.
using System;
using System.Collections.Generic;
using System.Threading;
using GameWebSite;

namespace FacebookGraph
{
	public static class Program
	{
		const string Usage = "usage: FacebookGraph --graph-port 5080 --state PATH [--site-port 5081 --site-dir DIR --site-user U --site-pass P]";

		public static int Main(string[] args)
		{
			var opt = new Dictionary<string, string>();
			for (int i = 0; i + 1 < args.Length; i += 2) opt[args[i]] = args[i + 1];
			if (!opt.ContainsKey("--graph-port") || !opt.ContainsKey("--state")
				|| opt.ContainsKey("--site-port") && !(opt.ContainsKey("--site-dir") && opt.ContainsKey("--site-user") && opt.ContainsKey("--site-pass")))
			{
				Console.Error.WriteLine(Usage);
				return 2;
			}

			int graphPort = int.Parse(opt["--graph-port"]);
			using var graph = GraphServer.Start(graphPort, opt["--state"]);
			Console.WriteLine("Graph stand-in listening on http://127.0.0.1:" + graphPort + "/ (state " + opt["--state"] + ")");
			IDisposable site = null;
			if (opt.ContainsKey("--site-port"))
			{
				int sitePort = int.Parse(opt["--site-port"]);
				site = SiteServer.Start(sitePort, opt["--site-dir"], opt["--site-user"], opt["--site-pass"]);
				Console.WriteLine("Web site stand-in listening on http://127.0.0.1:" + sitePort + "/ (files in " + opt["--site-dir"] + ")");
			}

			var stop = new ManualResetEventSlim();
			Console.CancelKeyPress += (s, e) => { e.Cancel = true; stop.Set(); };
			stop.Wait();
			site?.Dispose();
			return 0;
		}
	}
}
