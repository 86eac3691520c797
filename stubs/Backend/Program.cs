// Stand-in for the game's online server: starts it on 127.0.0.1 at the port given on the command line or in BACKEND_PORT (0 or none = a free port).
using System;
using System.Threading;

namespace Backend
{
	public static class Program
	{
		public static void Main(string[] args)
		{
			int port = 0;
			string setting = args.Length > 0 ? args[0] : Environment.GetEnvironmentVariable("BACKEND_PORT");
			if (!string.IsNullOrEmpty(setting)) port = int.Parse(setting);
			BackendServer server = new BackendServer();
			port = server.Start(port);
			Console.WriteLine("[backend] listening on http://127.0.0.1:" + port + "/ (calls at /api/call)");
			ManualResetEventSlim done = new ManualResetEventSlim();
			Console.CancelKeyPress += (s, e) => { e.Cancel = true; done.Set(); };
			AppDomain.CurrentDomain.ProcessExit += (s, e) => done.Set();
			done.Wait();
			server.Stop();
		}
	}
}
