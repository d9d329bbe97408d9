/*
 * Wraps the GameSparks sign-in calls (device, username and password, Facebook, Steam), tracks the
 * player's id, user name and display name, and mirrors those names into player prefs. Each public
 * request sends with the configured timeout, and its reply goes through RequestResponse, which
 * turns it into a status code plus an argument array. An optional body method, such as
 * _AuthenticateResponseBody, receives that array first and then forwards it to the caller's
 * callback. The constructor hooks the library's availability and authentication events. When the
 * service becomes available, credentials are refreshed and, if no sign-in has happened yet, device
 * sign-in runs through _AuthCallback, which may then go on to Facebook.
 */
using System;

using UnityEngine;

using FENLEREN;
using FENLEREN.Debugging;
using FENLEREN.Utils;

using GameSparks.Api;
using GameSparks.Api.Requests;
using GameSparks.Api.Responses;
using GameSparks.Core;

using Battleship.UI.MenuSystem;


namespace Battleship.GameSparks
{
	public class GSAuth
	{
		public string playerId { get; private set; }
		public string playerUserName { get; private set; }
		public string playerDisplayName { get; private set; }



		/// <summary>
		/// Request timeout in milliseconds, given to every request here except the registration
		/// request.
		/// </summary>
		private int m_RequestTimout;
		

		/// <summary>
		/// Set once the library reports an authenticated player; _GameSparksAvailableCallback
		/// checks it so device sign-in is not repeated. Nothing here sets it back to false.
		/// </summary>
		private bool m_Authenticated;

		/// <summary>
		/// Removes the saved token pref before subscribing to the library events, then loads the
		/// cached names with the defaults "P1" and "UserP1".
		/// </summary>
		public GSAuth(int timeout)
		{
			// reset
			PlayerPrefsWrapper.DeleteKey("gamesparks.authtoken");

			m_RequestTimout = timeout;
			
			GS.GameSparksAvailable += _GameSparksAvailableCallback;
			GS.GameSparksAuthenticated += _GameSparksAuthenticatedCallback;

			// load player config
			playerDisplayName = PlayerPrefsWrapper.GetString("display_name", "P1");
			playerUserName = PlayerPrefsWrapper.GetString("user_name", "UserP1");
		}

		/// <summary>
		/// Normalises a reply: arg1 is 0 when there are no errors and 1 otherwise. With a body the
		/// array is {callback, response, args...}, so the body can reach the caller's callback at
		/// index 0. Without a body the callback gets {response, args...}. For example, a successful
		/// reply with no extra args and no body calls callback(0, {response}).
		/// </summary>
		private void RequestResponse(global::GameSparks.Core.GSTypedResponse response,
					Action<int, object[]> callback,
					Action<int, object[]> responseBody,
					params object[] args)
		{
			int arg1 = 1;

			if (response.HasErrors) {
				M.LogWarning("GS.Auth", response.JSONString);
			}
			else {
				arg1 = 0;
				M.Log("GS.Auth", response.JSONString);
			}

			if (responseBody != null) {
				var call_args = new System.Collections.Generic.List<object>();
				call_args.Add(callback);
				call_args.Add(response);
				call_args.AddRange(args);
				responseBody(arg1, call_args.ToArray());
			}
			else {
				if (callback != null) {
					var call_args = new System.Collections.Generic.List<object>();
					call_args.Add(response);
					call_args.AddRange(args);
					callback(arg1, call_args.ToArray());
				}
			}
		}


		/// <summary>
		/// If the service is unavailable, this returns after logging and never invokes callback.
		/// Otherwise it sends the player's GDPR consent flag as script data.
		/// </summary>
		public void AuthenticateDevice(Action<int, object[]> callback)
		{
			M.Log("GS.Auth", "AuthenticateDevice");

			GSRequestData scriptData = new GSRequestData ();
			if (!GS.Available)
			{
				M.Log("GS.Auth", "GS not available, cannot authenticate device.");
				return;
			}

			scriptData.AddBoolean("gdpr_consent", GDPRController.Instance.userConsent);

			_DeviceAuthRequest(scriptData, callback);
		}

		/// <summary>
		/// Changes the caller's gsdata by adding hasPassword. On error it only logs and onSuccess
		/// is never called. On success it caches the server-side userName from scriptData, when
		/// present, and passes the display name to onSuccess.
		/// </summary>
		void _GSUserRegistrationRequest(string user, string pass, string disp, GSRequestData gsdata, Action<string> onSuccess=null)
		{
			var registrationRequest = new global::GameSparks.Api.Requests.RegistrationRequest();
			registrationRequest.SetDisplayName(disp);
			registrationRequest.SetUserName(user);
			registrationRequest.SetPassword(pass);

			gsdata.AddBoolean("hasPassword", true);

			registrationRequest.SetScriptData(gsdata);

			registrationRequest.Send((response) =>
			{
				Debug.Log(response.JSONString);
				if(response.HasErrors)
				{
					// out of the box the API will complain about an already existing displayname
					M.LogWarningF("GS.Auth", "Registration failed: {0}", response.Errors.JSON);
					return;
				}

				M.LogF("GS.Auth", "Registration successful");

				string name = response.DisplayName;

				GSData sd = response.BaseData.GetGSData ("scriptData");
				string u = (sd != null) ? sd.GetString ("userName") : null;
				if (u != null) {
					PlayerPrefsWrapper.SetString ("user_name", u);
				}

				onSuccess?.Invoke(name);
			});
		}

		/// <summary>
		/// Like the registration request, but it also applies the timeout and reports failures by
		/// handing response.Errors to onError.
		/// </summary>
		void _GSUserAuthenticationRequest(string user, string pass, GSRequestData gsdata, Action<string> onSuccess=null, Action<GSData> onError=null)
		{
			var authenticationRequest = new global::GameSparks.Api.Requests.AuthenticationRequest();
			authenticationRequest.SetUserName(user);
			authenticationRequest.SetPassword(pass);
			authenticationRequest.SetMaxResponseTimeInMillis(m_RequestTimout);


			gsdata.AddBoolean("hasPassword", true);
			authenticationRequest.SetScriptData(gsdata);

			authenticationRequest.Send((response) =>
			{
				if(response.HasErrors)
				{
					M.LogWarning("GS.Auth", response.Errors.JSON);

					onError?.Invoke(response.Errors);
				}
				else
				{
					M.Log("GS.Auth", response.JSONString);

					string name = response.DisplayName;

					GSData sd = response.BaseData.GetGSData ("scriptData");
					string un = (sd != null) ? sd.GetString ("userName") : null;
					if (un != null) {
						PlayerPrefsWrapper.SetString("user_name", un);
					}

					onSuccess?.Invoke(name);
				}
			});
		}

		/// <summary>
		/// Routes the reply through _AuthenticateResponseBody, so the user name is cached before
		/// callback runs.
		/// </summary>
		void _DeviceAuthRequest(GSRequestData gsdata, Action<int, object[]> callback)
		{
			var request = new global::GameSparks.Api.Requests.DeviceAuthenticationRequest();
			request.SetMaxResponseTimeInMillis(m_RequestTimout);
			request.SetScriptData(gsdata);

			request.Send((response) =>
			{
				RequestResponse(response, callback, _AuthenticateResponseBody);
			});
		}

		/// <summary>
		/// With newPlayer true, the user name and password are attached to the currently signed-in
		/// account, and the reply goes straight to callback, with no body and no user-name caching.
		/// Otherwise a normal sign-in runs through _AuthenticateResponseBody.
		/// </summary>
		public void AuthenticateUser(bool newPlayer, string user, string pass, GSRequestData gsdata, Action<int, object[]> callback)
		{
			M.Log("GS.Auth", "AuthenticateUser " + user);
			if (newPlayer) {
				var request = new global::GameSparks.Api.Requests.ChangeUserDetailsRequest();
				request.SetUserName(user);
				request.SetNewPassword(pass);
				request.SetMaxResponseTimeInMillis(m_RequestTimout);
				request.SetScriptData(gsdata);

				request.Send((response) => {
					RequestResponse(response, callback, null);
				});
			}
			else {
				var request = new global::GameSparks.Api.Requests.AuthenticationRequest();
				request.SetUserName(user);
				request.SetPassword(pass);
				request.SetMaxResponseTimeInMillis(m_RequestTimout);
				request.SetScriptData(gsdata);

				request.Send((response) => {
					RequestResponse(response, callback, _AuthenticateResponseBody);
				});
			}
		}

		/// <summary>
		/// arg2 is {callback, response, args...} from RequestResponse. The callback at index 0 is
		/// stripped and the rest is forwarded, so the callback sees the response at index 0. The
		/// display name is reloaded from prefs only after the callback returns, so a SetDisplayName
		/// made inside it (as _AuthCallback does) is the value kept.
		/// </summary>
		private void _AuthenticateResponseBody(int arg1, object[] arg2)
		{
			M.Log("GS.Auth", "_AuthenticateResponseBody");
			// Assumes the response is an AuthenticationResponse. res throws if it is another type.
			AuthenticationResponse res = arg2[1] as AuthenticationResponse;

			if (res.ScriptData != null) {
				string un = res.ScriptData.GetString ("userName");
				if (un != null) {
					playerUserName = un;
					PlayerPrefsWrapper.SetString ("user_name", un);
				}
			}

			var m_FBCallback = (arg2[0] != null) ? arg2[0] as Action<int, object[]> : null;
			var isNew = res.NewPlayer.GetValueOrDefault();
			if (m_FBCallback != null) {
				object[] args = null;
				if (arg2 != null) {
					args = new object[arg2.Length - 1];
					for (int i = 1; i < arg2.Length; ++i) {
						args [i - 1] = arg2 [i];
					}
				}
				// Passes on the result of the request.
				m_FBCallback (arg1, args);
			}

			playerDisplayName = PlayerPrefsWrapper.GetString("display_name", "P1");
		}

		/// <summary>
		/// Does nothing unless the secret differs from the current one. On a change it swaps both
		/// settings and resets the GameSparksUnity component, and with reAuth it then signs in the
		/// device again.
		/// </summary>
		public void UpdateUserCredentials(string name, string secret, bool reAuth)
		{
			M.Log("GS.Auth", "User Credentials: " + name);
			if (secret != GameSparksSettings.ApiSecret)
			{
				M.Log("GS.Auth", "User Credentials updated from: " + GameSparksSettings.Credential + " to " + name);
				GameSparksSettings.Credential = name;
				GameSparksSettings.ApiSecret = secret;
				GameSparksService.Instance.GetComponent<GameSparksUnity>().Reset();
				if (reAuth) {
					AuthenticateDevice(_AuthCallback);
				}
			}
		}

		public void AuthenticateFacebook(string token, Action<int, object[]> callback)
		{
			M.Log("GS.Auth", "AuthenticateFacebook");

			var req = new global::GameSparks.Api.Requests.FacebookConnectRequest();
			req.SetAccessToken(token);

			// in case we have played as a guest and are logged into facebook
			// we want the guest profile to merge with the fb profile
			// rather than opening up a whole new profile
			req.SetDoNotLinkToCurrentPlayer(false);
			// if the facebook account is already linked to another player profile
			// set SetSwitchIfPossible to true to switch to the other profile
			req.SetSwitchIfPossible(true);
			// sync the display name with facebook
			req.SetSyncDisplayName(true);

			// The reply has no body, so callback receives {response} and the cached names are not
			// updated here.
			req.SetMaxResponseTimeInMillis(m_RequestTimout);
			req.Send((response) => {
				M.Log("GS.Auth", response.JSONString);
				RequestResponse(response, callback, null);
			});
		}

		public void AuthenticateSteam(string authTicket, Action<int, object[]> callback)
		{
			M.Log("GS.Auth", "AuthenticateSteam");

			var req = new global::GameSparks.Api.Requests.SteamConnectRequest();
			req.SetSessionTicket(authTicket);

			// in case we have played as a guest and are logged into steam
			// we want the guest profile to merge with the steam profile
			// rather than opening up a whole new profile
			req.SetDoNotLinkToCurrentPlayer(false);
			// if the steam account is already linked to another player profile
			// set SetSwitchIfPossible to true to switch to the other profile
			req.SetSwitchIfPossible(true);
			// sync the display name with steam
			req.SetSyncDisplayName(true);

			req.SetMaxResponseTimeInMillis(m_RequestTimout);
			req.Send((response) => {
				M.Log("GS.Auth", response.JSONString);
				RequestResponse(response, callback, null);
			});
		}

		/// <summary>
		/// An empty userId leaves the previous playerId in place. The first_login_gs pref defaults
		/// to 1: on the first sign-in it is set to 0 and user data is loaded from the server, and
		/// on later sign-ins the local data is saved instead.
		/// </summary>
		void _GameSparksAuthenticatedCallback (string userId)
		{
			if (!string.IsNullOrEmpty(userId))
				playerId = userId;
			
			M.Log("GS.Auth", "_GameSparksAuthenticatedCallback " + userId);
			m_Authenticated = true;

			if (PlayerPrefsWrapper.GetInt("first_login_gs", 1) == 1) {
				PlayerPrefsWrapper.SetInt("first_login_gs", 0);
				GSMisc.LoadUserGS ();
			}
			else {
				GSMisc.SaveUserGS ();
			}
		}

		/// <summary>
		/// Credentials are updated with reAuth false here, because device sign-in follows right
		/// below whenever no sign-in has happened yet.
		/// </summary>
		void _GameSparksAvailableCallback (bool obj)
		{
			if (obj == true)
			{
				// update login
				UpdateUserCredentials(Singleton<GDPRController>.Instance.credentialsName, Singleton<GDPRController>.Instance.credentialsSecret, false);

				M.Log("GS.Auth", "Connected to GameSparks");
				if (!m_Authenticated)
				{
					AuthenticateDevice(_AuthCallback);
				}
				GameController.Instance.GSAvailable ();
			}
			else
			{
				M.Log("GS.Auth", "Lost connection to GameSparks");
				GameController.Instance.GSUnavailable();
			}
		}
		
		/// <summary>
		/// arg2[0] is the response, because _AuthenticateResponseBody has already stripped the
		/// callback slot. Facebook is used only when the use_facebook pref is 1 and the SDK is
		/// initialised: if it is logged in, its token is connected, and if not, a login is started.
		/// </summary>
		void _AuthCallback (int arg1, object[] arg2)
		{
			M.Log("GS.Auth", "_AuthCallback");
			// A failed sign-in carries no profile, so the stored name is kept.
			if (arg1 != 0)
				return;
			AuthenticationResponse res = arg2[0] as AuthenticationResponse;
			
			
			// we will make this the display name if FB isn't attached
			SetDisplayName(res.BaseData.GetString("displayName"));
			
			bool use_facebook = PlayerPrefsWrapper.GetInt("use_facebook", 0) == 1;
			if (use_facebook)
			{
				// respond to facebook calls
				Battleship.Facebook.BattleshipFacebook f = AppController.Instance.facebook;
				if (f.IsInitialized	)
				{
					if (f.IsLoggedIn)
					{
						AuthenticateFacebook(f.Token, _OnFBLogin);
					}
					else {
						AppController.Instance.facebook.Login(null, null);
					}
				}
			}
		}
		
		/// <summary>
		/// Ignores the status and arguments; it loads the picture and friends even when the connect
		/// request failed.
		/// </summary>
		void _OnFBLogin (int arg1, object[] arg2)
		{
			var fb = AppController.Instance.facebook;
			fb.LoadUserPicture();
			fb.LoadFBFriends(null, null);
		}
		
		void _SteamAuthCallback (int arg1, object[] arg2)
		{
			M.Log("GS.Auth", "_SteamAuthCallback");
			AuthenticationResponse res = arg2[0] as AuthenticationResponse;
			
			
			// we will make this the display name if FB isn't attached
			SetDisplayName(res.BaseData.GetString("displayName"));
			

			// check for pending requests
			if (AppController.Instance.AcceptedInvitationCode != "")
			{
				M.LogWarning("Steam", "Accepting pending invitation " + AppController.Instance.AcceptedInvitationCode);
				GameSparksService.Instance.gsChallengesHandler.AcceptChallenge(AppController.Instance.AcceptedInvitationCode);
				AppController.Instance.AcceptedInvitationCode = "";
			}
		}

		/// <summary>
		/// Changes only the local copy and the pref, then rebuilds the main menu so the new name
		/// shows. The server is not contacted.
		/// </summary>
		public void SetDisplayName(string name)
		{
			playerDisplayName = name;
			PlayerPrefsWrapper.SetString("display_name", playerDisplayName);
			
			MenuManager.Instance.ReloadMainMenu();
		}
		
		/// <summary>
		/// Changes the name on the server only; playerDisplayName is left as it was, so callers
		/// that need the local copy updated call SetDisplayName.
		/// </summary>
		public void ChangeDisplayName(string newDisplayName, Action<int, object[]> callback=null)
		{
			M.Log("GS.Auth", "ChangeDisplayName");

			var request = new global::GameSparks.Api.Requests.ChangeUserDetailsRequest();
			request.SetDisplayName(newDisplayName);
			request.SetMaxResponseTimeInMillis(m_RequestTimout);

			request.Send((response) => {
				RequestResponse(response, callback, null);
			});
		}
		/// <summary>
		/// For "FB", the use_facebook pref is cleared before sending, so a later _AuthCallback will
		/// not reconnect Facebook.
		/// </summary>
		public void SocialDisconnect(string systemId = "FB", Action<int, object[]> callback=null)
		{
			if (systemId == "FB")
			{
				PlayerPrefsWrapper.SetInt("use_facebook", 0);
			}

			var request = new global::GameSparks.Api.Requests.SocialDisconnectRequest();
			request.SetSystemId(systemId);
			request.SetMaxResponseTimeInMillis(m_RequestTimout);

			request.Send((response) => {
				RequestResponse(response, callback, _SocialDisconnectResponseBody);
			});
		}

		/// <summary>
		/// Applies the display name returned in script data, then passes only the response to the
		/// callback, leaving out any extra args. _AuthenticateResponseBody, by contrast, forwards
		/// them all.
		/// </summary>
		private void _SocialDisconnectResponseBody(int arg1, object[] arg2)
		{
			var res = arg2[1] as SocialDisconnectResponse;

			if (res.ScriptData != null) {
				SetDisplayName(res.ScriptData.GetString("displayName"));
			}

			var cb = arg2[0] as Action<int, object[]>;
			if (cb != null) {
				cb(arg1, new object[] { arg2[1] });
			}
		}
	}
}
