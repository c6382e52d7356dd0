// Stand-in for the Parse SDK: ParseClient, ParseObject, ParseUser and ParseInitializeBehaviour,
// talking plain REST over HTTP to the server named in ParseClient.server.
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using MiniJSON;

namespace Parse
{
	public static class ParseClient
	{
		public static string server = "https://api.parse.com/1/";
		static string applicationId, dotnetKey;
		static readonly HttpClient http = new HttpClient();

		public static void Initialize(string applicationId, string dotnetKey)
		{
			ParseClient.applicationId = applicationId;
			ParseClient.dotnetKey = dotnetKey;
		}

		// Sends one request; fails when there is no answer or its status is 400 or more.
		internal static async Task<Dictionary<string, object>> Request(HttpMethod method, string path, object body, string sessionToken)
		{
			var request = new HttpRequestMessage(method, server + path);
			request.Headers.TryAddWithoutValidation("X-Parse-Application-Id", applicationId);
			request.Headers.TryAddWithoutValidation("X-Parse-Windows-Key", dotnetKey);
			if (sessionToken != null)
				request.Headers.TryAddWithoutValidation("X-Parse-Session-Token", sessionToken);
			if (body != null)
				request.Content = new StringContent(Json.Serialize(body), Encoding.UTF8, "application/json");
			using (HttpResponseMessage response = await http.SendAsync(request).ConfigureAwait(false)) {
				string text = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
				if ((int)response.StatusCode >= 400)
					throw new Exception("Parse " + method + " " + path + " failed: " + (int)response.StatusCode + " " + text);
				return Json.Deserialize(text) as Dictionary<string, object> ?? new Dictionary<string, object>();
			}
		}
	}

	public class ParseObject
	{
		internal readonly Dictionary<string, object> fields = new Dictionary<string, object>();
		internal string objectId;
		readonly string className;

		public ParseObject(string className)
		{
			this.className = className;
		}

		public object this[string key] {
			get { return fields[key]; }
			set { fields[key] = value; }
		}

		public bool ContainsKey(string key)
		{
			return fields.ContainsKey(key);
		}

		// Creates the object on the server the first time, updates it afterwards.
		public virtual async Task SaveAsync()
		{
			bool isNew = objectId == null;
			var answer = await ParseClient.Request(isNew ? HttpMethod.Post : HttpMethod.Put,
				"classes/" + className + (isNew ? "" : "/" + objectId), fields, null).ConfigureAwait(false);
			if (isNew)
				objectId = (string)answer["objectId"];
		}
	}

	// The current user is kept across starts as JSON in PlayerPrefs["ParseCurrentUser"].
	public class ParseUser : ParseObject
	{
		const string prefsKey = "ParseCurrentUser";
		static ParseUser current;
		static bool loaded;

		ParseUser() : base("_User") { }

		// Non-public on purpose: the game reads it by reflection.
		string SessionToken { get; set; }

		public string Username {
			get { return ContainsKey("username") ? this["username"] as string : null; }
		}

		public bool IsAuthenticated {
			get { return !string.IsNullOrEmpty(SessionToken); }
		}

		public static ParseUser CurrentUser {
			get {
				if (!loaded) {
					loaded = true;
					current = UnityEngine.PlayerPrefs.HasKey(prefsKey)
						? FromData(Json.Deserialize(UnityEngine.PlayerPrefs.GetString(prefsKey, "")) as Dictionary<string, object>)
						: null;
				}
				return current;
			}
		}

		// Drops the cached current user, so the next CurrentUser re-reads PlayerPrefs (a new start).
		public static void Forget()
		{
			current = null;
			loaded = false;
		}

		public static async Task<ParseUser> BecomeAsync(string sessionToken)
		{
			var answer = await ParseClient.Request(HttpMethod.Get, "users/me", null, sessionToken).ConfigureAwait(false);
			ParseUser user = FromData(answer);
			user.SessionToken = user.SessionToken ?? sessionToken;
			current = user;
			loaded = true;
			user.Persist();
			return user;
		}

		public override async Task SaveAsync()
		{
			if (!IsAuthenticated || objectId == null)
				throw new InvalidOperationException("ParseUser is not signed in");
			await ParseClient.Request(HttpMethod.Put, "users/" + objectId, fields, SessionToken).ConfigureAwait(false);
			if (this == current)
				Persist();
		}

		static ParseUser FromData(Dictionary<string, object> data)
		{
			if (data == null)
				return null;
			var user = new ParseUser();
			foreach (var kv in data) {
				if (kv.Key == "objectId")
					user.objectId = kv.Value as string;
				else if (kv.Key == "sessionToken")
					user.SessionToken = kv.Value as string;
				else if (kv.Key != "createdAt" && kv.Key != "updatedAt")
					user.fields[kv.Key] = kv.Value;
			}
			return user;
		}

		void Persist()
		{
			var data = new Dictionary<string, object>(fields);
			data["objectId"] = objectId;
			data["sessionToken"] = SessionToken;
			UnityEngine.PlayerPrefs.SetString(prefsKey, Json.Serialize(data));
			UnityEngine.PlayerPrefs.Save();
		}
	}

	// The game adds it and sets the keys; it does nothing else.
	public class ParseInitializeBehaviour : UnityEngine.MonoBehaviour
	{
		public string applicationID;
		public string dotnetKey;
	}
}
