/*
 * Supplies I2 Localization parameter values for names shaped Ability.NAME.Accuracy or
 * Ability.NAME.Range. It reads them from the ability of that name held by the current game's human
 * player. While enabled, the component stays registered with LocalizationManager, and it
 * re-localizes all texts when it joins so they pick up the values.
 */
using UnityEngine;
using I2.Loc;

namespace Battleship.LocalizationUtils
{
    public class AbilityLocalizationParameters : MonoBehaviour, ILocalizationParamsManager
    {
        public string GetParameterValue(string ParamName)
        {
            // format: Ability.$(NAME).Accuracy || Ability.$(NAME).Range
            var tokens = ParamName.Split('.');
            // A name without exactly three dot-separated parts falls through to null. So does a
            // game, human player or ability that cannot be found.
            if (tokens[0] == "Ability" && tokens.Length == 3)
            {
                var game = GameController.Instance.GetGame();
                if (game != null)
                {
                    var player = game.GetHumanPlayer();
                    if (player != null)
                    {
                        var ability = player.FindAbility(tokens[1]);
                        if (ability != null)
                        {
                            if (tokens[2] == "Accuracy")
                            {
                                return ability.accuracy.ToString();
                            }
                            else if (tokens[2] == "Range")
                            {
                                // Range is the two area extents, so an area of {3,2} gives
                                // "[3,2]".
                                return string.Format("[{0},{1}]", ability.area[0], ability.area[1]);
                            }
                        }
                    }
                }
            }
            return null;
        }

        public void OnEnable()
        {
            // The Contains check stops a repeated enable from adding a second entry and from
            // re-localizing everything again.
            if (!LocalizationManager.ParamManagers.Contains(this))
            {
                LocalizationManager.ParamManagers.Add(this);
                LocalizationManager.LocalizeAll(true);
            }
        }

        public void OnDisable()
        {
            LocalizationManager.ParamManagers.Remove(this);
        }
    }
}
