// Stands in for the Facebook SDK for Unity (Facebook.Unity): init, sign-in, Graph API calls and app events.
// Everything stays in this process: sign-in grants the asked permissions to a local user with a fresh token,
// Graph calls answer from StandInFacebook's data, and events are kept in memory. Nothing goes to the network.
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;

namespace Facebook.Unity
{
    public delegate void InitDelegate();
    public delegate void HideUnityDelegate(bool isUnityShown);
    public delegate void FacebookDelegate<T>(T result) where T : IResult;

    public enum HttpMethod { GET, POST, DELETE }

    public interface IResult
    {
        string Error { get; }
        IDictionary<string, object> ResultDictionary { get; }
        string RawResult { get; }
        bool Cancelled { get; }
    }
    public interface ILoginResult : IResult { AccessToken AccessToken { get; } }
    public interface IGraphResult : IResult { }

    class Result : ILoginResult, IGraphResult
    {
        public Result(IDictionary<string, object> dict, string error = null, AccessToken token = null)
        {
            ResultDictionary = dict; Error = error; AccessToken = token; RawResult = JsonConvert.SerializeObject(dict);
        }
        public string Error { get; }
        public IDictionary<string, object> ResultDictionary { get; }
        public string RawResult { get; }
        /// <summary>
        /// Always false in this stub; the real SDK reports true when the user backs out of the
        /// login dialog.
        /// </summary>
        public bool Cancelled => false;
        public AccessToken AccessToken { get; }
    }

    public class AccessToken
    {
        public static AccessToken CurrentAccessToken { get; internal set; }
        public string TokenString { get; internal set; }
        public string UserId { get; internal set; }
        public IEnumerable<string> Permissions { get; internal set; }
    }

    public static class FB
    {
        public static bool IsInitialized { get; private set; }
        public static bool IsLoggedIn => AccessToken.CurrentAccessToken != null;
        /// <summary>The app's client token (from the app settings in the real SDK).</summary>

        public static void Init(InitDelegate onInitComplete = null, HideUnityDelegate onHideUnity = null, string authResponse = null)
        {
            IsInitialized = true;
            onInitComplete?.Invoke();
        }

        public static void ActivateApp() => LogAppEvent("fb_mobile_activate_app");

        public static void LogInWithReadPermissions(IEnumerable<string> permissions = null, FacebookDelegate<ILoginResult> callback = null)
        {
            if (!IsInitialized) { callback?.Invoke(new Result(new Dictionary<string, object>(), "FB.Init() has not been called")); return; }
            // Every permission asked for is granted at once with no dialog here, where the real
            // sign-in lets the user decline some or cancel.
            var token = new AccessToken { TokenString = Guid.NewGuid().ToString("N"), UserId = StandInFacebook.UserId, Permissions = (permissions ?? Enumerable.Empty<string>()).ToList() };
            AccessToken.CurrentAccessToken = token;
            callback?.Invoke(new Result(new Dictionary<string, object>
            {
                { "user_id", token.UserId }, { "access_token", token.TokenString }, { "granted_permissions", string.Join(",", token.Permissions) }
            }, null, token));
        }

        public static void LogOut() => AccessToken.CurrentAccessToken = null;

        /// <summary>Answers "me" and "me/friends" (friends need the user_friends permission) from StandInFacebook's data.</summary>
        public static void API(string query, HttpMethod method, FacebookDelegate<IGraphResult> callback = null, IDictionary<string, string> formData = null)
        {
            var token = AccessToken.CurrentAccessToken;
            string path = query.Split('?')[0].Trim('/');
            Dictionary<string, object> answer = null;
            if (token != null && method == HttpMethod.GET && path == "me")
                answer = new Dictionary<string, object> { { "id", token.UserId }, { "name", StandInFacebook.UserName } };
            else if (token != null && method == HttpMethod.GET && path == "me/friends")
                answer = new Dictionary<string, object> { { "data", token.Permissions.Contains("user_friends")
                    ? StandInFacebook.Friends.Select(f => (object)new Dictionary<string, object> { { "id", f.Key }, { "name", f.Value } }).ToList()
                    : new List<object>() } };
            string error = token == null ? "An active access token must be used to query information about the current user."
                : answer == null ? "Unsupported request: " + method + " " + query : null;
            callback?.Invoke(error == null ? new Result(answer)
                : new Result(new Dictionary<string, object> { { "error", new Dictionary<string, object> { { "message", error } } } }, error));
        }

        public static void LogAppEvent(string logEvent, float? valueToSum = null, Dictionary<string, object> parameters = null)
            => StandInFacebook.AppEvents.Add((logEvent, valueToSum, parameters));

        public static void LogPurchase(float logPurchase, string currency = null, Dictionary<string, object> parameters = null)
            => StandInFacebook.Purchases.Add((logPurchase, currency, parameters));
    }

    /// <summary>The stand-in's own data, for tests and the game-service stand-in.</summary>
    public static class StandInFacebook
    {
        public static string UserId = "1" + new Random().NextInt64(10000000000000, 99999999999999);
        public static string UserName = Environment.UserName;
        public static readonly Dictionary<string, string> Friends = new Dictionary<string, string>();
        public static readonly List<(string name, float? valueToSum, Dictionary<string, object> parameters)> AppEvents = new();
        public static readonly List<(float price, string currency, Dictionary<string, object> parameters)> Purchases = new();

        public static void AddFriend(string id, string name) => Friends[id] = name;

        /// <summary>The user id a token was issued to, or null if it is not the current sign-in's token.</summary>
        public static string UserIdForToken(string token)
            => AccessToken.CurrentAccessToken != null && AccessToken.CurrentAccessToken.TokenString == token ? AccessToken.CurrentAccessToken.UserId : null;
    }
}
