// Stand-in for the Photon cloud server: starts the loopback relay on the port given on the command line or in PHOTON_RELAY_PORT (0 or none = a free port).
using System;
using System.Threading;

namespace PhotonRelay
{
	public static class Program
	{
		public static void Main(string[] args)
		{
			int port = 0;
			string setting = args.Length > 0 ? args[0] : Environment.GetEnvironmentVariable("PHOTON_RELAY_PORT");
			if (!string.IsNullOrEmpty(setting)) port = int.Parse(setting);
			PhotonRelayServer server = new PhotonRelayServer();
			port = server.Start(port);
			Console.WriteLine("[relay] listening on 127.0.0.1:" + port);
			ManualResetEventSlim done = new ManualResetEventSlim();
			Console.CancelKeyPress += (s, e) => { e.Cancel = true; done.Set(); };
			AppDomain.CurrentDomain.ProcessExit += (s, e) => done.Set();
			done.Wait();
			server.Stop();
		}
	}
}
