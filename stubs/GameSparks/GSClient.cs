// Stand-in for the GameSparks SDK's connection (what GS and the requests talk through): one client of the
// in-process service (GSServer). GSClient.Default is the game's; a test makes more with new GSClient()
// to act as other players. Responses, messages and availability events wait in the client's inbox
// until Pump (GameSparksUnity.Update pumps every client once a frame).
using System;
using System.Collections.Generic;
using GameSparks.Api;
using GameSparks.Api.Messages;
using GameSparks.Core;

namespace GameSparks.StandIn
{
    public class GSClient
    {
        static readonly List<GSClient> s_All = new List<GSClient>();

        /// <summary>The game's client; GS and every request built without a client use it.</summary>
        public static readonly GSClient Default = new GSClient();

        readonly Queue<Action> m_Inbox = new Queue<Action>();
        readonly List<Action> m_WaitingForConnection = new List<Action>();

        public string DeviceId { get; }
        public bool Available { get; private set; }
        public string PlayerId { get; internal set; }
        public bool Authenticated => PlayerId != null;
        internal DateTime LastSeen;

        public event Action<bool> GameSparksAvailable;
        public event Action<string> GameSparksAuthenticated;
        /// <summary>Every message this client receives, as it is pumped.</summary>
        public event Action<GSMessage> MessageReceived;
        /// <summary>The messages this client has received so far.</summary>
        public readonly List<GSMessage> Messages = new List<GSMessage>();

        /// <param name="deviceId">the device it runs on (device sign-in finds the player by it); null = a new device</param>
        public GSClient(string deviceId = null)
        {
            DeviceId = deviceId ?? Guid.NewGuid().ToString("N");
            lock (s_All) s_All.Add(this);
        }

        /// <summary>Connects to the service: GameSparksAvailable(true) follows, and waiting durable requests go out.</summary>
        public void Connect()
        {
            if (Available) return;
            Available = true;
            Post(() => GameSparksAvailable?.Invoke(true));
            var waiting = m_WaitingForConnection.ToArray();
            m_WaitingForConnection.Clear();
            foreach (var a in waiting) a();
        }

        /// <summary>Drops the connection: GameSparksAvailable(false) follows; messages wait until Connect.</summary>
        public void Disconnect()
        {
            if (!Available) return;
            Available = false;
            Post(() => GameSparksAvailable?.Invoke(false));
        }

        /// <summary>Ends the signed-in session (the SDK's reset); the player must authenticate again.</summary>
        public void SignOut() => PlayerId = null;

        internal void SignIn(string playerId)
        {
            PlayerId = playerId;
            Post(() => GameSparksAuthenticated?.Invoke(playerId));
        }

        internal void Send(GSData request, bool durable, Action<GSData> onResponse)
        {
            // The service gets its own copy, as over a wire.
            var copy = GSData.Parse(request.JSON);
            if (!Available)
            {
                if (durable)
                    m_WaitingForConnection.Add(() => Send(copy, false, onResponse));
                else
                    Post(() => onResponse(new GSData().Set("@class", copy.GetString("@class"))
                        .Set("error", new GSData().Set("error", "timeout"))));
                return;
            }
            var response = GSServer.Handle(this, copy);
            Post(() => onResponse(response));
        }

        internal void Deliver(GSData message)
        {
            if (!Available) { m_WaitingForConnection.Add(() => Deliver(message)); return; }
            Post(() =>
            {
                var m = GSMessage.Create(message);
                Messages.Add(m);
                MessageReceived?.Invoke(m);
                if (this != Default) return;
                GSMessageHandler._AllMessages?.Invoke(m);
                m.CallListener();
            });
        }

        void Post(Action a) { lock (m_Inbox) m_Inbox.Enqueue(a); }

        /// <summary>Runs the responses, messages and events that arrived before this call.</summary>
        public void Pump()
        {
            int n;
            lock (m_Inbox) n = m_Inbox.Count;
            for (int i = 0; i < n; i++)
            {
                Action a;
                lock (m_Inbox) { if (m_Inbox.Count == 0) return; a = m_Inbox.Dequeue(); }
                a();
            }
        }

        /// <summary>For tests (GSServer.Reset): disconnected, signed out, no subscribers, nothing waiting; other clients are forgotten.</summary>
        internal static void ResetAll()
        {
            lock (s_All) { s_All.Clear(); s_All.Add(Default); }
            var d = Default;
            d.Available = false;
            d.PlayerId = null;
            d.GameSparksAvailable = null;
            d.GameSparksAuthenticated = null;
            d.MessageReceived = null;
            d.Messages.Clear();
            d.m_WaitingForConnection.Clear();
            lock (d.m_Inbox) d.m_Inbox.Clear();
        }

        public static void PumpAll()
        {
            GSClient[] all;
            lock (s_All) all = s_All.ToArray();
            foreach (var c in all) c.Pump();
        }
    }
}
