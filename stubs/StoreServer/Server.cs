// Stand-in for the book store's server: on 127.0.0.1 it serves from a data folder each store's <store>/data.time, data.bor (the catalogue), covers, screens, banners, avatars and book zips (HEAD sizes, Range requests, Last-Modified), the ad plist and images, and answers AccountManager's calls at POST /<store>/api, keeping users, coins, purchases, bonuses, events and logs in <store>/.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.Json.Nodes;
using System.Threading;

namespace StoreServer
{
	// <store>/server.json holds the rules the server goes by:
	//   bonuses {key: {once, interval, purchasable}}, temp_free {book: expires_at}, versions [...],
	//   receipts [the payloads the app stores issued], all_books [products that open every book], test_ab.
	// <store>/accounts.json is the server's own state: users and used receipts; events.jsonl and logs.jsonl what it received.
	public class Server : IDisposable
	{
		readonly string root;
		readonly HttpListener listener = new HttpListener();
		readonly object gate = new object();
		public readonly int Port;
		public string Url { get { return "http://127.0.0.1:" + Port; } }

		public static int Main(string[] args)
		{
			int port = 8080;
			string data = ".";
			for (int i = 0; i + 1 < args.Length; i++)
			{
				if (args[i] == "--port") port = int.Parse(args[++i]);
				else if (args[i] == "--data") data = args[++i];
			}
			using (var server = new Server(data, port))
			{
				Console.WriteLine("store server on " + server.Url + " serving " + Path.GetFullPath(data));
				Thread.Sleep(Timeout.Infinite);
			}
			return 0;
		}

		// Port 0 takes a free one.
		public Server(string root, int port = 0)
		{
			this.root = Path.GetFullPath(root);
			if (port == 0)
			{
				var probe = new TcpListener(IPAddress.Loopback, 0);
				probe.Start();
				port = ((IPEndPoint)probe.LocalEndpoint).Port;
				probe.Stop();
			}
			Port = port;
			listener.Prefixes.Add(Url + "/");
			listener.Start();
			new Thread(Serve) { IsBackground = true }.Start();
		}

		public void Dispose()
		{
			listener.Close();
		}

		void Serve()
		{
			while (listener.IsListening)
			{
				HttpListenerContext context;
				try { context = listener.GetContext(); }
				catch (Exception) { return; }
				ThreadPool.QueueUserWorkItem(_ => Handle(context));
			}
		}

		void Handle(HttpListenerContext context)
		{
			var request = context.Request;
			var response = context.Response;
			try
			{
				string path = Uri.UnescapeDataString(request.Url.AbsolutePath).TrimStart('/');
				if (request.HttpMethod == "POST" && path.EndsWith("/api"))
				{
					string body = new StreamReader(request.InputStream, Encoding.UTF8).ReadToEnd();
					string answer;
					lock (gate)
						answer = Api(Path.Combine(root, path.Substring(0, path.Length - 4)), JsonNode.Parse(body).AsObject()).ToJsonString();
					Send(response, 200, Encoding.UTF8.GetBytes(answer), "application/json");
					return;
				}
				string file = Path.GetFullPath(Path.Combine(root, path));
				if (!file.StartsWith(root) || !File.Exists(file))
				{
					Send(response, 404, new byte[0], "text/plain");
					return;
				}
				// A range (the app fetches book zips 1 MB at a time) reads only its own bytes, and a HEAD none.
				using (var stream = File.OpenRead(file))
				{
					long length = stream.Length, from = 0, to = length - 1;
					string range = request.Headers["Range"];
					response.Headers["Last-Modified"] = File.GetLastWriteTimeUtc(file).ToString("R");
					bool ranged = range != null && range.StartsWith("bytes=");
					if (ranged)
					{
						var ends = range.Substring(6).Split('-');
						from = long.Parse(ends[0]);
						to = ends[1] == string.Empty ? length - 1 : Math.Min(long.Parse(ends[1]), length - 1);
						response.Headers["Content-Range"] = "bytes " + from + "-" + to + "/" + length;
					}
					var bytes = new byte[Math.Max(0, to - from + 1)];
					stream.Position = from;
					if (request.HttpMethod != "HEAD") stream.ReadExactly(bytes);
					Send(response, ranged ? 206 : 200, bytes, "application/octet-stream", request.HttpMethod == "HEAD");
				}
			}
			catch (Exception e)
			{
				try { Send(response, 500, Encoding.UTF8.GetBytes(e.Message), "text/plain"); } catch (Exception) { }
			}
		}

		static void Send(HttpListenerResponse response, int status, byte[] bytes, string type, bool headOnly = false)
		{
			response.StatusCode = status;
			response.ContentType = type;
			response.ContentLength64 = bytes.Length;
			if (!headOnly)
				response.OutputStream.Write(bytes, 0, bytes.Length);
			response.Close();
		}

		// The account calls of one store, each answered in turn.
		JsonObject Api(string store, JsonObject body)
		{
			var state = Load(Path.Combine(store, "accounts.json"));
			string before = state.ToJsonString();
			var rules = Load(Path.Combine(store, "server.json"));
			var users = Obj(state, "users");
			string userId = (string)body["user_id"];
			var user = userId != null && users[userId] is JsonObject u && (string)u["key"] == (string)body["key"] ? u : null;
			var results = new JsonArray();
			foreach (JsonObject call in body["calls"].AsArray())
			{
				var p = call["params"] as JsonObject ?? new JsonObject();
				try
				{
					var result = Call((string)call["method"], p, store, rules, state, ref user);
					results.Add(new JsonObject { ["result"] = result });
				}
				catch (ApiError e)
				{
					results.Add(new JsonObject { ["error"] = new JsonObject { ["code"] = e.Code, ["message"] = e.Message } });
				}
			}
			// Log and event calls, which the app sends for every log line, leave the state as it was.
			string after = state.ToJsonString();
			if (after != before) File.WriteAllText(Path.Combine(store, "accounts.json"), after);
			return new JsonObject { ["time"] = Now(), ["results"] = results };
		}

		JsonNode Call(string method, JsonObject p, string store, JsonObject rules, JsonObject state, ref JsonObject user)
		{
			var users = Obj(state, "users");
			if (method == "user/register")
			{
				string id = (1000 + users.Count + 1).ToString();
				user = new JsonObject { ["key"] = Guid.NewGuid().ToString("N"), ["device"] = (string)p["device_id"], ["coins"] = 0 };
				users[id] = user;
				return new JsonObject { ["user_id"] = id, ["key"] = (string)user["key"], ["test_ab"] = (string)rules["test_ab"] ?? "a" };
			}
			if (method == "user/sign_in")
			{
				var account = users.Select(e => e.Value as JsonObject).FirstOrDefault(a => (string)a["email"] == (string)p["email"]);
				if (account == null) throw new ApiError(-32005, "user_not_found");
				if ((string)account["password"] != (string)p["password"]) throw new ApiError(-32002, "wrong_password");
				user = account;
				return new JsonObject { ["user_id"] = users.First(e => e.Value == account).Key, ["key"] = (string)account["key"] };
			}
			if (method == "debug/log" || method == "events/add")
			{
				string file = Path.Combine(store, method == "debug/log" ? "logs.jsonl" : "events.jsonl");
				foreach (var item in p[method == "debug/log" ? "logs" : "events"].AsArray())
					File.AppendAllText(file, item.ToJsonString() + "\n");
				return new JsonObject();
			}
			if (user == null) throw new ApiError(-32001, "unauthorized");
			var catalogue = ReadCatalogue(store);
			var me = user;
			switch (method)
			{
				case "user/sign_up":
					if (users.Any(e => e.Value != me && (string)e.Value["email"] == (string)p["email"])) throw new ApiError(-32006, "email_exists");
					user["email"] = (string)p["email"];
					user["password"] = (string)p["password"];
					return new JsonObject { ["email"] = (string)p["email"] };
				case "user/forgot_password":
					var owner = users.Select(e => e.Value as JsonObject).FirstOrDefault(a => (string)a["email"] == (string)p["email"]);
					if (owner == null) throw new ApiError(-32005, "user_not_found");
					owner["password_reset_at"] = Now();
					return new JsonObject();
				case "user/info":
					return new JsonObject { ["coins"] = (int)user["coins"] };
				case "user/get_versions":
					return (rules["versions"] ?? new JsonArray()).DeepClone();
				case "user/data":
					var books = new JsonArray();
					foreach (string key in catalogue.books.Keys)
					{
						var book = new JsonObject { ["key"] = key, ["purchased"] = Has(user, "purchased", key), ["favorite"] = (bool?)Obj(user, "favorites")[key] ?? false };
						if (Obj(user, "rates")[key] != null) book["user_rate"] = (int)Obj(user, "rates")[key];
						if (Obj(rules, "temp_free")[key] != null) book["expires_at"] = (long)Obj(rules, "temp_free")[key];
						books.Add(book);
					}
					return new JsonObject { ["coins"] = (int)user["coins"], ["books"] = books };
				case "user/migrate":
					if (user["migrated_from"] != null) return new JsonObject { ["coins"] = (int)user["coins"] };
					user["migrated_from"] = p["old_user_id"].DeepClone();
					user["coins"] = (int)user["coins"] + (int)p["coins"];
					foreach (var key in p["books"].AsArray()) Add(user, "purchased", (string)key);
					return new JsonObject { ["coins"] = (int)user["coins"] };
				case "book/link":
					string bookKey = (string)p["key"];
					if (!catalogue.books.ContainsKey(bookKey)) throw new ApiError(-32602, "unknown_book");
					if (!Entitled(user, rules, catalogue, bookKey)) throw new ApiError(-32003, "book_not_purchased");
					return new JsonObject { ["link"] = "/books/" + bookKey + "-" };
				case "book/rate":
					Obj(user, "rates")[(string)p["key"]] = (int)p["rate"];
					return new JsonObject();
				case "book/favorite":
					Obj(user, "favorites")[(string)p["key"]] = (bool)p["favorite"];
					return new JsonObject();
				case "purchase/check":
					return Purchase(user, rules, state, catalogue, (string)p["receipt"], (string)p["product"]);
				case "bonuses/all":
					var available = new JsonObject();
					foreach (var rule in Obj(rules, "bonuses"))
						available[rule.Key] = new JsonArray(rule.Value.DeepClone());
					var used = new JsonObject();
					foreach (var b in Obj(user, "bonuses"))
						used[b.Key] = new JsonObject { ["time"] = (long)b.Value };
					return new JsonObject { ["available_bonuses"] = available, ["user_bonuses"] = used };
				case "bonuses/action":
					string action = (string)p["action"];
					var bonus = Obj(rules, "bonuses")[action] as JsonObject;
					var last = Obj(user, "bonuses")[action];
					bool once = (bool?)bonus?["once"] ?? true;
					if (bonus == null || last != null && (once || Now() - (long)last < ((long?)bonus["interval"] ?? 0)))
						throw new ApiError(-32008, "bonus_not_available");
					Obj(user, "bonuses")[action] = Now();
					user["coins"] = (int)user["coins"] + catalogue.Coins((string)bonus["purchasable"]);
					return new JsonObject { [action] = new JsonObject { ["time"] = Now() } };
			}
			throw new ApiError(-32601, "method_not_found");
		}

		// With no receipt the product is bought with coins; a receipt must be one the app stores
		// issued and not yet used.
		JsonObject Purchase(JsonObject user, JsonObject rules, JsonObject state, Catalogue catalogue, string receipt, string product)
		{
			if (!catalogue.inapps.ContainsKey(product)) throw new ApiError(-32602, "unknown_product");
			var usedReceipts = state["used_receipts"] as JsonArray ?? (JsonArray)(state["used_receipts"] = new JsonArray());
			if (receipt == null)
			{
				int price = catalogue.Coins(product);
				if ((int)user["coins"] < price) throw new ApiError(-32004, "not_enough_coins");
				user["coins"] = (int)user["coins"] - price;
			}
			else
			{
				var issued = rules["receipts"] as JsonArray ?? new JsonArray();
				if (!issued.Any(r => (string)r == receipt) || usedReceipts.Any(r => (string)r == receipt)) throw new ApiError(-32007, "receipt_not_issued");
				usedReceipts.Add(receipt);
				if (catalogue.inapps[product].Get<string>("type") == "consumable")
					user["coins"] = (int)user["coins"] + catalogue.Coins(product);
			}
			bool all = (rules["all_books"] as JsonArray ?? new JsonArray()).Any(r => (string)r == product);
			foreach (var book in catalogue.books)
				if (all || book.Value.Get<string>("inapp") == product)
					Add(user, "purchased", book.Key);
			return new JsonObject { ["success"] = true, ["receipt_id"] = receipt == null ? 0 : usedReceipts.Count };
		}

		bool Entitled(JsonObject user, JsonObject rules, Catalogue catalogue, string key)
		{
			var book = catalogue.books[key];
			var expires = Obj(rules, "temp_free")[key];
			string inapp = book.Get<string>("inapp");
			return book.Get<bool>("is_free") || Has(user, "purchased", key) || catalogue.trials.Contains(key)
				|| expires != null && (long)expires > Now() || string.IsNullOrEmpty(inapp) || catalogue.Coins(inapp) == 0;
		}

		class Catalogue
		{
			public Dictionary<string, Hashtable> books = new Dictionary<string, Hashtable>();
			public Dictionary<string, Hashtable> inapps = new Dictionary<string, Hashtable>();
			public HashSet<string> trials = new HashSet<string>();
			public int Coins(string product) { return product != null && inapps.ContainsKey(product) ? inapps[product].Get<int>("coins") : 0; }
		}

		static Catalogue ReadCatalogue(string store)
		{
			var catalogue = new Catalogue();
			string file = Path.Combine(store, "data.bor");
			var data = File.Exists(file) ? BOR.Decode(File.ReadAllBytes(file)) as Hashtable : null;
			if (data == null) return catalogue;
			foreach (DictionaryEntry locale in data.Get<Hashtable>("locales") ?? new Hashtable())
			{
				foreach (Hashtable book in ((Hashtable)locale.Value).Get<ArrayList>("books") ?? new ArrayList())
					catalogue.books[book.Get<string>("key")] = book;
				foreach (DictionaryEntry trial in ((Hashtable)locale.Value).Get<Hashtable>("trialbooks") ?? new Hashtable())
					catalogue.trials.Add((string)trial.Key);
			}
			foreach (DictionaryEntry inapp in data.Get<Hashtable>("inapps") ?? new Hashtable())
				catalogue.inapps[(string)inapp.Key] = (Hashtable)inapp.Value;
			return catalogue;
		}

		static JsonObject Load(string file)
		{
			return File.Exists(file) ? JsonNode.Parse(File.ReadAllText(file)).AsObject() : new JsonObject();
		}

		static JsonObject Obj(JsonObject parent, string name)
		{
			return parent[name] as JsonObject ?? (JsonObject)(parent[name] = new JsonObject());
		}

		static bool Has(JsonObject user, string list, string key)
		{
			return user[list] is JsonArray a && a.Any(k => (string)k == key);
		}

		static void Add(JsonObject user, string list, string key)
		{
			if (!Has(user, list, key))
				(user[list] as JsonArray ?? (JsonArray)(user[list] = new JsonArray())).Add(key);
		}

		static long Now()
		{
			return DateTimeOffset.UtcNow.ToUnixTimeSeconds();
		}

		class ApiError : Exception
		{
			public readonly int Code;
			public ApiError(int code, string message) : base(message) { Code = code; }
		}
	}
}
