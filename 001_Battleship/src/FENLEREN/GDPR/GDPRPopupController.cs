/*
 * Runs the consent flow as a chain of popups: an age check, then either a parental challenge or
 * the terms, the privacy policy and an accept or decline step. Each popup's Show registers it in
 * m_PopupQueue through OpenPopup, and the controller wires its confirm and cancel actions to the
 * next step. Accepting or declining ends in DismissAll and SetDone, which store the flags in
 * player prefs or, during a review, in GDPRController, then fire one of the callbacks given to
 * StartReviewProcedure. Awake must run before any popup opens, because popups reach the controller
 * through Instance.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Text;
using Battleship;
using FENLEREN.Debugging;
using FENLEREN.GDPR;
using FENLEREN.Utils;
using UnityEngine;

namespace FENLEREN.GDPR
{
    public class GDPRPopupController : MonoBehaviour
    {
        /// <summary>
        /// Ages at or above this value pass the age gate; any lower age goes to the parental
        /// challenge.
        /// </summary>
        private readonly int LEGAL_AGE = 16;

        private static GDPRPopupController s_Instance;
        public static GDPRPopupController Instance { get { return s_Instance; } }

        /// <summary>
        /// Holds popups in the order they were opened. Only the front entry can be closed through
        /// ClosePopup, and IsShowingPopup counts every entry still queued.
        /// </summary>
        private Queue<Popup> m_PopupQueue = new Queue<Popup>();
        public bool IsShowingPopup { get { return m_PopupQueue.Count > 0; } }

        /// <summary>
        /// These are set by StartReviewProcedure and cleared once SetDone fires one of them, so
        /// each is called at most once per procedure.
        /// </summary>
        private Action m_OnConsentGrantedCallback;
        private Action m_OnConsentDeclinedCallback;

        private bool m_Done;
        public bool Done { get { return m_Done; } }

        /// <summary>
        /// GetPrefab finds these fields through reflection. It matches them by the runtime type of
        /// the assigned object, not by field name.
        /// </summary>
        public AgeGatePopup AgeGatePopupPrefab;
        public ParentalConsentPopup ParentalConsentPopup;
        public ConsentPopup ConsentPopupPrefab;
        public DeclinedConsentPopup DeclinedConsentPopupPrefab;
        public ParentNeededPopup ParentNeededPopupPrefab;
        public PrivacyPolicyPopup PrivacyPolicyPopupPrefab;
        public TermsAndConditionsPopup TermsAndConditionsPopupPrefab;
        public GenericGDPRPopup GenericGDPRPopupPrefab;

        public bool UserUnderage { get; private set; }
        public bool UserConsent { get; private set; }
        public bool ParentConsent { get; private set; }

        /// <summary>
        /// Chooses where SetDone stores the result: player prefs when false, GDPRController when
        /// true.
        /// </summary>
        private bool m_IsReview;

        void Awake()
        {
            DontDestroyOnLoad(gameObject);
            s_Instance = this;

            // A missing key reads as 0, so a first run starts without consent and not under-age.
            // Parental consent is never restored from storage.
            int uc = PlayerPrefsWrapper.GetInt("user_consent", 0);
            int uu = PlayerPrefsWrapper.GetInt("user_underage", 0);
            UserConsent = uc == 1;
            ParentConsent = false;
            UserUnderage = uu == 1;
        }

        void OnDestroy()
        {
            s_Instance = null;
        }

        /// <summary>
        /// With hideCurrent, the popup at the front of the queue is destroyed before the new one is
        /// added. Without it, the current popup is kept and the new one waits behind it.
        /// </summary>
        public void OpenPopup(Popup p, bool hideCurrent = true)
        {
            if(hideCurrent && m_PopupQueue.Count > 0)
            {
                Popup cur = m_PopupQueue.Peek();
                if(cur != null)
                    ClosePopup(cur);
            }
            m_PopupQueue.Enqueue(p);
        }

        /// <summary>
        /// Only the popup at the front of the queue is dequeued and its GameObject destroyed. Any
        /// other popup, or an empty queue, only logs a warning and leaves the queue unchanged.
        /// </summary>
        public void ClosePopup(Popup p)
        {
            if (m_PopupQueue.Count == 0)
            {
                FENLEREN.Debugging.M.LogWarning("GDPR.GDPRController", "Queue empty!");
                return;
            }

            if (m_PopupQueue.Peek() != p)
            {
                FENLEREN.Debugging.M.LogWarning("GDPR.GDPRController", "Popup not on top!");
                return;
            }

            Destroy(m_PopupQueue.Dequeue().gameObject);
        }

        /// <summary>
        /// The popup is parented to this object, which Awake keeps across scene loads, so the
        /// popups survive scene changes with it.
        /// </summary>
        public void CreateInstance<T>() where T : Popup
        {
            Instantiate(GetPrefab<T>(), transform);
        }

        /// <summary>
        /// Returns the first instance field, public or private, whose value is a T. Null fields and
        /// popups of other types are skipped, and no match throws MissingReferenceException.
        /// </summary>
        private T GetPrefab<T>() where T : Popup
        {
            foreach(FieldInfo fi in GetType().GetFields(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance))
            {
                T obj = fi.GetValue(this) as T;
                if (obj != null) return obj;
            }

            throw new MissingReferenceException("Prefab not found for type " + typeof(T));
        }

        /// <summary>
        /// When save is false, storage is skipped, but the matching callback still fires and both
        /// callbacks are cleared.
        /// </summary>
        public void SetDone(bool done, bool save)
        {
            if (save)
            {
                if (!m_IsReview)
                {
                    // Flags are written as 1 or 0, the form Awake reads back.
                    PlayerPrefsWrapper.SetInt("user_underage", UserUnderage ? 1 : 0);
                    PlayerPrefsWrapper.SetInt("user_consent", UserConsent ? 1 : 0);
                }
                else
                {
                    GDPRController.Instance.SetUserConsent(UserConsent);
                    GDPRController.Instance.SetParentNeed(UserUnderage);
                }
            }

            // Exactly one callback can fire, chosen by UserConsent after any storage has happened.
            if (UserConsent && m_OnConsentGrantedCallback != null)
            {
                m_OnConsentGrantedCallback();
            }

            if (!UserConsent && m_OnConsentDeclinedCallback != null)
            {
                m_OnConsentDeclinedCallback();
            }

            m_OnConsentDeclinedCallback = m_OnConsentGrantedCallback = null;

            m_Done = done;
        }

        /// <summary>
        /// Empties the queue front to back and destroys each popup. Entries that compare equal to
        /// null, as destroyed Unity objects do, are dequeued and skipped.
        /// </summary>
        public void DismissAll()
        {
            if(m_PopupQueue != null)
            {
                while(m_PopupQueue.Count > 0)
                {
                    Popup p = m_PopupQueue.Dequeue();
                    if(p == null)
                        continue;

                    GameObject go = p.gameObject;
                    if(go != null)
                    {
                        Destroy(go);
                    }
                }
            }
        }

        /// <summary>
        /// Starts the flow at the age gate; isReview chooses where SetDone will store the outcome.
        /// </summary>
        public void StartProcedure(bool isReview)
        {
            m_IsReview = isReview;

            AgeGateArgs args = new AgeGateArgs();

            args.Title = Battleship.Utils.GetTranslation("GDPR/Button/EnterAge");
            var popup = AgeGatePopup.Show(args);
            popup.OnConfirmCallback = () =>
            {
                // A null, empty or non-numeric age reads as 0, which counts as under-age.
                int age;
                int.TryParse(popup.Age, out age);
                // For example, an entry of 15 is below 16 and goes straight to the parental
                // challenge, skipping the ParentalConsentPopup prompt; an entry of 16 goes to the
                // terms.
                if (age >= LEGAL_AGE)
                {
                    UserUnderage = false;
                    OnAgeGateAllowed();
                }
                else
                {
                    UserUnderage = true;
                    OnParentalConsentConfirmed();
                }
            };
        }

        /// <summary>
        /// With showActionNeeded, an under-age user goes to the parental prompt and everyone else
        /// first sees a consent prompt. Without it, GDPRController.needParentConsent alone chooses
        /// between the parental prompt and the terms.
        /// </summary>
        public void StartReviewProcedure(bool showActionNeeded, Action onConsentGranted = null, Action onConsentDeclined = null)
        {
            m_IsReview = true;
            m_OnConsentGrantedCallback = onConsentGranted;
            m_OnConsentDeclinedCallback = onConsentDeclined;


            if (showActionNeeded)
            {
                if (UserUnderage)
                {
                    OnAgeGateDenied();
                }
                else
                {
                    var args = new ConsentArgs();
                    args.Title = Battleship.Utils.GetTranslation("GDPR/Text/ConsentRequired");
                    args.Body = Battleship.Utils.GetTranslation("GDPR/Text/ConsentRequired2");

                    var popup = ConsentPopup.Show(null);
                    popup.OnConfirmCallback = () =>
                    {
                        if (GDPRController.Instance.needParentConsent)
                        {
                            OnAgeGateDenied();
                        }
                        else
                        {
                            OnAgeGateAllowed();
                        }
                    };
                    // Cancelling drops both callbacks, so neither fires later, and destroys the
                    // prompt without calling SetDone.
                    popup.OnCancelCallback = () =>
                    {
                        m_OnConsentGrantedCallback = null;
                        m_OnConsentDeclinedCallback = null;
                        Destroy(popup.gameObject);
                    };
                }
            }
            else
            {
                if (GDPRController.Instance.needParentConsent)
                {
                    OnAgeGateDenied();
                }
                else
                {
                    OnAgeGateAllowed();
                }
            }
        }

        /// <summary>
        /// Reached when the age gate passes, after a solved parental challenge, or from a review.
        /// </summary>
        public void OnAgeGateAllowed()
        {
            TermsAndConditionsArgs args = new TermsAndConditionsArgs();
            args.Title = Battleship.Utils.GetTranslation("GDPR/Text/TCHeader");

            var sb = new StringBuilder();
            for(int i = 0; i < 10; i++)
            {
                sb.Append(Battleship.Utils.GetTranslation("GDPR/Text/TCDescription" + (i > 0 ? i.ToString() : "")));
                sb.Append("\n");
                if (i % 2 != 0) sb.Append("\n");
            }
            sb.Append("\n");

            args.Body = sb.ToString();

            var popup = TermsAndConditionsPopup.Show(args);
            popup.OnConfirmCallback = OnTermsAndConditionsContinue;
        }

        /// <summary>
        /// Confirm moves on to the challenge. Cancel destroys the prompt and the flow stops there,
        /// so Done is unchanged and no callback fires.
        /// </summary>
        public void OnAgeGateDenied()
        {
            ParentalConsentArgs args = new ParentalConsentArgs();
            args.Title = Battleship.Utils.GetTranslation("GDPR/Text/ParentalConsent");
            args.Body = Battleship.Utils.GetTranslation("GDPR/Text/ParentalConsent2");
            var popup = ParentalConsentPopup.Show(args);
            popup.OnConfirmCallback = OnParentalConsentConfirmed;
            popup.OnCancelCallback = () => Destroy(popup.gameObject);
        }

        /// <summary>
        /// Gives the parent three questions. ParentNeededPopup counts tries down before each
        /// question, so a third wrong answer leads to OnParentalConsentFailure.
        /// </summary>
        public void OnParentalConsentConfirmed()
        {
            var args = new ParentNeededArgs();
            
            args.Title = Battleship.Utils.GetTranslation("GDPR/Text/UnderAgeHeader");

            args.Body = 
                string.Format(
                "{0}\n\n\n{1}",
                Battleship.Utils.GetTranslation("GDPR/Text/UnderAgeDescription"),
                Battleship.Utils.GetTranslation("GDPR/Text/UnderAgeDescription2")
            );

            args.tries = 3;

            var popup = ParentNeededPopup.Show(args);
            popup.OnSuccess = OnParentalConsentSuccess;
            popup.OnFailure = OnParentalConsentFailure;
        }

        /// <summary>
        /// A solved challenge rejoins the adult path at the terms; ParentConsent itself is not set
        /// here.
        /// </summary>
        public void OnParentalConsentSuccess()
        {
            OnAgeGateAllowed();
        }

        /// <summary>
        /// A failed challenge withdraws consent, even one given before a review; SetDone saves and
        /// reports that.
        /// </summary>
        public void OnParentalConsentFailure()
        {
            ParentConsent = false;
            UserConsent = false;

            DismissAll();
            Instance.SetDone(true, true);
        }

        /// <summary>
        /// The body is PrivacyPolicy1 and PrivacyPolicy2, each followed by a newline. Accepting
        /// grants consent; cancelling asks the user to confirm the decline.
        /// </summary>
        public void OnTermsAndConditionsContinue()
        {
            PrivacyPolicyArgs args = new PrivacyPolicyArgs();
            args.Title = Battleship.Utils.GetTranslation("GDPR/Text/PrivacyPolicyHeader");
            
            var sb = new StringBuilder();
            for(int i = 1; i < 3; i++)
            {
                sb.Append(Battleship.Utils.GetTranslation("GDPR/Text/PrivacyPolicy"+i));
                sb.Append("\n");
            }
            args.Body = sb.ToString();

            var popup = PrivacyPolicyPopup.Show(args);
            
            popup.OnConfirmCallback = OnPrivacyPolicyAccept;
            popup.OnCancelCallback = OnPrivacyPolicyDecline;

        }

        public void OnPrivacyPolicyAccept()
        {
            UserConsent = true;

            // DismissAll runs before SetDone, so every popup is destroyed before the callbacks
            // run.
            DismissAll();
            SetDone(true, true);
        }

        public void OnPrivacyPolicyDecline()
        {
            DeclinedConsentArgs args = new DeclinedConsentArgs();

            args.Title = Battleship.Utils.GetTranslation("GDPR/Button/AreyouSure");
            args.Body = Battleship.Utils.GetTranslation("GDPR/Text/Consent2");

            // Shown without hiding the current popup, so cancelling returns to the privacy policy
            // popup, which was never closed.
            var dc = DeclinedConsentPopup.Show(args);

            dc.OnConfirmCallback = () => OnDeclineConsentConfirm(false);
            dc.OnCancelCallback = () => Destroy(dc.gameObject);
        }

        /// <summary>
        /// parent chooses which flag is cleared, and either way the flow ends through SetDone.
        /// UserConsent, not ParentConsent, decides which callback fires.
        /// </summary>
        public void OnDeclineConsentConfirm(bool parent)
        {
            if (parent)
            {
                ParentConsent = false;
            }
            else
            {
                UserConsent = false;
            }

            DismissAll();
            
            SetDone(true, true);
        }

        /// <summary>
        /// Goes through the queue, so this works only while the decline popup is at the front.
        /// </summary>
        public void OnDeclineConsentCancel()
        {
            DeclinedConsentPopup.Hide();
        }
    }
}
