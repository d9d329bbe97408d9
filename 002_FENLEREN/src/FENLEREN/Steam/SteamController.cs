/*
 * Keeps a Steam Web API key set by Init and uses it to fetch a player's avatar as a Sprite.
 * GetUserAvatarFromWeb sends a GetPlayerSummaries request through Web.Get and parses the JSON with
 * the nested serializable classes. It then loads the avatarfull URL through Web.LoadTexture and
 * wraps the texture in a Sprite for the callback. Init must supply a non-empty key first;
 * otherwise the callback receives null at once. The object persists across scene loads.
 */
using System;
using FENLEREN.Debugging;
using FENLEREN.Utils;
using UnityEngine;

namespace FENLEREN.Steam
{
    public class SteamController : Singleton<SteamController>
    {
        /// <summary>
        /// Field names match the JSON keys of a player summary, since JsonUtility maps JSON onto
        /// fields by name.
        /// </summary>
        [Serializable]
        public class PlayerSummary
        {
            public string steamid;
            public int communityvisibilitystate;
            public int profilestate;
            public string personaname;
            public ulong lastlogoff;
            public string profileurl;
            public string avatar;
            public string avatarmedium;
            public string avatarfull;
            public int personastate;
            public string realname;
            public string primaryclanid;
            public ulong timecreated;
            public int personastateflags;
            public string loccountrycode;
        }

        [Serializable]
        public class PlayerSummaries
        {
            public PlayerSummary[] players;
        }

        /// <summary>
        /// Mirrors the outer response shape, an object whose response field holds a players array.
        /// </summary>
        [Serializable]
        public class GetPlayerSummariesResponse
        {
            public PlayerSummaries response;
        }

        private string m_UserWebAPIKey = "";

        private void Awake()
        {
            DontDestroyOnLoad(gameObject);
        }

        public void Init(string webApiKey = "")
        {
            m_UserWebAPIKey = webApiKey;

            if (m_UserWebAPIKey == "")
            {
                M.LogWarning("Steam", "No web API key supplied. We will not be able to fetch Steam players' avatars through web");
            }
        }

        public void GetUserAvatarFromWeb(string steamId, Action<Sprite> callback)
        {
            if (m_UserWebAPIKey != "")
            {
                Web.Get("http://api.steampowered.com/ISteamUser/GetPlayerSummaries/v0002/?key=" + m_UserWebAPIKey + "&steamids=" + steamId, (result) =>
                    {
                        // The texture callback only runs when Web.LoadTexture gets a valid
                        // texture, so on a failed download the caller's callback is never invoked.
                        Web.LoadTexture((_GetAvatarUrlFromPlayerSummary(result)), (Texture texture) =>
                            {
                                // The sprite covers the whole texture with a centred pivot; the
                                // cast relies on LoadTextureEnumerator passing a Texture2D.
                                Sprite sprite = Sprite.Create((Texture2D)texture, new Rect(0f, 0f, texture.width, texture.height), new Vector2(0.5f, 0.5f));
                                callback(sprite);
                            }
                        );
                    }
                );
            }
            else
            {
                M.LogWarning("Steam", "Unable to get user avatar: no Steam user API key set!");
                callback(null);
            }
        }

        private string _GetAvatarUrlFromPlayerSummary(string json)
        {
            GetPlayerSummariesResponse response = JsonUtility.FromJson<GetPlayerSummariesResponse>(json);

            // Only a single returned player yields a URL; any other count returns "". For example,
            // one steamid queried gives one player and its avatarfull.
            if (response != null && response.response != null && response.response.players.Length == 1)
                return response.response.players[0].avatarfull;
            else
                return "";
        }
    }
}
