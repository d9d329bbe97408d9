using System;
using Battleship.GameSparks;
using FENLEREN.Utils;
using TMPro;

/// <summary>
/// Consent state, kept in the same PlayerPrefs keys that the consent flow's first run writes and
/// the launch code reads ("user_consent", "user_underage"). The game service credentials follow
/// the consent.
/// </summary>
public class GDPRController : FENLEREN.Singleton<GDPRController>
{
    private const string k_UserConsentKey = "user_consent";
    private const string k_UserUnderageKey = "user_underage";

    /// <summary>
    /// Names of the game service credentials, in BattleshipGamesparksSettings, used with and
    /// without the user's consent.
    /// </summary>
    private const string k_ConsentCredentials = "consent";
    private const string k_NoConsentCredentials = "no_consent";

    /// <summary>
    /// Raised with the new value when SetUserConsent changes the consent.
    /// </summary>
    public event Action<bool> UpdateUserConsentEvent;

    public bool userConsent { get { return PlayerPrefsWrapper.GetInt(k_UserConsentKey, 0) == 1; } }

    public bool needParentConsent { get { return PlayerPrefsWrapper.GetInt(k_UserUnderageKey, 0) == 1; } }

    public string credentialsName { get { return userConsent ? k_ConsentCredentials : k_NoConsentCredentials; } }

    public string credentialsSecret { get { return BattleshipGamesparksSettings.Instance.GetCredentials(credentialsName).secret; } }

    public void SetUserConsent(bool consent)
    {
        bool changed = !PlayerPrefsWrapper.HasKey(k_UserConsentKey) || userConsent != consent;
        PlayerPrefsWrapper.SetInt(k_UserConsentKey, consent ? 1 : 0);

        if (changed && UpdateUserConsentEvent != null)
            UpdateUserConsentEvent(consent);
    }

    public void SetParentNeed(bool need)
    {
        PlayerPrefsWrapper.SetInt(k_UserUnderageKey, need ? 1 : 0);
    }

    /// <summary>
    /// One question of the parent challenge: a multiplication of two random numbers. The
    /// constructor writes the question and the two answer options into the given labels.
    /// </summary>
    public class QuestionsAndAnswer
    {
        public QuestionsAndAnswer(ref TextMeshProUGUI correct, ref TextMeshProUGUI incorrect, ref TextMeshProUGUI challenge)
        {
            int a = UnityEngine.Random.Range(11, 20);
            int b = UnityEngine.Random.Range(3, 10);
            int answer = a * b;
            // A wrong answer near the right one, never equal to it.
            int offset = UnityEngine.Random.Range(1, 10) * (UnityEngine.Random.Range(0, 2) == 0 ? -1 : 1);

            challenge.text = string.Format("{0} x {1} = ?", a, b);
            correct.text = answer.ToString();
            incorrect.text = (answer + offset).ToString();
        }
    }
}
