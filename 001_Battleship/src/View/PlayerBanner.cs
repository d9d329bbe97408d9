/*
 * Fills one player's banner from a GamePlayer and keeps it in step with that player: name,
 * commander avatar, energy and life labels, life bar and fleet preview. Init is the main setup. It
 * stores the game and player, picks the shown name by game variation, sizes the LifeBar to the
 * player's compartment count and sets the banner background. LMInit is a slimmer setup that sizes
 * the bar from the fleet descriptor and assigns no game. Refresh snapshots the player's energy and
 * intact compartments and pushes them to the labels and bar through _UpdateView, and IsReady
 * compares that snapshot with the live values.
 */
using System;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Battleship.Data;
using Battleship.UI.Elements;
using Battleship.UI;

namespace Battleship.View
{
    public class PlayerBanner : MonoBehaviour, IView
    {
        [SerializeField] private TextMeshProUGUI m_NameLabel = null;
        [SerializeField] private Image m_CommanderAvatar = null;
        [SerializeField] private Transform m_EnergyBg = null;
        [SerializeField] private TextMeshProUGUI m_EnergyLabel = null;
        [SerializeField] private TextMeshProUGUI m_LifeLabel = null;
        [SerializeField] private LifeBar m_Lifebar = null;
        [SerializeField] private FleetPreview m_FleetPreview = null;

        [SerializeField] private TextMeshProUGUI m_StateLabel = null;
        [SerializeField] private GameObject m_ReadyCheck = null;

        [SerializeField] private Image m_PlayerBannerBg = null;
        private Transform m_HitPointGlow = null;

        /// <summary>
        /// UpdateBannerBg fills this lazily from the sprite the background starts with, so the
        /// default can be restored after the local multiplayer sprite has been shown.
        /// </summary>
        private Sprite m_DefaultActiveBanner = null;
        [SerializeField] private Sprite m_LMActiveBanner = null;

        private string m_PlayerName;
        private int m_PlayerEnergy = 0;
        private int m_PlayerLife = 0;

        private Game m_Game;
        private GamePlayer m_Player;

        public LifeBar LifeBar
        {
            get
            {
                return m_Lifebar;
            }
        }

        public Transform HitPointGlow
        {
            get
            {
                return m_HitPointGlow;
            }
        }

        public Image CommanderAvatar
        {
            get
            {
                return m_CommanderAvatar;
            }
        }

        public TextMeshProUGUI energyLabel
        {
            get
            {
                return m_EnergyLabel;
            }
        }
        /// <summary>
        /// Avatar captured at setup; _UpdateView puts it back on every refresh, which undoes any
        /// other sprite set through CommanderAvatar.
        /// </summary>
        private Sprite m_DefaultAvatar;

        public void UpdateBannerBg()
        {
            if (m_PlayerBannerBg != null)
            {
                if (m_DefaultActiveBanner == null)
                {
                    m_DefaultActiveBanner = m_PlayerBannerBg.sprite;
                }

                // Reads m_Game, so Init must have run first; only the local multiplayer host gets
                // m_LMActiveBanner, and every other case gets the starting sprite.
                if (m_Game.GameModifiers.Variation == EVariation.LocalMultiplayer)
                {
                    m_PlayerBannerBg.sprite = m_Game.ClientType == EClientType.LocalMultiplayerHost ? m_LMActiveBanner : m_DefaultActiveBanner;
                }
                else
                {
                    m_PlayerBannerBg.sprite = m_DefaultActiveBanner;
                }
            }
        }

        public void LMInit(GamePlayer player)
        {
            m_Player = player;

            m_PlayerName = Utils.StandardizeFBDisplayName(m_Player.playerdisplayName);

            // Life is the total of compartments over all ships in the fleet descriptor, e.g. ships
            // of 2, 3 and 4 compartments give a 9-segment bar; it stays 0 when there is no
            // descriptor.
            int compartments = 0;
            Data.Descriptor.FleetDesc fleetDesc = m_Player.GetFleetDescriptor();
            if (fleetDesc != null)
            {
                for (int i = 0; i < fleetDesc.ships.Length; i++)
                {
                    compartments += fleetDesc.ships[i].compartments.Length;
                }
            }

            // Always drawn as an active, non-opponent frame; m_Game and m_HitPointGlow are not
            // assigned here.
            m_Lifebar.Init(compartments, true, false);

            m_NameLabel.text = m_PlayerName;
            m_CommanderAvatar.sprite = ResourceManager.LoadCommanderTexture(
                    string.Format("{0}_AVATAR", m_Player.commanderId),
                    m_Player.commanderId,
                    "ingame"
                );
            m_DefaultAvatar = m_CommanderAvatar.sprite;
        }

        public void Init(Game game, GamePlayer player, bool isActiveFrame, bool isOpponent, bool hideEnergy, bool ignoreFleetPreview)
        {
            m_Game = game;
            m_Player = player;

            // Non-human opponents drop their energy references, so the hide step and all energy
            // label updates below skip them.
            if (!(player.logicType == GamePlayer.ELogicType.Human))
            {
                if (isOpponent)
                {
                    m_EnergyBg = null;
                    m_EnergyLabel = null;
                }
            }

            // Names are shown raw in local multiplayer, cut to at most two words in Solo,
            // and otherwise passed through StandardizeFBDisplayName. The cut to two words applies
            // only to opponents.
            if (isOpponent)
            {
                if (m_Game.GameModifiers.Variation == EVariation.LocalMultiplayer)
                {
                    m_PlayerName = m_Player.playerdisplayName;
                }
                else if (m_Game.GameModifiers.Variation != EVariation.Solo)
                {
                    m_PlayerName = Utils.StandardizeFBDisplayName(m_Player.playerdisplayName);
                }
                else
                {
                    m_PlayerName = _GetIngameName(m_Player.playerdisplayName);
                }

            }
            else
            {
                m_PlayerName = m_Game.GameModifiers.Variation == EVariation.LocalMultiplayer ? m_Player.playerdisplayName : Utils.StandardizeFBDisplayName(m_Player.playerdisplayName);
            }

            // Snapshot used by IsReady and _UpdateView; the energy label is still set to 0 further
            // down and shows the real value only after the first Refresh.
            m_PlayerEnergy = m_Player.Energy;
            m_PlayerLife = m_Player.GetNumIntactCompartments(true);

            if (m_EnergyBg != null)
            {
                m_EnergyBg.gameObject.SetActive(!hideEnergy);
            }
            // The bar gets one segment per compartment, but its colours follow intact compartments
            // only once Refresh runs.
            m_Lifebar.Init(m_Player.GetNumCompartments(), isActiveFrame, isOpponent);

            m_NameLabel.text = m_PlayerName;
            m_CommanderAvatar.sprite = ResourceManager.LoadCommanderTexture(
                string.Format("{0}_AVATAR", m_Player.commanderId),
                m_Player.commanderId,
                "ingame"
                );
            m_DefaultAvatar = m_CommanderAvatar.sprite;

            if (m_FleetPreview != null)
            {
                if (ignoreFleetPreview == false)
                {
                    m_FleetPreview.Init(player);
                }
                else
                {
                    m_FleetPreview.transform.parent.gameObject.SetActive(false);
                }
            }

            // Looked up by child name; it is null if no such child exists.
            m_HitPointGlow = transform.Find("HitPointGlow");

            if (m_EnergyLabel != null) { m_EnergyLabel.text = "0"; }

            UpdateBannerBg();
        }

        public void SetReadyState(bool s)
        {
            m_ReadyCheck.SetActive(s);
            // The translation key is HeadtoHead/Text/Ready or HeadtoHead/Text/Waiting.
            m_StateLabel.text = Utils.GetTranslation(string.Format("HeadtoHead/Text/{0}", s ? "Ready" : "Waiting"));
        }

        public void Refresh(bool instant)
        {
            m_PlayerEnergy = m_Player.Energy;
            m_PlayerLife = m_Player.GetNumIntactCompartments(true);

            _UpdateView();
        }

        /// <summary>
        /// True when energy and intact compartments still match the last snapshot, meaning nothing
        /// changed since Init or the last Refresh.
        /// </summary>
        public bool IsReady()
        {
            return m_Player.GetNumIntactCompartments(true) == m_PlayerLife && m_PlayerEnergy == m_Player.Energy;
        }

        public void SetShipDestroyed(Ship ship)
        {
            if (m_FleetPreview != null)
            {
                // Preview slots are indexed by the ship's fleetIndex; a missing preview is
                // ignored.
                ShipPreview preview = m_FleetPreview.GetShipPreview(ship.fleetIndex);
                if (preview != null)
                {
                    preview.SetAsSunk();
                }
            }
        }

        public void Destroy()
        {

        }

        private void _UpdateView()
        {
            if (m_CommanderAvatar != null)
            {
                m_CommanderAvatar.sprite = m_DefaultAvatar;
            }

            if (m_EnergyLabel != null)
            {
                m_EnergyLabel.text = m_PlayerEnergy.ToString();
            }

            if (m_LifeLabel != null)
            {
                m_LifeLabel.text = m_PlayerLife.ToString();
            }

            // Colours the first m_PlayerLife segments as active.
            m_Lifebar.UpdateLife(m_PlayerLife);
        }

        private string _GetIngameName(string pName)
        {
            // Names of three or more space-separated parts keep the first two, and names of one or
            // two parts keep only the first; e.g. 'A B C' gives 'A B' and 'A B' gives 'A'.
            string[] nameSplit = pName.Split(' ');
            if (nameSplit.Length > 2)
            {
                return string.Format("{0} {1}", nameSplit[0], nameSplit[1]);
            }
            return nameSplit[0];
        }
    }
}
