/*
 * Plays the reveal of a newly unlocked arena or commander entry in a horizontal scroll list, then
 * marks the entry unlocked in that list. A constructor finds the matching item, and _Setup gathers
 * its lock image and thumbnail mask and builds two glow images behind the lock. OnStart blocks
 * input with a click shield and, after 0.75 s, scrolls to the item; from there each stage starts
 * the next from tween callbacks: glow and shake the lock, swap in the open sprite and throw it
 * while the entry flashes to colour, swell the glows over the entry, then fade them, which sets
 * the finished flag. OnEnd unlocks, sorts and selects the item and destroys the glows and shield.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.UI.Extensions;
using Battleship.Audio;
using Battleship.UI;
using Battleship.UI.MenuSystem;

namespace Battleship
{
    // ==============================================================================================================================================================
    public class FeedbackProgressionUnlock : Feedback.IFeedback
    {
        private bool m_Finished;
        private bool m_Ended;
        /// <summary>
        /// Alpha factor applied to the first glow (the rays), so it shows at half the opacity of
        /// the plain glow.
        /// </summary>
        private float m_GlowFadeMult = 0.5f;
        /// <summary>
        /// Lower-cased second part of the underscore-separated id, compared against each scroll
        /// item's lower-cased Item.
        /// </summary>
        private string m_Id;
        /// <summary>
        /// Only one view and item pair is set, depending on which constructor ran; later methods
        /// branch on which item is non-null.
        /// </summary>
        private ArenaScrollView m_ArenaScrollView;
        private ArenaScrollItem m_ArenaScrollItem;
        private CommanderScrollView m_CommanderScrollView;
        private CommanderScrollItem m_CommanderScrollItem;
        private Image m_LockImage;
        private GameObject m_EntryObject;
        private Sprite m_OpenLockSprite;
        private Image[] m_GlowObjects;
        private Canvas m_LockCanvas;
        /// <summary>
        /// Lock position captured before any animation; the glows are placed relative to it.
        /// </summary>
        private Vector3 m_LockStartPos;
        private SoftMaskScript m_SoftMask;
        private Menu m_Menu;
        /// <summary>
        /// Full-screen, nearly transparent image that catches clicks while the sequence runs.
        /// </summary>
        private GameObject m_ClickShield;
        /// <summary>
        /// Handle of the scroll tween, so a repeated scroll cancels the previous one.
        /// </summary>
        private LTDescr m_CurrentTween = null;

        // ==============================================================================================================================================================
        public FeedbackProgressionUnlock(string arenaId, ArenaScrollView arenaScrollView, Menu menu)
        {
            // The id must contain an underscore, or indexing [1] throws; for "A_Foo_Bar" the part
            // used is "foo".
            m_Id = arenaId.Split('_')[1].ToLower();
            m_ArenaScrollView = arenaScrollView;
            m_Menu = menu;

            for (int i = 0; i < m_ArenaScrollView.Items.Length; i++)
            {
                // The loop does not stop at a match, so if several items match the last one wins;
                // if none does, the item stays null and reading its gameObject below throws.
                if (m_ArenaScrollView.Items[i].Item.ToLower().Equals(m_Id))
                    m_ArenaScrollItem = m_ArenaScrollView.Items[i];
            }        

            m_EntryObject = m_ArenaScrollItem.gameObject;
            _Setup();
        }

        // ==============================================================================================================================================================
        public FeedbackProgressionUnlock(string commanderId, CommanderScrollView commanderScrollView, Menu menu)
        {
            // Same lookup as the arena constructor, run against the commander list.
            m_Id = commanderId.Split('_')[1].ToLower();
            m_CommanderScrollView = commanderScrollView;
            m_Menu = menu;

            for (int i = 0; i < m_CommanderScrollView.Items.Length; i++)
            {
                if (m_CommanderScrollView.Items[i].Item.ToLower().Equals(m_Id))
                    m_CommanderScrollItem = m_CommanderScrollView.Items[i];
            }

            m_EntryObject = m_CommanderScrollItem.gameObject;
            _Setup();
        }

        // ==============================================================================================================================================================
        private void _Setup()
        {
            // Relies on children named "Lock" and "Thumb" on the entry; Find returns null when a
            // child is missing, and GetComponent on it then throws.
            m_LockImage = m_EntryObject.transform.Find("Lock").GetComponent<Image>();

            m_SoftMask = m_EntryObject.transform.Find("Thumb").GetComponent<SoftMaskScript>();

            m_LockStartPos = m_LockImage.transform.localPosition;

            // The lock needs its own Canvas so _OpenLock can raise its sorting order above the
            // rest of the UI; sorting override stays off until then.
            m_LockCanvas = m_LockImage.GetComponent<Canvas>();
            if (m_LockCanvas == null)
                m_LockCanvas = m_LockImage.gameObject.AddComponent<Canvas>();
            if (m_LockCanvas != null)
                m_LockCanvas.overrideSorting = false;

            // Sprites come from the frontend bundle; the open-lock sprite is kept for _OpenLock,
            // and the two glow sprites are only assigned to the new images below.
            m_OpenLockSprite = ResourceManager.LoadResource<Sprite>("IconLockOpen.png", "Textures/Switch/", "switch_textures", "frontend");
            Sprite glowSprite = ResourceManager.LoadResource<Sprite>("GlowWhite.png", "Textures/Switch/", "switch_textures", "frontend");
            Sprite glowRaySprite = ResourceManager.LoadResource<Sprite>("GlowRays.png", "Textures/Switch/", "switch_textures", "frontend");

            // Index 0 holds the rays and index 1 the plain glow; the alpha multiplier elsewhere is
            // applied by that order.
            m_GlowObjects = new Image[2];

            GameObject go = new GameObject("GlowRays", new System.Type[] { typeof(Image) });
            m_GlowObjects[0] = go.GetComponent<Image>();
            m_GlowObjects[0].sprite = glowRaySprite;

            go = new GameObject("GlowWhite", new System.Type[] { typeof(Image) });
            m_GlowObjects[1] = go.GetComponent<Image>();
            m_GlowObjects[1].sprite = glowSprite;

            // Glows start hidden at the lock; _GlowEntry moves them onto the entry later.
            _SetGlowsLock();
        }
        // ==============================================================================================================================================================
        private void _SetGlowsLock()
        {
            // Each glow is hidden at zero scale, anchored to the entry's bottom-right corner and
            // offset from the lock's start position by half the lock size left and up; for a lock
            // 60 by 40 the offset is (-30, +20).
            for (int i = 0; i < m_GlowObjects.Length; i++)
            {
                m_GlowObjects[i].enabled = false;
                m_GlowObjects[i].transform.localScale = Vector3.zero;
                RectTransform rect = m_GlowObjects[i].transform as RectTransform;
                rect.anchorMax = new Vector2(1f, 0f);
                rect.anchorMin = new Vector2(1f, 0f);
                rect.pivot = new Vector2(0.5f, 0.5f);
                rect.sizeDelta = new Vector2(150f, 150f);
                // Parenting comes after anchors and size and before localPosition, so the position
                // is set in the entry's space.
                m_GlowObjects[i].transform.SetParent(m_EntryObject.transform);
                Vector2 lockSize = (m_LockImage.transform as RectTransform).sizeDelta;
                m_GlowObjects[i].transform.localPosition = m_LockStartPos + new Vector3(-lockSize.x / 2, lockSize.y / 2);
                // Inserting at the lock's index pushes the lock one place later, so both glows
                // draw behind the lock.
                m_GlowObjects[i].transform.SetSiblingIndex(m_LockImage.transform.GetSiblingIndex());
            }
        }
        // ==============================================================================================================================================================
        private void _SetGlowsEntry()
        {
            // Puts the glows back to hidden and zero scale, centred on the entry at 400 by 400, as
            // the starting state for _GlowEntry.
            for (int i = 0; i < m_GlowObjects.Length; i++)
            {
                m_GlowObjects[i].enabled = false;
                m_GlowObjects[i].transform.localScale = Vector3.zero;
                RectTransform rect = m_GlowObjects[i].transform as RectTransform;
                rect.anchorMax = new Vector2(0.5f, 0.5f);
                rect.anchorMin = new Vector2(0.5f, 0.5f);
                rect.pivot = new Vector2(0.5f, 0.5f);
                rect.sizeDelta = new Vector2(400f, 400f);
                m_GlowObjects[i].transform.SetParent(m_EntryObject.transform);
                m_GlowObjects[i].transform.localPosition = Vector3.zero;
                // First sibling puts the glows behind every other child of the entry.
                m_GlowObjects[i].transform.SetAsFirstSibling();
            }
        }
        // ==============================================================================================================================================================
        public bool IsFinished()
        {
            return m_Finished;
        }

        // ==============================================================================================================================================================
        public void OnStart()
        {
            // The shield goes up at once; the visible sequence starts 0.75 s later.
            _CreateClickShield();
            LeanTween.delayedCall(0.75f, () => { _ScrollToTarget(); });
        }

        // ==============================================================================================================================================================
        public void OnEnd()
        {
            // A second call only logs a warning, which keeps it away from the glow array that the
            // first call set to null.
            if (m_Ended)
            {
                FENLEREN.Debugging.M.LogWarning(this.GetType().Name, "Trying to call OnEnd again!");
                return;
            }

            if (m_ArenaScrollItem != null)
            {
                // Resets the stored arena marker to an empty string before the item is shown
                // unlocked.
                FENLEREN.Utils.PlayerPrefsWrapper.SetString("progression_arena_new", "");
                m_ArenaScrollItem.SetLocked(false);
                // The list is sorted after the lock state changes, and the item is selected after
                // that.
                m_ArenaScrollView.Sort();
                m_ArenaScrollView.SetSelectedItem(m_ArenaScrollItem);
            }
            else if (m_CommanderScrollItem != null)
            {
                FENLEREN.Utils.PlayerPrefsWrapper.SetString("progression_commander_new", "");
                m_CommanderScrollItem.SetLocked(false);
                m_CommanderScrollView.Sort();
                m_CommanderScrollView.SetSelectedItem(m_CommanderScrollItem);
            }
  
            // Glows are destroyed here whether or not the animation reached its end, so ending
            // early also removes them.
            for (int i = 0; i < m_GlowObjects.Length; i++)
            {
                GameObject.Destroy(m_GlowObjects[i].gameObject);
            }
            m_GlowObjects = null;

            _DestroyClickShield();
            m_Ended = true;
        }

        private void _DestroyClickShield()
        {
            if (m_ClickShield != null)
                GameObject.Destroy(m_ClickShield);
        }

        // ==============================================================================================================================================================
        private void _CreateClickShield()
        {
            // Any earlier shield is removed first, so at most one exists.
            _DestroyClickShield();
            m_ClickShield = new GameObject("ProgressionUnlockClickShield");
            Transform tr = m_Menu.transform;
            m_ClickShield.transform.SetParent(tr);
            Image im = m_ClickShield.AddComponent<Image>();
            im.raycastTarget = true;
            // The near-zero alpha keeps the image invisible while it stays a raycast target, so it
            // blocks clicks on the menu.
            im.color = new Color(1f, 1f, 1f, 0.00390625f);         
            RectTransform rectTransform = m_ClickShield.transform as RectTransform;
            // Anchors at both corners with zero size delta stretch the shield over the whole menu;
            // last sibling places it above the menu's other children.
            rectTransform.anchorMax = Vector2.one;
            rectTransform.anchorMin = Vector2.zero;
            rectTransform.sizeDelta = Vector2.zero;
            m_ClickShield.transform.SetAsLastSibling();
        }

        // ==============================================================================================================================================================
        private void _ScrollToTarget()
        {
            // Both positions are normalised from 0 to 1 along the list; for item index 3 of 7
            // items the target is 3 / 6 = 0.5.
            float targetPos = 0;
            float currentPos = 0;

            if (m_ArenaScrollView != null && m_ArenaScrollItem != null)
            {
                // Normalised scroll position of the item; a single item maps to 0.
                targetPos = (float)m_ArenaScrollItem.Index / (float)Mathf.Max(1, m_ArenaScrollView.Items.Length - 1);
                currentPos = m_ArenaScrollView.horizontalNormalizedPosition;
            }
            else if (m_CommanderScrollView != null && m_CommanderScrollItem != null)
            {
                targetPos = (float)m_CommanderScrollItem.Index / (float)Mathf.Max(1, m_CommanderScrollView.Items.Length - 1);
                currentPos = m_CommanderScrollView.horizontalNormalizedPosition;
            }

            // With the view at 0.2 and a target of 0.5, delta is 0.3 and the tween carries the
            // view from 0.2 to 0.5.
            float delta = targetPos - currentPos;

            ScrollRect scrollView = null;
            GameObject go = null;
            if (m_ArenaScrollItem != null)
            {
                go = m_ArenaScrollItem.gameObject;
                scrollView = m_ArenaScrollView;
            }
            else if (m_CommanderScrollItem != null)
            {
                go = m_CommanderScrollItem.gameObject;
                scrollView = m_CommanderScrollView;
            }

            // Cancel a scroll tween that is still running, so two tweens do not fight over the
            // scroll position.
            if (m_CurrentTween != null)
                LeanTween.cancel(m_CurrentTween.id);

            AudioSystem.Instance.PlayAudioFile(EAudioFile.SoundOpponentsGridSwitching, true);

            // Half-second ease-out scroll tied to the item's GameObject; when it completes, the
            // lock glow and the shake start together.
            m_CurrentTween = LeanTween.value(go,
                f =>
                {
                    scrollView.horizontalNormalizedPosition = Mathf.Lerp(currentPos, currentPos + delta, f);
                }, 0f, 1f, 0.5f).setEaseOutCirc().setOnComplete(() =>
                {
                    _GlowLock();
                    _ShakeLock();
                });
        }

        // ==============================================================================================================================================================
        private void _GlowLock()
        {
            // Both glows grow from zero to full scale with a bounce ease over 0.5 s while their
            // alpha follows.
            for (int i = 0; i < m_GlowObjects.Length; i++)
            {
                Image im = m_GlowObjects[i];
                im.enabled = true;

                LeanTween.value(im.gameObject,
                    f =>
                    {
                        im.transform.localScale = Vector3.one * f;
                        // Comparing with the first array entry applies the half-alpha multiplier
                        // to the rays only.
                        im.color = new Color(1f, 1f, 1f, f * (im == m_GlowObjects[0] ? m_GlowFadeMult : 1f));
                    }, 0f, 1f, 0.5f).setEase(Utils.GetAnimationCurveBounce());
            }
        }

        // ==============================================================================================================================================================
        private void _ShakeLock()
        {
            // The lock jitters sideways by sin(f * 50) * f * 5, so the swing grows to 5 units at
            // the end over about eight cycles; it starts after 0.5 s, once the glow has grown.
            float mag = 50f;
            float from = 0;
            float to = 1f;
            float time = 0.5f;
            Vector3 pos = m_LockImage.transform.localPosition;
            LeanTween.value(m_LockImage.gameObject,
                    (f) =>
                    {
                        m_LockImage.transform.localPosition = pos + Vector3.right * Mathf.Sin(f * mag) * f * 5;
                    }, from, to, time).setDelay(0.5f).setOnComplete(() =>
                    {
                        // Snap back to the exact start position before opening, so the throw
                        // starts from there.
                        m_LockImage.transform.localPosition = pos;
                        _OpenLock();
                    });
        }
    
        // ==============================================================================================================================================================
        private void _OpenLock()
        {
            m_LockImage.sprite = m_OpenLockSprite;

            // The lock follows offset = v0 f + ½ g f², scaled by 100: it rises to about 11 units
            // near f = 0.15 and ends at (60, -340) from its start, while turning 90 degrees
            // clockwise.
            float mag = 100f;
            Vector3 lockPos = m_LockImage.transform.localPosition;
            Vector3 lockPosOffset = Vector3.zero;
            Vector2 v0 = new Vector2(0.6f, 1.5f);
            Vector2 g = new Vector2(0f, -9.8f);

            // Clearing the material makes the lock use the default UI material; the lock canvas
            // then sorts at order 100 so the falling lock draws above other UI.
            m_LockImage.material = null;
            if (m_LockCanvas != null)
            {
                m_LockCanvas.overrideSorting = true;
                m_LockCanvas.sortingOrder = 100;
            }

            AudioSystem.Instance.PlayAudioFile(EAudioFile.SoundCarouselTicker, true);

            LeanTween.value(m_LockImage.gameObject,
                (f) =>
                {
                    lockPosOffset = (v0 * f + 0.5f * g * f * f);
                    m_LockImage.transform.localPosition = lockPos + lockPosOffset * mag;
                    m_LockImage.transform.localRotation = Quaternion.AngleAxis(-90f * f, Vector3.forward);
                    // Glow scale follows 1 - 3f and passes zero a third of the way through, after
                    // 0.25 s, with alpha following the same value.
                    float scale = 1f - f * 3f;
                    for (int i = 0; i < m_GlowObjects.Length; i++)
                    {
                        m_GlowObjects[i].transform.localScale = Vector3.one * scale;
                        m_GlowObjects[i].color = new Color(1f, 1f, 1f, scale * (i == 0 ? m_GlowFadeMult : 1f));
                    }
                }, 0, 1f, 0.75f);
   
            // The flash starts 0.18 s into the 0.75 s throw, and the glows reappear on the entry
            // at 0.5 s.
            LeanTween.delayedCall(0.18f, () =>
            {
                _FlashEntry();
            });

            LeanTween.delayedCall(0.5f, () =>
            {
                _GlowEntry();
            });
        }
    
        // ==============================================================================================================================================================
        private void _FlashEntry()
        {
            AudioSystem.Instance.PlayAudioFile(EAudioFile.SoundRankNumberChanging, true);

            // Colorize and GrayscaleAmount both go from 1 to 0 over one second on the thumbnail's
            // soft mask.
            LeanTween.value(m_EntryObject,
                    (f) =>
                    {
                        m_SoftMask.Colorize = f;
                        m_SoftMask.GrayscaleAmount = f;
                    }, 1f, 0f, 1f);
        }
    
        // ==============================================================================================================================================================
        private void _GlowEntry()
        {
            // The glows move from the lock to the centre of the entry before they swell again.
            _SetGlowsEntry();
     
            for (int i = 0; i < m_GlowObjects.Length; i++)
            {
                Image im = m_GlowObjects[i];
                im.enabled = true;

                // Same bounce grow as on the lock; each glow's completion calls _Finish.
                LeanTween.value(im.gameObject,
                    f =>
                    {
                        im.transform.localScale = Vector3.one * f;
                        im.color = new Color(1f, 1f, 1f, f * (im == m_GlowObjects[0] ? m_GlowFadeMult : 1f));
                    }, 0f, 1f, 0.5f).setEase(Utils.GetAnimationCurveBounce())
                        .setOnComplete(_Finish);
            }
        }
    
        // ==============================================================================================================================================================
        private void _Finish()
        {
            // After a 1 s hold, the glows shrink and fade from full to zero over 0.5 s.
            for (int i = 0; i < m_GlowObjects.Length; i++)
            {
                Image im = m_GlowObjects[i];
                im.enabled = true;

                LeanTween.value(im.gameObject,
                    f =>
                    {
                        im.transform.localScale = Vector3.one * f;
                        im.color = new Color(1f, 1f, 1f, f * (im == m_GlowObjects[0] ? m_GlowFadeMult : 1f));
                    }, 1f, 0f, 0.5f).setDelay(1f).setOnComplete(() =>
                    {
                        // This is the only place the finished flag is set, so the feedback runs
                        // until a fade completes.
                        m_Finished = true;
                    });
            }
        }
    
        // ==============================================================================================================================================================
        public void OnUpdate()
        {       
            // The array is null after OnEnd and its images may already be destroyed, so both are
            // checked before enabled glows are spun clockwise at 90 degrees per second.
            if (m_GlowObjects != null)
            {
                for (int i = 0; i < m_GlowObjects.Length; i++)
                {
                    if (m_GlowObjects[i] != null && m_GlowObjects[i].enabled)
                        m_GlowObjects[i].transform.Rotate(Vector3.forward, -90f * Time.deltaTime);
                }
            }        
        }
    }
}
