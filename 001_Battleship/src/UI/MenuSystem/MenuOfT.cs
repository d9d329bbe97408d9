/*
 * Gives each concrete menu type a static Instance and static Open and Close helpers. Open creates
 * the menu through the manager on first use, or reactivates the existing object, and then hands it
 * to the manager. It stores the args and calls Setup, keeping isReadyToShow false until Setup
 * returns. OnDestroy clears Instance, so the next Open creates a fresh object.
 */
using FENLEREN.Debugging;
using UnityEngine;
using UnityEngine.UI;

namespace Battleship.UI.MenuSystem
{
    /// <summary>
    /// The self-referencing constraint gives each subclass its own static Instance, so
    /// ShopMenu.Instance and TitleMenu.Instance never share a slot.
    /// </summary>
    public abstract class Menu<T> : Menu where T : Menu<T>
    {
        public static T Instance { get; private set; }

        protected virtual void Awake()
        {
            Instance = (T)this;
        }

        protected virtual void OnDestroy()
        {
            Instance = null;
        }

        protected virtual void OnEnable()
        {
        }

        protected virtual void OnDisable()
        {
        }

        protected virtual void Update()
        {
        }

        protected static void Open(Args args = null, MenuAnimator.EAnimation overrideAnimation = MenuAnimator.EAnimation.NoOverride, bool startDisabled = false)
        {
            if (Instance == null)
            {
                MenuManager.Instance.CreateInstance<T>();
                CanvasScaler cs = Instance.GetComponent<CanvasScaler>();

                // Picks the CanvasScaler match axis. A 2340x1080 screen (2.17) against a 1920x1080
                // reference (1.78) is wider, so it matches height (1). A 2048x1536 screen (1.33)
                // matches width (0).
                float deviceRatio = (float)Screen.width / Screen.height;
                float configRatio = cs.referenceResolution.x / cs.referenceResolution.y;

                if (deviceRatio > configRatio) 
                {
                    cs.matchWidthOrHeight = 1f;
                }
                else
                {
                    cs.matchWidthOrHeight = 0f;
                }
                        
                cs.enabled = true;
            }
            else
            {
                Instance.gameObject.SetActive(true);
            }

            if (startDisabled)
                Instance.gameObject.SetActive(false);

            Instance.isReadyToShow = false;

            MenuManager.Instance.OpenMenu(Instance, overrideAnimation);
            // Args are set before Setup, which reads m_BaseArgs.
            Instance.m_BaseArgs = args;
            Instance.Setup();
            Instance.isReadyToShow = true;
        }

        protected static void Close(MenuAnimator.EAnimation overrideAnimation = MenuAnimator.EAnimation.NoOverride)
        {
            if (Instance == null)
            {
                M.LogErrorF("UI.Menu", "Trying to close menu {0} but Instance is null", typeof(T));

                return;
            }
            MenuManager.Instance.CloseMenu(Instance, overrideAnimation);
        }

        protected static void SetReadyToShow(bool state)
        {
            if (Instance != null)
                Instance.isReadyToShow = state;   
        }

        public override void OnBackPressed()
        {
            M.LogF("UI.Menu", "OnBackPressed in {0}", typeof(T));

            Close();
        }
    }
}
