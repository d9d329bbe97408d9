// Stand-in for the hosted GameSparks service (continued): the game's cloud-code matchmaking, not
// rebuilt but re-done plainly. It keeps the matchmaking queue, game codes and lobbies (online and
// local-multiplayer), starts a challenge when every player has deployed, relays each challenge's
// action stream (numbered per recipient, resent until acked) and answers presence.
using System;
using System.Collections.Generic;
using System.Linq;
using GameSparks.Core;

namespace GameSparks.StandIn
{
    public static partial class GSServer
    {
        /// <summary>find_opp polls (3 s apart) without an opponent before a stand-in opponent is offered (result 1).</summary>
        public static int FakeOpponentAfterPolls = 5;
        /// <summary>Turn time handed to the clients ("timer", ms).</summary>
        public static int TurnTimeMillis = 45000;
        /// <summary>A player who sent nothing for this long is reported offline.</summary>
        public static double PresenceTimeoutSeconds = 20;

        internal class Member
        {
            public Player P;
            public int Idx, Polls;
            public long Stars;
            public string Commander, Mode, Deployment;
            public List<string> Arenas, Commanders;
            public bool Ready, ReadyLM, Claim, Deployed, Told;
        }

        internal class Lobby
        {
            public readonly string Id = NewId();
            public string Code, Mode, Arena;
            public bool IsLM, Matchmaking, Closed;
            public Player Host, Invitee;
            /// <summary>The code's owner as a player (for local multiplayer, the host screen, which is not a member).</summary>
            public Member HostMember;
            public readonly List<Member> Members = new List<Member>();
            public readonly HashSet<Player> Rematch = new HashSet<Player>();
            public Challenge Challenge;

            public IEnumerable<Player> Everyone =>
                Members.Select(m => m.P).Concat(IsLM && Host != null ? new[] { Host } : new Player[0]);
        }

        internal class Challenge
        {
            public readonly string Id = NewId();
            public Lobby Lobby;
            public List<Player> Participants;
            public string Player1, Player2;
            public readonly List<GSData> Actions = new List<GSData>();
            public readonly Dictionary<Player, int> NextIdx = new Dictionary<Player, int>();
            public readonly Dictionary<Player, SortedDictionary<int, GSData>> Unacked = new Dictionary<Player, SortedDictionary<int, GSData>>();
        }

        static readonly List<Member> s_Waiting = new List<Member>();
        static readonly Dictionary<string, Lobby> s_Codes = new Dictionary<string, Lobby>();
        static readonly Dictionary<string, Lobby> s_LobbyIds = new Dictionary<string, Lobby>();
        static readonly Dictionary<Player, Lobby> s_LobbyOf = new Dictionary<Player, Lobby>();
        static readonly Dictionary<string, Challenge> s_Challenges = new Dictionary<string, Challenge>();

        static Challenge FindChallenge(string id) => id != null && s_Challenges.TryGetValue(id, out var c) ? c : null;

        /// <summary>Script message data that the client reads under data.data.</summary>
        static GSData Inner(GSData data) => new GSData().Set("data", data);

        static IEnumerable<Player> Others(Lobby l, Player p) =>
            l.Everyone.Where(q => q != p && s_LobbyOf.TryGetValue(q, out var ql) && ql == l).ToList();

        static void Tell(Lobby l, Player from, string extCode, GSData data)
        {
            foreach (var q in Others(l, from)) Script(q, extCode, Inner(data));
        }

        /// <summary>The slot a client shows the sender in: local multiplayer uses lobby slots, online clients show themselves at 0.</summary>
        static int SeenIdx(Lobby l, Member m) => l.IsLM ? m.Idx : 1;

        static GSData Avatar(Player p) => new GSData().Set("id", p.FacebookId != null ? "FB_" + p.FacebookId : "").Set("url", "");

        static GSData View(Member m) => new GSData().Set("id", m.P.Id).Set("displayName", m.P.DisplayName)
            .Set("stars", m.Stars).Set("idx", m.Idx).Set("commander", m.Commander).Set("avatar", Avatar(m.P));

        static GSData View(Lobby l)
        {
            var v = new GSData().Set("id", l.Id).Set("code", l.Code).Set("arena", l.Arena).Set("mode", l.Mode)
                .Set("gameMode", l.Mode).Set("hostId", l.Host?.Id);
            var players = new GSData();
            foreach (var m in l.Members.OrderBy(m => m.Idx))
            {
                players.Set(m.Idx.ToString(), View(m));
                v.Set("player" + (m.Idx + 1), View(m));
            }
            return v.Set("players", players);
        }

        static Member NewMember(Player p, GSData attributes, int idx)
        {
            var pj = attributes.GetGSData("json") ?? new GSData();
            var arenas = pj.GetStringList("arenas");
            return new Member
            {
                P = p, Idx = idx, Stars = pj.GetLong("stars") ?? 0, Commander = pj.GetString("commander"),
                Mode = attributes.GetString("gameMode"),
                Arenas = arenas != null && arenas.Count > 0 ? arenas : attributes.GetStringList("arenas") ?? new List<string>(),
                Commanders = pj.GetStringList("commanders") ?? new List<string>(),
            };
        }

        static string PickArena(List<string> first, List<string> second)
        {
            var common = first.Where(second.Contains).ToList();
            if (common.Count > 0) return common[Random.Next(common.Count)];
            return first.FirstOrDefault() ?? second.FirstOrDefault();
        }

        static void Register(Lobby l, Player p) { s_LobbyOf[p] = l; s_LobbyIds[l.Id] = l; }

        static void Close(Lobby l)
        {
            l.Closed = true;
            if (l.Code != null) s_Codes.Remove(l.Code);
            s_LobbyIds.Remove(l.Id);
        }

        /// <summary>Takes the player out of the queue and its lobby, telling the others with notify (none if null).</summary>
        static void Leave(Player p, string notify)
        {
            s_Waiting.RemoveAll(m => m.P == p);
            if (!s_LobbyOf.TryGetValue(p, out var l)) return;
            var others = Others(l, p);
            s_LobbyOf.Remove(p);
            l.Members.RemoveAll(m => m.P == p);
            l.Rematch.Remove(p);
            if (notify != null)
                foreach (var q in others)
                    Script(q, notify, notify == "ExitLobby" ? new GSData().Set("sender", p.Id) : Inner(new GSData()));
            if (l.Host == p)
            {
                if (l.Invitee != null) Script(l.Invitee, "ReceivedCancelInvite", Inner(new GSData()));
                Close(l);
            }
            else if (!others.Any()) Close(l);
        }

        /// <summary>Before a new search, code or join: a lobby not yet playing is left with notice, a played one silently.</summary>
        static void Detach(Player p)
        {
            s_LobbyOf.TryGetValue(p, out var l);
            Leave(p, l != null && l.Challenge == null ? "ExitLobby" : null);
        }

        static GSData Matchmaking(Player p, string action, GSData json)
        {
            var r = new GSData().Set("action", action);
            switch (action)
            {
                case "find_opp": return FindOpponent(p, json, r);
                case "host_game_code": return HostGameCode(p, json, r);
                case "join_game_code": return JoinGameCode(p, json, r);
                case "left_game_code": return LeftGameCode(p, json.GetString("code"), r);
                case "exit_lobby": Leave(p, "ExitLobby"); return r.Set("result", 0);
                case "cancel_matchmaking":
                    s_Waiting.RemoveAll(m => m.P == p);
                    if (s_LobbyOf.TryGetValue(p, out var playing) && playing.Challenge == null) Leave(p, "ExitLobby");
                    return r.Set("result", 0);
            }
            s_LobbyOf.TryGetValue(p, out var l);
            var me = l?.Members.Find(m => m.P == p);
            bool lm = json.GetBoolean("lm_lobby") == true;
            if (l == null || (me == null && action != "lm_lobby_sync"))
                return r.Set("result", action == "deploy_ready" ? 2 : -1).Set("ready", false).Set("claim_owner", false).Set("timer", TurnTimeMillis);
            switch (action)
            {
                case "change_commander":
                    me.Commander = json.GetString("commander");
                    Tell(l, p, "ChangeCommander", new GSData().Set("commander", me.Commander).Set("playerId", p.Id).Set("playerIdx", SeenIdx(l, me)));
                    return r.Set("result", 0);
                case "change_arena":
                    bool confirmed = json.GetBoolean("confirmed") == true;
                    string arena = json.GetString("arena");
                    if (confirmed) l.Arena = arena;
                    Tell(l, p, "ChangeArena", new GSData().Set("arena", arena).Set("confirmed", confirmed).Set("playerId", p.Id));
                    return r.Set("result", 0).Set("confirmed", confirmed).Set("arena", arena);
                case "lobby_ready":
                    bool claim = lm && json.GetBoolean("claim_owner") == true;
                    if (claim && l.Members.Any(m => m != me && m.Claim))
                        return r.Set("result", -1).Set("ready", false).Set("claim_owner", true);
                    if (lm) { me.ReadyLM = true; me.Claim = claim; } else me.Ready = true;
                    bool all = l.Members.Count == 2 && l.Members.All(m => lm ? m.ReadyLM : m.Ready);
                    Tell(l, p, "OppLobbyReady", new GSData().Set("playerId", p.Id).Set("playerIdx", SeenIdx(l, me))
                        .Set("ready", true).Set("lm_lobby", lm).Set("claim_owner", claim));
                    // Both ready: the player who claimed the host's seat takes slot 0 from now on, as the phones and host screen reorder theirs.
                    if (lm && all && l.Members.Find(m => m.Claim) is Member owner && owner.Idx != 0) foreach (var m in l.Members) m.Idx = 1 - m.Idx;
                    return r.Set("result", all ? 1 : 0).Set("ready", true).Set("claim_owner", claim);
                case "lobby_cancel_ready":
                    bool wasClaim = lm && me.Claim;
                    if (lm) { me.ReadyLM = false; me.Claim = false; } else me.Ready = false;
                    Tell(l, p, "OppLobbyReady", new GSData().Set("playerId", p.Id).Set("playerIdx", SeenIdx(l, me))
                        .Set("ready", false).Set("lm_lobby", lm).Set("claim_owner", wasClaim));
                    return r.Set("result", 0).Set("ready", false).Set("claim_owner", wasClaim);
                case "deploy_ready":
                    r.Set("timer", TurnTimeMillis);
                    if (l.Closed || l.Members.Count < 2) return r.Set("result", 2);
                    if (l.Challenge != null) return r.Set("result", 1);
                    me.Deployment = json.GetString("player1");
                    if (!me.Deployed)
                    {
                        me.Deployed = true;
                        Tell(l, p, "OppDeployReady", new GSData().Set("playerId", p.Id).Set("ready", true));
                    }
                    if (!l.Members.All(m => m.Deployed)) return r.Set("result", 0);
                    StartChallenge(l);
                    return r.Set("result", 1);
                case "deploy_cancel_ready":
                    if (l.Challenge != null)
                        return r.Set("result", 1).Set("ready", true).Set("player1", l.Challenge.Player1).Set("player2", l.Challenge.Player2);
                    me.Deployed = false;
                    Tell(l, p, "OppDeployReady", new GSData().Set("playerId", p.Id).Set("ready", false));
                    return r.Set("result", 0).Set("ready", false);
                case "lm_lobby_sync":
                    int phase = json.GetInt("phase") ?? -1;
                    if (!l.IsLM || phase < 0 || json.GetString("lobbyId") != l.Id) return r.Set("result", -1);
                    bool includeHost = json.GetBoolean("includeHost") == true;
                    foreach (var q in Others(l, p).Where(q => includeHost || q != l.Host))
                        Script(q, "LMLobbySync", Inner(new GSData().Set("phase", phase)));
                    return r.Set("result", 0).Set("phase", phase);
                case "lm_rematch":
                    if (!l.IsLM) return r.Set("result", -1);
                    if (json.GetBoolean("start") != true)
                        return r.Set("result", l.Rematch.Any(q => q != p) ? 1 : 0);
                    l.Rematch.Add(p);
                    if (!l.Members.All(m => l.Rematch.Contains(m.P))) return r.Set("result", 1);
                    l.Rematch.Clear();
                    l.Challenge = null;
                    foreach (var m in l.Members) m.Ready = m.Deployed = false;
                    Tell(l, p, "LMRematch", new GSData().Set("lobby", new GSData().Set("id", l.Id)).Set("start", true).Set("result", 2));
                    return r.Set("result", 2);
            }
            return r.Set("result", -1);
        }

        static GSData FindOpponent(Player p, GSData json, GSData r)
        {
            if (s_LobbyOf.TryGetValue(p, out var found) && found.Matchmaking && !found.Closed && found.Challenge == null
                && found.Members.Count == 2 && found.Members.Find(m => m.P == p) is Member matched && !matched.Told)
            {
                matched.Told = true;
                return r.Set("result", 2).Set("lobby", View(found));
            }
            var me = s_Waiting.Find(m => m.P == p);
            if (me == null)
            {
                Detach(p);
                s_Waiting.Add(me = NewMember(p, json, 1));
            }
            var other = s_Waiting.Find(m => m != me && m.Mode == me.Mode);
            if (other != null)
            {
                s_Waiting.Remove(other);
                s_Waiting.Remove(me);
                var l = new Lobby { Matchmaking = true, Host = other.P, HostMember = other, Mode = me.Mode, Arena = PickArena(other.Arenas, me.Arenas) };
                other.Idx = 0;
                me.Idx = 1;
                me.Told = true;
                l.Members.Add(other);
                l.Members.Add(me);
                Register(l, other.P);
                Register(l, p);
                return r.Set("result", 2).Set("lobby", View(l));
            }
            if (++me.Polls <= FakeOpponentAfterPolls) return r.Set("result", 0);
            s_Waiting.Remove(me);
            var names = s_Players.Values.Where(x => x != p).Select(x => x.DisplayName).ToList();
            return r.Set("result", 1)
                .Set("fakeOpp", names.Count > 0 ? names[Random.Next(names.Count)] : "Guest" + Random.Next(10000, 100000))
                .Set("arena", me.Arenas.Count > 0 ? me.Arenas[Random.Next(me.Arenas.Count)] : null)
                .Set("timer", TurnTimeMillis);
        }

        static GSData HostGameCode(Player p, GSData json, GSData r)
        {
            Detach(p);
            string code;
            do code = Random.Next(1000, 10000).ToString(); while (s_Codes.ContainsKey(code));
            var host = NewMember(p, json, 0);
            var l = new Lobby { Code = code, Host = p, HostMember = host, Mode = host.Mode, IsLM = json.ContainsKey("localMP"), Arena = host.Arenas.FirstOrDefault() };
            if (!l.IsLM) l.Members.Add(host);
            s_Codes[code] = l;
            Register(l, p);

            Player invitee = null;
            if (json.GetString("fbInvite") is string fb) invitee = s_Players.Values.FirstOrDefault(x => x.FacebookId == fb);
            if (json.GetString("gsInvite") is string gs) s_Players.TryGetValue(gs, out invitee);
            if (invitee != null && invitee != p)
            {
                l.Invitee = invitee;
                Script(invitee, "ReceivedInvite", Inner(new GSData().Set("oppDisplayName", p.DisplayName).Set("code", code)));
            }
            return r.Set("result", 2).Set("code", code).Set("lobbyId", l.Id);
        }

        static GSData JoinGameCode(Player p, GSData json, GSData r)
        {
            string code = json.GetString("code");
            if (code == null || !s_Codes.TryGetValue(code, out var l) || l.Host == p || l.Challenge != null
                || l.Members.Count >= 2 || l.Members.Any(m => m.P == p))
                return r.Set("result", -1);
            Detach(p);
            var me = NewMember(p, json, l.Members.Any(m => m.Idx == 0) ? 1 : 0);
            me.Mode = l.Mode;
            l.Members.Add(me);
            Register(l, p);
            if (l.Invitee == p) l.Invitee = null;
            var host = l.HostMember;

            if (l.IsLM)
            {
                if (l.Members.Count == 2)
                {
                    var created = new GSData().Set("isLM", true)
                        .Set("arenaPool", host.Arenas.Concat(l.Members.SelectMany(m => m.Arenas)).Distinct().ToList())
                        .Set("commanderPool", host.Commanders.Concat(l.Members.SelectMany(m => m.Commanders)).Distinct().ToList())
                        .Set("lobby", View(l));
                    foreach (var q in l.Everyone) Script(q, "LobbyCreated", Inner(created));
                }
                return r.Set("result", 0).Set("isLM", true).Set("hostId", l.Host.Id).Set("hostDisplayName", l.Host.DisplayName)
                    .Set("hostAvatarUrl", "").Set("hostStars", host.Stars).Set("pIdx", me.Idx).Set("lobbyId", l.Id);
            }

            l.Arena = PickArena(host.Arenas, me.Arenas);
            Tell(l, p, "OppJoinedGameCode", new GSData().Set("lobby", View(l)));
            return r.Set("result", 2).Set("lobby", View(l)).Set("arena", l.Arena).Set("gameMode", l.Mode)
                .Set("opp", new GSData().Set("id", host.P.Id).Set("displayName", host.P.DisplayName))
                .Set("oppStars", host.Stars).Set("idx", host.Idx).Set("oppAvatar", Avatar(host.P));
        }

        static GSData LeftGameCode(Player p, string code, GSData r)
        {
            if (code == null || !s_Codes.TryGetValue(code, out var l)) return r.Set("result", -1);
            if (l.Invitee == p)
            {
                l.Invitee = null;
                foreach (var q in l.Everyone.ToList()) Script(q, "ReceivedOppLeftGameCode", Inner(new GSData()));
            }
            else if (s_LobbyOf.TryGetValue(p, out var mine) && mine == l) Leave(p, "ReceivedOppLeftGameCode");
            return r.Set("result", 0);
        }

        static void StartChallenge(Lobby l)
        {
            var order = l.Members.OrderBy(_ => Random.Next()).ToList();
            var ch = new Challenge { Lobby = l, Player1 = order[0].Deployment, Player2 = order[1].Deployment, Participants = l.Everyone.ToList() };
            s_Challenges[ch.Id] = ch;
            l.Challenge = ch;
            foreach (var m in l.Members)
                Send(m.P, new GSData().Set("@class", ".ChallengeStartedMessage").Set("challenge", new GSData()
                    .Set("challengeId", ch.Id).Set("shortCode", "StandardChallenge").Set("state", "RUNNING")
                    .Set("scriptData", new GSData().Set("game", new GSData().Set("player1", ch.Player1).Set("player2", ch.Player2)))));
            // The local-multiplayer host screen is told apart, so it does not start twice.
            if (l.IsLM)
                Script(l.Host, "HOST_ChallengeStarted", Inner(new GSData().Set("challengeId", ch.Id).Set("player1", ch.Player1).Set("player2", ch.Player2)));
        }

        static bool RelayAction(Player p, GSData req)
        {
            var ch = FindChallenge(req.GetString("challengeId"));
            if (ch == null || !ch.Participants.Contains(p)) return false;
            ch.Actions.Add(req);
            // A forfeit ("FG" in the chain) quits the challenge and its lobby: presence reports the player offline from then on.
            if (req.GetGSData("json")?.GetGSDataList("chain")?.Any(a => a.GetString("tid") == "FG") == true && s_LobbyOf.TryGetValue(p, out var played) && played == ch.Lobby) Leave(p, "ExitLobby");
            foreach (var q in ch.Participants.Where(q => q != p))
            {
                ch.NextIdx.TryGetValue(q, out int idx);
                ch.NextIdx[q] = idx + 1;
                var data = new GSData().Set("challengeId", ch.Id).Set("messageId", req.GetString("messageId"))
                    .Set("messageIdx", idx).Set("playerId", p.Id).Set("json", req.GetGSData("json"));
                if (!ch.Unacked.TryGetValue(q, out var pending)) ch.Unacked[q] = pending = new SortedDictionary<int, GSData>();
                pending[idx] = data;
                Script(q, "ActionRequest", data);
            }
            return true;
        }

        static void Ack(Player p, string cid, int midx)
        {
            var ch = FindChallenge(cid);
            if (ch != null && ch.Unacked.TryGetValue(p, out var pending)) pending.Remove(midx);
        }

        /// <summary>Each participant's presence; the asker's un-acked actions are sent again.</summary>
        static GSData Presence(Player asker, string cid)
        {
            var ch = FindChallenge(cid);
            if (ch == null || !ch.Participants.Contains(asker)) return null;
            if (ch.Unacked.TryGetValue(asker, out var pending))
                foreach (var data in pending.Values.ToList()) Script(asker, "ActionRequest", data);
            var status = new GSData();
            foreach (var q in ch.Participants)
            {
                var c = q.Client;
                bool online = c != null && c.Available && c.PlayerId == q.Id
                    && (DateTime.UtcNow - c.LastSeen).TotalSeconds < PresenceTimeoutSeconds
                    && s_LobbyOf.TryGetValue(q, out var ql) && ql == ch.Lobby;
                status.Set(q.Id, new GSData().Set("status", online ? "online" : "offline"));
            }
            return status;
        }
    }
}
