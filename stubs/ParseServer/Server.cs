// Stand-in for the game's backend (a Parse REST server): anonymous users, sessions and stored
// objects, kept in memory and served over HTTP on 127.0.0.1.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json.Nodes;
using System.Threading;

namespace ParseServer
{
	public class Server
	{
		static readonly string[] reserved = { "objectId", "sessionToken", "createdAt", "updatedAt", "authData" };
		readonly HttpListener listener = new HttpListener();
		readonly List<JsonObject> users = new List<JsonObject>();
		readonly List<KeyValuePair<string, JsonObject>> objects = new List<KeyValuePair<string, JsonObject>>();

		public int Port { get; private set; }

		// Copies of the stored objects (class name + fields) and users, for inspection.
		public List<KeyValuePair<string, JsonObject>> Objects {
			get { lock (users) return objects.Select(o => new KeyValuePair<string, JsonObject>(o.Key, (JsonObject)o.Value.DeepClone())).ToList(); }
		}

		public List<JsonObject> Users {
			get { lock (users) return users.Select(u => (JsonObject)u.DeepClone()).ToList(); }
		}

		// Port 0 picks a free port (see Port).
		public static Server Start(int port)
		{
			if (port == 0) {
				var probe = new TcpListener(IPAddress.Loopback, 0);
				probe.Start();
				port = ((IPEndPoint)probe.LocalEndpoint).Port;
				probe.Stop();
			}
			var s = new Server { Port = port };
			s.listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
			s.listener.Start();
			new Thread(s.Loop) { IsBackground = true }.Start();
			return s;
		}

		public void Stop()
		{
			listener.Close();
		}

		void Loop()
		{
			while (true) {
				HttpListenerContext ctx;
				try { ctx = listener.GetContext(); } catch (Exception) { return; }
				int status;
				JsonObject reply;
				try {
					lock (users) status = Handle(ctx.Request, out reply);
				} catch (Exception) {
					status = 400;
					reply = Error(107, "bad request");
				}
				try {
					byte[] bytes = Encoding.UTF8.GetBytes(reply.ToJsonString());
					ctx.Response.StatusCode = status;
					ctx.Response.ContentType = "application/json";
					ctx.Response.OutputStream.Write(bytes, 0, bytes.Length);
					ctx.Response.Close();
				} catch (Exception) { }
			}
		}

		int Handle(HttpListenerRequest req, out JsonObject reply)
		{
			string[] path = req.Url.AbsolutePath.Trim('/').Split('/');
			string method = req.HttpMethod, now = DateTime.UtcNow.ToString("yyyy-MM-ddTHH:mm:ss.fffZ");
			JsonObject user = users.Find(u => (string)u["sessionToken"] == req.Headers["X-Parse-Session-Token"]);
			string route = path.Length > 1 && path.Length < 4 && path[0] == "1" ? method + " " + path[1] + (path.Length == 3 ? "/" : "") : "";
			if (route == "POST users") {
				JsonObject body = Body(req);
				string anonId = (string)body["authData"]["anonymous"]["id"];
				user = users.Find(u => (string)u["authData"]["anonymous"]["id"] == anonId);
				int status = 200;
				if (user == null) {
					user = new JsonObject { ["objectId"] = Random(10), ["username"] = Random(25),
						["sessionToken"] = "r:" + Convert.ToHexString(RandomNumberGenerator.GetBytes(16)).ToLowerInvariant(),
						["createdAt"] = now, ["authData"] = body["authData"].DeepClone() };
					users.Add(user);
					status = 201;
					Console.WriteLine("server: created user " + user["username"]);
				}
				reply = Pick(user, "objectId", "username", "sessionToken", "createdAt");
				return status;
			}
			if (route == "GET users/" && path[2] == "me" || route == "PUT users/") {
				if (user == null || method == "PUT" && (string)user["objectId"] != path[2]) {
					reply = Error(209, "invalid session token");
					return 400;
				}
				if (method == "GET") {
					reply = (JsonObject)user.DeepClone();
					reply.Remove("authData");
					return 200;
				}
				JsonObject body = Body(req);
				foreach (var kv in body)
					if (!reserved.Contains(kv.Key) && !kv.Key.StartsWith("_"))
						user[kv.Key] = kv.Value?.DeepClone();
				user["updatedAt"] = now;
				Console.WriteLine("server: updated user " + user["username"] + " " + body.ToJsonString());
				reply = new JsonObject { ["updatedAt"] = now };
				return 200;
			}
			if (route == "POST classes/") {
				JsonObject body = Body(req);
				Console.WriteLine("server: stored " + path[2] + " " + body.ToJsonString());
				body["objectId"] = Random(10);
				body["createdAt"] = now;
				objects.Add(new KeyValuePair<string, JsonObject>(path[2], body));
				reply = Pick(body, "objectId", "createdAt");
				return 201;
			}
			reply = Error(101, "not found");
			return 404;
		}

		// A body that is not a JSON object throws, which answers 400.
		static JsonObject Body(HttpListenerRequest req)
		{
			return (JsonObject)JsonNode.Parse(new StreamReader(req.InputStream).ReadToEnd());
		}

		static JsonObject Pick(JsonObject from, params string[] keys)
		{
			var o = new JsonObject();
			foreach (string k in keys)
				o[k] = from[k]?.DeepClone();
			return o;
		}

		static JsonObject Error(int code, string error)
		{
			return new JsonObject { ["code"] = code, ["error"] = error };
		}

		static string Random(int length)
		{
			const string chars = "ABCDEFGHIJKLMNOPQRSTUVWXYZabcdefghijklmnopqrstuvwxyz0123456789";
			return new string(Enumerable.Range(0, length).Select(_ => chars[RandomNumberGenerator.GetInt32(chars.Length)]).ToArray());
		}
	}

	public static class Program
	{
		public static void Main(string[] args)
		{
			int port = args.Length > 0 ? int.Parse(args[0]) : 1337;
			Server.Start(port);
			Console.WriteLine("Parse server stand-in listening on http://127.0.0.1:" + port + "/");
			Thread.Sleep(Timeout.Infinite);
		}
	}
}
