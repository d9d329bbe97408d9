/*
 * Fills a player's name and badge area in one of three ways: as a CPU opponent, from an id and
 * rank, or from a User. SetPlayerInfoAfterFetching shows a loading icon in the badge's place and
 * returns the User overload as a callback. When that callback later gets the user, it removes the
 * icon and fills the panel.
 */
using System;
using FENLEREN;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using Battleship.Data;
using Battleship.GameSparks;


namespace Battleship.UI
{
    public class PlayerPanel : MonoBehaviour
    {
        [SerializeField]
        private PlayerBadge m_PlayerBadge = null;

        [SerializeField]
        private TextMeshProUGUI m_PlayerNameLabel = null;

        [SerializeField]
        private LoadingIcon m_LoadingIconPrefab = null;

        [SerializeField]
        private Image m_CPUIcon = null;

        private LoadingIcon m_LoadingIcon;

        public void SetAIInfo(string commanderId)
        {   
            // A null commander shows the plain name CPU; otherwise the upper-cased id builds the
            // translation key.
            string aiName = (commanderId == null)?"CPU":Utils.GetTranslation("General/Commander/"+commanderId.ToUpper(), false);
            m_PlayerNameLabel.text = aiName;
            m_CPUIcon.gameObject.SetActive(true);
            m_PlayerBadge.gameObject.SetActive(false);
        }

        public void SetPlayerInfo(string playerId, int rank, string commanderId)  
        {
            m_PlayerNameLabel.text = Utils.StandardizeFBDisplayName(playerId, -1);
            m_CPUIcon.gameObject.SetActive(false);
            m_PlayerBadge.gameObject.SetActive(true);
            m_PlayerBadge.Init(rank, true);
            if (commanderId != null)
            {
                // Only the null check on commanderId is used here; any non-null id gets the same
                // default avatar.
                m_PlayerBadge.SetAvatar(ResourceManager.LoadDefaultCommanderAvatarTexture("permanent"));
            }
        }

        public void SetPlayerInfo(User user)
        {
            // A null user returns early, leaving the loading icon and the empty name in place.
            if (user == null)
                return;

            if (m_LoadingIcon != null) {
                Destroy(m_LoadingIcon.gameObject);
            }

            // Only the signed-in user's own record shows the display name from the service; every
            // other user reads Opponent.
            m_PlayerNameLabel.text = user.Equals(AppController.Instance.User) ? GameSparksService.Instance.playerDisplayName : "Opponent";
            m_CPUIcon.gameObject.SetActive(false);
            m_PlayerBadge.gameObject.SetActive(true);
            m_PlayerBadge.Init(user, true);
        }

        public Action<User> SetPlayerInfoAfterFetching()
        {            
            m_CPUIcon.gameObject.SetActive(false);
            m_PlayerBadge.gameObject.SetActive(false);
            m_PlayerNameLabel.text = "";
            m_LoadingIcon = Instantiate(m_LoadingIconPrefab, transform);
            m_LoadingIcon.transform.localPosition = m_PlayerBadge.transform.localPosition;
            return SetPlayerInfo;
        }

        public void SetAvatar(Sprite avatar)
        {
            m_PlayerBadge.SetAvatar(avatar);
        }
    }
}
