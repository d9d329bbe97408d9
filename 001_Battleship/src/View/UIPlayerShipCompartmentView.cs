/*
 * Stands for one compartment of a player ship view and holds its owner and index so the owner's
 * style can colour it. Init caches the Image and turns off raycasts on it and on its text.
 * UpdateColour and SetColour paint and cache a colour, IsUpdated checks the cache against the
 * style, and TriggerSplash replays the deploy effect.
 */
#define VALIDATE
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.UI.Extensions;
using Battleship.Data;
using Battleship.UI;
using Battleship.Audio;
using Battleship.Style;

namespace Battleship.View {
    public class UIPlayerShipCompartmentView : MonoBehaviour, IView {

        private UIPlayerShipView m_ShipView = null;
        public UIPlayerShipView shipView => m_ShipView;
        private int m_CompartmentIndex = 0;
        public int compartmentIndex => m_CompartmentIndex;
        private Color m_Colour;
        private Image m_Image = null;
        [SerializeField] GameObject m_DeploySplashObj = null;

        public void Init( UIPlayerShipView shipView, int compartmentIndex ) {

            m_ShipView = shipView;
            m_CompartmentIndex = compartmentIndex;

            // Initialise the cell view components
            m_Image = gameObject.GetComponent<Image>();
            // Raycasts are turned off so the compartment never catches pointer input itself.
            m_Image.raycastTarget = false;

            // Hide the weapon text in the compartment
            TMPro.TextMeshProUGUI weaponText = GetComponentInChildren<TMPro.TextMeshProUGUI>();
            if (weaponText != null) {
                weaponText.gameObject.SetActive( false );
                weaponText.raycastTarget = false;
            }
        }

        public void EnableInput( bool enable ) {
        }

        public void Refresh( bool instant ) {
        }

        public bool IsUpdated( Cell cell ) {
            // Stays false after SetColour applies a colour the style would not pick for this cell,
            // until UpdateColour runs with that cell.
            return (m_Colour == m_ShipView.style.GetShipCompartmentColour( this, cell ));
        }
        
        public void UpdateColour( Cell cell ) {
            m_Colour = m_ShipView.style.GetShipCompartmentColour( this, cell );
            m_Image.color = m_Colour;
        }
        
        public void SetColour(Color c) {
            m_Colour = c;
            m_Image.color = c;
        }
        
        public bool IsReady() {
            return true;
        }

        public void Destroy() {
        }

        internal void TriggerSplash() {
            // Deactivating first means a splash that is already active is re-enabled, so its
            // effect restarts on every call.
            m_DeploySplashObj.SetActive( false );
            m_DeploySplashObj.SetActive( true );
        }
    }

} // namespace Battleship.View
