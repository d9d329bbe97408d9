// Stand-in for the hosted GameSparks service behind the SDK (the game's backend, not rebuilt from its
// cloud code): an in-process service that keeps players (device, user/password or Facebook sign-in,
// display name, saved data, virtual goods, analytics) in memory and answers each request the code
// sends. Matchmaking, lobbies, game codes and challenges are in GSServerLobbies.cs.
using System;
using System.Collections.Generic;
using System.Linq;
using GameSparks.Core;

namespace GameSparks.StandIn
{
    public static partial class GSServer
    {
        /// <summary>
        /// Checks a store receipt (payload, signature or null) before goods are granted: only receipts
        /// that the store stand-in issued pass.
        /// </summary>
        public static Func<string, string, bool> ReceiptValidator = (payload, signature) => signature != null && UnityEngine.Purchasing.StandInStore.Issued(payload, signature);

        /// <summary>
        /// Resolves a Facebook access token to the user's (id, name), or null if the token is not one
        /// the Facebook stand-in issued.
        /// </summary>
        public static Func<string, (string Id, string Name)?> FacebookUser = token =>
            Facebook.Unity.StandInFacebook.UserIdForToken(token) is string id ? (id, Facebook.Unity.StandInFacebook.UserName) : null;

        public static Random Random = new Random();

        internal class Player
        {
            public string Id, DisplayName, GuestName, DeviceId, UserName, Password, FacebookId;
            /// <summary>The game credential (GameSparksSettings.Credential) it signed up under: each is a separate game.</summary>
            public string Credential;
            public string Save = "";
            public GSClient Client;
            public readonly Dictionary<string, long> Goods = new Dictionary<string, long>();
            public readonly List<GSData> Analytics = new List<GSData>();
        }

        /// <summary>
        /// Players live only in this dictionary, so every account, save and purchase is lost when
        /// the process ends or Reset runs, unlike the hosted GameSparks service, which keeps them.
        /// </summary>
        static readonly Dictionary<string, Player> s_Players = new Dictionary<string, Player>();
        static readonly HashSet<string> s_Transactions = new HashSet<string>();
        static long s_MessageCount;

        /// <summary>For tests: forgets every player, purchase, lobby, code and challenge, and resets the clients (GSClient.ResetAll).</summary>
        public static void Reset()
        {
            lock (s_Players)
            {
                s_Players.Clear(); s_Transactions.Clear(); s_Waiting.Clear(); s_Codes.Clear();
                s_LobbyIds.Clear(); s_LobbyOf.Clear(); s_Challenges.Clear();
                GSClient.ResetAll();
            }
        }

        static string NewId() => Guid.NewGuid().ToString("N").Substring(0, 24);

        internal static GSData Handle(GSClient client, GSData req)
        {
            lock (s_Players)
            {
                client.LastSeen = DateTime.UtcNow;
                string cls = req.GetString("@class") ?? "";
                var r = new GSData().Set("@class", cls.Replace("Request", "Response"));
                Player p = client.PlayerId != null && s_Players.TryGetValue(client.PlayerId, out var cp) ? cp : null;
                switch (cls)
                {
                    case ".DeviceAuthenticationRequest":
                        var byDevice = s_Players.Values.FirstOrDefault(x => x.DeviceId == client.DeviceId && x.Credential == GameSparksSettings.Credential);
                        return SignIn(client, byDevice ?? NewPlayer(x => x.DeviceId = client.DeviceId), byDevice == null, r);
                    case ".AuthenticationRequest":
                        var byName = s_Players.Values.FirstOrDefault(x => x.UserName != null
                            && x.UserName == req.GetString("userName") && x.Password == req.GetString("password"));
                        return byName == null ? Error(r, "DETAILS", "UNRECOGNISED") : SignIn(client, byName, false, r);
                    case ".RegistrationRequest":
                        if (UserNameTaken(req.GetString("userName"), null)) return Error(r, "USERNAME", "TAKEN");
                        var reg = NewPlayer(x => { x.UserName = req.GetString("userName"); x.Password = req.GetString("password"); });
                        if (!string.IsNullOrEmpty(req.GetString("displayName"))) reg.DisplayName = req.GetString("displayName");
                        return SignIn(client, reg, true, r);
                    case ".FacebookConnectRequest": return FacebookConnect(client, p, req, r);
                    // Steam sign-in always fails here with NOTAUTHENTICATED, whatever ticket is
                    // sent, whereas GameSparks checks the session ticket with Steam.
                    case ".SteamConnectRequest": return Error(r, "sessionTicket", "NOTAUTHENTICATED");
                }
                if (p == null) return Error(r, "authentication", "NOTAUTHORIZED");
                p.Client = client;
                switch (cls)
                {
                    case ".ChangeUserDetailsRequest":
                        if (UserNameTaken(req.GetString("userName"), p)) return Error(r, "USERNAME", "TAKEN");
                        p.UserName = req.GetString("userName") ?? p.UserName;
                        p.Password = req.GetString("newPassword") ?? p.Password;
                        p.DisplayName = req.GetString("displayName") ?? p.DisplayName;
                        return r;
                    case ".SocialDisconnectRequest":
                        if (req.GetString("systemId") != "FB") return Error(r, "systemId", "INVALID");
                        p.FacebookId = null;
                        p.DisplayName = p.GuestName;
                        return r.Set("scriptData", new GSData().Set("displayName", p.DisplayName));
                    case ".AccountDetailsRequest":
                        // Only display name, user id and goods are answered, unlike the GameSparks
                        // AccountDetailsResponse, which also carries currencies, achievements and
                        // external ids.
                        return r.Set("displayName", p.DisplayName).Set("userId", p.Id)
                            .Set("virtualGoods", new GSData(p.Goods.ToDictionary(kv => kv.Key, kv => (object)kv.Value)));
                    case ".GooglePlayBuyGoodsRequest": return BuyGoods(p, req.GetString("signedData"), req.GetString("signature"), r);
                    case ".IOSBuyGoodsRequest": return BuyGoods(p, req.GetString("receipt"), null, r);
                    case ".SteamBuyGoodsRequest": return BuyGoods(p, req.GetString("orderId"), null, r);
                    case ".ConsumeVirtualGoodRequest":
                        string code = req.GetString("shortCode");
                        long quantity = req.GetLong("quantity") ?? 1;
                        if (code == null || quantity <= 0 || !p.Goods.TryGetValue(code, out var have) || have < quantity)
                            return Error(r, "items", "INSUFFICIENT_QUANTITY");
                        p.Goods[code] = have - quantity;
                        return r;
                    case ".AnalyticsRequest":
                        p.Analytics.Add(new GSData().Set("key", req.GetString("key")).Set("data", req.GetGSData("data"))
                            .Set("time", DateTimeOffset.UtcNow.ToUnixTimeMilliseconds()));
                        return r;
                    case ".AcceptChallengeRequest":
                        var ch = FindChallenge(req.GetString("challengeInstanceId"));
                        if (ch == null || !ch.Participants.Contains(p)) return Error(r, "challengeInstanceId", "INVALID");
                        return r.Set("challengeInstanceId", ch.Id);
                    case ".LogEventRequest": return LogEvent(p, req, r);
                }
                // Any request class not handled above gets an UNSUPPORTED error here, whereas
                // GameSparks answers many more request types.
                return Error(r, "@class", "UNSUPPORTED");
            }
        }

        static GSData Error(GSData r, string key, string value) => r.Set("error", new GSData().Set(key, value));

        static bool UserNameTaken(string userName, Player except) =>
            userName != null && s_Players.Values.Any(x => x != except && x.UserName == userName);

        static Player NewPlayer(Action<Player> init)
        {
            var p = new Player { Id = NewId(), Credential = GameSparksSettings.Credential };
            p.DisplayName = p.GuestName = "Guest" + Random.Next(10000, 100000);
            init(p);
            s_Players[p.Id] = p;
            return p;
        }

        static GSData SignIn(GSClient client, Player p, bool isNew, GSData r)
        {
            p.Client = client;
            client.SignIn(p.Id);
            r.Set("authToken", NewId()).Set("userId", p.Id).Set("displayName", p.DisplayName).Set("newPlayer", isNew);
            if (p.UserName != null) r.Set("scriptData", new GSData().Set("userName", p.UserName));
            return r;
        }

        static GSData FacebookConnect(GSClient client, Player current, GSData req, GSData r)
        {
            var user = FacebookUser(req.GetString("accessToken"));
            if (user == null) return Error(r, "accessToken", "NOTAUTHENTICATED");
            var linked = s_Players.Values.FirstOrDefault(x => x.FacebookId == user.Value.Id);
            bool isNew = false;
            if (linked == null)
            {
                if (current != null && req.GetBoolean("doNotLinkToCurrentPlayer") != true) linked = current;
                else { linked = NewPlayer(x => { }); isNew = true; }
                linked.FacebookId = user.Value.Id;
            }
            else if (linked != current && req.GetBoolean("switchIfPossible") != true)
                return Error(r, "accessToken", "ACCOUNT_ALREADY_LINKED");
            if (req.GetBoolean("syncDisplayName") == true && !string.IsNullOrEmpty(user.Value.Name))
                linked.DisplayName = user.Value.Name;
            return SignIn(client, linked, isNew, r);
        }

        static GSData BuyGoods(Player p, string payload, string signature, GSData r)
        {
            // GameSparks verifies these receipts with the platform store; here ReceiptValidator
            // alone decides, and a passing receipt grants exactly one unit of the productId read
            // from the payload.
            if (string.IsNullOrEmpty(payload) || !ReceiptValidator(payload, signature))
                return Error(r, "verificationError", "1");
            GSData receipt = null;
            try { receipt = GSData.Parse(payload); } catch (Newtonsoft.Json.JsonException) { }
            string product = receipt?.GetString("productId");
            if (product == null) return Error(r, "verificationError", "3");
            string transaction = receipt.GetString("orderId") ?? receipt.GetString("transactionId") ?? payload;
            if (!s_Transactions.Add(transaction)) return Error(r, "verificationError", "5");
            p.Goods[product] = (p.Goods.TryGetValue(product, out var n) ? n : 0) + 1;
            return r.Set("transactionIds", new[] { transaction })
                .Set("boughtItems", new[] { new GSData().Set("shortCode", product).Set("quantity", 1) });
        }

        static GSData LogEvent(Player p, GSData req, GSData r)
        {
            var script = new GSData();
            switch (req.GetString("eventKey"))
            {
                case "SaveData": p.Save = req.GetString("save") ?? ""; break;
                case "LoadData": script.Set("save", p.Save); break;
                case "MatchmakingAction": script.Set("json", Matchmaking(p, req.GetString("action"), req.GetGSData("json") ?? new GSData())); break;
                case "ActionRequest": if (!RelayAction(p, req)) return Error(r, "challengeId", "INVALID"); break;
                case "AckRequest": Ack(p, req.GetString("cid"), req.GetInt("midx") ?? -1); break;
                case "GameUpdate":
                    var status = Presence(p, req.GetString("cid"));
                    if (status == null) return Error(r, "cid", "INVALID");
                    script.Set("status", status);
                    break;
                case "SetPlayerReadyRequest":
                    if (FindChallenge(req.GetString("challengeId"))?.Participants.Contains(p) != true) return Error(r, "challengeId", "INVALID");
                    break;
                default: return Error(r, "eventKey", "INVALID");
            }
            return r.Set("scriptData", script);
        }

        /// <summary>Sends a message to the client the player last signed in from (unique per delivery).</summary>
        static void Send(Player to, GSData message)
        {
            message = GSData.Parse(message.JSON).Set("messageId", (++s_MessageCount).ToString()).Set("playerId", to.Id);
            to.Client?.Deliver(message);
        }

        static void Script(Player to, string extCode, GSData data) =>
            Send(to, new GSData().Set("@class", ".ScriptMessage").Set("extCode", extCode)
                .Set("serverTime", DateTimeOffset.UtcNow.ToUnixTimeMilliseconds()).Set("data", data));
    }
}
