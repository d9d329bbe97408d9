// Stand-in for the GameSparks Unity SDK's responses (GameSparks.Core.GSTypedResponse and the
// GameSparks.Api.Responses types the code reads): views over the JSON the service answered with.
using GameSparks.Core;

namespace GameSparks.Core
{
    public class GSTypedResponse
    {
        public GSData BaseData { get; internal set; } = new GSData();
        public string JSONString => BaseData.JSON;
        public bool HasErrors => BaseData.ContainsKey("error");
        public GSData Errors => BaseData.GetGSData("error");
        public GSData ScriptData => BaseData.GetGSData("scriptData");
    }
}

namespace GameSparks.Api.Responses
{
    public class AuthenticationResponse : GSTypedResponse
    {
        public bool? NewPlayer => BaseData.GetBoolean("newPlayer");
        public string DisplayName => BaseData.GetString("displayName");
        public string UserId => BaseData.GetString("userId");
    }

    public class RegistrationResponse : AuthenticationResponse { }
    public class ChangeUserDetailsResponse : GSTypedResponse { }
    public class SocialDisconnectResponse : GSTypedResponse { }
    public class LogEventResponse : GSTypedResponse { }
    public class AnalyticsResponse : GSTypedResponse { }
    public class AcceptChallengeResponse : GSTypedResponse { }
    public class CreateChallengeResponse : GSTypedResponse { }

    public class AccountDetailsResponse : GSTypedResponse
    {
        /// <summary>Short code → count of each virtual good the player holds.</summary>
        public GSData VirtualGoods => BaseData.GetGSData("virtualGoods");
    }

    public class BuyVirtualGoodResponse : GSTypedResponse { }

    public class ConsumeVirtualGoodResponse : GSTypedResponse { }
}
