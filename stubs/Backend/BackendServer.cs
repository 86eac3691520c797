// Stand-in for the game's online server: a small HTTP/1.1 server on 127.0.0.1 answering the signed calls of EvvolorTransaction at /api/call.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text;
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;

namespace Backend
{
	public class BackendServer
	{
		/// <summary>The key the client appends to its parameter string before taking the MD5 signature.</summary>
		public const string SecretKey = "YOUR_SECRET_KEY";

		static readonly JsonSerializerOptions ms_json = new JsonSerializerOptions { Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping };

		public BackendState State { get; private set; }
		public Action<string> Log = Console.WriteLine;
		public int Port { get; private set; }

		readonly Dictionary<string, Func<Call, JsonObject>> m_methods = new Dictionary<string, Func<Call, JsonObject>>();
		readonly PlayerHandler m_players;
		TcpListener m_listener;
		CancellationTokenSource m_stop;

		/// <param name="dataPath">The offers/exchanges data file; default backend-data.json beside the assembly.</param>
		public BackendServer(string dataPath = null)
		{
			State = new BackendState(dataPath);
			m_players = new PlayerHandler(State);
			m_players.Register(m_methods);
			new StoreHandler(State).Register(m_methods);
			new WorldHandler(State).Register(m_methods);
			new ClanHandler(State).Register(m_methods);
		}

		/// <summary>Listens on 127.0.0.1:port (0 = a free port) and returns the bound port.</summary>
		public int Start(int port)
		{
			m_stop = new CancellationTokenSource();
			m_listener = new TcpListener(IPAddress.Loopback, port);
			m_listener.Start();
			Port = ((IPEndPoint)m_listener.LocalEndpoint).Port;
			Task.Run(AcceptLoop);
			return Port;
		}

		public void Stop()
		{
			if (m_listener == null) return;
			m_stop.Cancel();
			m_listener.Stop();
			m_listener = null;
		}

		async Task AcceptLoop()
		{
			TcpListener listener = m_listener;
			CancellationToken stop = m_stop.Token;
			while (!stop.IsCancellationRequested)
			{
				TcpClient client;
				try { client = await listener.AcceptTcpClientAsync(stop); }
				catch (Exception) { return; }
				_ = Task.Run(() => Serve(client));
			}
		}

		/// <summary>One request per connection: read it, answer it, close.</summary>
		async Task Serve(TcpClient client)
		{
			using (client)
			{
				try
				{
					NetworkStream stream = client.GetStream();
					MemoryStream buffer = new MemoryStream();
					byte[] chunk = new byte[16384];
					// reads more of the request; false where the client closed first
					async Task<bool> More()
					{
						int n = await stream.ReadAsync(chunk, 0, chunk.Length);
						buffer.Write(chunk, 0, n);
						return n > 0;
					}
					int headerEnd;
					while ((headerEnd = IndexOf(buffer.GetBuffer(), (int)buffer.Length, "\r\n\r\n", 0)) < 0)
						if (!await More()) return;
					string[] head = Encoding.ASCII.GetString(buffer.GetBuffer(), 0, headerEnd).Split("\r\n");
					string[] requestLine = head[0].Split(' ');
					Dictionary<string, string> headers = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
					foreach (string line in head.Skip(1))
					{
						int colon = line.IndexOf(':');
						if (colon > 0) headers[line.Substring(0, colon).Trim()] = line.Substring(colon + 1).Trim();
					}
					if (headers.TryGetValue("Expect", out string expect) && expect.Equals("100-continue", StringComparison.OrdinalIgnoreCase))
						await stream.WriteAsync(Encoding.ASCII.GetBytes("HTTP/1.1 100 Continue\r\n\r\n"));

					bool chunked = headers.TryGetValue("Transfer-Encoding", out string te) && te.Contains("chunked", StringComparison.OrdinalIgnoreCase);
					long length = headers.TryGetValue("Content-Length", out string cl) ? long.Parse(cl) : 0;
					int bodyStart = headerEnd + 4;
					byte[] body;
					while ((body = Body(buffer, bodyStart, chunked, length)) == null)
						if (!await More()) return;

					string method = requestLine[0], target = requestLine.Length > 1 ? requestLine[1] : "/";
					int q = target.IndexOf('?');
					string path = q < 0 ? target : target.Substring(0, q);
					Dictionary<string, string> fields = q < 0 ? new Dictionary<string, string>() : ParseUrlEncoded(target.Substring(q + 1));
					int status = 200;
					string contentType = "text/plain; charset=utf-8", reply;
					if (path == "/api/call")
					{
						foreach (KeyValuePair<string, string> kv in ParseForm(body, headers.GetValueOrDefault("Content-Type", ""))) fields[kv.Key] = kv.Value;
						contentType = "application/json; charset=utf-8";
						reply = Handle(fields);
					}
					else if (path == "/redirect")
					{
						reply = "Infected: get the current version of the game from your platform's store (platform " + fields.GetValueOrDefault("platform", "?") + ").";
						Log("[backend] " + method + " " + target);
					}
					else if (path == "/redeem")
					{
						lock (State) reply = m_players.Redeem(fields.GetValueOrDefault("code", ""));
						Log("[backend] " + method + " " + target + " -> " + reply);
					}
					else
					{
						status = 404;
						reply = "Not found";
						Log("[backend] " + method + " " + target + " -> 404");
					}
					byte[] bytes = Encoding.UTF8.GetBytes(reply);
					string header = "HTTP/1.1 " + status + (status == 200 ? " OK" : " Not Found") + "\r\nContent-Type: " + contentType
						+ "\r\nContent-Length: " + bytes.Length + "\r\nConnection: close\r\n\r\n";
					await stream.WriteAsync(Encoding.ASCII.GetBytes(header));
					await stream.WriteAsync(bytes);
				}
				catch (Exception e)
				{
					Log("[backend] connection error: " + e.Message);
				}
			}
		}

		/// <summary>Checks the signature, runs the method and wraps its data in the reply form the client parses:
		/// {"meta":{"status","code":"0x....","msg","environment"[,"track"]}, ...data}.</summary>
		public string Handle(Dictionary<string, string> fields)
		{
			string method = fields.GetValueOrDefault("method", "");
			JsonObject reply;
			int status = 200, code = 0;
			string msg = "OK";
			try
			{
				CheckSignature(fields);
				if (!m_methods.TryGetValue(method, out Func<Call, JsonObject> handler))
					throw new ApiError(ApiError.UnknownMethod, "Unknown method " + method);
				lock (State) reply = handler(new Call(fields));
			}
			catch (ApiError e)
			{
				reply = new JsonObject();
				status = e.Status;
				code = e.Code;
				msg = e.Message;
			}
			JsonObject meta = new JsonObject { ["status"] = status.ToString(), ["code"] = "0x" + code.ToString("X4"), ["msg"] = msg, ["environment"] = "dev" };
			// ask for a round-trip timing after each successful call (the trip itself excepted)
			if (code == 0 && method != "infected.track.trip") meta["track"] = "1";
			reply.Insert(0, "meta", meta);
			Log("[backend] " + method + " " + string.Join(" ", fields.Where(f => f.Key != "method" && f.Key != "format" && f.Key != "signature")
				.Select(f => f.Key + "=" + (f.Value.Length > 60 ? f.Value.Substring(0, 60) + "..." : f.Value))) + " -> " + status + " 0x" + code.ToString("X4") + " " + msg);
			return reply.ToJsonString(ms_json);
		}

		/// <summary>The client's signature: MD5 of "key=value;" for every parameter in SortedDictionary order, then the secret key.</summary>
		static void CheckSignature(Dictionary<string, string> fields)
		{
			SortedDictionary<string, string> sorted = new SortedDictionary<string, string>();
			foreach (KeyValuePair<string, string> kv in fields)
				if (kv.Key != "signature") sorted[kv.Key] = kv.Value;
			StringBuilder s = new StringBuilder();
			foreach (KeyValuePair<string, string> kv in sorted) s.Append(kv.Key).Append('=').Append(kv.Value).Append(';');
			s.Append(SecretKey);
			string expected = Convert.ToHexString(MD5.HashData(Encoding.UTF8.GetBytes(s.ToString())));
			if (!fields.TryGetValue("signature", out string given) || !string.Equals(given, expected, StringComparison.OrdinalIgnoreCase))
				throw new ApiError(ApiError.BadSignature, "Invalid signature", 403);
		}

		static Dictionary<string, string> ParseForm(byte[] body, string contentType)
		{
			Match boundary = Regex.Match(contentType, "boundary=\"?([^\";]+)\"?");
			if (!contentType.StartsWith("multipart/form-data", StringComparison.OrdinalIgnoreCase) || !boundary.Success)
				return ParseUrlEncoded(Encoding.UTF8.GetString(body));
			// Latin-1 keeps one char per byte, so each part's bytes can be decoded as UTF-8 afterwards
			Dictionary<string, string> fields = new Dictionary<string, string>();
			foreach (string part in Encoding.Latin1.GetString(body).Split("--" + boundary.Groups[1].Value))
			{
				int split = part.IndexOf("\r\n\r\n", StringComparison.Ordinal);
				Match name = Regex.Match(split < 0 ? "" : part.Substring(0, split), "name=\"([^\"]*)\"");
				if (!name.Success) continue;
				string value = part.Substring(split + 4);
				if (value.EndsWith("\r\n")) value = value.Substring(0, value.Length - 2);
				fields[name.Groups[1].Value] = Encoding.UTF8.GetString(Encoding.Latin1.GetBytes(value));
			}
			return fields;
		}

		static Dictionary<string, string> ParseUrlEncoded(string text)
		{
			Dictionary<string, string> fields = new Dictionary<string, string>();
			foreach (string pair in text.Split('&', StringSplitOptions.RemoveEmptyEntries))
			{
				int eq = pair.IndexOf('=');
				fields[WebUtility.UrlDecode(eq < 0 ? pair : pair.Substring(0, eq))] = eq < 0 ? "" : WebUtility.UrlDecode(pair.Substring(eq + 1));
			}
			return fields;
		}

		/// <summary>The request body once it has all come in (Content-Length or chunked), else null.</summary>
		static byte[] Body(MemoryStream buffer, int start, bool chunked, long length)
		{
			byte[] data = buffer.GetBuffer();
			int end = (int)buffer.Length;
			if (!chunked)
				return end - start < length ? null : data.AsSpan(start, (int)length).ToArray();
			MemoryStream result = new MemoryStream();
			for (int pos = start; ; )
			{
				int lineEnd = IndexOf(data, end, "\r\n", pos);
				if (lineEnd < 0) return null;
				int size = Convert.ToInt32(Encoding.ASCII.GetString(data, pos, lineEnd - pos).Split(';')[0].Trim(), 16);
				if (size == 0) return result.ToArray();
				if (lineEnd + 2 + size + 2 > end) return null;
				result.Write(data, lineEnd + 2, size);
				pos = lineEnd + 2 + size + 2;
			}
		}

		static int IndexOf(byte[] data, int length, string pattern, int from)
		{
			for (int i = from; i <= length - pattern.Length; i++)
			{
				int j = 0;
				while (j < pattern.Length && data[i + j] == pattern[j]) j++;
				if (j == pattern.Length) return i;
			}
			return -1;
		}
	}
}
