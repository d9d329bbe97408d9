/*
 * Saves and loads the user's progress through GameSparks "SaveData" and "LoadData" events. Saving
 * only happens while authenticated. Loading only happens with consent, and all of the loaded data
 * is applied inside the response callback.
 */
using FENLEREN;
using FENLEREN.Debugging;
using GameSparks.Api.Messages;
using GameSparks.Api.Requests;
using GameSparks.Core;
using Battleship.Data;
using Newtonsoft.Json;

namespace Battleship.GameSparks
{
    public static class GSMisc
    {

        #region USER
        public static void SaveUserGS(System.String userJson)
        {
            if (global::GameSparks.Core.GS.Authenticated)
            {
                LogEventRequest request = new LogEventRequest();
                request.SetEventKey("SaveData");
                // The whole save is sent as one JSON string under the "save" attribute.
                request.SetEventAttribute("save", userJson);

                request.Send((response) => {
                    M.Log("GS.Misc", "saved user to GS.");
                });
            }
            else
                M.Log("GS.Misc", "SaveUserGS NOT AUTH");
        }

        public static void SaveUserGS()
        {
            SaveUserGS(AppController.Instance.User.GetSave());
        }

        /// <summary>
        /// The method returns user as it stands when Send returns, so callers get a non-null result
        /// only if the callback has already run by then.
        /// </summary>
        public static User LoadUserGS()
        {
            if (!GDPRController.Instance.userConsent)
                return null;

            LogEventRequest request = new LogEventRequest();
            request.SetEventKey("LoadData");
            User user = null;

            request.Send((response) => {
                if (response != null && response.ScriptData != null)
                {
                    string user_json = response.ScriptData.GetString("save");

                    // An empty string or "{}" is treated as having no save.
                    if (!string.IsNullOrEmpty(user_json) && user_json != "{}")
                    {
                        M.Log("GS.Misc", "loading save, json:\n" + user_json);
                        // TypeNameHandling.Auto honours type names written into the JSON, so
                        // polymorphic members come back as their stored types.
                        user = JsonConvert.DeserializeObject<User>(user_json, new JsonSerializerSettings { TypeNameHandling = TypeNameHandling.Auto });

                        M.Log("GS.Misc", "loading save: " + user.Print());
                        // The loaded data is merged into the app's current user and saved, then
                        // the main menu is reloaded to show it.
                        AppController.Instance.User.UpdateUser(user);
                        user.Save();

                        UI.MenuSystem.MenuManager.Instance.ReloadMainMenu();
                    }
                    else
                    {
                        M.Log("GS.Misc", "no save to load.");
                    }
                }
            });

            return user;
        }

        #endregion
    }
}
