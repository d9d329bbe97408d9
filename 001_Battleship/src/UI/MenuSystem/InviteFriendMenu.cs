using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using GameSparks.Api.Requests;
using GameSparks.Core;
using FENLEREN.Debugging;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using Battleship.GameSparks;
using Battleship.Data;
using FENLEREN;

namespace Battleship.UI.MenuSystem
{
	public class InviteFriendMenu : Menu<InviteFriendMenu>
	{

		MenuArgs m_MenuArgs;

		/// <summary>
		/// The keyboard we use to modify the lobby code. This will be created when the button to modify the Lobby Code is clicked.
		/// </summary>
		TouchScreenKeyboard m_Keyboard;

		[SerializeField]
		GameObject m_HostGameButton;
		[SerializeField]
		Button m_CreateGameLMButton;
		string m_LobbyCode = "0000";
		int m_PlayerIndex = -1;
		bool m_UserCanceled = false;
		JoinFriendGamePopup m_JoinFriendGamePopup;

		GSData m_LMLobbyData;

		int m_HostStars = -1;
		string m_HostId;
		string m_HostDisplayName;
		string m_HostAvatarUrl;
		string PLACEHOLDER = "Friend Lobby Code";

		public static void Show( MenuArgs args = null)
		{
			Open(args);
		}

		void OnSteamResizeDone()
		{
			GetComponent<Animator>().enabled = false;
		}

		protected override void Setup()
		{
			m_MenuArgs = m_BaseArgs as MenuArgs;
			m_MenuArgs.HostId = null;
			m_MenuArgs.ClientType = EClientType.Standalone;

			PLACEHOLDER = Utils.GetTranslation("Invite Friends/Text/LobbyCode", false);

		}

		public static void Hide()
		{
			Close();
		}

		protected override void OnEnable()
		{
			base.OnEnable();
		}

		protected override void Update()
		{
			base.Update();

			//Check for input in the keyboard
			if (m_Keyboard != null)
			{
				//The select on focus doesn't work. So we've got something hacky here to just cut off the text. not the most
				// reliable, but it works for now
				if (m_Keyboard.status == TouchScreenKeyboard.Status.Visible && m_Keyboard.text.Length > PLACEHOLDER.Length)
				{
					// The keyboard opens prefilled with PLACEHOLDER, so anything typed is appended
					// after it; dropping the first PLACEHOLDER.Length characters leaves only the
					// typed digits. Text no longer than the placeholder is left alone.
					m_Keyboard.text = m_Keyboard.text.Substring(PLACEHOLDER.Length);
				}

				//Keyboard input is done
				if (m_Keyboard.done && m_Keyboard.status != TouchScreenKeyboard.Status.Visible)
				{

					//Get the string before we clean up the keyboard object
					string text = m_Keyboard.text;

					// A submitted but unchanged placeholder is not treated as a code. In that case
					// m_Keyboard is kept, so this block runs again every frame until a new
					// keyboard replaces it.
					if (!m_Keyboard.wasCanceled && text != PLACEHOLDER)
					{
						//the text we need is now fully stored in the variable.

						//Update
						M.Log("UI.Menu.InviteFriend", "Input was: " + text);
						// Clearing the keyboard before joining makes sure the done state is
						// handled once and the join request is sent only one time.
						m_Keyboard = null;
						m_LobbyCode = text;
						_JoinLobby(m_LobbyCode);
					}
				}
			}
		}

		void _JoinLobby( string code )
		{
			// Host and local-multiplayer state from a previous attempt is reset so
			// OnLMLobbyCreated cannot see a stale m_HostId and jump into an old lobby.
			m_HostId = null;
			m_HostDisplayName = null;
			m_HostAvatarUrl = null;
			m_HostStars = -1;
			m_PlayerIndex = -1;

			m_LMLobbyData = null;


			// The cancel flag must be reset before the request goes out; otherwise a cancel from
			// an earlier attempt would make the reply be ignored.
			m_UserCanceled = false;
			m_JoinFriendGamePopup = Popup<JoinFriendGamePopup>.Show(new PopupArgs("", "")) as JoinFriendGamePopup;
			m_JoinFriendGamePopup.OnCancel += _OnUserJoinCancel;

			m_JoinFriendGamePopup.JoinFriendGame();



			//Using a game code
			GameSparksService.Instance.gsChallengesHandler.JoinGameCode(code, _GameCodeLobbyCallback);
			//The above callback handles it either moving to the standard lobby
			//or going to the LocalMultiplayer flow
		}

		void _OnUserJoinCancel()
		{
			Popup<JoinFriendGamePopup>.Hide();
			m_JoinFriendGamePopup = null;
			m_UserCanceled = true;
		}

		public void GameCodeLobbyCallback(int retCode, GSData data) //Temp redirect
		{
			_EnterLobby(data);
		}

		void _EnterLobby(GSData data)
		{
			M.LogF("UI.Menu.InviteFriend", "_EnterLobby");

			if (m_UserCanceled) //7/7/19 - We're really just going to not use this canceling stuff anymore. We'll keep it as a backup in case co-op shows up again
			{
				return;
			}

			if (Menu<JoinFriendGamePopup>.Instance != null)
			{
				Menu<JoinFriendGamePopup>.Close();
			}

			// The reply must carry a "lobby" object holding "players", and each player needs
			// "stars", "idx" and "avatar"; the Value reads throw if an int is missing.
			GSData lobbyData = data.GetGSData("lobby");

			M.Log("UI.Menu.InviteFriend", lobbyData.JSON);


			     //Set everything that just needs to be straight up copied over from the response.
			m_MenuArgs.SelectedVariation = EVariation.InviteFriend;
			string arena = lobbyData.GetString("arena");
			string gameMode = lobbyData.GetString("gameMode");
			// Any mode other than "classic" (case-insensitive), including a missing one, is played
			// as Commanders.
			if (!string.IsNullOrEmpty(gameMode) && gameMode.ToLower() == "classic")
			{
				m_MenuArgs.SelectedGameMode = EGameMode.Classic;
			}
			else
			{
				m_MenuArgs.SelectedGameMode = EGameMode.Commanders;
			}
			string hostId = lobbyData.GetString("hostId");
			m_MenuArgs.HostId = hostId;
			m_MenuArgs.ClientType = EClientType.Standalone;
			if (!string.IsNullOrEmpty(m_MenuArgs.HostId))
			{
				// The local player is Host only when its id matches hostId; an empty hostId leaves
				// the client Standalone.
				m_MenuArgs.ClientType = m_MenuArgs.HostId == GameSparksService.Instance.playerId ? EClientType.LocalMultiplayerHost : EClientType.LocalMultiplayerClient;
			}


			IDictionary<string, object> playersData =
				lobbyData.GetGSData("players").BaseData;
			// Slots are filled in the dictionary's iteration order, not by "idx"; the index is
			// kept in each OpponentInfo instead.
			OpponentInfo[] playerInfo = new OpponentInfo[playersData.Count];
			int i = 0;
			foreach (KeyValuePair<string, object> playerKVP in playersData)
			{
				GSData playerData = playerKVP.Value as GSData;

				string id = playerData.GetString("id");
				string commander = playerData.GetString("commander");
				string displayName = playerData.GetString("displayName");
				M.Log("InviteFriendMenu", "id: " + id + ", disp: " + displayName);
				int stars = playerData.GetInt("stars").Value;
				AvatarData avatarData = new AvatarData("", "");
				GSData avatar = playerData.GetGSData("avatar");
				Debug.Log(avatar.JSON);
				avatarData.Id = avatar.GetString("id");
				avatarData.Url = avatar.GetString("url");
				int playerIdx = playerData.GetInt("idx").Value;
				OpponentInfo _PlayerInfo = new OpponentInfo(id, commander, displayName, stars, false, avatarData, playerIdx); //This clientnumber is wrong, but nothing uses it so why am I adding stuff that I won't use
				playerInfo[i] = _PlayerInfo;
				i++;
			}
			m_MenuArgs.PlayersInfo = playerInfo;


			M.Log("UI.Menu.InviteFriend", "EnterHeadToHead");
			_EnterHeadToHeadWithOpponent(arena);

		}

		/// <summary>
		/// Local-multiplayer entry waits for two things in either order: this lobby data and the
		/// join reply that sets m_HostId. Whichever arrives second triggers _GoToLMLobby.
		/// </summary>
		public void OnLMLobbyCreated(GSData responseData) //There's a little stutter since this isn't attached to anything in awake...
		{
			m_LMLobbyData = responseData;

			//The other client may already be ready
			if (m_HostId != null)
			{
				_GoToLMLobby();
			}
		}

		void _GoToLMLobby()
		{
			if (Menu<JoinFriendGamePopup>.Instance != null)
			{
				Menu<JoinFriendGamePopup>.Close();
			}
			
			MenuManager.Instance.MuteMusicForLM();
			m_MenuArgs.SelectedVariation = EVariation.LocalMultiplayer;

			M.LogF("UI.Menu.InviteFriend", "Joined lobby as player {0}. Host ID: {1} ({2}).", m_PlayerIndex, m_HostId, m_HostDisplayName);
			// m_LobbyCode still holds the typed code here, since it is set before _JoinLobby runs.
			CompanionAppJoinLMLobbyMenu.Show(m_MenuArgs, new CompanionAppJoinLMLobbyMenu.LMParams(m_LobbyCode, m_HostId, m_HostStars, m_HostDisplayName, m_HostAvatarUrl, m_PlayerIndex, m_LMLobbyData));
		}

		void _GameCodeLobbyCallback(int retCode, GSData data)
		{
			M.LogF("UI.Menu.InviteFriend", "{0} {1}", retCode, data.JSON);

			if (m_UserCanceled) //7/7/19 - We're really just going to not use this canceling stuff anymore. We'll keep it as a backup in case co-op shows up again
			{
				return;
			}

			// A reply without "isLM" is treated as an online head-to-head join.
			bool? isLM = data.GetBoolean("isLM");
			if (isLM.HasValue && isLM.Value == true)
			{
				if(retCode == 0)
				{
					m_HostId = data.GetString("hostId");
					m_HostDisplayName = data.GetString("hostDisplayName");
					m_HostAvatarUrl = data.GetString("hostAvatarUrl");
					// A missing star count falls back to 1, while a missing player index falls
					// back to -1, the same "unknown" value _JoinLobby resets it to.
					m_HostStars = data.GetInt("hostStars").HasValue ? data.GetInt("hostStars").Value : 1;
					m_PlayerIndex = data.GetInt("pIdx").HasValue ? data.GetInt("pIdx").Value : -1;
					m_MenuArgs.HostId = m_HostId;
					m_MenuArgs.ClientType = EClientType.Standalone;
					if (!string.IsNullOrEmpty(m_MenuArgs.HostId))
					{
						m_MenuArgs.ClientType = m_MenuArgs.HostId == GameSparksService.Instance.playerId ? EClientType.LocalMultiplayerHost : EClientType.LocalMultiplayerClient;
					}



					_GoToLMLobby();
				}
				else
				{
					// A failed local-multiplayer join only logs; the join popup is not closed or
					// switched to failure here.
					M.LogErrorF("UI.Menu.InviteFriend", "Invalid response retCode {0}", retCode);
				}

			}
			else
			{
				// -1 shows the failure state in the popup and 2 means the lobby is ready. Any
				// other code for an online join does nothing, leaving the popup open.
				if (retCode == -1)
				{
					if (Menu<JoinFriendGamePopup>.Instance != null)
					{
						Menu<JoinFriendGamePopup>.Instance.Failure();
					}
				}
				else if (retCode == 2)
				{
					if (Menu<JoinFriendGamePopup>.Instance != null)
					{
						Menu<JoinFriendGamePopup>.Close();
					}

					GSData lobbyData = data.GetGSData("lobby");
					string playerId = GameSparksService.Instance.playerId;
					// The opponent is whichever of player1 and player2 does not carry the local
					// player's id; if neither matches, player1 is used.
					GSData playerData = lobbyData.GetGSData("player1");
					if (playerId == playerData.GetString("id"))
					{
						playerData = lobbyData.GetGSData("player2");
					}

					     //Get the opponent's stuff
					string id = playerData.GetString("id");
					string displayName = playerData.GetString("displayName");
					string arena = lobbyData.GetString("arena");
					// This reply names the mode under "mode", while the "lobby" payload read in
					// _EnterLobby uses "gameMode".
					string gameMode = lobbyData.GetString("mode");
					
					     //Opponent's info out of their lobby data
					int stars = playerData.GetInt("stars").Value;
					int playerIdx = playerData.GetInt("idx").Value;
					AvatarData avatarData = new AvatarData("", "");
					GSData avatar = playerData.GetGSData("avatar");
					avatarData.Id = avatar.GetString("id");
					avatarData.Url = avatar.GetString("url");

					m_MenuArgs.OpponentInfo = new OpponentInfo(id, "", displayName, stars, false, avatarData, playerIdx);
					m_MenuArgs.SelectedVariation = EVariation.InviteFriend;
					if (!string.IsNullOrEmpty(gameMode) && gameMode.ToLower() == "classic")
					{
						m_MenuArgs.SelectedGameMode = EGameMode.Classic;
					}
					else
					{
						m_MenuArgs.SelectedGameMode = EGameMode.Commanders;
					}

					_EnterHeadToHeadWithOpponent(arena);
				}
			}
		
		}

		void _EnterHeadToHeadWithOpponent(string arenaId)
		{
			M.LogF("UI.Menu.InviteFriend", "_EnterHeadToHeadWithOpponent arena: {0}", arenaId);

			m_MenuArgs.SelectedArenaId = arenaId;
			if (m_MenuArgs.SelectedGameMode == EGameMode.Classic)
			{
				// Classic games use a separate arena id made by appending "Classic", e.g. "Harbor"
				// becomes "HarborClassic". The background is still set from the plain id.
				m_MenuArgs.SelectedArenaId += "Classic";
			}
			GameController.Instance.SetArenaBackground(arenaId, true, false, "ingame");
			HeadToHeadMenu.Show(m_MenuArgs);
		}

		void _Cleanup()
		{
		}

		public void OnCreateLobbyClicked()
		{
			// "create" and "createlm" are sentinel codes passed on through the menu args instead
			// of a real lobby code; the mode menu opened next receives them.
			m_MenuArgs.LobbyCode = "create";

			GameModesMenu.Show(m_MenuArgs);
			
			_Cleanup();
		}

		public void OnCreateLMLobbyClicked()
		{
			//Tell the server we're gonna do a LMLobby, listen for the reply.
			m_MenuArgs.LobbyCode = "createlm";

			GameModesMenu.Show(m_MenuArgs);

			_Cleanup();
		}

		public void OnJoinLobbyClicked()
		{
			// NumberPad is requested, but the field starts with PLACEHOLDER text, which Update
			// strips off.
			m_Keyboard = TouchScreenKeyboard.Open(PLACEHOLDER, TouchScreenKeyboardType.NumberPad,false, false, false, false);

			if (m_Keyboard != null && m_Keyboard.canSetSelection)
			{
				// Selecting the placeholder is meant to let the first keystroke replace it; where
				// selection is unsupported, Update trims the prefix instead.
				m_Keyboard.selection = new RangeInt(0, PLACEHOLDER.Length);
			}
		}
	}
}
