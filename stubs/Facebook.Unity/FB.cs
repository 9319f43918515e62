// Stand-in for the Facebook SDK for Unity (client side). It talks HTTP to the Graph stand-in through
// the engine stand-in's UnityWebRequest (so UNITY_URL_MAP applies); the sign-in uses the token in
// FACEBOOK_ACCESS_TOKEN, and the dialogs complete as if the player confirmed.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using UnityEngine;
using UnityEngine.Networking;

namespace Facebook.Unity
{
	public enum HttpMethod { GET, POST }

	public enum OGActionType { SEND, ASKFOR, TURN }

	public delegate void InitDelegate();

	public delegate void FacebookDelegate<T>(T result) where T : IResult;

	public interface IResult
	{
		string Error { get; }
		string RawResult { get; }
		bool Cancelled { get; }
	}

	public interface IGraphResult : IResult { }

	public interface IAppRequestResult : IResult { }

	public interface IShareResult : IResult { string PostId { get; } }

	public interface ILoginResult : IResult { }

	class Result : IGraphResult, IAppRequestResult, IShareResult, ILoginResult
	{
		public string Error { get; set; }
		public string RawResult { get; set; }
		public bool Cancelled { get; set; }
		public string PostId { get; set; }
	}

	public class AccessToken
	{
		public static AccessToken CurrentAccessToken { get; private set; }
		public string TokenString { get; private set; }

		internal static void LogIn(string token)
		{
			CurrentAccessToken = token == null ? null : new AccessToken { TokenString = token };
		}
	}

	public static class FB
	{
		class Host : MonoBehaviour { }
		static Host host;

		public static bool IsLoggedIn { get { return AccessToken.CurrentAccessToken != null; } }

		static Host Runner
		{
			get
			{
				if (!host) host = new GameObject("FacebookSDK").AddComponent<Host>();
				return host;
			}
		}

		static IEnumerator Later(Action action)
		{
			yield return null;
			action();
		}

		/// <summary>
		/// No call in this stub checks that Init ran first, unlike the SDK, which throws when one
		/// comes before FB.Init; Init here only runs onInitComplete one frame later.
		/// </summary>
		public static void Init(InitDelegate onInitComplete = null)
		{
			Runner.StartCoroutine(Later(() => { if (onInitComplete != null) onInitComplete(); }));
		}

		/// <summary>
		/// permissions is ignored, unlike the SDK, which asks the player to grant those read
		/// permissions; the token is made current only once a GET on me with it succeeds.
		/// </summary>
		public static void LogInWithReadPermissions(IEnumerable<string> permissions = null, FacebookDelegate<ILoginResult> callback = null)
		{
			AccessToken.LogIn(null);
			var token = Environment.GetEnvironmentVariable("FACEBOOK_ACCESS_TOKEN");
			if (string.IsNullOrEmpty(token))
			{
				Runner.StartCoroutine(Later(() => Hand(callback, new Result { Cancelled = true, RawResult = "{\"cancelled\":true}" })));
				return;
			}
			Runner.StartCoroutine(Call("me", HttpMethod.GET, new Dictionary<string, string> { { "fields", "id" }, { "access_token", token } }, null, result =>
			{
				if (result.Error == null) AccessToken.LogIn(token);
				Hand(callback, result);
			}));
		}

		public static void API(string query, HttpMethod method, FacebookDelegate<IGraphResult> callback = null, IDictionary<string, string> formData = null)
		{
			Runner.StartCoroutine(Call(query, method, formData, null, result => Hand(callback, result)));
		}

		public static void API(string query, HttpMethod method, FacebookDelegate<IGraphResult> callback, WWWForm formData)
		{
			Runner.StartCoroutine(Call(query, method, null, formData, result => Hand(callback, result)));
		}

		public static void AppRequest(string message, OGActionType? actionType, string objectId, IEnumerable<string> to, string data = "", string title = "", FacebookDelegate<IAppRequestResult> callback = null)
		{
			var form = new Dictionary<string, string> { { "message", message }, { "data", data }, { "title", title } };
			if (to != null) form["to"] = string.Join(",", to);
			if (actionType != null) form["action_type"] = actionType.ToString();
			if (!string.IsNullOrEmpty(objectId)) form["object_id"] = objectId;
			Runner.StartCoroutine(Call("me/apprequests", HttpMethod.POST, form, null, result => Hand(callback, result)));
		}

		public static void FeedShare(string toId = "", Uri link = null, string linkName = "", string linkCaption = "", string linkDescription = "", Uri picture = null, string mediaSource = "", FacebookDelegate<IShareResult> callback = null)
		{
			var form = new Dictionary<string, string> { { "link", link == null ? "" : link.ToString() }, { "name", linkName }, { "caption", linkCaption }, { "description", linkDescription } };
			if (picture != null) form["picture"] = picture.ToString();
			if (!string.IsNullOrEmpty(mediaSource)) form["source"] = mediaSource;
			Share((string.IsNullOrEmpty(toId) ? "me" : toId) + "/feed", form, callback);
		}

		public static void ShareLink(Uri contentURL = null, string contentTitle = "", string contentDescription = "", Uri photoURL = null, FacebookDelegate<IShareResult> callback = null)
		{
			var form = new Dictionary<string, string> { { "link", contentURL == null ? "" : contentURL.ToString() }, { "name", contentTitle }, { "description", contentDescription } };
			if (photoURL != null) form["picture"] = photoURL.ToString();
			Share("me/feed", form, callback);
		}

		static void Share(string path, Dictionary<string, string> form, FacebookDelegate<IShareResult> callback)
		{
			Runner.StartCoroutine(Call(path, HttpMethod.POST, form, null, result =>
			{
				if (result.Error == null) result.PostId = Field(result.RawResult, "id");
				Hand(callback, result);
			}));
		}

		static void Hand<T>(FacebookDelegate<T> callback, T result) where T : IResult
		{
			if (callback != null) callback(result);
		}

		static IEnumerator Call(string query, HttpMethod method, IDictionary<string, string> dict, WWWForm form, Action<Result> done)
		{
			var url = "https://graph.facebook.com/" + query;
			var token = AccessToken.CurrentAccessToken == null ? "" : AccessToken.CurrentAccessToken.TokenString;
			var fields = dict == null ? new Dictionary<string, string>() : new Dictionary<string, string>(dict);
			if (form != null) url += (url.Contains("?") ? "&" : "?") + "access_token=" + Uri.EscapeDataString(token);
			else if (!fields.ContainsKey("access_token")) fields["access_token"] = token;
			UnityWebRequest request;
			if (method == HttpMethod.GET)
			{
				var pairs = string.Join("&", fields.Select(p => p.Key + "=" + Uri.EscapeDataString(p.Value ?? "")));
				request = UnityWebRequest.Get(url + (pairs.Length == 0 ? "" : (url.Contains("?") ? "&" : "?") + pairs));
			}
			else
			{
				if (form == null)
				{
					form = new WWWForm();
					foreach (var p in fields) form.AddField(p.Key, p.Value ?? "");
				}
				request = UnityWebRequest.Post(url, form);
			}
			yield return request.Send();
			var result = new Result();
			if (request.isNetworkError)
			{
				result.Error = request.error;
				result.RawResult = "{\"error\":{\"message\":\"" + request.error + "\",\"type\":\"NetworkError\",\"code\":-1}}";
			}
			else
			{
				result.RawResult = request.downloadHandler.text;
				if (request.responseCode >= 400) result.Error = Field(result.RawResult, "message") ?? request.error;
			}
			done(result);
		}

		static string Field(string json, string name)
		{
			var m = Regex.Match(json, "\"" + name + "\":\"((?:[^\"\\\\]|\\\\.)*)\"");
			return m.Success ? Regex.Unescape(m.Groups[1].Value) : null;
		}
	}
}
