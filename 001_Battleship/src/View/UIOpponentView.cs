#define DEBUG_VIEW

#if UNITY_EDITOR
    #define VALIDATE
#endif

using UnityEngine;
using UnityEngine.UI;
using UnityEngine.UI.Extensions;
using Battleship.Data;
using Battleship.UI;
using Battleship.Audio;
using Battleship.Style;

namespace Battleship.View {
    public class UIOpponentView : MonoBehaviour, IView {

        [SerializeField] private GameObject m_OpponentShipViewPrefab = null;

        [SerializeField] private PlayerBanner m_ActiveOpponentBanner = null;
        [SerializeField] private PlayerBanner m_ActiveOpponentBannerHuman = null;
        [SerializeField] private PlayerBanner m_InactiveOpponentBanner = null;
        [SerializeField] private PlayerBanner m_InactiveOpponentBannerHuman = null;
        private PlayerBanner m_CurrentOpponentBanner = null;

        private Grid.IGridView m_GridView = null;        

        private UIOpponentShipView[] m_ShipViews = null;
        
        private GamePlayer m_Opponent;
        private Game m_Game;
        private EClientType m_ClientType;

        public PlayerBanner ActiveBanner => m_ActiveOpponentBanner;
        public PlayerBanner InactiveBanner => m_InactiveOpponentBanner;
        public PlayerBanner currentOpponentBanner => m_CurrentOpponentBanner;
        public PlayerBanner hiddenOpponentBanner {
            get {
                if (m_CurrentOpponentBanner == null) {
                    return null;
                }
                if (m_CurrentOpponentBanner != m_ActiveOpponentBanner) {
                    return m_ActiveOpponentBanner;
                }

                return m_InactiveOpponentBanner;
            }
        }

        public void Init( Game game, GamePlayer opponent, Grid.IGridView gridView, bool isLocal ) {
            m_Game = game;
            m_GridView = gridView;
            m_Opponent = opponent;
            m_ClientType = game.ClientType;

            //  Multiple local player on the same device, so only one banner.
            bool isSingleBanner = (game.GameModifiers.GameMode == EGameMode.Classic) || 
                (game.ClientType == EClientType.LocalMultiplayerHost && opponent.logicType != GamePlayer.ELogicType.Human);

            if (opponent.logicType == GamePlayer.ELogicType.Human) {
                m_ActiveOpponentBanner.gameObject.SetActive( false );
                m_ActiveOpponentBanner = m_ActiveOpponentBannerHuman;
                m_InactiveOpponentBanner.gameObject.SetActive( false );
                m_InactiveOpponentBanner = m_InactiveOpponentBannerHuman;
            }

            m_ActiveOpponentBanner.Init( m_Game, m_Opponent, true, !isLocal, isSingleBanner, (game.ClientType == EClientType.LocalMultiplayerClient) );
            m_InactiveOpponentBanner.Init( m_Game, m_Opponent, false, !isLocal, isSingleBanner, (game.ClientType == EClientType.LocalMultiplayerClient) );
        }

        public bool IsReady() {
            if (((m_Game.currentPlayerTurn == m_Opponent.playerId && m_CurrentOpponentBanner != m_ActiveOpponentBanner) ||
                (m_Game.currentPlayerTurn != m_Opponent.playerId && m_CurrentOpponentBanner != m_InactiveOpponentBanner))) {
                return false ;
            }
            return m_CurrentOpponentBanner.IsReady();
        }

        public void ShowBanner( bool active ) {
            if (m_ClientType == EClientType.LocalMultiplayerClient && m_Opponent.logicType != GamePlayer.ELogicType.Human) {
                m_ActiveOpponentBanner.gameObject.SetActive( false );
                m_InactiveOpponentBanner.gameObject.SetActive( false );
                return;
            }

            m_ActiveOpponentBanner.gameObject.SetActive( active );
            m_InactiveOpponentBanner.gameObject.SetActive( !active );
            m_CurrentOpponentBanner = active ? m_ActiveOpponentBanner : m_InactiveOpponentBanner;
        }

        public void UpdateHiddenBannerEnergy() {
            if (currentOpponentBanner == null) {
                return;
            }

            if (currentOpponentBanner != m_ActiveOpponentBanner) { // If banner currently shown isn't active then we need to update it
                if (m_ActiveOpponentBanner.energyLabel != null)
                    m_ActiveOpponentBanner.energyLabel.text = m_Opponent.Energy.ToString();
            }
            else if (currentOpponentBanner != m_InactiveOpponentBanner) { // If banner currently shown isn't inactive then we need to update it
                if (m_InactiveOpponentBanner.energyLabel != null)
                    m_InactiveOpponentBanner.energyLabel.text = m_Opponent.Energy.ToString();
            }
        }

        public void Refresh( bool instant ) {
            
            if (m_Opponent == null) {
                return;
            }

            m_CurrentOpponentBanner = (m_Game.currentPlayerTurn == m_Opponent.playerId) ? m_ActiveOpponentBanner : m_InactiveOpponentBanner;

            if (m_ClientType == EClientType.LocalMultiplayerClient && m_Opponent.logicType != GamePlayer.ELogicType.Human) {
                m_ActiveOpponentBanner.gameObject.SetActive( false );
                m_InactiveOpponentBanner.gameObject.SetActive( false );
                return;
            }
            else {
                bool active = m_Game.currentPlayerTurn == m_Opponent.playerId;
                m_ActiveOpponentBanner.gameObject.SetActive( active );
                m_InactiveOpponentBanner.gameObject.SetActive( !active );
                m_CurrentOpponentBanner.Refresh( instant );
            }
        }

        public void Destroy() {
            m_ActiveOpponentBanner.Destroy();
            m_InactiveOpponentBanner.Destroy();
            m_GridView.Destroy();
        }
    }

} // namespace Battleship.View
