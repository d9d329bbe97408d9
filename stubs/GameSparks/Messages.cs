// Stand-in for the GameSparks Unity SDK's messages (GameSparks.Api.Messages: GSMessage, ScriptMessage,
// the Challenge*Message types with their static Listener) and GameSparks.Api.GSMessageHandler.
using System;
using System.Collections.Generic;
using GameSparks.Core;

namespace GameSparks.Api
{
    public static class GSMessageHandler
    {
        /// <summary>Called with every message the game's client receives.</summary>
        public static Action<Messages.GSMessage> _AllMessages;
    }
}

namespace GameSparks.Api.Messages
{
    public class GSMessage
    {
        public GSData BaseData { get; internal set; }
        public IDictionary<string, object> JSONData => BaseData.BaseData;
        public string JSONString => BaseData.JSON;
        public bool HasErrors => BaseData.ContainsKey("error");
        public GSData Errors => BaseData.GetGSData("error");
        public GSData ScriptData => BaseData.GetGSData("scriptData");

        internal virtual void CallListener() { }

        internal static GSMessage Create(GSData data)
        {
            GSMessage m;
            switch (data.GetString("@class"))
            {
                case ".ScriptMessage": m = new ScriptMessage(); break;
                case ".ChallengeAcceptedMessage": m = new ChallengeAcceptedMessage(); break;
                case ".ChallengeChangedMessage": m = new ChallengeChangedMessage(); break;
                case ".ChallengeDeclinedMessage": m = new ChallengeDeclinedMessage(); break;
                case ".ChallengeDrawnMessage": m = new ChallengeDrawnMessage(); break;
                case ".ChallengeExpiredMessage": m = new ChallengeExpiredMessage(); break;
                case ".ChallengeIssuedMessage": m = new ChallengeIssuedMessage(); break;
                case ".ChallengeJoinedMessage": m = new ChallengeJoinedMessage(); break;
                case ".ChallengeLostMessage": m = new ChallengeLostMessage(); break;
                case ".ChallengeStartedMessage": m = new ChallengeStartedMessage(); break;
                case ".ChallengeWithdrawnMessage": m = new ChallengeWithdrawnMessage(); break;
                case ".ChallengeWonMessage": m = new ChallengeWonMessage(); break;
                default: m = new GSMessage(); break;
            }
            m.BaseData = data;
            return m;
        }
    }

    /// <summary>
    /// ScriptMessage has no static Listener in this stub, unlike the GameSparks SDK's. It keeps the
    /// base CallListener, which does nothing, so game code can see a script message only through
    /// GSMessageHandler._AllMessages.
    /// </summary>
    public class ScriptMessage : GSMessage
    {
        public string ExtCode => BaseData.GetString("extCode");
        public GSData Data => BaseData.GetGSData("data");
    }

    /// <summary>The challenge a challenge message is about.</summary>
    public class GSChallenge
    {
        public GSData BaseData { get; }
        public GSChallenge(GSData data) { BaseData = data ?? new GSData(); }
        public string ChallengeId => BaseData.GetString("challengeId");
    }

    public abstract class GSChallengeMessage<T> : GSMessage where T : GSChallengeMessage<T>
    {
        public static Action<T> Listener;
        public GSChallenge Challenge => new GSChallenge(BaseData.GetGSData("challenge"));
        internal override void CallListener() => Listener?.Invoke((T)this);
    }

    public class ChallengeAcceptedMessage : GSChallengeMessage<ChallengeAcceptedMessage> { }
    public class ChallengeChangedMessage : GSChallengeMessage<ChallengeChangedMessage> { }
    public class ChallengeDeclinedMessage : GSChallengeMessage<ChallengeDeclinedMessage> { }
    public class ChallengeDrawnMessage : GSChallengeMessage<ChallengeDrawnMessage> { }
    public class ChallengeExpiredMessage : GSChallengeMessage<ChallengeExpiredMessage> { }
    public class ChallengeIssuedMessage : GSChallengeMessage<ChallengeIssuedMessage> { }
    public class ChallengeJoinedMessage : GSChallengeMessage<ChallengeJoinedMessage> { }
    public class ChallengeLostMessage : GSChallengeMessage<ChallengeLostMessage> { }
    public class ChallengeStartedMessage : GSChallengeMessage<ChallengeStartedMessage> { }
    public class ChallengeWithdrawnMessage : GSChallengeMessage<ChallengeWithdrawnMessage> { }
    public class ChallengeWonMessage : GSChallengeMessage<ChallengeWonMessage> { }
}
