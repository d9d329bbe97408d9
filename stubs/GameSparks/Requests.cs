// Stand-in for the GameSparks Unity SDK's requests (GameSparks.Core.GSTypedRequest and the
// GameSparks.Api.Requests builders the code sends). Send hands the request to a client of the
// in-process service (GameSparks.StandIn); the callback runs when that client is next pumped.
using System;
using GameSparks.Api.Responses;
using GameSparks.Core;
using GameSparks.StandIn;

namespace GameSparks.Core
{
    public abstract class GSTypedRequest<TRequest, TResponse>
        where TRequest : GSTypedRequest<TRequest, TResponse>
        where TResponse : GSTypedResponse, new()
    {
        protected readonly GSRequestData request = new GSRequestData();
        readonly GSClient m_Client;
        bool m_Durable;

        /// <param name="client">the client of the service that sends it; null = GSClient.Default (the game's)</param>
        protected GSTypedRequest(string requestClass, GSClient client)
        {
            m_Client = client ?? GSClient.Default;
            request.Add("@class", requestClass);
        }

        public string JSONString => request.JSON;

        protected TRequest Set(string key, object value) { request.Set(key, value); return (TRequest)this; }

        /// <summary>The service answers on the client's next pump, so no answer ever times out.</summary>
        public TRequest SetMaxResponseTimeInMillis(int millis) => (TRequest)this;
        /// <summary>A durable request sent while unavailable waits for the connection instead of failing.</summary>
        public TRequest SetDurable(bool durable) { m_Durable = durable; return (TRequest)this; }
        public TRequest SetScriptData(GSRequestData scriptData) => Set("scriptData", scriptData);

        public void Send(Action<TResponse> callback)
        {
            m_Client.Send(request, m_Durable, data => callback?.Invoke(new TResponse { BaseData = data }));
        }
    }
}

namespace GameSparks.Api.Requests
{
    public class DeviceAuthenticationRequest : GSTypedRequest<DeviceAuthenticationRequest, AuthenticationResponse>
    {
        public DeviceAuthenticationRequest(GSClient client = null) : base(".DeviceAuthenticationRequest", client) { }
    }

    public class AuthenticationRequest : GSTypedRequest<AuthenticationRequest, AuthenticationResponse>
    {
        public AuthenticationRequest(GSClient client = null) : base(".AuthenticationRequest", client) { }
        public AuthenticationRequest SetUserName(string v) => Set("userName", v);
        public AuthenticationRequest SetPassword(string v) => Set("password", v);
    }

    public class RegistrationRequest : GSTypedRequest<RegistrationRequest, RegistrationResponse>
    {
        public RegistrationRequest(GSClient client = null) : base(".RegistrationRequest", client) { }
        public RegistrationRequest SetDisplayName(string v) => Set("displayName", v);
        public RegistrationRequest SetUserName(string v) => Set("userName", v);
        public RegistrationRequest SetPassword(string v) => Set("password", v);
    }

    public class ChangeUserDetailsRequest : GSTypedRequest<ChangeUserDetailsRequest, ChangeUserDetailsResponse>
    {
        public ChangeUserDetailsRequest(GSClient client = null) : base(".ChangeUserDetailsRequest", client) { }
        public ChangeUserDetailsRequest SetDisplayName(string v) => Set("displayName", v);
        public ChangeUserDetailsRequest SetUserName(string v) => Set("userName", v);
        public ChangeUserDetailsRequest SetNewPassword(string v) => Set("newPassword", v);
    }

    public class FacebookConnectRequest : GSTypedRequest<FacebookConnectRequest, AuthenticationResponse>
    {
        public FacebookConnectRequest(GSClient client = null) : base(".FacebookConnectRequest", client) { }
        public FacebookConnectRequest SetAccessToken(string v) => Set("accessToken", v);
        public FacebookConnectRequest SetDoNotLinkToCurrentPlayer(bool v) => Set("doNotLinkToCurrentPlayer", v);
        public FacebookConnectRequest SetSwitchIfPossible(bool v) => Set("switchIfPossible", v);
        public FacebookConnectRequest SetSyncDisplayName(bool v) => Set("syncDisplayName", v);
    }

    public class SteamConnectRequest : GSTypedRequest<SteamConnectRequest, AuthenticationResponse>
    {
        public SteamConnectRequest(GSClient client = null) : base(".SteamConnectRequest", client) { }
        public SteamConnectRequest SetSessionTicket(string v) => Set("sessionTicket", v);
        public SteamConnectRequest SetDoNotLinkToCurrentPlayer(bool v) => Set("doNotLinkToCurrentPlayer", v);
        public SteamConnectRequest SetSwitchIfPossible(bool v) => Set("switchIfPossible", v);
        public SteamConnectRequest SetSyncDisplayName(bool v) => Set("syncDisplayName", v);
    }

    public class SocialDisconnectRequest : GSTypedRequest<SocialDisconnectRequest, SocialDisconnectResponse>
    {
        public SocialDisconnectRequest(GSClient client = null) : base(".SocialDisconnectRequest", client) { }
        public SocialDisconnectRequest SetSystemId(string v) => Set("systemId", v);
    }

    public class AcceptChallengeRequest : GSTypedRequest<AcceptChallengeRequest, AcceptChallengeResponse>
    {
        public AcceptChallengeRequest(GSClient client = null) : base(".AcceptChallengeRequest", client) { }
        public AcceptChallengeRequest SetChallengeInstanceId(string v) => Set("challengeInstanceId", v);
    }

    public class LogEventRequest : GSTypedRequest<LogEventRequest, LogEventResponse>
    {
        public LogEventRequest(GSClient client = null) : base(".LogEventRequest", client) { }
        public LogEventRequest SetEventKey(string v) => Set("eventKey", v);
        public LogEventRequest SetEventAttribute(string key, string v) => Set(key, v);
        public LogEventRequest SetEventAttribute(string key, long v) => Set(key, v);
        public LogEventRequest SetEventAttribute(string key, GSData v) => Set(key, v);
    }

    public class AnalyticsRequest : GSTypedRequest<AnalyticsRequest, AnalyticsResponse>
    {
        public AnalyticsRequest(GSClient client = null) : base(".AnalyticsRequest", client) { }
        public AnalyticsRequest SetKey(string v) => Set("key", v);
        public AnalyticsRequest SetData(GSRequestData v) => Set("data", v);
    }

    public class AccountDetailsRequest : GSTypedRequest<AccountDetailsRequest, AccountDetailsResponse>
    {
        public AccountDetailsRequest(GSClient client = null) : base(".AccountDetailsRequest", client) { }
    }

    public class IOSBuyGoodsRequest : GSTypedRequest<IOSBuyGoodsRequest, BuyVirtualGoodResponse>
    {
        public IOSBuyGoodsRequest(GSClient client = null) : base(".IOSBuyGoodsRequest", client) { }
        public IOSBuyGoodsRequest SetReceipt(string v) => Set("receipt", v);
        public IOSBuyGoodsRequest SetSandbox(bool v) => Set("sandbox", v);
    }

    public class GooglePlayBuyGoodsRequest : GSTypedRequest<GooglePlayBuyGoodsRequest, BuyVirtualGoodResponse>
    {
        public GooglePlayBuyGoodsRequest(GSClient client = null) : base(".GooglePlayBuyGoodsRequest", client) { }
        public GooglePlayBuyGoodsRequest SetSignature(string v) => Set("signature", v);
        public GooglePlayBuyGoodsRequest SetSignedData(string v) => Set("signedData", v);
        public GooglePlayBuyGoodsRequest SetUniqueTransactionByPlayer(bool v) => Set("uniqueTransactionByPlayer", v);
    }

    public class SteamBuyGoodsRequest : GSTypedRequest<SteamBuyGoodsRequest, BuyVirtualGoodResponse>
    {
        public SteamBuyGoodsRequest(GSClient client = null) : base(".SteamBuyGoodsRequest", client) { }
        public SteamBuyGoodsRequest SetOrderId(string v) => Set("orderId", v);
    }

    public class ConsumeVirtualGoodRequest : GSTypedRequest<ConsumeVirtualGoodRequest, ConsumeVirtualGoodResponse>
    {
        public ConsumeVirtualGoodRequest(GSClient client = null) : base(".ConsumeVirtualGoodRequest", client) { }
        public ConsumeVirtualGoodRequest SetShortCode(string v) => Set("shortCode", v);
        public ConsumeVirtualGoodRequest SetQuantity(long v) => Set("quantity", v);
    }
}
