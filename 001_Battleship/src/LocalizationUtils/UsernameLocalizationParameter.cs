/*
 * Resolves the USER localization parameter to the first word of the player's GameSparks display
 * name. It stays registered with LocalizationManager while enabled and re-localizes all texts when
 * it joins.
 */
using UnityEngine;
using I2.Loc;

namespace Battleship.LocalizationUtils
{
	public class UsernameLocalizationParameter : MonoBehaviour, ILocalizationParamsManager
	{
        public string GetParameterValue(string ParamName)
        {
            // Every other parameter name returns null.
            if (ParamName == "USER")
            {
                return Utils.StandardizeFBDisplayName(GameSparks.GameSparksService.Instance.playerDisplayName);
            }
            return null;
        }

        #region Enable Disable

        public void OnEnable()
        {
            if(!LocalizationManager.ParamManagers.Contains(this))
            {
                LocalizationManager.ParamManagers.Add(this);
                LocalizationManager.LocalizeAll(true);
            }
        }

        public void OnDisable()
        {
            LocalizationManager.ParamManagers.Remove(this);
        }

        #endregion
    }
}
