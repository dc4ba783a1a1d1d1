// Stand-in for the game's HTTP game server and its master-data file server. A plain console program on 127.0.0.1, not a
// rebuilt server: it answers the paths the client calls (login, play, items, social) with replies in the shapes the
// client's parsers read, built from the request and one small in-memory player (Game.cs) plus a few fixed fake players,
// and serves manifest.json, asset_manifest.json and client_master.json at /files/client/build_<version>_client/.
// Nothing is kept on disk; every request is printed as one line.
// The checks stay in force as a real server keeps them: client version (HTTP 412), master data version (HTTP 409 with
// ConflictError and masterDataVersion), OAuth 1.0a HMAC-SHA1 signature and session ("Invalid signature", HTTP 401),
// maintenance (HTTP 503), and payment: every premium (gold) spin and purchase is refused, as the unpaid bank pays none.
// Usage: GameServer <port> [master data file] [client version]
//   master data file: default src/MasterData/client_master.json of the checkout that holds this program.
//   client version: the one clientVersion accepted; default $GAME_CLIENT_VERSION, else "1.0.0".
//   maintenance: on while $GAME_SERVER_MAINTENANCE is "1" or names a file that exists.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Text.Json.Nodes;

namespace GameServer
{
	/// <summary>
	/// One request as the handlers read it: query, form and JSON body fields, and the session cookie.
	/// </summary>
	public class Request
	{
		public string Method;
		public string Path;
		public string Body = string.Empty;
		public bool IsForm;
		public List<KeyValuePair<string, string>> QueryPairs = new List<KeyValuePair<string, string>>();
		public List<KeyValuePair<string, string>> FormPairs = new List<KeyValuePair<string, string>>();
		public JsonObject Json;
		public string SessionId;

		/// <summary>The named field from the JSON body, else the form body, else the query; null when absent.</summary>
		public string Param(string name)
		{
			JsonNode node = Json != null ? Json[name] : null;
			if (node != null)
			{
				return node is JsonValue ? node.ToString() : node.ToJsonString();
			}
			return FormPairs.Concat(QueryPairs).FirstOrDefault(pair => pair.Key == name).Value;
		}

		/// <summary>The named field of the query only.</summary>
		public string Query(string name)
		{
			return QueryPairs.FirstOrDefault(pair => pair.Key == name).Value;
		}

		public int Int(string name, int fallback = 0)
		{
			int value;
			return int.TryParse(Param(name), out value) ? value : fallback;
		}

		/// <summary>The named field as a list of numbers: a JSON array, or text such as "[ 3,7 ]" or "3,7".</summary>
		public List<int> Ints(string name)
		{
			List<int> list = new List<int>();
			string text = Param(name);
			if (text != null)
			{
				foreach (string part in text.Trim('[', ']', ' ').Split(','))
				{
					int value;
					if (int.TryParse(part.Trim().Trim('"'), out value))
					{
						list.Add(value);
					}
				}
			}
			return list;
		}

		public static List<KeyValuePair<string, string>> ParsePairs(string text)
		{
			List<KeyValuePair<string, string>> list = new List<KeyValuePair<string, string>>();
			foreach (string part in text.TrimStart('?').Split('&', StringSplitOptions.RemoveEmptyEntries))
			{
				int eq = part.IndexOf('=');
				string key = eq < 0 ? part : part.Substring(0, eq);
				string value = eq < 0 ? string.Empty : part.Substring(eq + 1);
				list.Add(new KeyValuePair<string, string>(Unescape(key), Unescape(value)));
			}
			return list;
		}

		public static string Unescape(string text)
		{
			return Uri.UnescapeDataString(text.Replace('+', ' '));
		}
	}

	/// <summary>
	/// A reply: status, body, content type and the session cookie to set.
	/// </summary>
	public class Reply
	{
		/// <summary>JSON as written: only what JSON needs is escaped.</summary>
		public static readonly JsonSerializerOptions Options = new JsonSerializerOptions { Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping };
		public int Status = 200;
		/// <summary>The status line's reason phrase, when not the standard one.</summary>
		public string Reason;
		public string Body;
		public string ContentType = "application/json";
		public string SetCookie;

		public static Reply Json(JsonNode node, int status = 200)
		{
			return new Reply { Status = status, Body = node.ToJsonString(Options) };
		}

		/// <summary>
		/// A refused signature or session: HTTP 401 whose reason phrase and body say "Invalid signature", which the
		/// client takes for "the account has been used in another device".
		/// </summary>
		public static Reply InvalidSignature(string detail)
		{
			return new Reply { Status = 401, Reason = "Invalid signature", Body = "Invalid signature" + detail, ContentType = "text/plain" };
		}

		/// <summary>An error as the server's framework writes it: {"message": text}.</summary>
		public static Reply Message(int status, string text)
		{
			return Json(new JsonObject { ["message"] = text }, status);
		}
	}

	public static class Program
	{
		const string ConsumerKey = "YOUR_CONSUMER_KEY";
		const string ConsumerSecret = "YOUR_CONSUMER_SECRET";

		static Game sGame;
		static string sClientVersion;
		/// <summary>The one session: the latest sign-in; a sign-in elsewhere ends the one before.</summary>
		static string sSessionId;
		static string sRequestToken;
		static bool sAuthorized;

		public static int Main(string[] args)
		{
			if (args.Length < 1)
			{
				Console.Error.WriteLine("usage: GameServer <port> [master data file] [client version]");
				return 2;
			}
			int port = int.Parse(args[0]);
			string masterPath = args.Length > 1 ? args[1] : FindMasterData();
			sClientVersion = args.Length > 2 ? args[2] : (Environment.GetEnvironmentVariable("GAME_CLIENT_VERSION") ?? "1.0.0");
			sGame = new Game(new MasterData(File.ReadAllText(masterPath)));

			HttpListener listener = new HttpListener();
			listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
			listener.Start();
			Console.WriteLine("Game server stand-in on http://127.0.0.1:" + port + "/ (master data version " + sGame.Master.Version
				+ " from " + masterPath + ", client version " + sClientVersion + ")");
			while (true)
			{
				HttpListenerContext context = listener.GetContext();
				Reply reply;
				string path = context.Request.Url.AbsolutePath;
				try
				{
					reply = Handle(context.Request);
				}
				catch (Exception e)
				{
					reply = Reply.Message(500, e.GetType().Name + ": " + e.Message);
				}
				Console.WriteLine(DateTime.Now.ToString("HH:mm:ss") + " " + context.Request.HttpMethod + " " + path + " " + reply.Status);
				Send(context.Response, reply);
			}
		}

		/// <summary>
		/// Walks up from the program's folder (then from the current folder) to the one holding the master data file.
		/// </summary>
		static string FindMasterData()
		{
			foreach (string start in new[] { AppContext.BaseDirectory, Environment.CurrentDirectory })
			{
				for (DirectoryInfo dir = new DirectoryInfo(start); dir != null; dir = dir.Parent)
				{
					string path = Path.Combine(dir.FullName, "src", "MasterData", "client_master.json");
					if (File.Exists(path))
					{
						return path;
					}
				}
			}
			throw new FileNotFoundException("No src/MasterData/client_master.json above " + AppContext.BaseDirectory);
		}

		static void Send(HttpListenerResponse response, Reply reply)
		{
			byte[] body = Encoding.UTF8.GetBytes(reply.Body ?? string.Empty);
			response.StatusCode = reply.Status;
			if (reply.Reason != null)
			{
				response.StatusDescription = reply.Reason;
			}
			response.ContentType = reply.ContentType + "; charset=utf-8";
			if (reply.SetCookie != null)
			{
				response.Headers.Add("Set-Cookie", reply.SetCookie);
			}
			response.ContentLength64 = body.Length;
			try
			{
				response.OutputStream.Write(body, 0, body.Length);
				response.Close();
			}
			catch (Exception)
			{
				response.Abort();
			}
		}

		static bool InMaintenance()
		{
			string flag = Environment.GetEnvironmentVariable("GAME_SERVER_MAINTENANCE");
			return !string.IsNullOrEmpty(flag) && (flag == "1" || File.Exists(flag));
		}

		static Reply Handle(HttpListenerRequest http)
		{
			Request req = new Request();
			req.Method = http.HttpMethod.ToUpperInvariant();
			req.Path = http.Url.AbsolutePath.Trim('/');
			req.QueryPairs = Request.ParsePairs(http.Url.Query);
			if (http.HasEntityBody)
			{
				using (StreamReader reader = new StreamReader(http.InputStream, Encoding.UTF8))
				{
					req.Body = reader.ReadToEnd();
				}
			}
			req.IsForm = (http.ContentType ?? string.Empty).StartsWith("application/x-www-form-urlencoded", StringComparison.OrdinalIgnoreCase);
			string body = req.Body.Trim();
			if (body.StartsWith("{"))
			{
				try
				{
					req.Json = JsonNode.Parse(body) as JsonObject;
				}
				catch (Exception)
				{
					return Reply.Message(400, "The request body is not valid JSON.");
				}
			}
			else if (body.Contains("="))
			{
				req.FormPairs = Request.ParsePairs(body);
			}
			Cookie cookie = http.Cookies["session"];
			req.SessionId = cookie != null ? cookie.Value : null;

			if (req.Path.StartsWith("files/"))
			{
				return sGame.ServeFile(req.Path);
			}
			if (InMaintenance())
			{
				return Reply.Json(new JsonObject { ["reason"] = "Service Unavailable\nThe game is under maintenance. Please try again later." }, 503);
			}
			Dictionary<string, string> oauth = OAuthParameters(http, req);
			bool login = req.Path == "login" || req.Path == "login/authorize";
			if (!login && req.Query("clientVersion") != sClientVersion)
			{
				return Reply.Message(412, "Client version " + req.Query("clientVersion") + " is no longer supported. Please update the game.");
			}
			if (!SignatureValid(http, req, oauth))
			{
				return Reply.InvalidSignature(string.Empty);
			}
			if (req.Path == "login")
			{
				sSessionId = RandomHex(16);
				sRequestToken = RandomHex(20);
				sAuthorized = false;
				return new Reply
				{
					Body = new JsonObject { ["oauth_token"] = sRequestToken, ["oauth_callback_confirmed"] = "true" }.ToJsonString(Reply.Options),
					SetCookie = "session=" + sSessionId + "; Path=/; HttpOnly"
				};
			}
			if (sSessionId == null || req.SessionId != sSessionId || (!sAuthorized && req.Path != "login/authorize"))
			{
				return Reply.InvalidSignature(": the session is not valid (signed in on another device?)");
			}
			if (req.Path == "login/authorize")
			{
				string verifier;
				if (!oauth.TryGetValue("oauth_verifier", out verifier))
				{
					verifier = req.Param("verifier");
				}
				if (sAuthorized || verifier != Verifier(sRequestToken))
				{
					return Reply.Message(401, "Invalid verifier");
				}
				sAuthorized = true;
				sGame.SignIn(req.Param("fbid"));
				return Reply.Json(sGame.FullUserReply());
			}
			if (req.Query("masterVersion") != sGame.Master.Version.ToString())
			{
				return Reply.Json(new JsonObject
				{
					["error"] = "ConflictError",
					["message"] = "ConflictError: the master data version has changed.",
					["masterDataVersion"] = sGame.Master.Version
				}, 409);
			}
			return sGame.Call(req) ?? Reply.Message(404, "No such path: " + req.Path);
		}

		/// <summary>
		/// The request's oauth_* parameters: from the Authorization header, else from the query or the form body.
		/// </summary>
		static Dictionary<string, string> OAuthParameters(HttpListenerRequest http, Request req)
		{
			Dictionary<string, string> oauth = new Dictionary<string, string>();
			string header = http.Headers["Authorization"];
			if (header != null && header.StartsWith("OAuth ", StringComparison.OrdinalIgnoreCase))
			{
				foreach (string part in header.Substring(6).Split(','))
				{
					int eq = part.IndexOf('=');
					if (eq > 0)
					{
						oauth[Uri.UnescapeDataString(part.Substring(0, eq).Trim())] = Uri.UnescapeDataString(part.Substring(eq + 1).Trim().Trim('"'));
					}
				}
				oauth.Remove("realm");
			}
			foreach (KeyValuePair<string, string> pair in req.QueryPairs.Concat(req.IsForm ? req.FormPairs : new List<KeyValuePair<string, string>>()))
			{
				if (pair.Key.StartsWith("oauth_"))
				{
					oauth[pair.Key] = pair.Value;
				}
			}
			return oauth;
		}

		/// <summary>
		/// RFC 5849 HMAC-SHA1: the base string is the method, the base URI and the sorted, encoded parameters (query,
		/// form body, OAuth header); the key is the consumer secret and an empty token secret (no token secret is
		/// handed out: the session cookie identifies the player).
		/// </summary>
		static bool SignatureValid(HttpListenerRequest http, Request req, Dictionary<string, string> oauth)
		{
			string signature;
			string method;
			if (!oauth.TryGetValue("oauth_signature", out signature) || !oauth.TryGetValue("oauth_signature_method", out method)
				|| method != "HMAC-SHA1" || !oauth.ContainsKey("oauth_nonce") || !oauth.ContainsKey("oauth_timestamp")
				|| !oauth.TryGetValue("oauth_consumer_key", out string key) || key != ConsumerKey)
			{
				return false;
			}
			IEnumerable<KeyValuePair<string, string>> sent = req.QueryPairs.Concat(req.IsForm ? req.FormPairs : new List<KeyValuePair<string, string>>());
			List<(string, string)> pairs = sent.Where(p => !p.Key.StartsWith("oauth_")).Concat(oauth.Where(p => p.Key != "oauth_signature"))
				.Select(p => (Uri.EscapeDataString(p.Key), Uri.EscapeDataString(p.Value))).ToList();
			pairs.Sort((a, b) => a.Item1 != b.Item1 ? string.CompareOrdinal(a.Item1, b.Item1) : string.CompareOrdinal(a.Item2, b.Item2));
			string baseUri = http.Url.Scheme + "://" + http.Url.Authority.ToLowerInvariant() + http.Url.AbsolutePath;
			string baseString = req.Method + "&" + Uri.EscapeDataString(baseUri) + "&"
				+ Uri.EscapeDataString(string.Join("&", pairs.Select(p => p.Item1 + "=" + p.Item2)));
			byte[] expected = HMACSHA1.HashData(Encoding.ASCII.GetBytes(Uri.EscapeDataString(ConsumerSecret) + "&"), Encoding.ASCII.GetBytes(baseString));
			byte[] given;
			try
			{
				given = Convert.FromBase64String(signature);
			}
			catch (FormatException)
			{
				return false;
			}
			return CryptographicOperations.FixedTimeEquals(expected, given);
		}

		/// <summary>The verifier the platform hands the client for a token: hex SHA-1 of "verifier:" + token.</summary>
		static string Verifier(string token)
		{
			return Convert.ToHexStringLower(SHA1.HashData(Encoding.UTF8.GetBytes("verifier:" + token)));
		}

		static string RandomHex(int bytes)
		{
			return Convert.ToHexStringLower(RandomNumberGenerator.GetBytes(bytes));
		}
	}
}
