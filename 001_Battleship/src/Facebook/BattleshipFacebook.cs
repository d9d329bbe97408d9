/*
 * Connects Facebook sign-in to GameSparks accounts and serves friend lists and profile pictures.
 * Init starts the SDK; when it finishes and the player had opted in before through the
 * "use_facebook" preference, it logs in again and preloads friends. Login stores the caller's
 * callbacks and requests friend permission. The result handler then fetches the user's picture and
 * passes the access token to GameSparks, whose response in _OnFBLogin sets the preference and
 * display name and notifies listeners. The preference is shared state: IsLoggedIn needs it, and
 * Logout or a cancelled login clears it. Friend names and pictures are cached by Facebook id.
 */
using System;
using System.Collections.Generic;
using Facebook.Unity;
using GameSparks.Api.Responses;
using FENLEREN.Analytics;
using FENLEREN.Core;
using FENLEREN.Utils;
using UnityEngine;
namespace Battleship.Facebook
{
	public class BattleshipFacebook
	{
		public delegate void FBPictureDelegate(Sprite s);
		public delegate void FBLoginState(string name);
		public event FBPictureDelegate OnGetFBPicture;
		public event FBLoginState OnFBLoginChanged;
		private struct FBFriendStruct
		{
			public string id;
			public string name;
			public Sprite avatar;
		}
		public bool IsInitialized => FB.IsInitialized;
		/// <summary>
		/// Needs the stored opt-in flag as well as an SDK session; the flag becomes 1 only after a
		/// GameSparks Facebook authentication succeeds.
		/// </summary>
		public bool IsLoggedIn => FB.IsLoggedIn && PlayerPrefs.GetInt("use_facebook", 0) == 1;
		public string Token => AccessToken.CurrentAccessToken != null ? AccessToken.CurrentAccessToken.TokenString : null;
		private const int kFacebookPictureWidth = 200;
		private const int kFacebookPictureHeight = 200;
		private const string FB_ANDROID_LINK = "https://fb.me/YOUR_APP_LINK_ID";
		private const string FB_IOS_LINK = "https://fb.me/YOUR_APP_LINK_ID";
		private string m_FacebookAppLinkURL;
		private Sprite m_FBUserSprite;
		private Action m_LoginSuccessCallback;
		private Action m_LoginFailureCallback;
		private Action m_NoFriendsCallback;
		private Action<string, string, Sprite> m_AddFriendCallback;
		/// <summary>
		/// Friends whose picture has loaded, keyed by Facebook id; entries are only ever added.
		/// </summary>
		private Dictionary<string, FBFriendStruct> m_Friends = new Dictionary<string, FBFriendStruct>();
		public BattleshipFacebook()
		{
			m_FacebookAppLinkURL = "https://fb.me/YOUR_APP_LINK_ID";
		}
		private void _OnHideUnity(bool isUnityShown)
		{
		}
		private void OnApplicationPause(bool pauseStatus)
		{
			if (!pauseStatus)
			{
				if (FB.IsInitialized)
				{
					FB.ActivateApp();
				}
				else
				{
					Init();
				}
			}
		}
		private void _OnInitComplete()
		{
			FB.ActivateApp();
			string message = string.Format("OnInitCompleteCalled IsLoggedIn='{0}' IsInitialized='{1}'", FB.IsLoggedIn, FB.IsInitialized);
			FENLEREN.Debugging.M.Log("Facebook", message);
			if (FB.IsInitialized && !FB.IsLoggedIn)
			{
				if (!FB.IsLoggedIn)
				{
					// Auto-login happens only when the player opted in before; the friend load
					// passes no callbacks, so it only fills the cache.
					if (UnityEngine.PlayerPrefs.GetInt("use_facebook", 0) == 1)
					{
						Login(delegate
						{
							LoadFBFriends(null, null);
						}, null);
					}
				}
				else
				{
					FENLEREN.Singleton<GameSparks.GameSparksService>.Instance.gsAuth.AuthenticateFacebook(Token, _OnFBLogin);
				}
			}
		}
		/// <summary>
		/// Callbacks are replaced on each call, so the results of an earlier request still in
		/// flight go to the newest callbacks.
		/// </summary>
		public void LoadFBFriends(Action<string, string, Sprite> addFriendCB, Action noFriendsCB)
		{
			m_AddFriendCallback = addFriendCB;
			m_NoFriendsCallback = noFriendsCB;
			FB.API("/me/friends", HttpMethod.GET, _OnFacebookFriendsGet);
		}
		private void _OnFacebookFriendsGet(IGraphResult result)
		{
			FENLEREN.Debugging.M.Log("Facebook", "_OnFacebookFriendsGet");
			IDictionary<string, object> resultDictionary = result.ResultDictionary;
			// On an error response neither callback runs.
			if (resultDictionary.ContainsKey("error"))
			{
				FENLEREN.Debugging.M.LogError("Facebook", "Error on friends fetch: " + resultDictionary["error"]);
				return;
			}
			List<object> friends = resultDictionary["data"] as List<object>;
			BattleshipFacebook facebook = FENLEREN.Singleton<AppController>.Instance.facebook;
			if (friends.Count > 0)
			{
				foreach (object item in friends)
				{
					Dictionary<string, object> friendData = item as Dictionary<string, object>;
					string facebookId = friendData["id"] as string;
					// New friends are reported only after their picture downloads, while cached
					// ones are reported at once, so the report order can differ from the list
					// order.
					if (!m_Friends.ContainsKey(facebookId))
					{
						string nameFriend = friendData["name"] as string;
						facebook.GetFBPicture(facebookId, delegate(Sprite s)
						{
							FENLEREN.Debugging.M.Log("Facebook", "Load from web friend: " + nameFriend);
							_AddFBFriend(facebookId, nameFriend, s);
						});
					}
					else
					{
						FBFriendStruct friend = m_Friends[facebookId];
						FENLEREN.Debugging.M.Log("Facebook", "Load cached friend: " + friend.name);
						_FriendAddedCallback(facebookId, friend.name, friend.avatar);
					}
				}
			}
			else
			{
				m_NoFriendsCallback?.Invoke();
			}
		}
		private void _FriendAddedCallback(string id, string name, Sprite avatar)
		{
			m_AddFriendCallback?.Invoke(id, name, avatar);
		}
		private void _AddFBFriend(string id, string name, Sprite avatar)
		{
			FBFriendStruct friend = default(FBFriendStruct);
			friend.id = id;
			friend.name = name;
			friend.avatar = avatar;
			// Dictionary.Add throws if this id is already cached, for example when two overlapping
			// friend loads both download the same picture.
			m_Friends.Add(id, friend);
			_FriendAddedCallback(id, name, avatar);
		}
		public void ClickApplink()
		{
			Application.OpenURL(m_FacebookAppLinkURL);
		}
		private void _HandleResult(ILoginResult result)
		{
			FENLEREN.Debugging.M.Log("Facebook", "_HandleResult");
			FENLEREN.Debugging.M.Log("Facebook", "Login response: " + result.RawResult);
			// Error and cancel are checked separately: an error calls the failure callback, and a
			// cancelled result also clears the opt-in flag and calls it.
			if (!string.IsNullOrEmpty(result.Error))
			{
				FENLEREN.Debugging.M.LogErrorF("Facebook", "FB login error: {0}", new object[]
				{
					result.Error
				});
				m_LoginFailureCallback?.Invoke();
			}
			else if (result.AccessToken != null)
			{
				// The picture download and the GameSparks authentication start together and may
				// finish in either order, so both _OnFBLogin and _OnGetUserPicture apply the
				// sprite when it exists.
				string facebookId = result.ResultDictionary["user_id"] as string;
				GetFBPicture(facebookId, _OnGetUserPicture);
				FENLEREN.Singleton<GameSparks.GameSparksService>.Instance.gsAuth.AuthenticateFacebook(result.AccessToken.TokenString, _OnFBLogin);
			}
			if (result.Cancelled)
			{
				PlayerPrefs.SetInt("use_facebook", 0);
				m_LoginFailureCallback?.Invoke();
			}
		}
		private void _OnGetUserPicture(object obj)
		{
			// The loaded sprite is pushed to the event system, the user record, the main menu and
			// the OnGetFBPicture listeners.
			m_FBUserSprite = (obj as Sprite);
			EventManager.Instance.SendEvent("OnGetFBUserPicture", m_FBUserSprite);
			FENLEREN.Singleton<AppController>.Instance.User.SetFBPicture(m_FBUserSprite);
			UI.MenuSystem.MenuManager.Instance.GetMenu<UI.MenuSystem.MainMenu>().SetFBSprite(m_FBUserSprite);
			if (this.OnGetFBPicture != null)
			{
				this.OnGetFBPicture(m_FBUserSprite);
			}
		}
		private void _OnFBLogin(int arg1, object[] arg2)
		{
			AuthenticationResponse authenticationResponse = arg2[0] as AuthenticationResponse;
			FENLEREN.Debugging.M.Log("Facebook", "_OnFBLogin " + authenticationResponse.JSONString);
			// Only the first success after an opt-out sets the flag and reloads the GameSparks
			// user; later logins skip the reload.
			if (PlayerPrefs.GetInt("use_facebook", 0) == 0)
			{
				PlayerPrefs.SetInt("use_facebook", 1);
				GameSparks.GSMisc.LoadUserGS();
			}
			if (m_FBUserSprite != null)
			{
				FENLEREN.Singleton<AppController>.Instance.User.SetFBPicture(m_FBUserSprite);
			}
			// Fires even when the picture hasn't arrived yet, passing a null sprite.
			if (this.OnGetFBPicture != null)
			{
				this.OnGetFBPicture(m_FBUserSprite);
			}
			FENLEREN.Singleton<GameSparks.GameSparksService>.Instance.gsAuth.SetDisplayName(authenticationResponse.DisplayName);
			m_LoginSuccessCallback?.Invoke();
			this.OnFBLoginChanged?.Invoke(authenticationResponse.DisplayName);
		}
		public void Init()
		{
			if (!FB.IsInitialized)
			{
				FB.Init(_OnInitComplete, _OnHideUnity, null);
			}
			else
			{
				FB.ActivateApp();
			}
		}
		public void Logout()
		{
			FENLEREN.Debugging.M.Log("Facebook", "Logout");
			FB.LogOut();
			FENLEREN.Singleton<GameSparks.GameSparksService>.Instance.gsAuth.SocialDisconnect("FB");
			PlayerPrefs.SetInt("use_facebook", 0);
			// The display name falls back to the stored user name, or to "P1" when none is saved.
			string userName = PlayerPrefs.GetString("user_name", "P1");
			FENLEREN.Singleton<GameSparks.GameSparksService>.Instance.gsAuth.SetDisplayName(userName);
			this.OnFBLoginChanged?.Invoke(userName);
		}
		public void Login(Action onSuccess, Action onFailure)
		{
			FENLEREN.Debugging.M.Log("Facebook", "Login");
			m_LoginSuccessCallback = onSuccess;
			m_LoginFailureCallback = onFailure;
			List<string> permissions = new List<string>
			{
				"user_friends"
			};
			// Only friend-list read permission is requested; the analytics event is logged on
			// every attempt, before the result is known.
			FB.LogInWithReadPermissions(permissions, _HandleResult);
			FENLEREN.Singleton<AnalyticsSystem>.Instance.LogEvent(new AnalyticsEvent("FacebookLogin"));
		}
		public void LoadUserPicture()
		{
			string userId = AccessToken.CurrentAccessToken.UserId;
			if (!string.IsNullOrEmpty(userId))
			{
				GetFBPicture(userId, _OnGetUserPicture);
			}
		}
		public void GetFBPicture(string facebookId, Action<Sprite> callback = null)
		{
			FENLEREN.Debugging.M.Log("Facebook", "GetFBPicture " + facebookId);
			// A null or empty id loads nothing, and the callback never runs.
			if (!string.IsNullOrEmpty(facebookId))
			{
				Web.LoadTexture(_GetPictureUrl(facebookId), delegate(Texture texture)
				{
					Sprite sprite = _GetPictureSprite(texture);
					callback?.Invoke(sprite);
				});
			}
		}
		private string _GetPictureUrl(string facebookId)
		{
			return string.Concat("http://graph.facebook.com/", facebookId, "/picture?type=square&width=", kFacebookPictureWidth, "&height=", kFacebookPictureHeight);
		}
		private Sprite _GetPictureSprite(Texture texture)
		{
			Texture2D texture2D = (Texture2D)texture;
			// The sprite rect is clamped to 200 by 200 from the bottom-left corner: a 300x250
			// texture gives a 200x200 rect, a 100x120 one keeps 100x120, and the pivot is (0,0).
			float width = (texture2D.width >= kFacebookPictureWidth) ? kFacebookPictureWidth : texture2D.width;
			float height = (texture2D.height >= kFacebookPictureHeight) ? kFacebookPictureHeight : texture2D.height;
			return Sprite.Create(texture2D, new Rect(0f, 0f, width, height), default(Vector2));
		}
	}
}
