/*
 * Shows a player's rank as a number label, a badge sprite, a row of star images and an avatar.
 * Init sets the label and then the neutral badge. SetBadge loads the sprite by rank name, resets
 * and lights the stars, and can rescale the whole object from a rank-range table. The User
 * overload also picks an avatar, falling back from a custom sprite to the user's picture and then
 * to a default commander image.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using Battleship.Data;


namespace Battleship.UI
{
    public class PlayerBadge : MonoBehaviour
    {
        [SerializeField]
        private TextMeshProUGUI m_RankLabel = null;

        [SerializeField]
        private Image m_Badge = null;

        [SerializeField]
        private Image m_Avatar = null;

        [SerializeField]
        private Image[] m_Stars = null;

        int m_BadgeStars = 0;

        bool m_UsingFacebook = false;

        public Image Badge { get { return m_Badge; } }

        public TextMeshProUGUI RankLabel { get { return m_RankLabel; } }

        public int BadgeStars { get { return m_BadgeStars; } }

        public Sprite Avatar { get { return m_Avatar.sprite; } }

        /// <summary>
        /// One row of the scale table: ranks fromRank to toRank, both inclusive, map to scale.
        /// </summary>
        struct ScaleAdjustment {
            
            public int fromRank;
            public int toRank;
            public float scale;

            public ScaleAdjustment(int f, int t, float s) {
                fromRank = f;
                toRank = t;
                scale = s;
            }
        }

        /// <summary>
        /// Searched in order and the first match wins, so rank 0 gets 1.1 rather than the 0.98 of
        /// the next row.
        /// </summary>
        private readonly ScaleAdjustment[] scales = new ScaleAdjustment[] {
            new ScaleAdjustment(0, 0, 1.1f),
            new ScaleAdjustment(0, 20, 0.98f),
            new ScaleAdjustment(21, 65, 0.89f),
            new ScaleAdjustment(66, 70, 0.82f),
            new ScaleAdjustment(71, 75, 0.73f),
        };

        public enum CompanionAppBadge
        {
            Neutral,
            Player1,
            Player2
        }

        void Awake()
        {
        }

        public void SetLabel(int rank)
        {
			// Ranks of zero or below hide the label; the text is still set.
			m_RankLabel.gameObject.SetActive (rank > 0 );
            m_RankLabel.text = rank.ToString();
        }

        public void SetBadge(int rank, bool adjustScale=false, CompanionAppBadge badgeVariation = CompanionAppBadge.Neutral)
        {
            // to cover the higher ranks which doesnt have new graphics
            if (rank > 75)
            {
                // Clamping happens before the name lookup and the scale step, so rank 80, for
                // example, uses rank 75's badge, stars and 0.73 scale.
                rank = 75;
            }

            // Always fetch the most up to date rank name from the Utils function
            string name = Utils.GetBadgeNameForRank(rank);
            // Only rank 0 gets a colour suffix from the variation; all other ranks ignore the
            // variation.
            if (rank == 0) {                
                switch (badgeVariation) {
                    case CompanionAppBadge.Neutral:
                        name += "_neutral";
                        break;
                    case CompanionAppBadge.Player1:
                        name += "_blue";
                        break;
                    case CompanionAppBadge.Player2:
                        name += "_orange";
                        break;
                    
                }
            }
            Sprite s = ResourceManager.LoadBadgeTexture(name);
            if (s == null)
            {
                FENLEREN.Debugging.M.LogWarningF("UI.PlayerBadge", "Error loading badge texture for {0}", new object[] { name });
            }
            // The sprite is assigned even when the load returned null, so a failed load leaves the
            // badge without a sprite.
            m_Badge.sprite = s;

            m_BadgeStars = rank > 0 ? Utils.GetBadgeStarsForRank(rank) : 0;

            _ResetStars();
            // m_Stars must hold at least as many images as the star count for the rank; every star
            // is hidden first so a lower rank never keeps stars from an earlier one.
            for (int i = 0; i < m_BadgeStars; i++)
            {
                m_Stars[i].gameObject.SetActive(true);
            }

            if (adjustScale) _AdjustScale(rank);
        }

        public void SetAvatar(Sprite s)
        {
            m_Avatar.sprite = s;
        }

        public void Init(User user, bool adjustScale, Sprite customAvatar = null)
        {
            Init(user.rank, adjustScale);
            Sprite avatar = customAvatar;
            if (avatar == null)
            {
                avatar = user.picture;
            }
            if (avatar == null) {
                avatar = ResourceManager.LoadDefaultCommanderAvatarTexture("permanent");
            }
            SetAvatar(avatar);     
        }


        public void Init(int playerRank, bool adjustScale)
        {
            SetLabel(playerRank);
            SetBadge(playerRank, adjustScale, CompanionAppBadge.Neutral);
        }

        float _GetScale(int rank)
        {
            for (int i = 0; i < scales.Length; i++)
            {
                if (scales[i].fromRank <= rank && scales[i].toRank >= rank)
                {
                    return scales[i].scale;
                }
            }
            // Ranks that no row covers, such as negatives, keep scale 1.
            return 1F;
        }

        void _AdjustScale(int rank)
        {
            float scale = _GetScale(rank);
            transform.localScale = Vector3.one * scale;
        }

        void _ResetStars()
        {
            for (int i = 0; i < m_Stars.Length; i++)
            {
                m_Stars[i].gameObject.SetActive(false);
            }
        }


    }
}
